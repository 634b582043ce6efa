/*
 * Writes final parts report items to a CSV file, with the vendor and job names passed beside the
 * target path.
 */
using System.Runtime.InteropServices;

using FendeVio.Services.Reports.FinalParts;

namespace FendeVio.Services.Exports
{
    [Guid("998817A0-4559-411C-8AB8-F5736D67AC2D")]
    [ComVisible(true)]
    public interface IFinalPartsExportService
    {
        void ExportCsvToFile(FinalPartsReportItems items, string vendorName, string jobName, string filePath);
    }
}
