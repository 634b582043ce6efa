using System.Collections.Generic;
using FendeVio.Core.Processing;

namespace FendeVio.Modules.Reports.Data.FinalGlass;

/// <summary>
/// Reports-layer service for the final-glass family of reports: the standard final-glass report,
/// the per-cut final-glass / glass-to-order report, and total glass cost.
/// </summary>
public interface IFinalGlassService
{
    /// <summary>
    /// Builds the final-glass report list.
    /// </summary>
    IEnumerable<FinalGlassReportListItem> GetFinalGlassListItems(JobDataCache job);

    /// <summary>
    /// Builds the per-cut final-glass / glass-to-order list.
    /// </summary>
    IEnumerable<FinalGlassReportListItem> GetFinalGlassToOrderItems(JobDataCache job, GlassLocationFormat locationFormat);

    /// <summary>
    /// Returns the total glass cost of the job.
    /// </summary>
    decimal GetGlassCost(JobDataCache job);
}
