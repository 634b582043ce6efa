using FendeVio.Core.Processing;
using ToastNotifications;

namespace FendeVio.Modules.Reports.Data.FinalSummary
{
    /// <summary>The job's final summary: totals, area, frame perimeter, its JSON and CSV.</summary>
    public interface IFinalSummaryReportDataService
    {
        FinalSummaryReportData BuildReport(JobDataCache job);
        string SerializeReportIntoJson(JobDataCache job);
        double CalculateArea(JobDataCache jdc);
        double CalculateFramePerimeter(JobDataCache jdc);
        void ExportCsv(JobDataCache job, string path, Notifier toaster);
    }
}
