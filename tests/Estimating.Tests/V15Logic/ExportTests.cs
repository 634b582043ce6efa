/*
 * Builds the cut list and optimized stocks for a job with two units, then checks the files each
 * export writes. The constructor loads the job, compiles its cut list, and hands the compiled cuts
 * to the optimization service, which returns stocks. Every test reads job, cuts and stocks. The
 * saw stop exports write CSV files under root.Folder that Lines reads back. The G-code exporter
 * writes one program per part, finish and stock length. The final parts test turns stock and misc
 * part sums into report items and writes each supplier format while the culture is fixed to en-US.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.Services.Exports;
using FendeVio.Services.Exports.CutLists;
using FendeVio.Services.Processing;
using FendeVio.Services.Reports.FinalParts;
using Xunit;

namespace Estimating.Tests.V15Logic
{
    /// <summary>Saw stop files, G-code and the final parts files for the suppliers, from the job (two units).</summary>
    public class ExportTests : IDisposable
    {
        readonly V15Root root = new V15Root();
        /// <summary>
        /// The three fields are set once per test by the constructor and only read afterwards.
        /// </summary>
        readonly Job job;
        readonly CutListItems cuts;
        readonly StockListItems stocks;

        public ExportTests()
        {
            ExplorerOnPath.Install();
            job = root.LoadJob(root.AddJob(quantity: 2));
            var cutList = root.Get<ICutListGenerator>();
            cutList.Job = job;
            cutList.CompileCutList();
            cuts = cutList.CompiledCutList;
            var optimizer = root.Get<IOptimizationService>();
            optimizer.Job = job;
            // Optimization starts from an empty StockListItems and places the compiled cuts
            // against the job's parts. The optimized exports and the G-code read the result.
            stocks = optimizer.OptimizeAllCuts(new StockListItems(), cuts, job.Parts);
        }

        public void Dispose() => root.Dispose();

        /// <summary>
        /// Paths are relative to root.Folder, so "saw/tiger.csv" reads a file in the saw subfolder.
        /// </summary>
        string[] Lines(string file) => File.ReadAllLines(Path.Combine(root.Folder, file));

        [Fact]
        public void TigerStopFilesListTheCutsAndTheStocks()
        {
            var export = new TigerStopCsvExportService();
            export.ExportNonOptimizedCutListToFile(job, cuts, Path.Combine(root.Folder, "saw", "tiger.csv"));
            export.ExportOptimizedCutListToFile(job, stocks, Path.Combine(root.Folder, "saw", "tiger-optimized.csv"));

            var plain = Lines("saw/tiger.csv");
            Assert.Equal("Quantity,CutLength,PartType,PartNumber,Elevation,JobName,FinishColor", plain[0]);
            // hd1 and hd2 are one row: same elevation, part and length.
            Assert.Contains("4,48,Head,SF-1,Front,Main St. Storefront,Clear", plain);
            Assert.Equal(1 + 6, plain.Length);

            var optimized = Lines("saw/tiger-optimized.csv");
            Assert.Equal("Quantity,CutLength,PartType,PartNumber,PartStockNum,Elevation,JobName,FinishColor,ElevationCode,Label", optimized[0]);
            Assert.Contains("1,84,Vertical,SF-4,1,Front,Main St. Storefront,Clear,A,v1", optimized);
            // The optimized file has one row per cut piece, so its length is the header plus the
            // summed cut quantities.
            Assert.Equal(1 + cuts.Sum(c => c.Quantity), optimized.Length);
        }

        [Fact]
        public void RazorGaugeFilesAddTheStockLength()
        {
            var export = new RazorGaugeCsvExportService();
            export.ExportNonOptimizedCutListToFile(job, cuts, Path.Combine(root.Folder, "razor.csv"));
            export.ExportOptimizedCutListToFile(job, stocks, Path.Combine(root.Folder, "razor-optimized.csv"));

            // The columns are the same as in the plain saw file, with the stock length 288 added
            // at the end.
            Assert.Contains("4,48,Head,SF-1,Front,Main St. Storefront,Clear,288", Lines("razor.csv"));
            var optimized = Lines("razor-optimized.csv");
            Assert.EndsWith(",Stock Length", optimized[0]);
            Assert.Contains("1,84,Left Wjamb,SF-5,1,Front,Main St. Storefront,Clear,A,lj,288", optimized);
        }

        [Fact]
        public void SmartStopFileQuotesEachCutWithoutAHeader()
        {
            new SmartStopCsvExport().ExportNonOptimizedCutListToFile(job, cuts, Path.Combine(root.Folder, "smartstop.csv"));

            var lines = Lines("smartstop.csv");
            // There is no header and no grouping: one quoted line for each compiled cut item.
            Assert.Equal(cuts.Count, lines.Length);
            // Because each cut keeps its own line, the head row shows quantity 2 instead of the
            // grouped 4.
            Assert.Contains("\"Head\",\"Clear\",\"48\",\"2\",\"Main St. Storefront\",0,0,\"Front (1)\",\"SF-1\"", lines);
        }

        [Fact]
        public void MachineToolCampWritesAGCodeProgramPerPartAndLength()
        {
            var directory = Path.Combine(root.Folder, "gcode");
            // Each program file is named from part number, finish and stock length, as
            // "SF-1_Clear_288.txt" shows.
            root.Get<MachineToolCampExporter>().Export(stocks.ToList(), directory);

            var program = File.ReadAllText(Path.Combine(directory, "SF-1_Clear_288.txt"));
            Assert.StartsWith(MachineToolCampExporter.SAFETY_SEQ, program);
            Assert.Contains("G01 A288.0 F1000.; // Go to full stock length", program);
            // The stop moves down by each 48" cut plus the 1/8" kerf: 239.875, 191.75, 143.625, 95.5.
            Assert.Contains("G01 F1000. A239.875; // 48in cut. + sawBlade ", program);
            Assert.Contains("G01 F1000. A95.5; // 48in cut. + sawBlade ", program);
            Assert.DoesNotContain("A47.375", program);
            Assert.Equal(6, Directory.GetFiles(directory).Length);
        }

        [Fact]
        public void MachineToolCampExportedAgainIntoTheSameFolderHoldsOneProgramAFile()
        {
            var directory = Path.Combine(root.Folder, "gcode");
            var exporter = root.Get<MachineToolCampExporter>();
            exporter.Export(stocks.ToList(), directory);
            var first = File.ReadAllText(Path.Combine(directory, "SF-1_Clear_288.txt"));

            // A second export into the same directory must leave the file byte-for-byte equal to
            // the first one.
            exporter.Export(stocks.ToList(), directory);

            // The second export replaces the program, so the saw runs each cut once.
            Assert.Equal(first, File.ReadAllText(Path.Combine(directory, "SF-1_Clear_288.txt")));
        }

        [Fact]
        public void FinalPartsFilesHoldWhatEachSupplierReads()
        {
            var misc = root.Get<IMiscPartListGenerator>();
            misc.Job = job;
            misc.CompileMiscPartList();
            var finalParts = root.Get<IFinalPartsService>();
            // The sums total the final parts list made from the stocks and from both the generated
            // and the added misc parts.
            var sums = finalParts.GetFinalPartsItemSums(finalParts.CreateFinalPartsList(job, stocks, misc.GeneratedMiscParts, misc.AddedMiscParts), true);
            // The report items as the final parts form makes them from the sums.
            var items = new FinalPartsReportItems();
            var finishes = root.Get<FendeVio.Data.Services.MSAccess.IFinishService>().Find();
            // Each sum becomes a report item. Quantity and PackagesToOrder are rounded up, and a
            // package size of 0 counts as 1 so nothing is divided by zero. For the vinyl, 116 / 50
            // = 2.32, which rounds up to 3.
            foreach (MiscPart sum in sums)
            {
                items.Add(new FinalPartsReportItem
                {
                    PartNumber = sum.PartNumber, PartId = sum.PartId, Part = job.Parts[sum.PartId], StockLength = sum.StockLength,
                    Finish = finishes.First(f => f.Name == sum.FinishName), Quantity = (int)Math.Ceiling(sum.Quantity),
                    PackageQuantity = sum.PackageQuantity, UnitPrice = sum.UnitPrice,
                    PackagesToOrder = (int)Math.Ceiling(sum.Quantity / (sum.PackageQuantity > 0 ? sum.PackageQuantity : 1)),
                });
            }
            var export = new FinalPartsExportService();
            var previous = CultureInfo.CurrentCulture;
            // The culture is set to en-US so money and numbers are written as "$5.00" and "116" on
            // any machine. The finally block restores the previous culture.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            try
            {
                var generic = new StringWriter();
                export.ExportCsv(items, "Sample Metal Vendor", job.Name, generic);
                // The output is split on either line ending and empty lines are dropped.
                var genericLines = generic.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal("Part #,Description,Part Type,Quantity,Unit Price,Qty Per Package,Packages To Order,Package Price,Multiplier,Total,Finish", genericLines[0]);
                // Glazing vinyl: 116 ft in packages of 50 gives 3 packages of $250.
                Assert.Contains("MX-24,Glazing Vinyl,Misc,116,$5.00,50,3,$250.00,1,$750.00,Clear", genericLines);
                // The head part is ordered as a single 288 stock, the same stock the G-code
                // program fills with all four heads.
                Assert.Contains("SF-1,Head,Metal,1,$72.00,1,1,$72.00,1,$72.00,Clear", genericLines);

                var trulite = new StringWriter();
                export.ExportTruliteCsv(job, items, trulite);
                // The pipe-separated lines end with a separator, and each line is compared after
                // its trailing carriage return is trimmed.
                Assert.Contains("Main St. Storefront|Clear|116|MX-24|Glazing Vinyl|Misc|3|50|5|1|750|", trulite.ToString().Split('\n').Select(l => l.TrimEnd('\r')));

                var ykk = new StringWriter();
                export.ExportYkkCsv(job, items, ykk);
                // Dashes dropped, 288" written as 24 ft 00 in; no finish letter for a single-finish part.
                Assert.Contains("SF12400,1", ykk.ToString().Split('\n').Select(l => l.TrimEnd('\r')));

                var gts = new StringWriter();
                export.ExportGtsCsv(job, items, gts);
                // 150 is the 3 packages times 50 per package, not the 116 feet.
                Assert.Contains("Sample Metal Vendor|Main St. Storefront|Clear|MX-24|150|5|Misc|1|750|Glazing Vinyl|5", gts.ToString().Split('\n').Select(l => l.TrimEnd('\r')));
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }
    }
}
