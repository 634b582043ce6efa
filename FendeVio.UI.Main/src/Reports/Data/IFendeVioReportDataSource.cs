using System;
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Reports.Data.Markup;

namespace FendeVio.Reports.Data
{
    /// <summary>
    /// Categorizes how an elevation item is rendered in reports.
    /// </summary>
    public enum ElevationType
    {
        /// <summary>Standard wall elevation with all openings shown normally.</summary>
        Standard,

        /// <summary>Elevation showing punched openings.</summary>
        PunchedOpening,

        /// <summary>Elevation showing punched openings with a transom.</summary>
        PunchedOpeningWithTransom
    }

    /// <summary>
    /// Provides report data from the current bid job.
    /// </summary>
    public interface IFendeVioReportDataSource
    {
        /// <summary>
        /// True when a bid job is open in the current session.
        /// </summary>
        bool IsJobOpen { get; }

        /// <summary>
        /// Optional set of elevation IDs to filter report data by.
        /// When set, only items belonging to these elevations are returned.
        /// </summary>
        HashSet<string>? ElevationFilter { get; set; }

        /// <summary>
        /// When true, report data uses the A-Glass job context.
        /// </summary>
        bool IsAGlassReportContext { get; set; }

        /// <summary>
        /// When true, report queries may generate glass makeup images.
        /// </summary>
        bool GenerateGlassMakeupImages { get; set; }

        /// <summary>
        /// When true, <see cref="GetHeaderData"/> may generate elevation images.
        /// </summary>
        bool GenerateElevationImages { get; set; }

        /// <summary>
        /// Optional cache of part thumbnail images by key.
        /// </summary>
        Dictionary<string, byte[]>? PartThumbnailImagesByKey { get; set; }

        /// <summary>
        /// Optional sort/filter applied to the final parts report list.
        /// </summary>
        Func<IEnumerable<FinalPartsReportDataItem>, IEnumerable<FinalPartsReportDataItem>>? FinalPartsSortAndFilterOverride { get; set; }

        /// <summary>
        /// Same idea as <see cref="FinalPartsSortAndFilterOverride" /> but for <see cref="GetOptimizedCuts" /> (cut list).
        /// </summary>
        Func<IEnumerable<OptimizedCutReportListItem>, IEnumerable<OptimizedCutReportListItem>>? OptimizedCutSortAndFilterOverride { get; set; }

        /// <summary>
        /// Same idea as <see cref="FinalPartsSortAndFilterOverride"/> but for <see cref="GetLabelData"/>.
        /// </summary>
        Func<IEnumerable<LabelReportDataItem>, IEnumerable<LabelReportDataItem>>? LabelSortAndFilterOverride { get; set; }

        /// <summary>
        /// Returns aluminum parts for a specific elevation.
        /// </summary>
        List<ElevationPartReportDataItem> GetElevationParts(string elevationId);

        /// <summary>
        /// Returns aluminum parts for an elevation excluding entrance parts.
        /// </summary>
        List<ElevationPartReportDataItem> GetElevationPartsExcludingEntrances(string elevationId);

        /// <summary>
        /// Returns all aluminum parts across all elevations.
        /// </summary>
        List<ElevationPartReportDataItem> GetElevationParts();

        /// <summary>
        /// Returns all wall elevations in the current job.
        /// </summary>
        List<ElevationReportDataItem> GetElevations();

        /// <summary>
        /// Returns all entrance openings for a specific elevation.
        /// </summary>
        List<EntranceReportDataItem> GetEntrances(string elevationId);

        /// <summary>
        /// Returns aluminum parts belonging to entrance openings for a specific elevation.
        /// </summary>
        List<EntrancePartReportDataItem> GetEntranceParts(string elevationId);

        /// <summary>
        /// Returns all entrance openings across all elevations.
        /// </summary>
        List<EntranceReportDataItem> GetAllEntrances();

        /// <summary>
        /// Returns all final aluminum parts from the current bid estimate.
        /// </summary>
        List<FinalPartsReportDataItem> GetFinalParts();

        /// <summary>
        /// Returns all glass makeups in the current bid estimate.
        /// </summary>
        List<GlassReportDataItem> GetGlassData();

        /// <summary>
        /// Gets glass lite outlines for the current job.
        /// </summary>
        IReadOnlyList<GlassLiteOutline> GetGlassLiteOutlines();

        /// <summary>
        /// Returns the header data for the current job.
        /// </summary>
        List<ReportHeaderData> GetHeaderData();

        /// <summary>
        /// Returns job summary data for the current job.
        /// </summary>
        /// <param name="doNotTaxMarkupAmount">Report-level exclusion override. Null uses the saved job setting.</param>
        /// <param name="doNotMarkupSurchargeAmount">Report-level exclusion override. Null uses the saved job setting.</param>
        /// <param name="showMarkupValues">
        /// Whether the headers and footers show the markup and sales tax cells.
        /// </param>
        List<JobReportDataItem> GetJobSummaryData(
            bool? doNotTaxMarkupAmount = null,
            bool? doNotMarkupSurchargeAmount = null,
            bool? showMarkupValues = null);

        /// <summary>
        /// Returns the contractor (detailed) markup sheet as printable rows.
        /// </summary>
        List<MarkupSheetDocument> GetContractorMarkupSheet(
            bool? doNotTaxMarkupAmount = null,
            bool? doNotMarkupSurchargeAmount = null);

        /// <summary>
        /// Returns the customer (totals only) markup sheet as printable rows.
        /// </summary>
        List<MarkupSheetDocument> GetCustomerMarkupSheet(
            bool? doNotTaxMarkupAmount = null,
            bool? doNotMarkupSurchargeAmount = null);

        /// <summary>
        /// Returns labor entries for the current job.
        /// </summary>
        List<LaborReportDataItem> GetLabor();

        /// <summary>
        /// Returns miscellaneous charges for the current job.
        /// </summary>
        List<MiscChargeReportDataItem> GetMiscCharges();

        /// <summary>
        /// Returns markup adjustment lines for the current job.
        /// </summary>
        List<MarkupAdjustmentReportDataItem> GetMarkupAdjustments();

        /// <summary>
        /// Returns operable windows for the current job.
        /// </summary>
        List<OperableWindowReportDataItem> GetOperableWindows();

        /// <summary>
        /// Returns optimized cuts for the current job.
        /// </summary>
        List<OptimizedCutReportListItem> GetOptimizedCuts();

        /// <summary>
        /// Returns stock for the current job.
        /// </summary>
        List<StockReportDataItem> GetStocks();

        /// <summary>
        /// Returns all label data.
        /// </summary>
        List<LabelReportDataItem> GetLabelData();

        /// <summary>
        /// Returns the data for the Glass Labels report.
        /// </summary>
        List<GlassLabelReportDataItem> GetGlassLabelData();

        /// <summary>
        /// Settings that affect cut output order.
        /// </summary>
        CutsInOrder CutOrder { get; set; }
    }
}
