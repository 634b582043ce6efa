/*
 * Base for cut-list CSV exporters: it creates the folder and file and hands a writer to the
 * subclass's abstract write method. For optimized lists it first flattens stocks into export rows
 * in PrepareCutListItems. Stocks are grouped by part, finish and length, and each stock yields an
 * optional head-cleanup row, one row per piece, and an optional drop or tail row. Subclasses
 * decide whether head cleanup is supported, which gates that row whatever the options ask.
 */
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Core.Services.Exports
{
    public abstract class CutListCsvExportServiceBase
    {
        /// <summary>
        /// Head cleanup rows are emitted only when this and IncludeHeadCleanup are both true.
        /// </summary>
        public abstract bool SupportsBeginningCleanupCut { get; }

        public virtual void ExportNonOptimizedCutListToFile(Job job, List<CutListItem> items, string filePath)
        {
            // GetDirectoryName returns null for a null or root path, which is rejected here.
            string? dir = Path.GetDirectoryName(filePath);
            if (dir is null)
            {
                throw new Exception("File path invalid. Directory is null.");
            }

            // Creating the folder first lets File.CreateText work for new folders; an existing
            // file is overwritten.
            Directory.CreateDirectory(dir);

            // The writer is passed on to the override and disposed here once it returns or throws.
            using StreamWriter stream = File.CreateText(filePath);
            WriteNonOptimizedCutsToStream(stream, job, items);
        }

        public virtual void ExportOptimizedCutListToFile(
            Job job,
            List<StockListItem> optimizedStocks,
            string filePath,
            CutListExportOptions options,
            CutsInOrder cutLengthOrder)
        {
            using StreamWriter stream = OpenFileWriteStream(filePath);
            // The file is created before rows are built, so an exception here leaves it empty.
            var items = PrepareCutListItems(job, optimizedStocks, options, cutLengthOrder);
            WriteOptimizedCutsToStream(stream, items);
        }

        private static StreamWriter OpenFileWriteStream(string filePath)
        {
            string? dir = Path.GetDirectoryName(filePath);
            if (dir is null)
            {
                throw new Exception("File path invalid. Directory is null.");
            }

            Directory.CreateDirectory(dir);

            return File.CreateText(filePath);
        }

        protected abstract void WriteNonOptimizedCutsToStream(TextWriter textWriter, Job job, List<CutListItem> items);

        /// <summary>
        /// Being internal and abstract, this can only be overridden by classes in this assembly.
        /// </summary>
        internal abstract void WriteOptimizedCutsToStream(StreamWriter stream, List<OptimizedStockCutExportItem> optimizedStocks);

        internal virtual List<OptimizedStockCutExportItem> PrepareCutListItems(
            Job job,
            List<StockListItem> optimizedStocks,
            CutListExportOptions? options = null,
            CutsInOrder cutLengthOrder = CutsInOrder.LongestToShortest)
        {
            // With no options, drop rows are on and head and tail cleanup are off.
            options ??= new CutListExportOptions();

            bool includeHeadCleanup = false;
            if (options.IncludeHeadCleanup && SupportsBeginningCleanupCut)
            {
                includeHeadCleanup = true;
            }

            // ToDictionary throws on duplicate part numbers, and the indexer below throws for a
            // stock whose part is not in the job.
            var partsLookup = job.Parts.ToDictionary(p => p.PartNumber, p => p);
            var cutList = new List<OptimizedStockCutExportItem>();

            // Groups are ordered by part number and finish only; groups that differ only in length
            // keep the order in which they first appear.
            foreach (var group in optimizedStocks
                .GroupBy(s => new { s.PartNumber, s.FinishName, s.Length })
                .OrderBy(x => x.Key.PartNumber)
                .ThenBy(x => x.Key.FinishName))
            {
                foreach (var stock in group.OrderBy(x => x.StockNumber))
                {
                    var part = partsLookup[stock.PartNumber];

                    // This reorders the stock in place. Otherwise the pieces keep the order
                    // they were placed on the stock, and the piece loop below follows either.
                    if (cutLengthOrder == CutsInOrder.LongestToShortest)
                        stock.PutCutsInOrderLongestToShortest();

                    // The row length subtracts one blade width: HeadCleanup 1.0 with a 0.125 blade
                    // gives 0.875. Cleanup and drop rows leave JobName null.
                    if (includeHeadCleanup && stock.HeadCleanup > 0)
                    {
                        cutList.Add(new OptimizedStockCutExportItem("N/A", stock.PartNumber, stock.Description, "(Cleanup Minus Kerf)")
                        {
                            Quantity = 1,
                            CutLength = stock.HeadCleanup - job.SawBladeThickness,
                            StockNumber = stock.StockNumber,
                            ElevationName = null,
                            ElevationCode = "N/A",
                            StockLength = stock.Length,
                            FinishName = group.Key.FinishName
                        });

                    }

                    // Export each cut piece in the stock
                    foreach (var piece in stock.Pieces)
                    {
                        // Component is the piece's assembly type; Label prefers ShowLabel and
                        // falls back to Label; finish comes from the piece, not the group key.
                        var item = new OptimizedStockCutExportItem(piece.AssemblyType.ToString(), piece.PartNumber, stock.Description, piece.Label)
                        {
                            Quantity = 1,
                            CutLength = piece.Length,
                            StockNumber = stock.StockNumber,
                            ElevationName = piece.Elevation?.Name,
                            ElevationCode = piece.Elevation?.Code,
                            StockLength = stock.Length,
                            JobName = job.Name,
                            FinishName = piece.Finish?.Name,
                            Label = piece.ShowLabel ?? piece.Label,
                        };

                        cutList.Add(item);
                    }

                    if (options.IncludeDropCut)
                    {
                        // Add the tail/drop as a final cut if configured
                        if (stock.TailCleanup > 0 && options.IncludeTailCleanupInDropCut)
                        {
                            // With tail cleanup folded in, one row covers both: Drop 12 and tail
                            // 0.5 give 12.5. With no positive drop the row is labelled tail
                            // cleanup and its length is Drop + TailCleanup, equal to TailCleanup
                            // when Drop is 0.
                            if (stock.Drop > 0)
                            { 
                                cutList.Add(new OptimizedStockCutExportItem("N/A", stock.PartNumber, stock.Description, "(Drop + Tail)")
                                {
                                    Quantity = 1,
                                    CutLength = stock.Drop + stock.TailCleanup,
                                    StockNumber = stock.StockNumber,
                                    ElevationName = null,
                                    ElevationCode = "N/A",
                                    StockLength = stock.Length,
                                    FinishName = group.Key.FinishName
                                });
                            }
                            else
                            {
                                cutList.Add(new OptimizedStockCutExportItem("N/A", stock.PartNumber, stock.Description, "(Tail Cleanup)")
                                {
                                    Quantity = 1,
                                    CutLength = stock.Drop + stock.TailCleanup,
                                    StockNumber = stock.StockNumber,
                                    ElevationName = null,
                                    ElevationCode = "N/A",
                                    StockLength = stock.Length,
                                    FinishName = group.Key.FinishName
                                });
                            }
                        }
                        else if (stock.Drop > 0)
                        {
                            // Without the tail option, or with no tail cleanup, only a positive
                            // drop makes a row and tail cleanup is not exported.
                            cutList.Add(new OptimizedStockCutExportItem("N/A", stock.PartNumber, stock.Description, "(Drop)")
                            {
                                Quantity = 1,
                                CutLength = stock.Drop, 
                                StockNumber = stock.StockNumber,
                                ElevationName = null,
                                ElevationCode = "N/A",
                                StockLength = stock.Length,
                                FinishName = group.Key.FinishName
                            });
                        }
                    }
                }
            }
            // Rows run group by group and stock by stock: head cleanup, pieces, then drop.
            return cutList;
        }
    }

    public class CutListExportOptions
    {
        public double? SawBladeAllowance { get; set; }
        public bool IncludeTailCleanupInDropCut { get; set; }
        public bool IncludeHeadCleanup { get; set;}
        /// <summary>
        /// Drop rows are on unless turned off.
        /// </summary>
        public bool IncludeDropCut { get; set; } = true;
    }
}
