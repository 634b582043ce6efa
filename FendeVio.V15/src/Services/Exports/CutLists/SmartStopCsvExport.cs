/*
 * Writes a non-optimized cut list as CSV with no header, one row per item and no grouping. The
 * optimized form throws NotSupportedException, so callers can use only the non-optimized export
 * with this class.
 */
using CsvHelper;
using System;
using System.IO;
using FendeVio.Entities.Lists;
using FendeVio.Entities;

namespace FendeVio.Services.Exports.CutLists
{
    public class SmartStopCsvExport : CutListCsvExportService
    {
        protected override void WriteNonOptimizedCutListToStream(Job job, CutListItems items, TextWriter textWriter)
        {
            using (var csvWriter = new CsvWriter(textWriter, System.Globalization.CultureInfo.CurrentCulture))
            {
                foreach (var item in items)
                {
                    // The true argument forces quotes around text fields, while the two integer
                    // zeros below are written unquoted.
                    csvWriter.WriteField(item.PartType, true);
                    csvWriter.WriteField(job.DefaultFinish, true);
                    csvWriter.WriteField(item.CutLengthNumber.ToString(), true);
                    csvWriter.WriteField(item.Quantity.ToString(), true);
                    csvWriter.WriteField(job.Name, true);
                    csvWriter.WriteField(0);
                    csvWriter.WriteField(0);
                    // Elevation name followed by its sort index, so name E1 at sort index 3 gives
                    // E1 (3).
                    csvWriter.WriteField($"{item.ElevationName} ({item.ElevationSortIndex})", true);
                    csvWriter.WriteField(item.PartNumber, true);
                    csvWriter.NextRecord();
                }
            }
        }

        protected override void WriteOptimizedCutListToStream(Job job, StockListItems optimizedStocks, TextWriter textWriter)
        {
            throw new NotSupportedException();
        }
    }
}
