/*
 * A COM-visible list of final parts lines that COM callers reach through its default interface; it
 * can be built from any sequence of items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.FinalParts
{
    [ComVisible(true)]
    [Guid("ebb1f93b-f3f0-4521-afb9-76e76eb350ff")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFinalPartsReportItems))]
    public class FinalPartsReportItems : List<FinalPartsReportItem>, IFinalPartsReportItems
    {
        public FinalPartsReportItems()
        {
            
        }

        public FinalPartsReportItems(IEnumerable<FinalPartsReportItem> items) : base(items)
        {

        }
        /// <summary>
        /// Forwards the interface's non-generic enumerator to the list's own, so COM callers
        /// iterate the items in insertion order.
        /// </summary>
        IEnumerator IFinalPartsReportItems.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
