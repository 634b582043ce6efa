using System.Reflection;
using FendeVio.Core;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using Xunit;

namespace Estimating.Tests.Core;

/// <summary>
/// The engine as JobProcessingEngine joins it: elevation metadata, then cut lists, then the
/// optimizer, on the job CoreJobBuilder makes.
/// </summary>
public class JobProcessingEngineTests
{
    private static async Task<(JobDataCache cache, ElevationDataCache elevation, JobProcessingEngine engine, ErrorListService errors)> Process(Job job)
    {
        var (engine, errors, _) = CoreJobBuilder.Engine();
        var cache = new JobDataCache(job);
        var elevation = cache.Elevations["e1"];
        await engine.GenerateElevationMetadata(elevation, job.FramingSystems[0], job);
        engine.UpdateCutListsForMultipleElevations(new List<ElevationDataCache> { elevation }, cache);
        return (cache, elevation, engine, errors);
    }

    [Fact]
    public async Task MetadataHasThePanelsLitesMembersAndDoorTheElevationImplies()
    {
        var (_, elevation, _, errors) = await Process(CoreJobBuilder.BuildJob());
        var metadata = elevation.Metadata;

        Assert.Equal(new[] { 1, 2, 3 }, metadata.Panels.Select(p => p.Number));
        Assert.Equal(4, metadata.Verticals.Count);
        // The door takes panel 1: its jambs are the first two verticals, 36" apart.
        var entrance = Assert.Single(metadata.Entrances);
        Assert.IsType<StandardDoor>(entrance.MetaDoorLeaf);
        Assert.Equal(AssemblyType.LeftDoorJamb, metadata.Verticals[0].Assembly.Type);
        Assert.Equal(AssemblyType.RightDoorJamb, metadata.Verticals[1].Assembly.Type);
        Assert.Equal(1.75 + 36, metadata.Verticals[1].X, 3);
        // Sill, the horizontal at 30", the door's header at 84" and the head make four rows;
        // panels 2 and 3 each get a lite below and above the horizontal, panel 1 one over the
        // door's header, and the door's leaf (Hand.Left) its own.
        Assert.Equal(4, metadata.HorizontalRows.Count);
        Assert.Equal(5, metadata.Lites.Count(l => !l.IsDoorLeafLite));
        Assert.Single(metadata.Lites, l => l.IsDoorLeafLite);
        Assert.Equal(2, metadata.Lites.Count(l => l.Height.AreClose(28.25)));
        Assert.Equal(2, metadata.Lites.Count(l => l.Height.AreClose(66.5)));
        Assert.DoesNotContain(errors.JobErrors, e => e.Severity == ErrorSeverity.Error);
    }

    [Fact]
    public async Task TheDoorLeafOutlineRunsFromTheHingeEdgeToTheLockEdge()
    {
        var (_, elevation, _, _) = await Process(CoreJobBuilder.BuildJob());

        var leaf = Assert.Single(elevation.Metadata.Entrances).MetaDoorLeaf;
        var outline = Assert.Single(leaf.LeafOutlines).Vertices;
        var swing = Assert.Single(leaf.DoorSwingRegions).GetOutline();
        // The outline is the whole leaf the door swings, not its hinge stile.
        Assert.Equal(swing.Min(p => p.X), outline.Min(p => p.X), 3);
        Assert.Equal(swing.Max(p => p.X), outline.Max(p => p.X), 3);
    }

    [Fact]
    public async Task AFullWidthSsgAdaptorOverTheLitesOfTheNextPanelIsOneRun()
    {
        // Panel 2 is three lites, panel 3 one: the mullion between them takes panel 3's adaptor
        // over all three of panel 2's, one run with no piece left inside it.
        var job = CoreJobBuilder.BuildJob(withDoor: false, withHorizontal: false);
        var system = job.FramingSystems[0];
        system.VerticalSsgAdaptorIsFullWidth = true;
        system.Assemblies.Single(a => a.Type == AssemblyType.Vertical).IsSsg = true;
        system.SsgGlazingOptions = new[] { new GlazingOption { GlassThickness = system.GlassThickness, InteriorAdaptor = "ADPT" } };
        job.Parts.Add(new Part("ADPT", "v1") { DisplayPartNumber = "ADPT", Handling = PartHandling.Optimize, Length = 288 });
        job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.HorizontalCommand { Panels = new[] { 2 }, Y = 30 });
        job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.HorizontalCommand { Panels = new[] { 2 }, Y = 60 });

        var (_, elevation, _, _) = await Process(job);

        Assert.Single(elevation.CutList, c => c.Label.StartsWith("v2.int-adpt"));
    }

    [Fact]
    public async Task CutListHasThePartsAndLengthsOfTheFrame()
    {
        var (_, elevation, _, _) = await Process(CoreJobBuilder.BuildJob(withDoor: false));

        var cuts = elevation.CutList.Select(c => (c.PartNumber, c.Length, c.Quantity)).OrderBy(c => c.PartNumber).ThenBy(c => c.Length).ToList();
        // 120" x 100", three panels, 1.75" members: the sill runs the full width, the jambs sit on
        // it under the head, the mullions run to the head and the head and horizontal run between
        // the verticals (the head over the jambs). Lengths are to 1/16".
        Assert.Equal(new (string, double, int)[]
        {
            (CoreJobBuilder.Head, 37.625, 1), (CoreJobBuilder.Head, 39.375, 1), (CoreJobBuilder.Head, 39.5, 1),
            (CoreJobBuilder.Horizontal, 37.625, 1), (CoreJobBuilder.Horizontal, 37.75, 1),
            (CoreJobBuilder.Jamb, 96.5, 1), (CoreJobBuilder.Jamb, 96.5, 1),
            (CoreJobBuilder.Mullion, 98.25, 1), (CoreJobBuilder.Mullion, 98.25, 1),
            (CoreJobBuilder.Sill, 120, 1),
        }, cuts);
        Assert.All(elevation.CutList, c => Assert.Equal("e1", c.ElevationId));
    }

    [Fact]
    public async Task RakedHeadCutsTheVerticalsAndLitesToTheSlope()
    {
        // The top falls from 100" at the left to 70" at the right: 1/4" per inch.
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.NewRakeCommand { StartX = 0, StartY = 100, EndX = 120, EndY = 70, IsTopRake = true });

        var (_, elevation, _, _) = await Process(job);

        var verticals = elevation.Metadata.Verticals.OrderBy(v => v.X).ToList();
        var cuts = verticals.Select((v, i) => elevation.CutList.Single(c => c.Label == $"v{i}#1").Length).ToList();
        // A member is shorter than the like member left of it (jamb and jamb, mullion and mullion)
        // by the slope times the distance between them, to the 1/16" the cut list rounds to.
        Assert.Equal(0.25 * (verticals[3].X - verticals[0].X), cuts[0] - cuts[3], 0.07);
        Assert.Equal(0.25 * (verticals[2].X - verticals[1].X), cuts[1] - cuts[2], 0.07);
        // The lites under the head take its slope; those under the horizontal stay rectangles.
        Assert.Equal(3, elevation.Metadata.Lites.Count(l => l.IsNonRectangular));
        Assert.Equal(2, elevation.Metadata.Lites.Count(l => !l.IsNonRectangular && l.Height.AreClose(28.25)));
        // The sloped head pieces are longer than the flat runs between the verticals.
        Assert.All(elevation.CutList.Where(c => c.PartNumber == CoreJobBuilder.Head), c => Assert.True(c.Length > 39));
    }

    [Fact]
    public async Task ASillMergedAcrossAZeroWidthPanelRunsUnderThePanelBeyondIt()
    {
        // Panel 2 is 0" wide and the mullion right of it does not interrupt the sill: one sill runs
        // under panels 1 and 3.
        var job = CoreJobBuilder.BuildJob(withDoor: false, withHorizontal: false);
        var mullion = CoreJobBuilder.Assembly(AssemblyType.Vertical, CoreJobBuilder.Mullion, 1.75);
        mullion.Id = "through-sill";
        ((VerticalAssembly)mullion).DoesNotInterruptSill = true;
        job.FramingSystems[0].Assemblies.Add(mullion);
        job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.FixedWidthCommand { Panels = new[] { 2 }, Width = 0 });
        job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.UpdateAssemblyCommand { Type = AssemblyType.Vertical, MetaColumnNumber = 2, AssemblyId = mullion.Id });

        var (_, elevation, _, _) = await Process(job);

        var panels = elevation.Metadata.Panels;
        var sill = Assert.Single(panels[0].Horizontals, h => h.Assembly.Type == AssemblyType.Sill);
        Assert.Same(sill, Assert.Single(panels[2].Horizontals, h => h.Assembly.Type == AssemblyType.Sill));
        Assert.Single(elevation.CutList, c => c.PartNumber == CoreJobBuilder.Sill);
    }

    [Fact]
    public async Task AHeadMergedAcrossAZeroWidthPanelIsOneHead()
    {
        // Panel 2 is 0" wide and the mullions either side of it do not interrupt the head.
        var job = CoreJobBuilder.BuildJob(withDoor: false, withHorizontal: false);
        var mullion = CoreJobBuilder.Assembly(AssemblyType.Vertical, CoreJobBuilder.Mullion, 1.75);
        mullion.Id = "through-head";
        ((VerticalAssembly)mullion).DoesNotInterruptHead = true;
        job.FramingSystems[0].Assemblies.Add(mullion);
        job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.FixedWidthCommand { Panels = new[] { 2 }, Width = 0 });
        foreach (var vertical in new[] { 1, 2 })
        {
            job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.UpdateAssemblyCommand { Type = AssemblyType.Vertical, MetaColumnNumber = vertical, AssemblyId = mullion.Id });
        }

        var (_, elevation, _, _) = await Process(job);

        var panels = elevation.Metadata.Panels;
        var head = Assert.Single(panels[0].Horizontals, h => h.Assembly.Type == AssemblyType.Head);
        Assert.Same(head, Assert.Single(panels[2].Horizontals, h => h.Assembly.Type == AssemblyType.Head));
    }

    [Fact]
    public async Task AHeadDkUnderAContinuousHeadShowsItsProfileBelowTheHeadReceptor()
    {
        // Panel 2's head is a 1.5" Head_DK in the continuous head's 1" receptor, which takes the
        // opening's top down to 99".
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        var system = job.FramingSystems[0];
        system.HasContinuousHead = true;
        system.Assemblies.Add(CoreJobBuilder.Assembly(AssemblyType.ContinuousHead, "R100", 1));
        var headDk = CoreJobBuilder.Assembly(AssemblyType.Head_DK, CoreJobBuilder.Head, 1.5);
        headDk.Id = "head-dk";
        system.Assemblies.Add(headDk);
        job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.UpdateAssemblyCommand { Type = AssemblyType.Head, MetaColumnNumber = 2, AssemblyId = headDk.Id });

        var (_, elevation, _, errors) = await Process(job);

        var head = Assert.Single(elevation.Metadata.Panels[1].Horizontals, h => h.Assembly.Type == AssemblyType.Head_DK);
        Assert.Single(head.BackMemberRevealedFragments);
        Assert.Equal(99 - 1.5, head.MaxY, 3);
        Assert.DoesNotContain(errors.JobErrors, e => e.Code == "E025");
    }

    [Fact]
    public async Task AHeadRakedFromFullHeightJoinsTheFlatHeadsInOneRakedRow()
    {
        // The top falls from 100" at 60" (inside panel 2) to 70" at the right: panel 2's raked head
        // is as high as panel 1's flat one, and panel 3's shares its rake.
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.NewRakeCommand { StartX = 60, StartY = 100, EndX = 120, EndY = 70, IsTopRake = true });

        var (_, elevation, _, _) = await Process(job);

        var headRow = Assert.Single(elevation.Metadata.HorizontalRows, r => r.Horizontals.Any(h => h.Assembly.Type == AssemblyType.Head));
        Assert.True(headRow.IsRaked);
        Assert.Equal(3, headRow.Horizontals.Count);
    }

    [Fact]
    public async Task OptimizerPacksCutsOntoStockLengths()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        var (cache, _, engine, _) = await Process(job);

        engine.OptimizeAll(cache);

        // Two mullions of 98.25" share one 288" bar, each taking the 1/8" kerf as well.
        var mullionBar = Assert.Single(cache.StockList, s => s.PartNumber == CoreJobBuilder.Mullion);
        Assert.Equal(2, mullionBar.Cuts.Count);
        Assert.Equal(288 - 2 * (98.25 + 0.125), mullionBar.Drop, 6);
        // Every cut of the elevation is placed once.
        Assert.Equal(10, cache.StockList.Sum(s => s.Cuts.Count));
        Assert.All(cache.StockList, s => Assert.True(s.Drop >= 0));
        Assert.Equal(Enumerable.Range(1, cache.StockList.Count(s => s.PartNumber == CoreJobBuilder.Head)),
            cache.StockList.Where(s => s.PartNumber == CoreJobBuilder.Head).Select(s => s.StockNumber));
    }

    [Fact]
    public async Task OptimizerReportsACutLongerThanTheStock()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Parts.Single(p => p.PartNumber == CoreJobBuilder.Sill).Length = 100;
        var (cache, _, engine, errors) = await Process(job);

        engine.OptimizeAll(cache);

        var error = Assert.Single(errors.JobErrors, e => e.Code == "E003");
        Assert.Equal("e1", error.ElevationId);
        Assert.Contains(CoreJobBuilder.Sill, error.Error);
        Assert.DoesNotContain(cache.StockList, s => s.PartNumber == CoreJobBuilder.Sill);
    }

    [Fact]
    public async Task OptimizerRefusesAPartThatIsNotOptimized()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        var (cache, elevation, engine, errors) = await Process(job);
        job.Parts.Single(p => p.PartNumber == CoreJobBuilder.Mullion).Handling = PartHandling.Measure;

        engine.OptimizeAll(cache);

        Assert.Contains(errors.JobErrors, e => e.Code == "E033" && e.Error.Contains(CoreJobBuilder.Mullion));
        Assert.DoesNotContain(cache.StockList, s => s.PartNumber == CoreJobBuilder.Mullion);
    }

    [Fact]
    public async Task ErrorListCollectsTheElevationErrorsOfMetadata()
    {
        // A horizontal command naming a panel that does not exist is reported on the elevation.
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.MergeCommand { FromPanel = 2, ToPanel = 7, FromHorizontal = 0, ToHorizontal = 1 });

        var (_, elevation, _, errors) = await Process(job);

        var error = Assert.Single(errors.JobErrors, e => e.Code == "E006");
        Assert.Equal("e1", error.ElevationId);
        Assert.Equal(ErrorSeverity.Warning, error.Severity);
        Assert.Contains("panel 2 to panel 7", error.Error);
        Assert.NotNull(elevation.Metadata);
    }

    [Fact]
    public async Task AnEntranceOnPanelZeroIsReportedAsAnInvalidPanel()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Entrances.Add(CoreJobBuilder.Entrance());
        job.Elevations[0].Commands.Add(new FendeVio.Models.Commands.EntranceCommand { EntranceId = "en1", Code = "D1", StartPanel = 0 });

        var (_, elevation, _, errors) = await Process(job);

        Assert.Single(errors.JobErrors, e => e.Code == "E008");
        Assert.Empty(elevation.Metadata.Entrances);
    }

    [Fact]
    public void AnEarlierMetadataRunEndingAfterANewerOneLeavesTheNewerRunCancellable()
    {
        var job = CoreJobBuilder.BuildJob();
        var (engine, _, _) = CoreJobBuilder.Engine();
        var running = (Dictionary<string, CancellationTokenSource>)typeof(JobProcessingEngine).GetProperty("CurrentTasks", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(engine)!;
        Task Request() => engine.GenerateElevationMetadata(new ElevationDataCache(job.Elevations[0]), job.FramingSystems[0], job);
        var ui = new UiThread();
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(ui);
        try
        {
            _ = Request();
            var earlierRunEnds = ui.Work.Take();
            _ = Request();
            var newerRun = running["e1"];
            earlierRunEnds();
            _ = Request();

            Assert.True(newerRun.IsCancellationRequested);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    [Fact]
    public void WithoutJobLaborSettingsEveryElevationStillGetsItsLaborLineItems()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Elevations.Add(new Elevation { Id = "e2", Code = "B" });
        var ruleset = new LaborRuleset("r1", "ds", "Crew A") { LineItems = new List<LaborRule> { new("Set frame", LaborCategory.Installation, LaborApplication.PerElevation, 10) } };
        foreach (var e in job.Elevations) e.Labor = new ElevationLaborRules { RulesetId = ruleset.Id };
        var (engine, errors, _) = CoreJobBuilder.Engine();
        var caches = new JobDataCache(job).Elevations.Values.ToList();
        caches.ForEach(c => c.Metadata = new ElevationMetadata());

        engine.UpdateElevationLaborSummaries(caches, null, new[] { ruleset });

        Assert.All(caches, c => Assert.Equal(10, Assert.Single(c.LaborListItems).Minutes));
        Assert.Single(errors.JobErrors, e => e.Code == "L001");
    }

    [Fact]
    public void AddingAnotherPartUnderANumberAlreadyInTheJobLeavesTheJobPartsAsTheyWere()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        var cache = new JobDataCache(job);
        var count = job.Parts.Count;

        Assert.Throws<ArgumentException>(() => cache.EnsurePartIsInJob(new Part(CoreJobBuilder.Mullion, "v1") { DisplayPartNumber = CoreJobBuilder.Mullion }));

        Assert.Equal(count, job.Parts.Count);
    }

    [Fact]
    public void UpdatingAPartReplacesItInTheJobPartsToo()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        var cache = new JobDataCache(job);
        var edited = new Part(CoreJobBuilder.Mullion, "v1") { DisplayPartNumber = CoreJobBuilder.Mullion, Description = "Edited mullion" };

        cache.UpdatePart(edited);

        Assert.Same(edited, job.Parts.Single(p => p.PartNumber == CoreJobBuilder.Mullion));
        Assert.Same(edited, cache.PartsByPartNumber[CoreJobBuilder.Mullion]);
    }
}

internal static class DoubleExtensions
{
    public static bool AreClose(this double a, double b) => Math.Abs(a - b) < 1e-6;
}
