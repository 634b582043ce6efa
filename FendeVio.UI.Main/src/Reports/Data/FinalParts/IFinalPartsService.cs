using System;
using System.Collections.Generic;
using FendeVio.Core.Processing;

namespace FendeVio.Reports.Data.FinalParts;

public interface IFinalPartsService
{
	/// <summary>
	/// Its output feeds GetMaterialTotals, PrepareReportData and both exports.
	/// </summary>
	IEnumerable<ExpandedMiscPartListItem> CreateFinalPartsList(JobDataCache job);

	/// <summary>
	/// Sums the extended material cost for uncut parts (one type) and stock parts (any type) in finalParts, and
	/// returns the following three decimals: sum of uncut parts, sum of stock parts, sum of uncut parts + stock parts. Parts in finalParts are reportable materials, and therefore exclude
	/// field-cut miters and end cuts. This uses Helpers.Extend to include misc parts before generating finalParts.
	/// </summary>
	/// <param name="finalParts">Parts that reflect final usage in report, MetalRecap, and export</param>
	/// <param name="useUnitPricing">
	/// False=uses Buy programmatically, ignoring whether the user selected Buy to Buy settings.
	/// True=handles either pricing type, because the user can select Sell to Sell, or Buy to Sell, both of which use Sell pricing.
	/// </param>
	Tuple<decimal, decimal, decimal> GetMaterialTotals(IEnumerable<ExpandedMiscPartListItem> finalParts, bool useUnitPricing);

	List<FinalPartsReportDataItem> PrepareReportData(JobDataCache job, IEnumerable<ExpandedMiscPartListItem> expandedMiscPartListItems);

	void ExportCsv(JobDataCache job, List<ExpandedMiscPartListItem> expandedMiscPartListItems, string path, ToastNotifications.Notifier toaster);

	/// <summary>
	/// Same inputs as ExportCsv, but written in the Oldcastle export layout.
	/// </summary>
	void ExportForOldcastle(JobDataCache job, List<ExpandedMiscPartListItem> expandedMiscPartListItems, string path, ToastNotifications.Notifier toaster);
}
