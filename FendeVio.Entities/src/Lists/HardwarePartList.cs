/*
 * A List<HardwarePart> offered to COM through IHardwarePartList, which lets callers read or
 * replace entries by index, get the count and enumerate, but not add or remove entries.
 */
using System.Collections;
using System.Collections.Generic;

namespace FendeVio.Entities.Lists
{
    public interface IHardwarePartList
    {
        HardwarePart this[int index] { get; set; }
        int Count { get; }
        [System.Runtime.InteropServices.DispId(-4)]
        IEnumerator GetEnumerator();
    }

    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM callers see only the
    /// members IHardwarePartList declares.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IHardwarePartList))]
    public class HardwarePartList : List<HardwarePart>, IHardwarePartList
    {
        public HardwarePartList()
        {
        }

        public HardwarePartList(IEnumerable<HardwarePart> hardwareParts)
            : base(hardwareParts)
        {
        }

        /// <summary>
        /// Exposes the list enumerator to COM as NewEnum (DispId -4).
        /// </summary>
        IEnumerator IHardwarePartList.GetEnumerator()
        {
            return GetEnumerator();
        }


    }
}
