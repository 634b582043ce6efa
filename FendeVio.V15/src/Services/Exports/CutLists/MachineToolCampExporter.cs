/*
 * Turns optimized stock lists into G-code text programs, one file per group of stocks that share
 * part number, finish and length. Export groups the stocks and hands each group to
 * CreateGCodeProgramForStocks. That method writes one safety header, then for each stock a load
 * move, an optional start cleanup cut, every cut and an optional end cleanup cut. A per-stock
 * StockState carries the stop position along the A axis: it starts at the full stock length and
 * shrinks as each cut is emitted, so the helpers must run in that order.
 */
namespace FendeVio.Services.Exports.CutLists
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.IO;
    using FendeVio.Entities;
    using FendeVio.Entities.Lists;

    /// <summary>
    /// Exports a <see cref="StockListItem"/> to files that Machine Tool Camp's GText program can use.
    /// </summary>
    [ComVisible(true)]
    [Guid("B5784E5D-0018-4B58-A597-044785528635")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MachineToolCampExporter
    {
        private readonly IFileService fileService;

        /// <summary>
        /// Mutable cursor for one stock, passed to each Add helper in turn; a new one is made per
        /// stock, so CurrentCutIndex restarts at zero for each stock.
        /// </summary>
        private class StockState
        {
            public StockListItem Stock { get; set; }
            public double StopPosition { get; set; }
            public int CurrentCutIndex { get; set; }
        }

        #region Sequences

        /// <summary>
        /// Flushes system of current actions.  Should always run at the start of a gtext file.
        /// </summary>
        public const string SAFETY_SEQ = "\r\nG70 G17 G40 G49 G90; //SAFETY BLOCK (XY PLANE, TOOL DIA. COMP. OFF, TOOL LENGTH COMP. OFF, ABSOLUTE COORDINATE SYSTEM)  \r\nM05 M608;//SPINDLES OFF\r\nG0 G53 Z0.;//SAFE Z\r\n\r\n";

        /// <summary>
        /// Moves the miter to the initial position, used after already creating a stock.
        /// </summary>
        public const string LOAD_MATERIAL_SEQ_FORMAT = "\r\nG01 A{0:0.0##########} F1000.; // Go to full stock length\r\nM00; // Wait for stock to be loaded\r\n\r\n";

        #endregion

        public MachineToolCampExporter(IFileService fileService)
        {
            this.fileService = fileService;
        }

        /// <summary>
        /// Forwards to Export; this is the member left visible to COM, since Export and
        /// CreateGCodeProgramForStocks are marked ComVisible(false).
        /// </summary>
        public void Export_VB6(StockListItems stockListItems, string directory)
        {
            Export(stockListItems, directory);
        }

        [ComVisible(false)]
        public void Export(List<StockListItem> stockListItems, string directory)
        {
            Directory.CreateDirectory(directory);

            var groupings = stockListItems.GroupBy(cli => new { cli.PartNumber, cli.FinishName, cli.Length });

            foreach (var stockGrouping in groupings)
            {
                // Example: part 1234, finish Clear and length 240 give 1234_Clear_240.txt inside
                // the given directory.
                var fileName = Path.Combine(directory, string.Format("{0}_{1}_{2}.txt", stockGrouping.Key.PartNumber, stockGrouping.Key.FinishName, stockGrouping.Key.Length));
                var gcodeProgram = CreateGCodeProgramForStocks(stockGrouping);
                // Any earlier file is removed first so each file holds exactly one program.
                File.Delete(fileName);
                fileService.AppendAllText(fileName, gcodeProgram);
            }

            Process.Start("explorer.exe", "\"" + directory + "\"");
        }

        [ComVisible(false)]
        public string CreateGCodeProgramForStocks(IEnumerable<StockListItem> stockGrouping)
        {
            var builder = new StringBuilder();

            AddSafetyHeader(builder);

            foreach (var stock in stockGrouping)
            {
                var stockState = new StockState
                {
                    Stock = stock,
                    StopPosition = stock.Length,
                };

                AddLoadingMaterialSequence(builder, stockState);

                if (stockState.Stock.CleanupFromStart > 0.0)
                {
                    AddInitialCleanupCut(builder, stockState);
                }

                AddCutsForStock(builder, stockState);

                if (stockState.Stock.CleanupFromEnd > 0.0)
                {
                    AddEndCleanupCut(builder, stockState);
                }
            }

            return builder.ToString();
        }

        private void AddSafetyHeader(StringBuilder sb)
        {
            sb.Append(SAFETY_SEQ); // safety header
        }

        private void AddLoadingMaterialSequence(StringBuilder sb, StockState stockState)
        {
            // With this format a stock length of 240 writes A240.0, and InvariantCulture keeps the
            // decimal separator a period.
            sb.AppendFormat(CultureInfo.InvariantCulture, LOAD_MATERIAL_SEQ_FORMAT, stockState.StopPosition);
        }

        private void AddInitialCleanupCut(StringBuilder sb, StockState stockState)
        {
            // The stop moves back by the cleanup length less half a kerf; e.g. length 240, cleanup
            // 1 and kerf 0.125 give 240 - 0.9375 = 239.0625.
            stockState.StopPosition -= (stockState.Stock.CleanupFromStart - (stockState.Stock.SawBladeKerf / 2.0));
            sb.AppendLine("G01 F1000. A" + stockState.StopPosition.ToString("0.0##########", CultureInfo.InvariantCulture) + "   //Cleanup cut of " + stockState.Stock.CleanupFromStart + "in.");
            sb.AppendLine("M98 P2000 // Clamp, cut, wait for any safety stuff");
            sb.AppendLine();
        }

        private void AddCutsForStock(StringBuilder sb, StockState stockState)
        {
            // The loop counter only bounds the number of passes; which cut is read is decided by
            // CurrentCutIndex, which advances in step with it.
            for (var i = 0; i < stockState.Stock.Cuts.Count; i++)
            {
                AddCutSequence(sb, stockState);

                stockState.CurrentCutIndex++;
            }
        }

        private void AddCutSequence(StringBuilder sb, StockState stockState)
        {
            var cutLength = stockState.Stock.Cuts[stockState.CurrentCutIndex].CutLengthNumber;
            // Each cut removes its length plus a full kerf; continuing the example, a 50 cut moves
            // the stop from 239.0625 to 188.9375.
            stockState.StopPosition -= (cutLength + stockState.Stock.SawBladeKerf);

            sb.AppendLine("G01 F1000. A" + stockState.StopPosition.ToString("0.0##########", CultureInfo.InvariantCulture) + "; // " + cutLength + "in cut. + sawBlade ");
            // When the stop lands below 18, a second move to A18 follows the first one, before the
            // cut sequence runs.
            if (stockState.StopPosition < 18.0)
            {
                sb.AppendLine("G01 F1000. A18.;");
            }
            sb.AppendLine("M98 P2000; // Clamp, run saw, make cut, wait for any safety stuff");
            sb.AppendLine();
        }

        private void AddEndCleanupCut(StringBuilder sb, StockState stockState)
        {
            // Exact double equality: the end cleanup is skipped only when the last cut left the
            // stop exactly at CleanupFromEnd minus one kerf.
            if (stockState.StopPosition == stockState.Stock.CleanupFromEnd - stockState.Stock.SawBladeKerf)
            {
                return;
            }

            // The stop is set outright rather than reduced; e.g. cleanup 2 and kerf 0.125 put it
            // at 1.875.
            stockState.StopPosition = stockState.Stock.CleanupFromEnd - stockState.Stock.SawBladeKerf;
            sb.AppendLine("G01 F1000. A" + stockState.StopPosition.ToString("0.0##########", CultureInfo.InvariantCulture));
            sb.AppendLine("M98 P2000 // Clamp, cut, wait for any safety stuff");
            sb.AppendLine();
        }
    }
}
