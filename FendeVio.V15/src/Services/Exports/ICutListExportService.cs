/*
 * Writes cut lists as CSV, either to a TextWriter or to a file path; the optimized variant takes
 * stock items rather than cut items.
 */
using System.IO;
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Exports
{
    [Guid("c0490cc4-3668-4f42-ac7d-0c59a9eb51f3")]
    [ComVisible(true)]
    public interface ICutListExportService
    {
        void ExportCsv(CutListItems items, TextWriter textWriter);
        void ExportCsvToFile(CutListItems items, string filePath);
        /// <summary>
        /// Both Job-level exports take a saw stop identifier string beside the target file path.
        /// </summary>
        void ExportNonOptimizedCutListToCsv(Job job, CutListItems items, string filePath, string sawStopIdentifier);
        void ExportOptimizedCutListToCsv(Job job, StockListItems optimizedStocks, string filePath, string sawStopIdentifier);
    }
}
