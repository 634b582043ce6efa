/*
 * Indexes door frames by integer key for COM; Items returns a new DoorFrames list of the current
 * values, which later dictionary changes leave alone.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C3BE8099-C42D-42DA-8617-08E0EEAFB12A")]
    public class DoorFrameDictionary : Dictionary<int, DoorFrame>, IDoorFrameDictionary
    {
        public DoorFrames Items()
        {
            return new DoorFrames(this.Values);
        }
    }
}
