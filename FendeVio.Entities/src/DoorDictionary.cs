using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IDoorDictionary))]
    public class DoorDictionary : Dictionary<int, Door>, IDoorDictionary
    {
        /// <summary>
        /// Returns a new list built from the current values, so adding to or removing from it does
        /// not change the dictionary.
        /// </summary>
        public Doors Items()
        {
            return new Doors(this.Values);
        }
    }
}
