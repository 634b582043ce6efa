/*
 * Indexes parts by integer key for COM through IPartDictionary; the second constructor copies the
 * entries of an existing dictionary into a new one.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IPartDictionary))]
    public class PartDictionary : Dictionary<int, Part>, IPartDictionary
    {
        public PartDictionary() { }

        public PartDictionary(Dictionary<int, Part> partsByPartNumber)
            : base(partsByPartNumber)
        { }
    }
}
