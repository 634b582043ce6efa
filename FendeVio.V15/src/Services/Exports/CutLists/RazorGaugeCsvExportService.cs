/*
 * Writes a cut list as CSV in two shapes. The non-optimized path collapses items that share an
 * elevation, part and cut length into one row with a summed quantity. The optimized path flattens
 * each stock's cuts into one row per cut, tagged with its stock number. Both paths write a fixed
 * header line and then the fields through CsvHelper. Both take the job name and finish columns
 * from the job rather than from the items.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CsvHelper;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Exports.CutLists
{
    public class RazorGaugeCsvExportService : CutListCsvExportService
    {
        protected override void WriteNonOptimizedCutListToStream(Job job, CutListItems items, TextWriter textWriter)
        {
            // The anonymous-type key compares by value, so two items for the same elevation, part
            // and cut length with quantities 2 and 3 become one row with quantity 5. The remaining
            // fields come from the group's first item, so differences in those fields among
            // grouped items are dropped.
            var exportItems = items
                .GroupBy(i => new { i.ElevationId, i.PartId, i.CutLengthNumber })
                .Select(g =>
                {
                    var firstInGroup = g.First();

                    return new CutListExportItem
                    {
                        Quantity = g.Sum(i => i.Quantity),
                        CutLengthNumber = firstInGroup.CutLengthNumber,
                        PartType = firstInGroup.PartType,
                        PartNumber = firstInGroup.PartNumber,
                        ElevationName = firstInGroup.ElevationName,
                        JobName = firstInGroup.JobName,
                        Finish = firstInGroup.Finish,
                        StockLength = firstInGroup.StockLength
                    };
                });

            WriteNonOptimizedCutsToCsvRows(job, exportItems, textWriter);
        }

        private void WriteNonOptimizedCutsToCsvRows(Job job, IEnumerable<CutListExportItem> exportItems, TextWriter textWriter)
        {
            // CsvHelper formats the numeric fields with the current culture, so decimal separators
            // follow the user's settings.
            using (var csvWriter = new CsvWriter(textWriter, System.Globalization.CultureInfo.CurrentCulture))
            {
                // The eight header names line up with the eight fields written for each record
                // below.
                textWriter.WriteLine("Quantity,CutLength,PartType,PartNumber,Elevation,JobName,FinishColor,Stock Length");
                foreach (var exportItem in exportItems)
                {
                    csvWriter.WriteField(exportItem.Quantity);
                    csvWriter.WriteField(exportItem.CutLengthNumber);
                    csvWriter.WriteField(exportItem.PartType);
                    csvWriter.WriteField(exportItem.PartNumber);
                    csvWriter.WriteField(exportItem.ElevationName);
                    // Job name and finish come from the job, so every row shows the job's
                    // DefaultFinish rather than an item's own Finish.
                    csvWriter.WriteField(job.Name);
                    csvWriter.WriteField(job.DefaultFinish);
                    csvWriter.WriteField(exportItem.StockLength);
                    csvWriter.NextRecord();
                }
            }
        }

        /// <summary>
        /// Each cut becomes its own row with quantity 1, in stock order and then cut order; 3
        /// stocks of 4 cuts give 12 rows. StockNumber ties each row back to its stock.
        /// </summary>
        protected override void WriteOptimizedCutListToStream(Job job, StockListItems optimizedStocks, TextWriter textWriter)
        {
            List<OptimizedStockExportItem> exportItems = new List<OptimizedStockExportItem>();
            foreach (var stock in optimizedStocks)
            {
                foreach (var cut in stock.Cuts)
                {
                    var exportItem = new OptimizedStockExportItem
                    {
                        Quantity = 1,
                        CutLength = cut.CutLengthNumber,
                        PartType = cut.PartType,
                        PartNumber = cut.PartNumber,
                        StockNumber = stock.Number,
                        ElevationName = cut.ElevationName,
                        ElevationCode = cut.ElevationCode,
                        Label = cut.Label,
                        StockLength = cut.StockLength
                    };
                    exportItems.Add(exportItem);
                }
            }

            WriteOptimizedCutsToCsvRows(job, textWriter, exportItems);
        }

        private static void WriteOptimizedCutsToCsvRows(Job job, TextWriter textWriter, List<OptimizedStockExportItem> exportItems)
        {
            using (var csvWriter = new CsvWriter(textWriter, System.Globalization.CultureInfo.CurrentCulture))
            {
                // Eleven header names, matching the eleven fields written for each record.
                textWriter.WriteLine("Quantity,CutLength,PartType,PartNumber,PartStockNum,Elevation,JobName,FinishColor,ElevationCode,Label,Stock Length");
                foreach (var exportItem in exportItems)
                {
                    csvWriter.WriteField(exportItem.Quantity);
                    csvWriter.WriteField(exportItem.CutLength);
                    csvWriter.WriteField(exportItem.PartType);
                    csvWriter.WriteField(exportItem.PartNumber);
                    csvWriter.WriteField(exportItem.StockNumber);
                    csvWriter.WriteField(exportItem.ElevationName);
                    csvWriter.WriteField(job.Name);
                    csvWriter.WriteField(job.DefaultFinish);
                    csvWriter.WriteField(exportItem.ElevationCode);
                    csvWriter.WriteField(exportItem.Label);
                    csvWriter.WriteField(exportItem.StockLength);
                    csvWriter.NextRecord();
                }
            }
        }
    }
}
