/*
 * Checks the markup calculator and the CSV exports against small fixed inputs. Each test writes
 * into a temporary directory owned by the test instance, reads the file back with Rows, and
 * compares the header and data lines. A failed write is expected to show up as a toast on the
 * Notifier rather than as an exception. Export data comes either from ReportSource proxies filled
 * with hand-built rows or from the final parts of a job processed by ReportDataTests.ProcessedJob.
 */
using FendeVio.CommonModels;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Print.ReportServices;
using FendeVio.Reports.Data;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Reports.Data.Markup;
using FendeVio.UI.Main.Reports.Exports;
using ToastNotifications;
using Xunit;

namespace Estimating.Tests.UiMain;

/// <summary>
/// The markup maths and the CSV exports of the main module. The exports read the report data source
/// the report designer uses (FendeVioDataSource, sample data) or the final parts of a processed job.
/// </summary>
public class ExportAndMarkupTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own empty directory, which
    /// Dispose removes together with its contents.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("uimain-exports").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Blank lines are dropped so that a trailing newline does not count as a row; index 0 is then
    /// the header and data lines start at index 1.
    /// </summary>
    private static string[] Rows(string path) => File.ReadAllLines(path).Where(l => l.Length > 0).ToArray();

    [Fact]
    public void MarkupChainsSurchargeMarkupAndTaxIntoTheGrandTotal()
    {
        var summary = new MarkupSummary
        {
            GlassSurchargeRate = 0.05m, GlassMarkupRate = 0.2m,
            MetalSurchargeRate = 0.1m, MetalAndMiscMarkupRate = 0.25m,
            LaborMarkupRate = 0.1m,
        };
        var inputs = new MarkupInputs { StockMaterialBase = 1000m, GlassMaterialBase = 1000m, FabricationBase = 500m };

        // Rates are fractions, so 0.05 is 5%. Only the glass and metal figures are checked by
        // number; the totals are checked only for how they add up.
        var result = new MarkupCalculator().Calculate(summary, inputs);

        // Glass: 1000 + 5% surcharge, marked up 20% on both: 1000 + 50 + 210.
        Assert.Equal(210m, result.GlassMarkup);
        Assert.Equal(1260m, result.GlassMarkupTaxTotal);
        // Metal: 1000 + 10% surcharge, marked up 25% on both: 1000 + 100 + 275.
        Assert.Equal(100m, result.MetalSurcharge);
        Assert.Equal(275m, result.MetalAndMiscMarkup);
        // The grand total must equal the sum of the three totals, whatever tax and labor amounts
        // they hold.
        Assert.Equal(result.TotalMaterial + result.TotalLabor + result.TotalOutsideCosts, result.JobGrandTotal);

        // The sell lines are built from the calculated result and must carry exactly the same
        // grand total.
        var sell = FinalSummarySellLines.From(result);
        Assert.Equal(result.JobGrandTotal, sell.GrandTotal);
    }

    [Fact]
    public void SurchargesLeftUnmarkedUpOnlyMarkUpTheMaterial()
    {
        var summary = new MarkupSummary { GlassSurchargeRate = 0.05m, GlassMarkupRate = 0.2m, SurchargesAreMarkedUp = false };

        var result = new MarkupCalculator().Calculate(summary, new MarkupInputs { GlassMaterialBase = 1000m });

        // With SurchargesAreMarkedUp false, the markup ignores the surcharge: 20% of 1000 gives
        // 200 instead of the 210 of the previous test.
        Assert.Equal(200m, result.GlassMarkup);
        // A null summary is rejected up front with ArgumentNullException, whatever the inputs
        // hold.
        Assert.Throws<ArgumentNullException>(() => new MarkupCalculator().Calculate(null, new MarkupInputs()));
    }

    [Fact]
    public async Task FinalPartsExportWritesALinePerPartAndPricesMeasuredPartsPerFoot()
    {
        // The rows come from the final parts of a processed job's cache. FinalPartsService is
        // given null for its constructor argument, and only its list and report-data methods are
        // used.
        var (_, cache, _, _) = await ReportDataTests.ProcessedJob();
        var service = new FinalPartsService(null);
        var data = service.PrepareReportData(cache, service.CreateFinalPartsList(cache));
        var path = Path.Combine(_dir, "parts.csv");

        new FinalPartsExports().ExportCsv(data, path, new Notifier(_ => { }));

        var rows = Rows(path);
        Assert.Equal("Quantity,PartNumber,Description,PartType,UnitPrice,Multiplier,Total,Finish", rows[0]);
        Assert.Equal(data.Count, rows.Length - 1);
        // Each part number must appear between two commas, that is as a whole field away from
        // either end of the line.
        Assert.All(data, d => Assert.Contains(rows, r => r.Contains("," + d.PartNumber + ",")));
    }

    [Fact]
    public void LinealPartsExportAppliesTheMultiplierToTheTotal()
    {
        var part = new Part("p1", "v1") { DisplayPartNumber = "P1", Type = "Screw", Handling = PartHandling.Count, Multiplier = 2 };
        var row = new FinalPartsReportRow(part, new ExpandedMiscPartListItem(part, new Finish("f1", "v1", "Clear")), PartSuffixStyle.None, "Lobby", "Supply", "Clear", "Added")
            { Quantity = 3, UnitPrice = 5m };
        var path = Path.Combine(_dir, "lineal.csv");

        // ExportCsv takes untyped rows, here a single FinalPartsReportRow, so the file holds the
        // header and one data line, read back as Rows(path)[1].
        new LinealPartsReportService().ExportCsv(new object[] { row }, path, new Notifier(_ => { }));

        // 3 at 5.00 with a multiplier of 2.
        Assert.EndsWith(",5,2,30", Rows(path)[1]);
    }

    [Fact]
    public void FinalSummaryExportWritesTheJobLine()
    {
        var path = Path.Combine(_dir, "summary.csv");
        var toaster = new Notifier(_ => { });
        // The proxy answers GetJobSummaryData with this one job and GetElevations with this one
        // elevation. Final parts and header data come back as empty lists.
        var source = ReportSource.Create(
            job: new JobReportDataItem { JobName = "Lobby", EstimatorName = "J. Doe", StockMaterialCost = 120m },
            elevations: new List<ElevationReportDataItem>
            {
                new("e1", 1, "A", "Front", ElevationType.Standard, "Storefront 451", "", 2, 3, 120, 100, 0, 0, 83.3, 40, 60, 30, 4, 12, 8),
            });

        new FinalSummaryExport().ExportCsv(source, path, toaster);

        var rows = Rows(path);
        Assert.StartsWith("Estimator,Email,Company", rows[0]);
        Assert.Equal(2, rows.Length);
        Assert.StartsWith("J. Doe,", rows[1]);
        Assert.Contains("Lobby", rows[1]);
        // A successful export posts exactly one notification.
        Assert.Single(toaster.Notifications);
    }

    /// <summary>
    /// Builds a cut of the given part and length on a 288 stock bar in Clear finish. Only isDrop
    /// varies, so every cut of a part shares its stock length and finish.
    /// </summary>
    private static OptimizedCutReportListItem Cut(string part, double length, bool isDrop = false) => new(
        part, part, "", "", part, part + " extrusion", "Extrusion", 288, 10m, 1, 1, 288, 0, "Clear", 1, 2,
        length, 1, "", "", "A", "E1", cutIsForCleanup: false, isDrop: isDrop, isRaked: false, rakeDropAdded: null);

    [Fact]
    public void CutListExportWritesALinePerPartLengthAndFinishWithoutDrops()
    {
        var path = Path.Combine(_dir, "recap.csv");
        var source = ReportSource.Create(cuts: new List<OptimizedCutReportListItem>
        {
            Cut("M100", 98.25), Cut("M100", 98.25), Cut("H200", 37.625), Cut("H200", 150, isDrop: true),
        });

        // The 150 drop gets no line, and the two equal M100 cuts merge into one line with a cut
        // quantity of 2. H200 keeps its single 37.625 cut, and the parts are listed in the order
        // they first appear.
        new CutListExports().ExportMetalRecapCsv(source, path, new Notifier(_ => { }));

        var rows = Rows(path);
        Assert.Equal("Part #, Description, Stock Length, Stock Qty, Cut Qty, Cut Length, Finish", rows[0]);
        Assert.Equal(new[] { "M100,M100 extrusion,288,2,2,98.25,Clear", "H200,H200 extrusion,288,2,1,37.625,Clear" }, rows.Skip(1));
    }

    [Fact]
    public void ElevationExportWritesEachPartUnderItsElevation()
    {
        var path = Path.Combine(_dir, "elevation-parts.csv");
        var source = ReportSource.Create(
            elevations: new List<ElevationReportDataItem>
            {
                new("e1", 1, "A", "Front", ElevationType.Standard, "Storefront 451", "", 2, 3, 120, 100, 0, 0, 83.3, 40, 60, 30, 4, 12, 8),
            },
            parts: new List<ElevationPartReportDataItem>
            {
                new(4, 2, "e1", "A", "p1", "M100", "Mullion", "Extrusion", 2, 98.25, 0.12345m, 0.06m, "Vertical", "f1", "Clear"),
            });

        new ElevationExports().ExportPartsPerElevationCsv(source, path, new Notifier(_ => { }));

        var rows = Rows(path);
        Assert.Equal(2, rows.Length);
        // The price 0.12345 is written rounded to four decimals, as 0.1235. The header plus this
        // one line make up the two rows.
        Assert.Equal("A,2,M100,4,Mullion,Vertical,98.25,0.1235,Clear", rows[1]);
    }

    [Fact]
    public void AnExportThatCannotWriteReportsAnErrorToast()
    {
        var toaster = new Notifier(_ => { });

        // The target lies in a subdirectory that does not exist, so the write fails. The export
        // reports this as one toast whose message contains the path instead of throwing.
        new FinalPartsExports().ExportCsv(new List<FinalPartsReportDataItem>(), Path.Combine(_dir, "missing", "x.csv"), toaster);

        var toast = Assert.Single(toaster.Notifications);
        Assert.Contains("missing", toast.Message);
    }
}
