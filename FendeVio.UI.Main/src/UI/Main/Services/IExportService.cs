/*
 * Asynchronous exports that write job reports and lists to a file path. Final summary, parts,
 * glass, lineal parts, metal recap, glass to order and markup take a Notifier for toast feedback;
 * cut list, stock list and TigerStop take optional CutListExportOptions defaulting to null; the
 * third-party export takes only the path.
 */
using System.Threading.Tasks;
using FendeVio.Core.Services.Exports;

namespace FendeVio.UI.Main.Services;

public interface IExportService
{
    Task ExportFinalSummaryAsync(string filePath, ToastNotifications.Notifier quickToaster);
    Task ExportFinalPartsAsync(string filePath, ToastNotifications.Notifier quickToaster);
    Task ExportFinalGlassAsync(string filePath, ToastNotifications.Notifier quickToaster);
    Task ExportLinealPartsAsync(string filePath, ToastNotifications.Notifier quickToaster);
    Task ExportMetalRecapAsync(string filePath, ToastNotifications.Notifier quickToaster);
    Task ExportGlassToOrderAsync(string filePath, ToastNotifications.Notifier quickToaster);
    Task ExportCutListAsync(string filePath, CutListExportOptions? options = null);
    Task ExportStockListAsync(string filePath, CutListExportOptions? options = null);
    Task ExportTigerStopAsync(string filePath, CutListExportOptions? options = null);
    Task ExportToThirdPartyAppAsync(string filePath);
    Task ExportMarkupAsync(string filePath, ToastNotifications.Notifier quickToaster);
}
