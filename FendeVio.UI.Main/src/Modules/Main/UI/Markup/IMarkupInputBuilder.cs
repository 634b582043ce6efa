using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Reports.Data.Markup;

namespace FendeVio.Modules.Main.UI.Markup;

/// <summary>
/// Assembles MarkupInputs (report-generation only) from the current job cache and a persisted snapshot. Single seam where a user-edited cost snapshot (the MarkupSummaryWindow editor)
/// replaces the live cost read — the markup pane passes the snapshot as summary when one exists for the job.
/// </summary>
public interface IMarkupInputBuilder
{
	/// <summary>
	/// Builds the full MarkupInputs for report generation. summary is a cost snapshot
	/// (the editor's save target) that supersedes the live extended-cost read; measurements and assembly
	/// data remain live.
	/// </summary>
	MarkupInputs BuildInputs(Job job, JobDataCache cache, CommonModels.MarkupSummary? summary);

	/// <summary>
	/// Recomputes each group's extended buy - sell - profit from its recorded measurements and the
	/// inputs' unit costs and profit rates, writing the base costs in place. Returns whether any group
	/// was missing a measurement. Used to seed the editor's grid and to refresh a loaded snapshot whose
	/// base costs were stamped before measurement case or casing profit existed.
	/// </summary>
	bool WriteBaseCosts(CommonModels.MarkupSummary summary, MarkupInputs inputs);

	/// <summary>
	/// Re-measures every group off the current framing systems and refreshes its measurements,
	/// case-finish selections and casing add preserved - re-measure, never re-seed, so user
	/// rates survive. Returns whether any group was measurable.
	/// </summary>
	bool RefreshMeasurements(CommonModels.MarkupSummary summary, JobDataCache cache);
}
