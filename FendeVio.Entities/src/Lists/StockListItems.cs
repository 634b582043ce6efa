/*
 * A List<StockListItem> offered to COM through IStockListItems. That interface has the indexer,
 * Count and enumeration but no Add or Remove, so COM callers can change the list only by replacing
 * items through the indexer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities.Lists
{
    public interface IStockListItems
    {
        /// <summary>
        /// The setter replaces the entry at an existing index; it cannot append one.
        /// </summary>
        StockListItem this[int index] { get; set; }
        int Count { get; }
        [DispId(-4)]
        IEnumerator GetEnumerator();
    }

    [ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class StockListItems : List<StockListItem>, IStockListItems
    {
        public StockListItems()
        {
        }

        public StockListItems(IEnumerable<StockListItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// Exposes the list enumerator to COM as NewEnum (DispId -4).
        /// </summary>
        IEnumerator IStockListItems.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
