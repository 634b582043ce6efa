using System.Collections.Generic;
using System.IO;
using FendeVio.Models;
using FendeVio.Core.Processing;

namespace FendeVio.Core.Services.Exports
{
    /// <summary>
    /// Creates the target file and its folder, leaving the column layout to subclasses.
    /// </summary>
    public abstract class CutListCsvExportService
    {

        protected abstract void WriteNonOptimizedCutsToStream(Job job, List<CutListItem> items, TextWriter textWriter);

        protected abstract void WriteOptimizedCutListToStream(Job job, List<StockListItem> optimizedStocks, TextWriter textWriter);

        public virtual void ExportNonOptimizedCutListToFile(Job job, List<CutListItem> items, string filePath)
        {
            // Creates any missing folders, and File.CreateText overwrites an existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // The writer is handed to the subclass and disposed here once it returns or throws.
            using var sw = File.CreateText(filePath);
            WriteNonOptimizedCutsToStream(job, items, sw);
        }   

        public virtual void ExportOptimizedCutListToFile(Job job, List<StockListItem> optimizedStocks, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using var sw = File.CreateText(filePath);
            WriteOptimizedCutListToStream(job, optimizedStocks, sw);

        }

        /// <summary>
        /// The export as the main module calls it: the cuts on each stock are put longest first when
        /// that order is asked for. This layout writes every cut piece, so the options about drop
        /// and clean-up rows do not change it.
        /// </summary>
        public virtual void ExportOptimizedCutListToFile(Job job, List<StockListItem> optimizedStocks, string filePath,
            CutListExportOptions options, CutsInOrder cutLengthOrder)
        {
            if (cutLengthOrder == CutsInOrder.LongestToShortest)
            {
                foreach (var stock in optimizedStocks)
                    stock.PutCutsInOrderLongestToShortest();
            }
            ExportOptimizedCutListToFile(job, optimizedStocks, filePath);
        }


    }
}
