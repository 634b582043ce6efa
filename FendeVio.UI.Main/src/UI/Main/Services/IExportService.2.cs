/*
 * Declares asynchronous exports of job reports and data to a file path. The report-style exports
 * also take a toast notifier. The cut list, stock list and TigerStop exports take optional
 * CutListExportOptions, and the third-party export takes only the path.
 */
using System.Threading.Tasks;
using ToastNotifications;
using FendeVio.Core.Services.Exports;

namespace FendeVio.UI.Main.Services
{
    public interface IExportService
    {
        Task ExportFinalSummaryAsync(string filePath, Notifier quickToaster);
        Task ExportFinalPartsAsync(string filePath, Notifier quickToaster);
        Task ExportFinalGlassAsync(string filePath, Notifier quickToaster);
        Task ExportLinealPartsAsync(string filePath, Notifier quickToaster);
        Task ExportMetalRecapAsync(string filePath, Notifier quickToaster);
        Task ExportGlassToOrderAsync(string filePath, Notifier quickToaster);
        /// <summary>
        /// options defaults to null, so callers may leave it out.
        /// </summary>
        Task ExportCutListAsync(string filePath, CutListExportOptions options = null);
        Task ExportStockListAsync(string filePath, CutListExportOptions options = null);
        Task ExportTigerStopAsync(string filePath, CutListExportOptions options = null);
        Task ExportToThirdPartyAppAsync(string filePath);
        Task ExportMarkupAsync(string filePath, Notifier quickToaster);
    }
}
