/*
 * Declares the data service behind the glass-per-elevation report. It builds report rows from the
 * selected elevations for a job and user, and serializes those rows to JSON.
 */
using System.Collections.Generic;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Reports.Data.GlassPerElevation;

/// <summary>Glass of the selected elevations, grouped by product.</summary>
public interface IGlassPerElevationReportDataService
{
    string SerializeReportIntoJson(List<ElevationGlassReportRow> data);
    List<ElevationGlassReportRow> BuildReportFromSelectedElevations(List<ElevationDataCache> elevations, JobDataCache job, User user);
    List<GlassProductGroup> GetFinalGlassListItemByElevation(ElevationDataCache elevation, JobDataCache job);
}
