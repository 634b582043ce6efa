using System;
using System.Collections.Generic;
using ToastNotifications;
using FendeVio.Core.Processing;

namespace FendeVio.Reports.Data.FinalParts
{
    /// <summary>
    /// This interface is really a glue between stuff that needs to happen to the job data and the classes that handle final parts and generation of final parts data.
    /// </summary>
    public interface IFinalPartsService
    {
        /// <summary>
        /// Expands the job into a flat list that feeds the totals, the report data and both
        /// exports.
        /// </summary>
        IEnumerable<ExpandedMiscPartListItem> CreateFinalPartsList(FendeVio.Core.Processing.JobDataCache job);
        /// <summary>
        /// The three totals come back as one tuple; useUnitPricing decides which price each part
        /// uses.
        /// </summary>
        Tuple<decimal, decimal, decimal> GetMaterialTotals(IEnumerable<ExpandedMiscPartListItem> finalParts, bool useUnitPricing);
        List<FinalPartsReportDataItem> PrepareReportData(JobDataCache job, IEnumerable<ExpandedMiscPartListItem> expandedMiscPartListItems);

        /// <summary>
        /// The toaster is used to tell the user how the export went.
        /// </summary>
        void ExportCsv(JobDataCache job, List<ExpandedMiscPartListItem> expandedMiscPartListItems, string path, Notifier toaster);

        void ExportForOldcastle(JobDataCache job, List<ExpandedMiscPartListItem> expandedMiscPartListItems, string path, Notifier toaster);
    }
}
