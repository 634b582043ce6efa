using System.Collections.Generic;
using System.IO;
using System.Linq;
using CsvHelper;
using FendeVio.Entities;

namespace FendeVio.Services.Exports.CutLists
{
    using FendeVio.Entities.Lists;

    /// <summary>
    /// Exports a cutlist to .CSV file for the Tiger Stop device.
    /// </summary>
    public class TigerStopCsvExportService : CutListCsvExportService
    {
        protected override void WriteNonOptimizedCutListToStream(Job job, CutListItems items, TextWriter textWriter)
        {
            // Cuts of one elevation, part and length become one row with summed quantity; other
            // fields come from the first cut.
            var exportItems = items
                .GroupBy(i => new { i.ElevationId, i.PartId, i.CutLengthNumber }) // group all the cuts that can be grouped
                .Select(g =>
                {
                    var first = g.First();

                    return new CutListExportItem
                    {
                        Quantity = g.Sum(i => i.Quantity),
                        CutLengthNumber = first.CutLengthNumber,
                        StockLength = first.StockLength,
                        PartType = first.PartType,
                        PartNumber = first.PartNumber,
                        ElevationName = first.ElevationName,
                        JobName = first.JobName,
                        Finish = first.Finish,
                    };
                });

            WriteNonOptimizedCutsToCsvRows(job, exportItems, textWriter);
        }

        /// <summary>
        /// Writes the cuts in the CSV format for Tiger Stop.
        /// </summary>
        /// <param name="job">Job the cut list belongs to.</param>
        /// <param name="exportItems">The cut list to write to the stream.</param>
        /// <param name="textWriter">File to write data to.</param>
        private void WriteNonOptimizedCutsToCsvRows(Job job, IEnumerable<CutListExportItem> exportItems, TextWriter textWriter)
        {
            // Disposing the CsvWriter flushes and closes the file writer passed in.
            using (var csv = new CsvWriter(textWriter, System.Globalization.CultureInfo.CurrentCulture))
            {
                // The header goes straight to the writer, before any field is written, so it stays
                // the first line.
                textWriter.WriteLine(@"Quantity,CutLength,PartType,PartNumber,Elevation,JobName,FinishColor");

                foreach (var item in exportItems)
                {
                    csv.WriteField(item.Quantity);
                    csv.WriteField(item.CutLengthNumber);
                    csv.WriteField(item.PartType);
                    csv.WriteField(item.PartNumber);
                    csv.WriteField(item.ElevationName);
                    // Job name and finish come from the job, not from each cut.
                    csv.WriteField(job.Name);
                    csv.WriteField(job.DefaultFinish);
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// Writes the optimized cutlist to a CSV file for the Tiger Stop.
        /// </summary>
        /// <param name="job">The job to optimize the cutlist for.</param>
        /// <param name="optimizedStocks">Optimized list.</param>
        /// <param name="textWriter">Text stream to write the optimized cutlist to.</param>
        protected override void WriteOptimizedCutListToStream(Job job, StockListItems optimizedStocks, TextWriter textWriter)
        {
            var exportItems = new List<OptimizedStockExportItem>();

            // optimized Stock items
            foreach (var stock in optimizedStocks)
            {
                foreach (var cut in stock.Cuts)
                {
                    // Each cut of each stock is one row with quantity 1 so the stock order of cuts
                    // is kept.
                    var exportItem = new OptimizedStockExportItem
                    {
                        Quantity = 1,
                        CutLength = cut.CutLengthNumber,
                        PartType = cut.PartType,
                        PartNumber = cut.PartNumber,
                        StockNumber = stock.Number,
                        ElevationName = cut.ElevationName,
                        ElevationCode = cut.ElevationCode,
                        StockLength = cut.StockLength,
                        Label = cut.Label,
                    };

                    exportItems.Add(exportItem);
                }
            }

            WriteOptimizedCutsToCsvRows(job, textWriter, exportItems);
        }

        /// <summary>
        /// Write the lines of the optimized cutlist in CSV file.  Lines of individual cuts.
        /// </summary>
        /// <param name="job">The job for the cutlist.</param>
        /// <param name="textWriter">Text stream to write lines to.</param>
        /// <param name="exportItems">The cuts to write.</param>
        private static void WriteOptimizedCutsToCsvRows(Job job, TextWriter textWriter, List<OptimizedStockExportItem> exportItems)
        {
            using (var csv = new CsvWriter(textWriter, System.Globalization.CultureInfo.CurrentCulture))
            {
                textWriter.WriteLine(@"Quantity,CutLength,PartType,PartNumber,PartStockNum,Elevation,JobName,FinishColor,ElevationCode,Label");

                foreach (var item in exportItems)
                {
                    csv.WriteField(item.Quantity);
                    csv.WriteField(item.CutLength);
                    csv.WriteField(item.PartType);
                    csv.WriteField(item.PartNumber);
                    csv.WriteField(item.StockNumber);
                    csv.WriteField(item.ElevationName);
                    csv.WriteField(job.Name);
                    csv.WriteField(job.DefaultFinish);
                    csv.WriteField(item.ElevationCode);
                    csv.WriteField(item.Label);
                    csv.NextRecord();
                }
            }
        }
    }
}
