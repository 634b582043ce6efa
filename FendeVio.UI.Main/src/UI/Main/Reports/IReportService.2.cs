/*
 * Defines the CALVOBEX reports as the CalvobexReport enum and the IReportService contract over
 * them. The service looks up Telerik report definitions and sources, queries supported options,
 * and loads and saves persisted options by report id. It shows reports, renders them to PDF or
 * prints them, and reports proposal image regeneration status.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telerik.Reporting;

namespace FendeVio.UI.Main.Reports;

/// <summary>
/// The reports take enum values counting from 0, so CutsLinealReport is 0 and
/// LegacyCustomerMarkupSummaryReport is 23. The int-based option queries and persisted-option
/// methods use these values.
/// </summary>
public enum CalvobexReport
{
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

public interface IReportService
{
    /// <summary>
    /// calvobexReport is the integer value of a CalvobexReport.
    /// </summary>
    ReportDefinition GetReportDefinition(int calvobexReport);
    ReportSource GetReport(CalvobexReport calvobexReport, bool isLandscape);
    List<SupportedReportOption> GetSupportedReportOptions(int calvobexReport);
    int GetSupportedReportOptionCount(int calvobexReport);
    IEnumerable<ReportDefinition> GetAllReportDefintions();

    Task<ReportOptions> GetReportPersistedOptionsOrEmpty(int reportId);
    Task SaveReportPersistedOptions(int reportId, ReportOptions options);

    /// <summary>
    /// The ShowReport overloads let landscape and options each be left out.
    /// </summary>
    Task ShowReport(CalvobexReport calvobexReport);
    Task ShowReport(CalvobexReport calvobexReport, bool landscape);
    Task ShowReport(CalvobexReport calvobexReport, bool landscape, ReportOptions options);
    Task ShowReport(CalvobexReport calvobexReport, ReportOptions options);

    /// <summary>
    /// RenderReportToPdf returns the PDF as a byte array rather than taking a file path.
    /// </summary>
    Task<byte[]> RenderReportToPdf(CalvobexReport calvobexReport, bool landscape, ReportOptions options);
    Task<byte[]> RenderReportToPdf(CalvobexReport calvobexReport, ReportOptions options);

    Task PrintReport(CalvobexReport calvobexReport, bool landscape, ReportOptions options, string printerName);
    Task PrintReport(CalvobexReport calvobexReport, ReportOptions options, string printerName);

    bool IsRegeneratingProposalImages { get; }
    string ProposalImageStatusMessage { get; }
}
