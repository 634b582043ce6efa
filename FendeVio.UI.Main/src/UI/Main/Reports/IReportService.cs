using Telerik.Reporting;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace FendeVio.UI.Main.Reports;

public interface IReportService
{
	/// <summary>
	/// Takes the CalvobexReport value as an int id.
	/// </summary>
	ReportDefinition GetReportDefinition(int calvobexReport);

	/// <summary>
	/// isLandscape picks the landscape layout of the report.
	/// </summary>
	ReportSource GetReport(CalvobexReport calvobexReport, bool isLandscape);

	List<SupportedReportOption> GetSupportedReportOptions(int calvobexReport);
	/// <summary>
	/// Should equal the count of GetSupportedReportOptions for the same id.
	/// </summary>
	int GetSupportedReportOptionCount(int calvobexReport);
	IEnumerable<ReportDefinition> GetAllReportDefintions();

	/// <summary>
	/// Returns empty options rather than null when nothing has been saved for reportId.
	/// </summary>
	Task<ReportOptions> GetReportPersistedOptionsOrEmpty(int reportId);
	Task SaveReportPersistedOptions(int reportId, ReportOptions options);
	Task ShowReport(CalvobexReport calvobexReport);
	/// <summary>
	/// The shorter overloads fill in landscape and options with defaults.
	/// </summary>
	Task ShowReport(CalvobexReport calvobexReport, bool landscape);
	Task ShowReport(CalvobexReport calvobexReport, bool landscape, ReportOptions options);
	Task ShowReport(CalvobexReport calvobexReport, ReportOptions options);

	/// <summary>
	/// In-memory PDF export, no disk writes. Mirrors the synchronous render block inside <see cref="ShowReport(CalvobexReport, bool, ReportOptions)"/> —
	/// same Telerik processing + PDF translator — without showing a preview window and without saving the final PDF, since callers here want bytes
	/// back (Batch Print merge input, future per-job email/upload orchestrators). The setup that's transient to the live preview window — userInput
	/// reset, iterator reset, benchmark prime, table-highlight wiring, ShowLoading + cancel-hookup, and the PageSettings inspectors cached files
	/// produced by behind the scenes when the User selected Legal Page Size — is deliberately skipped: batch callers wanting parity with the
	/// interactive path can do that setup once before iterating.
	/// </summary>
	Task<byte[]> RenderReportToPdf(CalvobexReport calvobexReport, bool landscape, ReportOptions options);
	/// <summary>
	/// Same as the overload above without the landscape argument.
	/// </summary>
	Task<byte[]> RenderReportToPdf(CalvobexReport calvobexReport, ReportOptions options);

	/// <summary>
	/// Renders the report directly to the supplied printer queue, bypassing the preview window. Used by the Batch Print engine and any future
	/// per-job print orchestrator that needs the report on paper without UI involvement. Reuses RenderReportToPdf for the render half (so
	/// no behind-the-scenes-file-saving artifacts leak from the interactive path) and pipes the buffered PDF through Printing.PrintPdfToPrinter.
	/// The user's DefaultPrinterId token override-replacement etc. all applies — pass null printerName to use whatever's already in options.
	/// </summary>
	Task PrintReport(CalvobexReport calvobexReport, bool landscape, ReportOptions options, string printerName);
	/// <summary>
	/// Same as the overload above without landscape; a null printerName uses the printer already
	/// set in options.
	/// </summary>
	Task PrintReport(CalvobexReport calvobexReport, ReportOptions options, string printerName);

	/// <summary>
	/// True while <see
	/// cref="Services.IElevationImageCacheService.EnsureProposalImagesAsync(FendeVio.Models.Job, FendeVio.Core.Processing.JobDataCache)"/>
	/// is actively clearing productImageKey-less JobEntities elevation pixmaps. Enabling the progress UI synchronously appears to be the first signal place for a new report window, since that happens
	/// before this call. Lets report windows render "regenerating" placeholders instead of "not available" when the post-email cache write is mid-flight.
	/// </summary>
	bool IsRegeneratingProposalImages { get; }

	/// <summary>
	/// User-facing phase text from <see cref="FendeVio.Core.Services.Metadata.JobDataCacheImagesService"/>'s progress
	/// callback — e.g. "Clearing Proposal Images…". Stays stuck on the last completed phase
	/// only if the heuristics wasn't able to detect when the pass finished, since the current heuristic is a hard timer.
	/// Null when no image pass is in progress.
	/// </summary>
	string? ProposalImageStatusMessage { get; }
}
