/*
 * Writes optimized cut lists as CSV through CsvHelper with invariant culture, one row per export
 * item, in eleven fixed columns. It reports no head-cleanup support, so IncludeHeadCleanup has no
 * effect, and a non-optimized export throws NotSupportedException.
 */
using CsvHelper;
using System.Globalization;
using FendeVio.Core.Processing;

namespace FendeVio.Core.Services.Exports
{
    public class GenericCutListCsvExportSerivce : CutListCsvExportServiceBase
    {
        public override bool SupportsBeginningCleanupCut => false;

        protected override void WriteNonOptimizedCutsToStream(TextWriter textWriter, FendeVio.Models.Job job, List<CutListItem> items)
        {
            throw new NotSupportedException("The generic cut list export does not support non-optimized cut lists.");
        }

        internal override void WriteOptimizedCutsToStream(StreamWriter stream, List<OptimizedStockCutExportItem> optimizedCuts)
        {
            // With leaveOpen false, disposing the CsvWriter also closes the stream.
            using (var writer = new CsvWriter(stream, CultureInfo.InvariantCulture, leaveOpen: false))
            {
                // The header goes straight to the stream, so its order must match the WriteField
                // calls below: PartStockNum holds StockNumber and FinishColor holds FinishName.
                stream.WriteLine("Quantity,CutLength,Component,PartNumber,PartStockNum,Elevation,JobName,FinishColor,ElevationCode,Label,StockLength");

                foreach (var item in optimizedCuts)
                {
                    writer.WriteField(item.Quantity);
                    // Invariant culture writes decimals with '.', e.g. 12.5.
                    writer.WriteField(item.CutLength);
                    writer.WriteField(item.Component);
                    writer.WriteField(item.PartNumber);
                    writer.WriteField(item.StockNumber);
                    writer.WriteField(item.ElevationName);
                    writer.WriteField(item.JobName);
                    writer.WriteField(item.FinishName);
                    writer.WriteField(item.ElevationCode);
                    writer.WriteField(item.Label);
                    writer.WriteField(item.StockLength);
                    writer.NextRecord();
                }
            }
        }
    }
}
