using System.Collections.Generic;
using FendeVio.Core.Processing;
using ToastNotifications;

namespace FendeVio.Modules.Reports.Data.PartsPerElevation;

/// <summary>Parts (with cost) of the selected elevations, as rows, JSON or CSV.</summary>
public interface IPartsPerElevationReportDataService
{
    List<PartsPerElevationReportItem> BuildReportFromSelectedElevations(List<ElevationDataCache> elevations, JobDataCache job);
    string SerializeReportIntoJson(List<ElevationDataCache> elevations, JobDataCache job);
    void ExportCsv(List<ElevationDataCache> elevations, JobDataCache job, string path, Notifier toaster);
}
