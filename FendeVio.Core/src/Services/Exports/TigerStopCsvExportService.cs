/*
 * Turns a job's cut list into CSV text in two forms: a non-optimized list that merges matching cut
 * items into one row with a summed quantity, and an optimized list with one row per cut placed on
 * a stock piece. Each of the two overridden methods first builds small export items, looking each
 * part up by part number, and then passes them to a private writer. That writer emits a fixed
 * header line followed by one CsvHelper record per item, so the header text and the order of the
 * WriteField calls must be kept in step by hand.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.IO;
using System.IO.Compression;
using FendeVio.Models;
using FendeVio.Core.Processing;

namespace FendeVio.Core.Services.Exports
{
    public class TigerStopCsvExportService : CutListCsvExportService
    {
        /// <summary>
        /// Deleted items are dropped, and items that share elevation, part number and length become
        /// one export item whose quantity is the sum of the group. For example, two items of one
        /// part on one elevation at length 1200, with quantities 3 and 2, become a single row with
        /// quantity 5.
        /// </summary>
        protected override void WriteNonOptimizedCutsToStream(Job job, List<CutListItem> items, TextWriter textWriter)
        {
            // Get mapping of parts for convenience
            var partsByPartNumber = job.Parts.ToDictionary(p => p.PartNumber);

            // Build list of CutListExportItem
            var exportItems = items
                .Where(item => item.State != CutListItemState.Deleted)
                .GroupBy(item => new { item.ElevationId, item.PartNumber, item.Length })
                .Select(g =>
                {
                    // Assembly type and elevation name are not part of the grouping key, so they
                    // are taken from the group's first item.
                    var first = g.First();

                    // Get the part corresponding to the key
                    var part = partsByPartNumber[first.PartNumber];

                    return new CutListExportItem(job.Name, first.Elevation.Name, first.PartNumber, first.AssemblyType.ToString(), part.Description)
                    {
                        Quantity = g.Sum(i => i.Quantity),
                        Length = first.Length,
                    };
                });

            // Write to stream
            WriteNonOptimizedCutsToCsvRows(job, exportItems, textWriter);
        }

        private void WriteNonOptimizedCutsToCsvRows(Job job, IEnumerable<CutListExportItem> exportItems, TextWriter textWriter)
        {

            // The third argument is CsvHelper's leaveOpen flag, so disposing the CsvWriter also
            // disposes the caller's textWriter.
            using (var csvWriter = new CsvWriter(textWriter, CultureInfo.InvariantCulture, false))
            {
                // The header is written as a raw line before any record, and its column order must
                // match the eight WriteField calls below.
                textWriter.WriteLine("Quantity,CutLength,Component,PartNumber,Elevation,JobName,FinishColor,Description");
                // The LINQ query above is deferred, so grouping and part lookups actually run
                // here, and a missing part throws at this point. OrderBy is stable, so rows for
                // the same part number keep their grouping order.
                foreach (var item in exportItems.OrderBy(x => x.PartNumber))
                {
                    csvWriter.WriteField(item.Quantity);
                    csvWriter.WriteField(item.Length);
                    csvWriter.WriteField(item.Component);
                    csvWriter.WriteField(item.PartNumber);
                    csvWriter.WriteField(item.ElevationName);
                    csvWriter.WriteField(job.Name);
                    // The finish comes from job.Finish.Name here, while the optimized writer reads
                    // job.FinishName.
                    csvWriter.WriteField(job.Finish.Name);
                    csvWriter.WriteField(item.Description);
                    csvWriter.NextRecord();
                }
            }
        }

        protected override void WriteOptimizedCutListToStream(Job job, List<StockListItem> optimizedStocks, TextWriter textWriter)
        {
            // Get mapping of parts for convenience
            var partsByPartNumber = job.Parts.ToDictionary(p => p.PartNumber);

            // Build list of OptimizedStockExportItem
            var exportItems = new List<OptimizedStockExportItem>();
            // Stocks are grouped by part number and stock length, and the groups are ordered by
            // part number, so stocks of the same part and length end up adjacent in the output.
            var orderedOptimizedStocks = optimizedStocks.GroupBy(s => new { s.PartNumber, s.Length }).OrderBy(x => x.Key.PartNumber);
            foreach (var group in orderedOptimizedStocks)
            {
                foreach (var stock in group)
                {
                    // Get the part corresponding to the key
                    var part = partsByPartNumber[stock.PartNumber];

                    // Create export items
                    foreach (var cut in stock.Cuts)
                    {
                        // Only cuts with an ElevationId produce rows, and each produces one row
                        // with quantity 1, so a stock holding three such cuts yields three rows.
                        if (cut.ElevationId != null)
                        {
                            var exportItem = new OptimizedStockExportItem(cut.AssemblyType.ToString(), cut.PartNumber, cut.Label)
                            {
                                Quantity = 1,
                                CutLength = cut.Length,
                                Component = cut.AssemblyType.ToString(),
                                PartNumber = cut.PartNumber,
                                StockNumber = stock.StockNumber,
                                ElevationName = cut.Elevation?.Name,
                                ElevationCode = cut.Elevation?.Code,
                                StockLength = stock.Length,
                                Label = cut.Label,
                            };
                            exportItems.Add(exportItem);
                        }
                    }
                }
            }

            // Write to stream
            WriteOptimizedCutsToCsvRows(job, textWriter, exportItems);
        }

        /// <summary>
        /// Rows are written in the order they were built, with no further sorting.
        /// </summary>
        private static void WriteOptimizedCutsToCsvRows(Job job, TextWriter textWriter, List<OptimizedStockExportItem> exportItems)
        {

            using (var csvWriter = new CsvWriter(textWriter, CultureInfo.InvariantCulture, false))
            {
                textWriter.WriteLine("Quantity,CutLength,Component,PartNumber,PartStockNum,Elevation,JobName,FinishColor,ElevationCode,Label");
                foreach (var item in exportItems)
                {
                    csvWriter.WriteField(item.Quantity);
                    csvWriter.WriteField(item.CutLength);
                    csvWriter.WriteField(item.Component);
                    csvWriter.WriteField(item.PartNumber);
                    csvWriter.WriteField(item.StockNumber);
                    csvWriter.WriteField(item.ElevationName);
                    csvWriter.WriteField(job.Name);
                    csvWriter.WriteField(job.FinishName);
                    csvWriter.WriteField(item.ElevationCode);
                    csvWriter.WriteField(item.Label);
                    csvWriter.NextRecord();
                }
            }
        }
    }

    /// <summary>
    /// Holds one merged non-optimized row. Its setters are internal, so only code in this assembly
    /// fills it in.
    /// </summary>
    class CutListExportItem
    {
        public CutListExportItem(string jobName, string elevationName, string partNumber, string component, string description)
        {
            JobName = jobName;
            ElevationName = elevationName;
            PartNumber = partNumber;
            Component = component;
            Description = description;
        }

        public string JobName { get; internal set; }
        public string ElevationName { get; internal set; }
        public string PartNumber { get; internal set; }
        public string Component { get; internal set; }
        public double Length { get; internal set; }
        public int Quantity { get; internal set; }
        public string Description { get; internal set; }
    }

    /// <summary>
    /// Holds a single cut from one stock piece in the optimized export.
    /// </summary>
    class OptimizedStockExportItem
    {
        public OptimizedStockExportItem(string component, string partNumber, string label)
        {
            Component = component;
            PartNumber = partNumber;
            Label = label;
        }

        public int Quantity { get; internal set; }
        public double CutLength { get; internal set; }
        public string Component { get; internal set; }
        public string PartNumber { get; internal set; }
        public int StockNumber { get; internal set; }
        public string ElevationName { get; internal set; }
        public string ElevationCode { get; internal set; }
        public double StockLength { get; internal set; }
        public string Label { get; internal set; }
    }
}
