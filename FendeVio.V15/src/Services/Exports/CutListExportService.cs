/*
 * Writes cut lists as CSV. ExportCsv writes a fixed header and one row per item with CsvHelper,
 * and ExportCsvToFile first creates the folder and file. The job exports choose an exporter class
 * from the saw stop name and pass the job, the items or optimized stocks, and the path straight to
 * it.
 */
using System;
using System.IO;
using CsvHelper;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services.Exports.CutLists;

namespace FendeVio.Services.Exports
{
    /// <summary>
    /// The cut-list CSV exports the host asks for: a plain cut list, or a job's cut list (as cut or
    /// optimized into stocks) in the format of the named saw stop (TigerStop, RazorGauge, SmartStop).
    /// </summary>
    public class CutListExportService : ICutListExportService
    {
        public void ExportCsv(CutListItems items, TextWriter textWriter)
        {
            // The header goes to the TextWriter before any field, and fields are formatted with
            // the current culture. Disposing the CsvWriter at the end of the using block flushes
            // the rows and also closes the TextWriter.
            using (var csv = new CsvWriter(textWriter, System.Globalization.CultureInfo.CurrentCulture))
            {
                textWriter.WriteLine(@"Quantity,CutLength,PartType,PartNumber,Elevation,Finish");
                foreach (CutListItem item in items)
                {
                    csv.WriteField(item.Quantity);
                    csv.WriteField(item.CutLengthNumber);
                    csv.WriteField(item.PartType);
                    csv.WriteField(item.PartNumber);
                    csv.WriteField(item.ElevationName);
                    csv.WriteField(item.Finish);
                    csv.NextRecord();
                }
            }
        }

        public void ExportCsvToFile(CutListItems items, string filePath)
        {
            // GetFullPath makes a bare file name resolve against the working folder.
            // CreateDirectory does nothing for a folder that already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            // An existing file is overwritten; the writer is closed when ExportCsv disposes its
            // CsvWriter.
            ExportCsv(items, File.CreateText(filePath));
        }

        public void ExportNonOptimizedCutListToCsv(Job job, CutListItems items, string filePath, string sawStopIdentifier)
        {
            GetSawStopExporter(sawStopIdentifier).ExportNonOptimizedCutListToFile(job, items, filePath);
        }

        public void ExportOptimizedCutListToCsv(Job job, StockListItems optimizedStocks, string filePath, string sawStopIdentifier)
        {
            GetSawStopExporter(sawStopIdentifier).ExportOptimizedCutListToFile(job, optimizedStocks, filePath);
        }

        private static CutListCsvExportService GetSawStopExporter(string sawStopIdentifier)
        {
            // Spaces and case are ignored, so "Tiger Stop" and "TIGERSTOP" both choose
            // TigerStopCsvExportService. Null becomes an empty name and, like any other unknown
            // name, throws ArgumentException.
            switch ((sawStopIdentifier ?? "").Replace(" ", "").ToLowerInvariant())
            {
                case "tigerstop":
                    return new TigerStopCsvExportService();
                case "razorgauge":
                    return new RazorGaugeCsvExportService();
                case "smartstop":
                    return new SmartStopCsvExport();
                default:
                    throw new ArgumentException("Unknown saw stop: " + sawStopIdentifier, nameof(sawStopIdentifier));
            }
        }
    }
}
