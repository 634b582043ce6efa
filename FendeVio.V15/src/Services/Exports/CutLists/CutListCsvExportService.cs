using System;
using System.Diagnostics;
using System.IO;
using FendeVio.Entities;

namespace FendeVio.Services.Exports.CutLists
{
    using System.Linq;
    using CsvHelper;
    using FendeVio.Entities.Lists;

    /// <summary>
    /// Writes cut lists and optimized stock lists of a job to CSV files.
    /// </summary>
    public abstract class CutListCsvExportService
    {
        /// <summary>
        /// Writes a <see cref="CutListItem"/> list for a <see cref="Job"/> to a text stream and exports to a file for the Tiger Stop.
        /// </summary>
        /// <param name="job">The job being exported.</param>
        /// <param name="items">List of cuts being exported from the Job.</param>
        /// <param name="filePath">File to export to.</param>
        public virtual void ExportNonOptimizedCutListToFile(Job job, CutListItems items, string filePath)
        {
            // The target folder is created first so CreateText cannot fail on a missing path.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            // writes cut list to non-optimized csv file
            using var sw = File.CreateText(filePath);

            // writes cut list -- method supplied from sub-classes
            WriteNonOptimizedCutListToStream(job, items, sw);

            // Opens Explorer with the new file selected.
            Process.Start("explorer.exe", @"/select, """ + filePath + @"""");
        }

        /// <summary>
        /// Writes an optimized stock list for a <see cref="Job"/> to a file.
        /// </summary>
        /// <param name="job">The job whose cutlist was optimized.</param>
        /// <param name="optimizedStocks">The optimized stocks.</param>
        /// <param name="filePath">String path to write file to.</param>
        public virtual void ExportOptimizedCutListToFile(Job job, StockListItems optimizedStocks, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            // writes cut list to optimized csv file
            using var sw = File.CreateText(filePath);

            // writes cut list -- method supplied from sub-classes
            WriteOptimizedCutListToStream(job, optimizedStocks, sw);

            Process.Start("explorer.exe", @"/select, """ + filePath + @"""");
        }
            
        /// <summary>
        /// Writes the CSV data from the cutlist and job.
        /// </summary>
        /// <param name="job">Job the cut list belongs to.</param>
        /// <param name="items">The cut lsit to write to the stream.</param>
        /// <param name="textWriter">The stream to write the cuts to.</param>
        protected abstract void WriteNonOptimizedCutListToStream(Job job, CutListItems items, TextWriter textWriter);

        /// <summary>
        /// Writes the optimized cutlist as CSV data to a text stream.
        /// </summary>
        /// <param name="job">The job the cutlist will reference.</param>
        /// <param name="optimizedStocks">Stock list to write to text stream for CSV file.</param>
        /// <param name="textWriter">The stream to write the cuts to.</param>
        protected abstract void WriteOptimizedCutListToStream(Job job, StockListItems optimizedStocks, TextWriter textWriter);
    }

    internal class CutListExportItem
    {
        public int Quantity { get; internal set; }
        public double CutLengthNumber { get; internal set; }
        public string PartType { get; internal set; }
        public string PartNumber { get; internal set; }
        public string ElevationName { get; internal set; }
        public string JobName { get; internal set; }
        public string Finish { get; internal set; }
        public double StockLength { get; internal set; }
        public int ElevationSortNumber { get; internal set; }
    }

    internal class OptimizedStockExportItem
    {
        public int Quantity { get; internal set; }
        public double CutLength { get; internal set; }
        public string PartType { get; internal set; }
        public string PartNumber { get; internal set; }
        public int StockNumber { get; internal set; }
        public string ElevationName { get; internal set; }
        public string ElevationCode { get; internal set; }
        public string Label { get; internal set; }
        public double StockLength { get; internal set; }
        public int ElevationSortNumber { get; internal set; }
    }
}
