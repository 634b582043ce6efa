/*
 * Identifies each built-in report; IReportService accepts it directly or as an int id.
 */
namespace FendeVio.UI.Main.Reports;

public enum CalvobexReport
{
	/// <summary>
	/// Values are implicit, counting from 0 in declaration order, so CutsLinealReport is 0 and
	/// inserting or reordering members shifts every int id.
	/// </summary>
	CutsLinealReport,
	OptimizedCutListReport,
	FinalParts,
	MarkupSummaryReport,
	CustomerMarkupSummaryReport,
	FinalGlassReport,
	GlassToOrderReport,
	GlassQuoteReport,
	LaborReport,
	PerElevationSummariesReport,
	FinalSummary,
	PartsPerElevation,
	PartsPerElevationWithoutCost,
	GlassPerElevation,
	LinealPartsReport,
	LabelReportSmall,
	LabelReportLarge,
	LabelGlassReportSmall,
	LabelGlassReportLarge,
	FinalMetalRecapReport,
	OperableWindowReport,
	ProposalReport,
	LegacyMarkupSummaryReport,
	LegacyCustomerMarkupSummaryReport
}
