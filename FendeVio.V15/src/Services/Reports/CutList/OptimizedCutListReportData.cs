/*
 * Defines the data shapes for the optimized cut list report: a header with user, company, vendor,
 * job and finish names, and one line per stock piece or part of one.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Utilities;

namespace FendeVio.Services.Reports.CutList
{
    [ComVisible(true), Guid("0ae58243-48d5-4da0-bcfa-74d6b2e3e0fa")]
    public class OptimizedCutListReportData
    {
        public User User { get; set; }

        public Company Company { get; set; }


        public Vendor Vendor { get; set; }

        public string JobName { get; set; }

        public string FinishName { get; set; }

        public OptimizedCutListReportItems LineItems { get; set; }
    }

    [ComVisible(true), Guid("370b476e-8c77-4f18-9c1d-45c7490d0d86")]
    public class OptimizedCutListReportItem
    {

        public string PartNumber { get; set; }

        public string Description { get; set; }

        public double StockLength { get; set; }

        /// <summary>
        /// Fraction of the stock length used by its cuts, rounded to two decimals.
        /// </summary>
        public double Yield { get; set; }

        /// <summary>
        /// Always sized for a full row of cuts; slots beyond the cuts on a short final row stay
        /// null.
        /// </summary>
        public OptimizedCutListReportCut[] Cuts { get; set; }

        public double TotalLengthOfCuts { get; set; }

        /// <summary>
        /// Shared by every line split from the same stock piece.
        /// </summary>
        public int StockNumber { get; internal set; }

        public int TotalStocks { get; internal set; }
    }

    [ComVisible(true), Guid("4f865673-82ce-4add-9943-b8593e32e8a2")]
    public class OptimizedCutListReportCut
    {
        public CutListItem UnderlyingItem { get; set; }
        public string Text { get; set; }
    }


    [ComVisible(true), Guid("c092ef5a-3752-4fd1-a5e4-c5ab6f855010"), 
     ClassInterface(ClassInterfaceType.None), 
     ComDefaultInterface(typeof(IOptimizedCutListReportItems))]
    public class OptimizedCutListReportItems : List<OptimizedCutListReportItem>, IOptimizedCutListReportItems
    {
        public OptimizedCutListReportItems() { }
        public OptimizedCutListReportItems(IEnumerable<OptimizedCutListReportItem> items) : base(items) { }

        /// <summary>
        /// Gives COM callers a non-generic enumerator over the list.
        /// </summary>
        System.Collections.IEnumerator IOptimizedCutListReportItems.GetEnumerator()
        {
            return base.GetEnumerator();
        }
    }
}
