/*
 * A List<LaborLineItem> offered to COM through ILaborLineItemList, which adds Add, Remove and
 * Clear to the indexer, Count and enumeration, so COM callers can edit the list as well as read
 * it.
 */
using System.Collections;
using System.Collections.Generic;

namespace FendeVio.Entities.Lists
{
    public interface ILaborLineItemList
    {
        int Count { get; }
        void Add(LaborLineItem item);
        void Clear();
        /// <summary>
        /// Returns false when the item is not in the list; List&lt;T&gt;.Remove takes out only the
        /// first match.
        /// </summary>
        bool Remove(LaborLineItem lititeme);
        LaborLineItem this[int index] { get; set; }
        [System.Runtime.InteropServices.DispId(-4)]
        IEnumerator GetEnumerator();
    }

    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(ILaborLineItemList))]
    public class LaborLineItemList : List<LaborLineItem>, ILaborLineItemList
    {
        public LaborLineItemList()
        {
        }

        public LaborLineItemList(IEnumerable<LaborLineItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// Exposes the list enumerator to COM as NewEnum (DispId -4).
        /// </summary>
        IEnumerator ILaborLineItemList.GetEnumerator()
        {
            return GetEnumerator();
        }


    }
}
