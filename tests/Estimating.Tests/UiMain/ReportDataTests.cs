/*
 * Checks the main module's report data services against one job processed end to end. ProcessedJob
 * builds the core test job with every part priced in the job's own finish and runs it through
 * JobProcessingScheduler. It returns the job, its cache, the ids of the elevations the scheduler
 * reported finished and how many job passes it committed. Most tests start from it and compare
 * report figures with the cache's stock list and cut list. The remaining tests feed single parts,
 * window items or labor figures straight to a service or helper and check its arithmetic.
 */
using Estimating.Tests.Core;
using FendeVio.Core;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Modules.Reports.Data.FinalSummary;
using FendeVio.Modules.Reports.Data.PartsPerElevation;
using FendeVio.Processing;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Reports.Data.OperableWindow;
using FendeVio.Modules.Main.UI.Labor;
using Xunit;

namespace Estimating.Tests.UiMain;

/// <summary>
/// The report data of the main module, from a job processed by FendeVio.Core through the module's
/// own processing scheduler (the path AppService drives).
/// </summary>
public class ReportDataTests
{
    /// <summary>
    /// Price of one package; with one unit per package and a multiplier of 1, every optimized stock
    /// length costs exactly this much, which the totals below rely on.
    /// </summary>
    internal const decimal PackagePrice = 10m;

    /// <summary>CoreJobBuilder's job (no door), every part priced at 10 per 288" length in its finish, processed.</summary>
    internal static async Task<(Job Job, JobDataCache Cache, List<string> Finished, int Committed)> ProcessedJob()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        // The job's finish is added to its finish list so the parts' prices, keyed by that
        // finish's id, can be matched.
        job.Finishes.Add(job.Finish);
        job.LaborConfiguration = new LaborSettings();
        job.Vendor = new Vendor("v1", "Storefront Supply");
        foreach (var part in job.Parts)
        {
            part.Prices = new List<PartFinish> { new PartFinish(job.Finish.Id) { Price = PackagePrice } };
            part.UnitsPerPackage = 1;
            part.Type = "Extrusion";
            part.Multiplier = 1;
        }

        var (engine, _, _) = CoreJobBuilder.Engine();
        var cache = new JobDataCache(job);
        var scheduler = new JobProcessingScheduler(new JobProcessingPipeline(engine));
        var finished = new List<string>();
        var committed = 0;
        // Awaiting the enqueue makes the callbacks' records complete before they are returned;
        // OnElevationFinished records each elevation id and OnJobPassCommitted counts commits.
        await scheduler.EnqueueAsync(new JobProcessingSchedulerRequest(job, cache, cache.Elevations.Values.ToList())
        {
            OnElevationFinished = (metadata, cuts, glass) => finished.Add(metadata.ElevationId),
            OnJobPassCommitted = () => committed++,
        });
        return (job, cache, finished, committed);
    }

    [Fact]
    public async Task SchedulerRunsEveryStageAndReportsEachElevation()
    {
        var (_, cache, finished, committed) = await ProcessedJob();
        var elevation = cache.Elevations["e1"];

        // The job has one elevation, so the scheduler must report e1 exactly once and commit a
        // single pass.
        Assert.Equal(new[] { "e1" }, finished);
        Assert.Equal(1, committed);
        Assert.NotNull(elevation.Metadata);
        Assert.NotEmpty(elevation.CutList);
        Assert.NotNull(cache.StockList);
        // Every cut of the frame sits on an optimized stock length.
        Assert.Equal(elevation.CutList.Sum(c => c.Quantity), cache.StockList.Sum(s => s.Cuts.Count));
    }

    [Fact]
    public async Task FinalPartsListCountsTheStockLengthsOfEachPart()
    {
        var (job, cache, _, _) = await ProcessedJob();
        var service = new FinalPartsService(null);

        var parts = service.CreateFinalPartsList(cache).ToList();

        // One report line per part number, whose stock quantity is the number of stock lengths for
        // that part, all in the job's finish.
        foreach (var group in cache.StockList.GroupBy(s => s.PartNumber))
        {
            var line = Assert.Single(parts, p => p.PartNumber == group.Key);
            Assert.Equal(group.Count(), line.StockQuantity);
            Assert.Equal(job.Finish.Id, line.Finish.Id);
        }
        // Optimized parts are counted as stock: the metal total is one package price per stock.
        var (stock, entrances, misc) = service.GetMaterialTotals(parts, useUnitPricing: false);
        // The three buckets are summed, so the check holds whichever one optimized parts land in;
        // for example, 5 stock lengths give 50.
        Assert.Equal(cache.StockList.Count * PackagePrice, stock + entrances + misc);
    }

    [Fact]
    public void UnitPricingBillsAMeasuredPartPerFootAlsoWithNoUnitsPerPackageSet()
    {
        // A measured part with a 144-inch length and UnitsPerPackage 0; the expected total shows
        // unit pricing still divides the package price by that length.
        var gasket = new Part("g1", "v1") { DisplayPartNumber = "G1", Type = "Gasket", Handling = PartHandling.Measure, Length = 144, UnitsPerPackage = 0, Multiplier = 1 };
        var item = new ExpandedMiscPartListItem(gasket, new Finish("f1", "v1", "Black")) { PackagePrice = 120m, Quantity = 288 };

        var (_, _, misc) = new FinalPartsService(null).GetMaterialTotals(new[] { item }, useUnitPricing: true);

        // 120 for a 12' length is 10 a foot; 288" is 24'.
        Assert.Equal(240m, misc);
    }

    /// <summary>
    /// Each row gives the handling, the quantity and the expected misc total at a package price of
    /// 10.
    /// </summary>
    [Theory]
    [InlineData(PartHandling.Count, 3, 30)]
    [InlineData(PartHandling.Measure, 288, 20)]
    public void PackagePricingTakesOneUnitPerPackageWhenNoUnitsPerPackageIsSet(PartHandling handling, double quantity, int total)
    {
        var gasket = new Part("g1", "v1") { DisplayPartNumber = "G1", Type = "Gasket", Handling = handling, Length = 144, UnitsPerPackage = 0, Multiplier = 1 };
        var item = new ExpandedMiscPartListItem(gasket, new Finish("f1", "v1", "Black")) { PackagePrice = 10m, Quantity = quantity };

        var (_, _, misc) = new FinalPartsService(null).GetMaterialTotals(new[] { item }, useUnitPricing: false);

        // As the report rows count them: 3 pieces are 3 packages, 288" of 144" lengths are 2.
        Assert.Equal(total, misc);
    }

    [Fact]
    public async Task FinalSummaryAddsTheFrameAreaPerimeterAndMaterial()
    {
        var (_, cache, _, _) = await ProcessedJob();
        // The service reads the signed-in user from the thread's principal.
        Thread.CurrentPrincipal = new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity(
            new[] { new System.Security.Claims.Claim("email", "estimator@example.com") }));
        var parts = new FinalPartsService(null);
        var glass = new FinalGlassService(null, new MemoryLocalSettings());
        // The summary is built on real parts and glass services, so its material cost comes from
        // the same stock list the test compares against.
        var service = new FinalSummaryReportDataService(parts, glass, null, new MemoryLocalSettings());

        var report = service.BuildReport(cache);

        // 120" x 100" is 12,000 sq in; the service divides the rounded inches by 144 as integers.
        Assert.Equal(83, service.CalculateArea(cache));
        Assert.True(service.CalculateFramePerimeter(cache) > 0);
        // Stock material cost follows the same rule as the parts list: one package price per stock
        // length.
        Assert.Equal(cache.StockList.Count * PackagePrice, report.StockMaterialCost);
        Assert.Equal(0, report.GlassArea);
    }

    [Fact]
    public async Task PartsPerElevationListsTheElevationsParts()
    {
        var (job, cache, _, _) = await ProcessedJob();
        var service = new PartsPerElevationReportDataService(null, new User(), new MemoryLocalSettings());

        var rows = service.BuildReportFromSelectedElevations(cache.Elevations.Values.ToList(), cache);

        // One selected elevation gives one row, carrying the elevation code A.
        var row = Assert.Single(rows);
        Assert.Equal("A", row.ElevationCode);
        // Both sides are reduced to sorted distinct part numbers, so order and repeated cuts of
        // one part do not matter.
        Assert.Equal(
            cache.Elevations["e1"].CutList.Select(c => c.PartNumber).Distinct().OrderBy(p => p),
            row.ElevationParts.Select(r => r.PartNumber).Distinct().OrderBy(p => p));
    }

    [Fact]
    public async Task PartsPerElevationAppliesAPartsMultiplierOnce()
    {
        var (job, cache, _, _) = await ProcessedJob();
        var service = new PartsPerElevationReportDataService(null, new User(), new MemoryLocalSettings());
        // Builds the report afresh on each call, so the second call sees the changed multiplier;
        // the sill row must be present exactly once.
        double? SillCost() => Assert.Single(
            Assert.Single(service.BuildReportFromSelectedElevations(cache.Elevations.Values.ToList(), cache)).ElevationParts,
            r => r.PartNumber == CoreJobBuilder.Sill).PartCost;

        var single = SillCost();
        job.Parts.Single(p => p.PartNumber == CoreJobBuilder.Sill).Multiplier = 2;

        // Raising the multiplier from 1 to 2 must double the cost, to six decimal places; applying
        // it twice would give four times the first cost.
        Assert.Equal(2 * single!.Value, SillCost()!.Value, 6);
    }

    [Fact]
    public void OperableWindowRowsFollowTheWindowItems()
    {
        var items = new List<OperableWindowItem>
        {
            new() { Description = "Awning", Width = 36, Height = 24, Quantity = 2, ElevationId = "e1", ElevationName = "E1" },
            new() { Description = "Awning", Width = 36, Height = 24, Quantity = 1, ElevationId = "e2", ElevationName = "E2" },
            new() { Description = "Casement", Width = 24, Height = 48, Quantity = 1, ElevationId = "e1", ElevationName = "E1" },
        };

        var rows = new OperableWindowReportDataService().GetOperableWindowReportData(items).ToList();

        // The two Awning items share description and size and merge into one row ahead of
        // Casement; their quantities add to 2 + 1 = 3 and stay split per elevation.
        Assert.Equal(new[] { "Awning", "Casement" }, rows.Select(r => r.Description));
        Assert.Equal(3, rows[0].Quantity);
        Assert.Equal(new[] { ("E1", 2.0), ("E2", 1.0) }, rows[0].QuantityByElevation.Select(e => (e.ElevationName, e.Quantity)));
    }

    [Fact]
    public async Task LaborCostIsTheElevationsMinutesAtTheirRates()
    {
        var (job, cache, _, _) = await ProcessedJob();
        var elevation = cache.Elevations["e1"];
        // Labor minutes are set directly, so the cost depends only on these figures and the rates,
        // not on what processing produced.
        elevation.LaborSummary = new ElevationLaborSummary { FabMinutes = 90, InstallMinutes = 60 };
        job.LaborConfiguration = new LaborSettings { FabLaborRate = 40, InstallLaborRate = 30 };

        var cost = LaborStaticHelpers.LaborAtCostFigure(elevation, job);

        // 1.5 h at 40 plus 1 h at 30, for one elevation.
        Assert.Equal(90m, cost);
    }
}
