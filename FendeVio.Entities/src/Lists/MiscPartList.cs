/*
 * A List<MiscPart> offered to COM through IMiscPartList, with fixed GUIDs on both the interface
 * and the class so each keeps the same COM identity.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities.Lists
{
    [Guid("253F3915-9EF6-4411-9764-EA2DE91553FB")]
    public interface IMiscPartList
    {
        int Count { get; }
        void Add(MiscPart cut);
        bool Remove(MiscPart cut);
        /// <summary>
        /// Backed by List&lt;T&gt;.RemoveAt, which throws ArgumentOutOfRangeException for an index
        /// below 0 or at or past Count.
        /// </summary>
        void RemoveAt(int index);
        MiscPart this[int index] { get; set; }
        [DispId(-4)]
        IEnumerator GetEnumerator();
    }


    /// <summary>
    /// ClassInterfaceType.None limits what COM sees to the members of IMiscPartList.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("56DC785A-23AD-4E1D-A5FB-F1F37D26FBCB")]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IMiscPartList))]
    public class MiscPartList : List<MiscPart>, IMiscPartList
    {
        public MiscPartList()
        {
        }

        public MiscPartList(IEnumerable<MiscPart> miscParts)
            : base(miscParts)
        {
        }


        /// <summary>
        /// Exposes the list enumerator to COM as NewEnum (DispId -4).
        /// </summary>
        IEnumerator IMiscPartList.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
