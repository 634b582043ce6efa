/*
 * Turns an optimized job into TigerStop and generic saw CSVs and reads the files back, round-trips
 * a job through JSON export and import, and runs the entrance compatibility validator. The export
 * tests share OptimizedJob, which drives the engine through metadata, cut lists and optimization,
 * and each writes into a temporary folder of its own that Dispose removes.
 */
using FendeVio.Core;
using FendeVio.Core.Entrances;
using FendeVio.Core.Entrances.Validation;
using FendeVio.Core.Processing;
using FendeVio.Core.Services;
using FendeVio.Core.Services.Exports;
using FendeVio.Models;
using Xunit;

namespace Estimating.Tests.Core;

/// <summary>
/// What the engine's results turn into: saw files (TigerStop and the generic optimized layout),
/// job files, and the check of a door frame against its leaf.
/// </summary>
public class ExportTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so each instance's folder name is
    /// unique; the path is only named here, not created.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "estimating-core-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Only deleted if something created it, so a test that wrote no file does not fail in
        // cleanup; the true flag removes the files inside too.
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }

    /// <summary>
    /// The engine steps must run in this order: cut lists are built from the metadata, and
    /// OptimizeAll packs those cuts into cache.StockList, which the optimized exports read.
    /// </summary>
    private static async Task<(Job job, JobDataCache cache)> OptimizedJob()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        // Set so the FinishColor column has a value to check.
        job.FinishName = "Clear Anodized";
        var (engine, _, _) = CoreJobBuilder.Engine();
        var cache = new JobDataCache(job);
        var elevation = cache.Elevations["e1"];
        await engine.GenerateElevationMetadata(elevation, job.FramingSystems[0], job);
        engine.UpdateCutListsForMultipleElevations(new List<ElevationDataCache> { elevation }, cache);
        engine.OptimizeAll(cache);
        return (job, cache);
    }

    [Fact]
    public async Task TigerStopExportWritesOneRowPerPartLengthAndOnePerOptimizedCut()
    {
        var (job, cache) = await OptimizedJob();
        var service = new TigerStopCsvExportService();
        var cutsFile = Path.Combine(_folder, "cuts.csv");
        var barsFile = Path.Combine(_folder, "bars.csv");

        service.ExportNonOptimizedCutListToFile(job, cache.Elevations["e1"].CutList, cutsFile);
        service.ExportOptimizedCutListToFile(job, cache.StockList, barsFile);

        var cuts = File.ReadAllLines(cutsFile);
        Assert.Equal("Quantity,CutLength,Component,PartNumber,Elevation,JobName,FinishColor,Description", cuts[0]);
        // Equal cuts of one part and elevation are summed: the two jambs give one row of 2.
        Assert.Contains("2,96.5,LeftJamb,J500,E1,Lobby,Clear Anodized,J500 extrusion", cuts);
        // Header plus 8: of the frame's ten cuts, the equal jambs merge into one row and the equal
        // mullions into another, leaving three head, two horizontal, one jamb, one mullion and one
        // sill row.
        Assert.Equal(1 + 8, cuts.Length);

        var bars = File.ReadAllLines(barsFile);
        Assert.Equal("Quantity,CutLength,Component,PartNumber,PartStockNum,Elevation,JobName,FinishColor,ElevationCode,Label", bars[0]);
        // Header plus one row for each of the ten cuts placed on bars; no drop rows appear in this
        // file.
        Assert.Equal(1 + 10, bars.Length);
        // The 120" sill fills a bar of its own, stock number 1, in elevation code A.
        Assert.Contains(bars, b => b.StartsWith("1,120,Sill,S300,1,E1,Lobby,Clear Anodized,A,"));
    }

    [Fact]
    public async Task TigerStopCutsExportLeavesOutACutDeletedInTheCutList()
    {
        var (job, cache) = await OptimizedJob();
        var cuts = cache.Elevations["e1"].CutList;
        cuts.Single(c => c.PartNumber == CoreJobBuilder.Sill).State = CutListItemState.Deleted;
        var file = Path.Combine(_folder, "cuts.csv");

        new TigerStopCsvExportService().ExportNonOptimizedCutListToFile(job, cuts, file);

        Assert.DoesNotContain(File.ReadAllLines(file), r => r.Contains("," + CoreJobBuilder.Sill + ","));
    }

    [Fact]
    public async Task GenericExportWritesEachCutAndTheDropOfEachBar()
    {
        var (job, cache) = await OptimizedJob();
        var file = Path.Combine(_folder, "generic.csv");

        new GenericCutListCsvExportSerivce().ExportOptimizedCutListToFile(job, cache.StockList, file, new CutListExportOptions(), CutsInOrder.LongestToShortest);

        var rows = File.ReadAllLines(file);
        Assert.Equal("Quantity,CutLength,Component,PartNumber,PartStockNum,Elevation,JobName,FinishColor,ElevationCode,Label,StockLength", rows[0]);
        var mullionRows = rows.Where(r => r.Contains(",M100,")).ToList();
        // The mullion bar: two cuts, then what is left of the 288" bar.
        Assert.Equal(3, mullionRows.Count);
        // Longest-to-shortest puts a 98.25" mullion cut first.
        Assert.StartsWith("1,98.25,Vertical,M100,1,E1,Lobby,", mullionRows[0]);
        // The drop is 288 - 2 × (98.25 + 0.125) = 91.25, and it has no elevation or job name.
        Assert.StartsWith("1,91.25,N/A,M100,1,,,", mullionRows[2]);
        Assert.EndsWith(",N/A,(Drop),288", mullionRows[2]);
    }

    [Fact]
    public void GenericExportKeepsTheCutsInTheirPlaceOnTheBarUnlessLongestFirstIsAskedFor()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        var bar = new StockListItem(job.Parts.Single(p => p.PartNumber == CoreJobBuilder.Mullion));
        // The blade thickness is passed so each cut also takes the kerf from the bar.
        bar.AddCut(new CutListItem(CoreJobBuilder.Mullion, null, "short") { Length = 40, Quantity = 1 }, job.SawBladeThickness);
        bar.AddCut(new CutListItem(CoreJobBuilder.Mullion, null, "long") { Length = 60, Quantity = 1 }, job.SawBladeThickness);
        var file = Path.Combine(_folder, "generic-order.csv");
        // The 40" piece was placed on the bar first; only longest-first reorders the pieces.

        new GenericCutListCsvExportSerivce().ExportOptimizedCutListToFile(job, new List<StockListItem> { bar }, file, new CutListExportOptions { IncludeDropCut = false }, CutsInOrder.ShortestToLongest);

        // With the drop row turned off, only the two cut rows follow the header; the first five
        // characters hold quantity and length.
        Assert.Equal(new[] { "1,40,", "1,60," }, File.ReadAllLines(file).Skip(1).Select(r => r.Substring(0, 5)));
    }

    [Fact]
    public async Task GenericExportRefusingNonOptimizedCutsLeavesItsFileClosed()
    {
        var (job, cache) = await OptimizedJob();
        var file = Path.Combine(_folder, "generic-cuts.csv");

        // The generic service cannot write a non-optimized cut list and throws.
        Assert.Throws<NotSupportedException>(() => new GenericCutListCsvExportSerivce().ExportNonOptimizedCutListToFile(job, cache.Elevations["e1"].CutList, file));

        // No writer still holds the file: it opens for exclusive use.
        using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
    }

    [Fact]
    public void JobExportedToJsonImportsBackWithItsElevationsPartsAndEntrances()
    {
        var job = CoreJobBuilder.BuildJob();

        // The version argument is stamped into the exported JSON.
        var json = new JobExportService(null).ExportJobToJson(job, new Version(16, 2, 3));
        var back = new JobImportService(null).ImportJobFromJson(json);

        Assert.Equal("Lobby", back.Name);
        var elevation = Assert.Single(back.Elevations);
        Assert.Equal(3, elevation.NumberOfPanels);
        // Commands and assemblies are compared by type, since the imported objects are new
        // instances.
        Assert.Equal(job.Elevations[0].Commands.Select(c => c.GetType()), elevation.Commands.Select(c => c.GetType()));
        Assert.Equal(job.Parts.Select(p => p.PartNumber), back.Parts.Select(p => p.PartNumber));
        Assert.Equal(job.FramingSystems[0].Assemblies.Select(a => a.GetType()), back.FramingSystems[0].Assemblies.Select(a => a.GetType()));
        var entrance = Assert.Single(back.Entrances);
        Assert.Equal(36, entrance.DoorFrame.Width);
        Assert.Equal("Medium stile", entrance.DoorLeaf1.Description);
    }

    [Fact]
    public void LegacyInSwingDoorLeafWithoutVersionIsFlaggedForReviewOnImport()
    {
        var job = CoreJobBuilder.BuildJob();
        job.Entrances[0].DoorLeaf1!.Swing = Swing.In;
        // The JSON is parsed into a JObject so one property can be removed before import.
        var json = Newtonsoft.Json.Linq.JObject.Parse(new JobExportService(null).ExportJobToJson(job, new Version(16, 2, 3)));
        ((Newtonsoft.Json.Linq.JObject)json["job"]!["entrances"]![0]!["doorLeaf1"]!).Remove("version");

        var back = new JobImportService(null).ImportJobFromJson(json.ToString());

        Assert.True(back.Entrances[0].DoorLeaf1!.NeedsReview);
    }

    [Fact]
    public void EntranceValidatorRejectsAFrameAndLeafThatDoNotMatch()
    {
        var entrance = CoreJobBuilder.Entrance();
        var validator = new EntranceCompatibilityValidator();
        // The unchanged entrance passes, so the two issues below come only from the edits.
        Assert.True(validator.Validate(entrance.DoorFrame, entrance.DoorLeaf1, EntranceEditorMode.Entrance).IsOrderable);

        entrance.DoorLeaf1.Hand = Hand.Right;
        // A right hand and a 42" opening against the 36" frame give exactly two blocking issues,
        // one marked on the frame's Width and one on the leaf's Hand.
        entrance.DoorLeaf1.OpeningWidth = 42;
        var result = validator.Validate(entrance.DoorFrame, entrance.DoorLeaf1, EntranceEditorMode.Entrance);

        Assert.False(result.IsOrderable);
        Assert.Equal(2, result.BlockingIssues.Count());
        Assert.True(result.IsFrameFieldInvalid(nameof(DoorFrame.Width)));
        Assert.True(result.IsLeafFieldInvalid(nameof(DoorLeaf.Hand)));

        // A pair has a hinge-side gap at each jamb: 0.125 twice and the 0.25 latch gap fill a 0.5" opening.
        var pair = new DoorLeaf { Hand = Hand.Pair, HingeSideGap = 0.125, LatchSideGap = 0.25, OpeningWidth = 0.45, OpeningHeight = 84 };
        // In Leaf mode no frame is passed and the leaf is checked alone; 0.45 is under the 0.5"
        // the three gaps add up to.
        Assert.Contains(validator.Validate(null, pair, EntranceEditorMode.Leaf).BlockingIssues, i => i.Code == EntranceCompatibilityValidator.Codes.LeafTooWideForGaps);
    }
}
