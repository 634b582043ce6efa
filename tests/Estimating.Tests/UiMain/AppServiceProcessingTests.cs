using System.Reflection;
using AutoMapper;
using CalvaVex.MVVM.Dialogs;
using Estimating.Tests.Core;
using Estimating.Tests.Screens;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.Accessories;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice;
using FendeVio.Modules.Main.UI.Entrances.Uber;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Processing;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances;
using FendeVioReportingDemo;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.UiMain;

/// <summary>
/// A job processed by FendeVio.Core through the AppService the screens use (its scheduler and
/// pipeline over the engine): glass on reprocess, labor rules as the screens write them, the door
/// leaf, and the bars the reports price.
/// </summary>
public class AppServiceProcessingTests
{
    private const decimal BarPrice = 10m;

    /// <summary>CoreJobBuilder's job, every part priced at 10 a bar in the job's finish.</summary>
    private static Job PricedJob(bool withDoor = false)
    {
        var job = CoreJobBuilder.BuildJob(withDoor);
        job.Finishes.Add(job.Finish);
        job.FinishId = job.Finish.Id;
        job.LaborConfiguration = new LaborSettings();
        job.Vendor = new Vendor("v1", "Storefront Supply");
        foreach (var part in job.Parts)
        {
            part.Prices = new List<PartFinish> { new PartFinish(job.Finish.Id) { Price = BarPrice } };
            part.UnitsPerPackage = 1;
            part.Type = "Extrusion";
            part.Multiplier = 1;
        }
        return job;
    }

    internal static async Task<AppService> Processed(Job job)
    {
        var events = new EventAggregator();
        var dialog = new RecordingMessageDialog();
        var (engine, _, _) = CoreJobBuilder.Engine();
        var app = new AppService(events, new JobProcessingScheduler(new JobProcessingPipeline(engine)), dialog, new NoResolver(),
            new ErrorListService(events, dialog), NullLogger<AppService>.Instance, new ErrorContext()) { Job = job };
        await app.ProcessElevations(app.JobDataCache.Elevations.Values);
        return app;
    }

    /// <summary>An AppService whose error list and events are the ones the engine reports to.</summary>
    private static (AppService app, ErrorListService errors, EventAggregator events) WithTheEnginesErrorList(Job job)
    {
        var (engine, errors, events) = CoreJobBuilder.Engine();
        return (new AppService(events, new JobProcessingScheduler(new JobProcessingPipeline(engine)), new RecordingMessageDialog(), new NoResolver(),
            errors, NullLogger<AppService>.Instance, new ErrorContext()) { Job = job }, errors, events);
    }

    [Fact]
    public async Task ReprocessingAnElevationKeepsItsGlassCutCount()
    {
        var job = PricedJob();
        job.GlassProducts.Add(new GlassProduct("1in IGU", null, false) { Id = "g1", TotalMaterialThickness = 1 });
        job.Elevations[0].Commands.Add(new GlassCommand(0, 0, "g1", true, false));
        var app = await Processed(job);
        var elevation = app.JobDataCache.Elevations["e1"];
        Assert.Equal(5, elevation.GlassCuts.Count);

        await app.ProcessElevations(app.JobDataCache.Elevations.Values);
        await app.ProcessElevations(app.JobDataCache.Elevations.Values);

        // The five lites of the frame (one in panel 1, two in each of panels 2 and 3), once each.
        Assert.Equal(5, elevation.GlassCuts.Count);
        Assert.Equal(5, elevation.GeneratedGlassCuts.Count);
    }

    [Fact]
    public async Task APerPanelRuleAsTheScreensWriteItGivesMinutes()
    {
        var job = PricedJob();
        job.LaborRulesets.Add(new LaborRuleset("r1", "ds", "Crew")
        {
            LineItems = new List<LaborRule> { new LaborRule("Assemble", LaborCategory.Fabrication, LaborApplication.PerPanel, 5) }
        });
        job.Elevations[0].Labor = new ElevationLaborRules { RulesetId = "r1" };

        var app = await Processed(job);

        // 5 minutes for each of the elevation's 3 panels.
        Assert.Equal(15, app.JobDataCache.Elevations["e1"].LaborSummary.FabMinutes);
    }

    [Fact]
    public async Task ADoorElevationGetsItsLeafMembersAndLite()
    {
        const string rail = "RL900";
        var job = PricedJob(withDoor: true);
        // The leaf keeps the builder's Hand.Left, as the leaf editor writes a hand.
        var leaf = job.Entrances[0].DoorLeaf1;
        leaf.Assemblies.Add(CoreJobBuilder.LeafAssembly(AssemblyType.HingeStile, CoreJobBuilder.Stile));
        leaf.Assemblies.Add(CoreJobBuilder.LeafAssembly(AssemblyType.LockStile, CoreJobBuilder.Stile));
        leaf.Assemblies.Add(CoreJobBuilder.LeafAssembly(AssemblyType.TopRail, rail));
        leaf.Assemblies.Add(CoreJobBuilder.LeafAssembly(AssemblyType.BottomRail, rail));
        foreach (var number in new[] { CoreJobBuilder.Stile, rail })
            job.Parts.Add(new Part(number, "v1") { DisplayPartNumber = number, Handling = PartHandling.Optimize, Length = 288 });

        var app = await Processed(job);
        var elevation = app.JobDataCache.Elevations["e1"];

        // Two stiles the leaf's height (the floor to the door's header, 84) and two rails between
        // them (36 - 2 x 3.5), all entrance parts; the leaf's lite joins the frame's five.
        var leafCuts = elevation.CutList.Where(c => c.PartNumber is CoreJobBuilder.Stile or rail).ToList();
        Assert.Equal(new[] { (CoreJobBuilder.Stile, 84.0), (CoreJobBuilder.Stile, 84.0), (rail, 29.0), (rail, 29.0) },
            leafCuts.SelectMany(c => Enumerable.Repeat((c.PartNumber, c.Length), c.Quantity)).OrderByDescending(c => c.Length));
        Assert.All(leafCuts, c => Assert.True(c.IsEntranceRelated));
        Assert.Single(elevation.Metadata.Lites, l => l.IsDoorLeafLite);
    }

    /// <summary>
    /// The entrance editor's leaf (or frame) panel over the job's entrance, as LeafPropertiesPanelViewModel
    /// (FramePropertiesPanelViewModel) builds it; its assembly dialog hands each new member back with
    /// one part, numbered by its type.
    /// </summary>
    private static EntranceComponentsViewModelBase EntranceEditor(Job job, Func<AssemblyType, string> partNumberOf, bool frame = false)
    {
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        windowsFake.On("ShowDialog", args =>
        {
            var made = ((AssemblyDetailNavigationRequestBase)((NavigationParameters)args![1]!)["request"]).Assembly;
            var part = AssemblyPartFactory.Create(made.Type);
            part.Quantity = 1;
            made.AssemblyParts.Add(new AssemblyPartViewModel(part, job.Parts.Single(p => p.PartNumber == partNumberOf(made.Type)), false));
            return made;
        });
        var owner = (EntranceComponentPanelViewModelBase)Activator.CreateInstance(frame ? typeof(FramePropertiesPanelViewModel) : typeof(LeafPropertiesPanelViewModel),
            new EventAggregator(), Fake.Of<ILocalUserSettingsService>(), Fake.Of<IApiClient>(), Fake.Of<IErrorLogger>(), Fake.Of<IMapper>(),
            Fake.Of<IMessageDialog>(), Fake.Of<IEditorPermissionContext>(), Fake.Of<IAppService>(), Fake.Of<IJobOperationsService>())!;
        // The editing state redraws on a WPF dispatcher: the context carries none.
        var context = new EntranceEditorContext(null!, job.Vendor, ObjectScope.Job, ModificationMode.Edit, false, default, job.Parts);
        return frame
            ? new FrameComponentsViewModel(owner, context, windows, Fake.Of<IErrorLogger>(), job.Entrances[0].DoorFrame)
            : new LeafComponentsViewModel(owner, context, windows, Fake.Of<IErrorLogger>(), job.Entrances[0].DoorLeaf1);
    }

    /// <summary>
    /// The panel's Add past the list's (WPF) event: a member of the group's type through the
    /// assembly dialog into the group, then the lists written back to the leaf or frame. The
    /// hand-off to the (absent) editing state is unhooked first.
    /// </summary>
    private static void AddInEditor(EntranceComponentsViewModelBase editor, params string[] headers)
    {
        var create = editor.GetType().GetMethod("CreateAndEditNewAssembly", BindingFlags.NonPublic | BindingFlags.Instance)!;
        editor.Dispose();
        foreach (var group in editor.Groups.Where(g => headers.Contains(g.Header)))
            group.Items.Add(create.Invoke(editor, new object[] { group.AssemblyType }));
        editor.CommitToDraft();
    }

    [Fact]
    public async Task ALeafMadeInTheEntranceLeafEditorKeepsItsMembersAndGetsThemCut()
    {
        const string rail = "RL900";
        var job = PricedJob(withDoor: true);
        foreach (var number in new[] { CoreJobBuilder.Stile, rail })
            job.Parts.Add(new Part(number, "v1") { DisplayPartNumber = number, Handling = PartHandling.Optimize, Length = 288 });
        AddInEditor(EntranceEditor(job, t => t is AssemblyType.TopRail or AssemblyType.BottomRail ? rail : CoreJobBuilder.Stile),
            "Hinge Stile", "Lock Stile", "Top Rail", "Bottom Rail");

        // Opened again, the panel shows each member in its group.
        var reopened = EntranceEditor(job, _ => rail);
        Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { "Hinge Stile", "Lock Stile", "Top Rail", "Bottom Rail" }
            .Select(h => reopened.Groups.Single(g => g.Header == h).Count));

        var app = await Processed(job);
        int Count(string partNumber) => app.JobDataCache.Elevations["e1"].CutList.Where(c => c.PartNumber == partNumber).Sum(c => c.Quantity);
        Assert.Equal((2, 2), (Count(CoreJobBuilder.Stile), Count(rail)));
    }

    [Fact]
    public async Task AGlassStopAddedInTheLeafEditorOutlivesAJobCopyAndIsCutAroundTheLite()
    {
        const string stop = "GS950";
        var job = PricedJob(withDoor: true);
        job.Parts.Add(new Part(stop, "v1") { DisplayPartNumber = stop, Handling = PartHandling.Optimize, Length = 288 });
        AddInEditor(EntranceEditor(job, _ => stop), "Glass Stop");

        var app = await Processed(job.DeepCopy());

        // Four 3.5" stops around the leaf's one lite: the sides its full height, the top and
        // bottom between them.
        var stops = app.JobDataCache.Elevations["e1"].CutList.Where(c => c.PartNumber == stop).ToList();
        Assert.Equal(new[] { (77.0, 2), (22.0, 2) }, stops.Select(c => (c.Length, c.Quantity)).OrderByDescending(c => c.Length));
        Assert.All(stops, c => Assert.True(c.IsEntranceRelated));
    }

    [Fact]
    public async Task ADoorFrameMadeInTheEntranceFrameEditorGetsItsMembersAndHardwareCut()
    {
        const string stop = "DS610", threshold = "TH620", closer = "CL630", transomHeader = "TR640", transomStop = "TS650";
        var job = PricedJob(withDoor: true);
        foreach (var number in new[] { stop, threshold, transomHeader, transomStop })
            job.Parts.Add(new Part(number, "v1") { DisplayPartNumber = number, Handling = PartHandling.Optimize, Length = 288 });
        var frame = job.Entrances[0].DoorFrame;
        // The builder's 84" frame, with a transom above it up to the head.
        (frame.FrameType, frame.Assemblies) = (DoorFrameType.FrameWithTransomHeader, new List<DoorFrameAssembly>());
        var editor = (FrameComponentsViewModel)EntranceEditor(job, t => t switch
        {
            AssemblyType.LeftDoorJamb or AssemblyType.RightDoorJamb => CoreJobBuilder.DoorJamb,
            AssemblyType.DoorHeader => CoreJobBuilder.DoorHead,
            AssemblyType.Threshold => threshold,
            AssemblyType.TransomHeader => transomHeader,
            AssemblyType.TransomStop => transomStop,
            _ => stop
        }, frame: true);
        editor.Frame.PerEntranceAccessories.AccessoryParts.Add(new AccessoryListPartViewModel { Part = new Part(closer, "v1") { DisplayPartNumber = closer }, Quantity = 2 });
        AddInEditor(editor, "Left Door Jamb", "Right Door Jamb", "Door Header", "Left Jamb Door Stop", "Right Jamb Door Stop",
            "Door Header Door Stop", "Threshold", "Transom Header", "Transom Stops");
        // The transom stop keeps its own profile; the frame editor files it by id under each side.
        var transomStopMember = frame.Assemblies.Single(a => a.Type == AssemblyType.TransomStop);
        transomStopMember.Profile = 0.75;
        (frame.TransomStopIdLeft, frame.TransomStopIdRight, frame.TransomStopIdTop, frame.TransomStopIdBottom) = (transomStopMember.Id, transomStopMember.Id, transomStopMember.Id, transomStopMember.Id);

        var app = await Processed(job.DeepCopy());
        var elevation = app.JobDataCache.Elevations["e1"];

        // The jambs from the sill to the top (100), the header (at the frame's 84) and threshold
        // across the 36" door, the stops up both jambs (84) and under the header; the transom header
        // at the head and stops round the 36 x 12.5 transom lite, the top and bottom across it
        // and the sides between them (the system's stops run horizontally); the closer twice.
        Assert.Equal(new[] { (CoreJobBuilder.DoorHead, 36), (CoreJobBuilder.DoorJamb, 100), (CoreJobBuilder.DoorJamb, 100), (stop, 84), (stop, 84), (stop, 36), (threshold, 36.0),
                (transomHeader, 36), (transomStop, 36), (transomStop, 36), (transomStop, 11), (transomStop, 11) },
            elevation.CutList.Where(c => c.PartNumber is CoreJobBuilder.DoorJamb or CoreJobBuilder.DoorHead or stop or threshold or transomHeader or transomStop)
                .SelectMany(c => Enumerable.Repeat((c.PartNumber, c.Length), c.Quantity)).OrderBy(c => c.PartNumber).ThenByDescending(c => c.Length));
        Assert.Equal(2, elevation.GeneratedMiscPartListItems.Where(m => m.PartNumber == closer).Sum(m => m.Quantity));
        // The leaf's lite inside its 3.5" stiles and rails, under the header.
        var leafLite = elevation.Metadata.Lites.Single(l => l.IsDoorLeafLite);
        Assert.Equal((29.0, 77.0), (leafLite.Width, leafLite.Height));
    }

    /// <summary>
    /// A punched opening as the new-elevation screen adds it (one panel, no framing system) and a
    /// subframe door in the storefront's first panel.
    /// </summary>
    [Theory]
    [InlineData(true, DoorFrameType.FrameWithoutTransom)]
    [InlineData(false, DoorFrameType.Subframe)]
    public async Task APunchedOpeningAndASubframeGetTheirDoorFrameCut(bool punchedOpening, DoorFrameType frameType)
    {
        var job = PricedJob(withDoor: true);
        var elevation = job.Elevations[0];
        job.Entrances[0].DoorFrame.FrameType = frameType;
        if (punchedOpening)
            (elevation.ElevationType, elevation.NumberOfPanels, elevation.FrameId) = (ElevationTypesEnum.PunchedOpening, 1, null);

        var processed = (await Processed(job)).JobDataCache.Elevations["e1"];

        // The header across the 36" door, the jambs up to its top (84 + 1.75); the leaf's lite
        // inside its 3.5" stiles and rails.
        Assert.Equal(new[] { (CoreJobBuilder.DoorHead, 36), (CoreJobBuilder.DoorJamb, 85.75), (CoreJobBuilder.DoorJamb, 85.75) },
            processed.CutList.Where(c => c.PartNumber is CoreJobBuilder.DoorJamb or CoreJobBuilder.DoorHead)
                .SelectMany(c => Enumerable.Repeat((c.PartNumber, c.Length), c.Quantity)).OrderBy(c => c.PartNumber));
        var leafLite = processed.Metadata.Lites.Single(l => l.IsDoorLeafLite);
        Assert.Equal((29.0, 77.0), (leafLite.Width, leafLite.Height));
    }

    [Fact]
    public async Task TheFramingSystemsGlazingGasketRunsRoundEveryLite()
    {
        const string gasket = "GK710";
        var job = PricedJob();
        job.Elevations[0].Commands.Clear();
        job.Parts.Add(new Part(gasket, "v1") { DisplayPartNumber = gasket, Handling = PartHandling.Measure });
        job.FramingSystems[0].LinealComponents.Add(new LinealComponent { Type = LinealComponentType.GlazingGasket, Parts = new List<LinealPart> { new LinealPart { PartNumber = gasket, Quantity = 1 } } });

        var app = await Processed(job);

        var gaskets = app.JobDataCache.Elevations["e1"].GeneratedMiscPartListItems.Where(m => m.PartNumber == gasket).ToList();
        // The elevation without its horizontal: three lites between the 1.75" members, 113" wide
        // together and 96.5" high, a gasket along each of their 12 edges.
        Assert.Equal(12, gaskets.Count);
        Assert.Equal(2 * 113 + 6 * 96.5, gaskets.Sum(m => m.Length!.Value * m.Quantity), 3);
    }

    [Fact]
    public async Task AFramingSystemAsItsEditorStoresItGetsItsHorizontalAndReceptorCutAndItsAccessoriesCounted()
    {
        const string receptor = "R810", clip = "AC820", block = "AC830", spacer = "FP840";
        var job = PricedJob();
        var system = job.FramingSystems[0];
        // The editor's Continuous Head list, its per-elevation and per-lite accessories and its
        // frame perimeter lineal; the horizontal is the builder's, from the editor's Horizontal list.
        system.HasContinuousHead = true;
        system.Assemblies.Add(CoreJobBuilder.Assembly(AssemblyType.ContinuousHead, receptor, 1.75));
        system.AccessoryLists.Add(new AccessoryList { Type = AccessoryType.PerElevation, AccessoryParts = { new AccessoryPart(clip, null) { Quantity = 2 } } });
        system.AccessoryLists.Add(new AccessoryList { Type = AccessoryType.PerLite, AccessoryParts = { new AccessoryPart(block, null) { Quantity = 4 } } });
        system.LinealComponents.Add(new LinealComponent { Type = LinealComponentType.FramePerimeter, Parts = new List<LinealPart> { new LinealPart { PartNumber = spacer, Quantity = 1 } } });
        job.Parts.Add(new Part(receptor, "v1") { DisplayPartNumber = receptor, Handling = PartHandling.Optimize, Length = 288 });
        job.Parts.Add(new Part(spacer, "v1") { DisplayPartNumber = spacer, Handling = PartHandling.Measure });

        var elevation = (await Processed(job)).JobDataCache.Elevations["e1"];

        var cuts = elevation.CutList.Where(c => c.PartNumber is CoreJobBuilder.Horizontal or receptor)
            .SelectMany(c => Enumerable.Repeat((c.PartNumber, c.Length), c.Quantity)).OrderBy(c => c.PartNumber).ThenByDescending(c => c.Length);
        // The horizontal's two pieces between the verticals of panels 2 and 3, the receptor across
        // the 120" head; the clip twice, four blocks for each of the five lites, the spacer round
        // the 120" x 100" frame.
        Assert.Equal(new[] { (CoreJobBuilder.Horizontal, 37.75), (CoreJobBuilder.Horizontal, 37.625), (receptor, 120.0) }, cuts);
        double Misc(string partNumber) => elevation.GeneratedMiscPartListItems.Where(m => m.PartNumber == partNumber).Sum(m => m.Quantity * (m.Length ?? 1));
        Assert.Equal((2.0, 20.0, 440.0), (Misc(clip), Misc(block), Misc(spacer)));
    }

    /// <summary>
    /// The processed app service as the editor's tool tabs see it with the job's elevation open: the
    /// active elevation (its WPF dispatcher hand-off left out), its metadata and its processing.
    /// </summary>
    private static IAppService Editing(AppService app)
    {
        var job = app.Job!;
        var wrapper = new ElevationWrapper(job.Elevations[0]) { FramingSystem = job.FramingSystems[0] };
        var editing = Fake.Of<IAppService>(out var editingFake);
        editingFake.On("get_Job", _ => job).On("get_ActiveElevation", _ => wrapper)
            .On("get_CurrentElevationMetadata", _ => app.JobDataCache.Elevations[wrapper.Id].Metadata)
            .On(nameof(IAppService.ProcessActiveElevation), _ => app.ProcessElevations(new[] { wrapper.Model }));
        return editing;
    }

    /// <summary>
    /// A splice of the kind named made in the splice tool tab at a typed position, processed and
    /// saved. The choices are set past their setters, which redraw the (WPF) preview lines.
    /// </summary>
    private static async Task AddSpliceInTab(AppService app, string kind, double position, params (string field, object value)[] choices)
    {
        var saved = new TaskCompletionSource();
        var patch = Fake.Of<IJobPatchClient>(out var patchFake);
        patchFake.On(nameof(IJobPatchClient.UpdateJob), _ => { saved.SetResult(); return Task.CompletedTask; });
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var editing = Editing(app);
        var tab = new SpliceToolTabAddViewModel(editing, Fake.Of<IDrawingBehaviorsService>(), new EventAggregator(), new RecordingMessageDialog(),
            new MemoryLocalSettings(), api, Fake.Of<IErrorLogger>(), Fake.Of<IEditorPermissionContext>(), new ErrorContext())
        { ActiveElevation = editing.ActiveElevation };
        foreach (var (field, value) in choices.Append(("_usePosition", true)).Append(("_selectedCommandName", kind)).Append(("_position", position)))
            typeof(SpliceToolTabAddViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(tab, value);
        Assert.True(tab.AddSpliceCommand.CanExecute());
        tab.AddSpliceCommand.Execute();
        await saved.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }

    [Fact]
    public async Task AReceptorSpliceMadeInTheSpliceToolTabIsCut()
    {
        const string receptor = "R810";
        var job = PricedJob();
        var head = CoreJobBuilder.Assembly(AssemblyType.ContinuousHead, receptor, 1.75);
        // A 0.25" gap at each splice, as the splice configuration screen sets it.
        head.SpliceConfigurationModel.BackMemberGap = 0.25;
        job.FramingSystems[0].HasContinuousHead = true;
        job.FramingSystems[0].Assemblies.Add(head);
        job.Parts.Add(new Part(receptor, "v1") { DisplayPartNumber = receptor, Handling = PartHandling.Optimize, Length = 288 });
        var app = await Processed(job);

        // "Receptors / Sub Sill" at a typed position, on the head receptor.
        await AddSpliceInTab(app, SpliceToolTabAddViewModel.SPLICE_TYPE_CONTINUOUS_HEAD_SILL, 50, ("_continuousHeadIsChecked", true));

        // The 120" head receptor in two pieces either side of the gap at 50.
        Assert.Equal(new[] { 69.875, 49.875 }, app.JobDataCache.Elevations["e1"].CutList.Where(c => c.PartNumber == receptor)
            .SelectMany(c => Enumerable.Repeat(c.Length, c.Quantity)).OrderByDescending(l => l));
    }

    /// <summary>
    /// PricedJob's system as the framing-system editor files it with face covers and pressure
    /// plates: each member a B, a P ("P" + its number) and an FC ("C" + its number) row, spliced with
    /// gaps of 0.25 (back member) and 0.125 (plate, cover). The elevation is 160 x 108, caulk 0.5,
    /// of four 37.5625 panels with a horizontal at 36 across them.
    /// </summary>
    private static Job FaceCoverJob()
    {
        var job = PricedJob();
        var system = job.FramingSystems[0];
        (system.HasFaceCovers, system.HasPressurePlates) = (true, true);
        foreach (var assembly in system.Assemblies)
        {
            var rows = assembly.AssemblyParts.ToList();
            foreach (var (member, prefix) in new[] { (MemberType.P, "P"), (MemberType.FC, "C") })
            {
                var part = AssemblyPartFactory.Create(assembly.Type);
                (part.PartNumber, part.Quantity, part.Member) = (prefix + rows[0].PartNumber, 1, member);
                rows.Add(part);
                if (!job.Parts.Any(p => p.PartNumber == part.PartNumber))
                    job.Parts.Add(new Part(part.PartNumber, "v1") { DisplayPartNumber = part.PartNumber, Handling = PartHandling.Optimize, Length = 288 });
            }
            assembly.AssemblyParts = rows;
            assembly.SpliceConfigurationModel = new SpliceConfigurationModel { BackMemberGap = 0.25, PressurePlateGap = 0.125, FaceCoverGap = 0.125 };
        }
        var elevation = job.Elevations[0];
        (elevation.OriginalWidth, elevation.OriginalHeight, elevation.NumberOfPanels, elevation.CaulkJoints) = (160, 108, 4, new QuartetValue<double?>(0.5, 0.5, 0.5, 0.5));
        elevation.Commands.Clear();
        elevation.Commands.Add(new HorizontalCommand { Panels = new[] { 1, 2, 3, 4 }, Y = 36 });
        return job;
    }

    private static IEnumerable<double> Cuts(AppService app, string partNumber) => app.JobDataCache.Elevations["e1"].CutList
        .Where(c => c.PartNumber == partNumber).SelectMany(c => Enumerable.Repeat(c.Length, c.Quantity)).OrderByDescending(l => l);

    [Fact]
    public async Task AHeadAndSillSpliceMadeInTheSpliceToolTabIsCutAtItsPosition()
    {
        var app = await Processed(FaceCoverJob());

        await AddSpliceInTab(app, SpliceToolTabAddViewModel.SPLICE_TYPE_HEAD_SILL, 60, ("_continuousSillIsChecked", true), ("_continuousHeadIsChecked", true));

        // The 159 sill, its plate and cover cut at 60 (gaps 0.25, 0.125); the head over panel 2
        // (37.5625), in which 60 falls, likewise; the end panels' heads run over the jambs.
        Assert.Equal(new[] { 99.375, 59.375 }, Cuts(app, CoreJobBuilder.Sill));
        Assert.Equal(new[] { 99.4375, 59.4375 }, Cuts(app, "C" + CoreJobBuilder.Sill));
        Assert.Equal(new[] { 99.4375, 59.4375 }, Cuts(app, "P" + CoreJobBuilder.Sill));
        Assert.Equal(new[] { 39.3125, 39.3125, 37.5625, 19, 18.3125 }, Cuts(app, CoreJobBuilder.Head));
        Assert.Equal(new[] { 39.3125, 39.3125, 37.5625, 19.0625, 18.375 }, Cuts(app, "C" + CoreJobBuilder.Head));
    }

    [Fact]
    public async Task AHorizontalsSpliceMadeInTheSpliceToolTabCutsTheFaceCoversAndPressurePlates()
    {
        var app = await Processed(FaceCoverJob());

        // All rows (the tab's -1) at X 60.
        await AddSpliceInTab(app, SpliceToolTabAddViewModel.SPLICE_TYPE_HORIZTONAL_PLATE_COVER, 60, ("_selectedHorizontals", new List<int> { -1 }));

        // Each row's cover and plate in two at 60: the sill's run of 159, the horizontal's and
        // the head's piece over panel 2; the back members whole.
        Assert.Equal(new[] { 99.4375, 59.4375 }, Cuts(app, "C" + CoreJobBuilder.Sill));
        Assert.Equal(new[] { 37.5625, 37.5625, 37.5625, 19.0625, 18.375 }, Cuts(app, "P" + CoreJobBuilder.Horizontal));
        Assert.Equal(new[] { 39.3125, 39.3125, 37.5625, 19.0625, 18.375 }, Cuts(app, "C" + CoreJobBuilder.Head));
        Assert.Equal(new[] { 159.0 }, Cuts(app, CoreJobBuilder.Sill));
        Assert.Equal(new[] { 39.3125, 39.3125, 37.5625, 37.5625 }, Cuts(app, CoreJobBuilder.Head));
    }

    [Fact]
    public async Task AMullionOrWallJambPickedInTheAssemblyToolTabListsTheSystemsMembersOfItsType()
    {
        var job = PricedJob();
        var alternate = CoreJobBuilder.Assembly(AssemblyType.Vertical, CoreJobBuilder.Mullion, 2.5);
        (alternate.Id, alternate.Order) = ("FM210", 1);
        job.FramingSystems[0].Assemblies.Add(alternate);
        var app = await Processed(job);
        var editing = Editing(app);
        var tab = new AssemblyToolTabAddViewModel(editing, new EventAggregator(), new RecordingMessageDialog(), Fake.Of<IDrawingBehaviorsService>(),
            Fake.Of<IDataCacheClient>(), new MemoryLocalSettings(), null!, Fake.Of<IErrorLogger>(), Fake.Of<IEditorPermissionContext>(), new ErrorContext());
        tab.Activate();
        // The drawing's pick, as the tab's selection behavior raises it.
        var pick = typeof(AssemblyToolTabAddViewModel).GetMethod("_selectionBehavior_SelectedEntitiesChanged", BindingFlags.NonPublic | BindingFlags.Instance)!;
        IEnumerable<string> Offered(int verticalNumber)
        {
            pick.Invoke(tab, new object?[] { null, new AlternateSelectionEventArgs(new List<object> { editing.CurrentElevationMetadata!.Verticals[verticalNumber] }) });
            Assert.True(tab.SaveCommand.CanExecute());
            return tab.Assemblies.Select(a => a.Id);
        }

        Assert.Equal(new[] { "Vertical", "FM210" }, Offered(1));
        Assert.Equal(new[] { "LeftJamb" }, Offered(0));
    }

    [Fact]
    public async Task AnIntermediateHorizontalAlternatedInTheAssemblyTabIsCutFromTheAlternate()
    {
        const string alternate = "I410";
        var job = PricedJob();
        var other = CoreJobBuilder.Assembly(AssemblyType.ExtentionMember, alternate, 1.75);
        other.Id = "H2";
        job.FramingSystems[0].Assemblies.Add(other);
        job.Parts.Add(new Part(alternate, "v1") { DisplayPartNumber = alternate, Handling = PartHandling.Optimize, Length = 288 });
        var elevation = job.Elevations[0];
        // As the assembly tab saves it for the horizontal's piece in panel 2: the piece's type and
        // its index among that panel's horizontals (sill, horizontal, head).
        var horizontal = elevation.Commands.OfType<HorizontalCommand>().Single();
        elevation.Commands.Add(new UpdateAssemblyCommand { Type = AssemblyType.ExtentionMember, AssemblyId = other.Id, ParentCommandId = horizontal.Id, MetaColumnNumber = 2, HorizontalIndex = 1 });

        var cuts = (await Processed(job)).JobDataCache.Elevations["e1"].CutList;

        // Panel 2's piece from the alternate, panel 3's from the system's horizontal.
        int Count(string partNumber) => cuts.Where(c => c.PartNumber == partNumber).Sum(c => c.Quantity);
        Assert.Equal((1, 1), (Count(alternate), Count(CoreJobBuilder.Horizontal)));
    }

    [Fact]
    public async Task TheHeadsOverAnUpAndOverPairReachingTheHeadRunAsOneHeader()
    {
        var job = PricedJob(withDoor: true);
        var elevation = job.Elevations[0];
        (elevation.OriginalWidth, elevation.NumberOfPanels, elevation.CaulkJoints) = (160, 4, new QuartetValue<double?>(0.25, 0.25, 0.25, 0.25));
        elevation.Commands.Clear();
        elevation.Commands.Add(new EntranceCommand { EntranceId = "en1", Code = "D1", StartPanel = 2, EndPanel = 3 });
        // A 72 x 97.75 Up & Over pair whose 2" header reaches the head (100 less the caulk).
        var entrance = job.Entrances[0];
        (entrance.DoorFrame.FrameType, entrance.DoorFrame.Width, entrance.DoorFrame.Height, entrance.DoorFrame.Hand) = (DoorFrameType.FrameWithoutTransom, 72, 97.75, Hand.Pair);
        entrance.DoorFrame.Assemblies.Single(a => a.Type == AssemblyType.DoorHeader).Profile = 2;
        (entrance.DoorLeaf1.Hand, entrance.DoorLeaf1.OpeningWidth, entrance.DoorLeaf1.OpeningHeight) = (Hand.Pair, 72, 97.75);

        var cuts = (await Processed(job)).JobDataCache.Elevations["e1"].CutList;

        // One header across panels 2 and 3 and the mullion between them.
        Assert.Equal(new[] { 72.0 }, cuts.Where(c => c.PartNumber == CoreJobBuilder.DoorHead).SelectMany(c => Enumerable.Repeat(c.Length, c.Quantity)));
    }

    [Fact]
    public async Task ADoorWiderThanTheFixedPanelItSitsInReachesTheEditorsConflictCheckOnceAndLeavesTheListWhenThePanelIsUnfixed()
    {
        var job = PricedJob(withDoor: true);
        var elevation = job.Elevations[0];
        // A 36" subframe (jambs 2 and 2.25, 40.25 in all) in panel 2, which a Width Panel Command fixes at 38.
        elevation.Commands.Clear();
        elevation.Commands.Add(new EntranceCommand { EntranceId = "en1", Code = "D1", StartPanel = 2, EndPanel = 2 });
        elevation.Commands.Add(new FixedWidthCommand { Panels = new List<int> { 2 }, Width = 38 });
        var frame = job.Entrances[0].DoorFrame;
        frame.FrameType = DoorFrameType.Subframe;
        frame.Assemblies.Single(a => a.Type == AssemblyType.LeftDoorJamb).Profile = 2;
        frame.Assemblies.Single(a => a.Type == AssemblyType.RightDoorJamb).Profile = 2.25;
        var (app, errors, events) = WithTheEnginesErrorList(job);
        // What the editor's conflict check finds in the error list after each metadata generation.
        var found = new List<JobError[]>();
        events.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(_ => found.Add(errors.JobErrors.Where(e => e.Code == "E035").ToArray()), true);

        await app.ProcessElevations(app.JobDataCache.Elevations.Values);

        // One conflict, with the panels its dialog reads.
        var conflict = Assert.Single(Assert.Single(found));
        Assert.Equal(("e1", "2-2"), (conflict.ElevationId, string.Join("-", conflict.ExData)));

        // The dialog's Unfix, then the editor's reprocessing of the dirty elevation.
        await new FixedPanelConflictResolver().ResolveByUnfixingPanelsAsync(new ElevationWrapper(elevation), new[] { 2 });
        await app.ProcessElevations();

        // The check found the conflict once and now finds nothing: the list holds no E035, and
        // the panel takes the door's 40.25.
        Assert.Equal(new[] { 1, 0 }, found.Select(f => f.Length));
        Assert.DoesNotContain(errors.JobErrors, e => e.Code == "E035");
        var metadata = app.JobDataCache.Elevations["e1"].Metadata;
        Assert.Equal(40.25, metadata.Panels[1].Width, 6);
        Assert.Single(metadata.Entrances);
    }

    [Theory]
    [InlineData(1)] // the wall beside its left jamb: the flat filler's E036 is listed too
    [InlineData(2)] // a side panel beside each jamb
    public async Task AnEntranceWithNoPocketFillerListsE037Once(int panel)
    {
        var job = PricedJob(withDoor: true);
        job.Elevations[0].Commands.Clear();
        job.Elevations[0].Commands.Add(new EntranceCommand { EntranceId = "en1", Code = "D1", StartPanel = panel, EndPanel = panel });
        var (app, errors, _) = WithTheEnginesErrorList(job);

        await app.ProcessElevations(app.JobDataCache.Elevations.Values);

        Assert.Single(errors.JobErrors, e => e.Code == "E037");
    }

    [Fact]
    public async Task APerLiteAPerHorizontalAndAPerFootSillRuleGiveMinutes()
    {
        var job = PricedJob();
        job.LaborRulesets.Add(new LaborRuleset("r1", "ds", "Crew")
        {
            LineItems = new List<LaborRule>
            {
                new LaborRule("Glaze", LaborCategory.Fabrication, LaborApplication.PerLite, 2),
                new LaborRule("Clip horizontal", LaborCategory.Fabrication, LaborApplication.PerHorizontal, 3),
                new LaborRule("Set sill", LaborCategory.Installation, LaborApplication.PerSillUnitMeasure, 3),
            }
        });
        job.Elevations[0].Labor = new ElevationLaborRules { RulesetId = "r1" };

        var summary = (await Processed(job)).JobDataCache.Elevations["e1"].LaborSummary;

        // 2 minutes for each of the 5 lites and 3 for each of the horizontal's 2 pieces; 3 a foot
        // along the 120" (10') sill.
        Assert.Equal((16.0, 30.0), (summary.FabMinutes, summary.InstallMinutes));
    }

    [Fact]
    public async Task APairDoorGetsItsLeafMembersAndLites()
    {
        const string rail = "RL900", lockStile = "LS910", meetingStile = "MS920";
        var job = PricedJob(withDoor: true);
        var leaf = job.Entrances[0].DoorLeaf1;
        (leaf.Hand, leaf.ActiveLeaf) = (Hand.Pair, ActiveLeaf.Left);
        leaf.Assemblies.Add(CoreJobBuilder.LeafAssembly(AssemblyType.HingeStile, CoreJobBuilder.Stile));
        leaf.Assemblies.Add(CoreJobBuilder.LeafAssembly(AssemblyType.LockStile, lockStile));
        leaf.Assemblies.Add(CoreJobBuilder.LeafAssembly(AssemblyType.MeetingStile, meetingStile));
        leaf.Assemblies.Add(CoreJobBuilder.LeafAssembly(AssemblyType.TopRail, rail));
        leaf.Assemblies.Add(CoreJobBuilder.LeafAssembly(AssemblyType.BottomRail, rail));
        foreach (var number in new[] { CoreJobBuilder.Stile, rail, lockStile, meetingStile })
            job.Parts.Add(new Part(number, "v1") { DisplayPartNumber = number, Handling = PartHandling.Optimize, Length = 288 });

        var app = await Processed(job);
        var elevation = app.JobDataCache.Elevations["e1"];

        // Two hinge stiles outside; the active left leaf meets the right on its lock stile, the
        // right on its meeting stile; a top and a bottom rail for each leaf.
        int Count(string partNumber) => elevation.CutList.Where(c => c.PartNumber == partNumber).Sum(c => c.Quantity);
        Assert.Equal((2, 1, 1, 4), (Count(CoreJobBuilder.Stile), Count(lockStile), Count(meetingStile), Count(rail)));
        Assert.Equal(2, elevation.Metadata.Lites.Count(l => l.IsDoorLeafLite));
    }

    [Fact]
    public async Task ABarHoldsCutsOfOneFinish()
    {
        var job = PricedJob();
        var bronze = new Finish("f2", "v1", "Bronze");
        job.Finishes.Add(bronze);
        foreach (var part in job.Parts)
            part.Prices.Add(new PartFinish(bronze.Id) { Price = 12m });
        var second = CoreJobBuilder.BuildJob(withDoor: false).Elevations[0];
        (second.Id, second.Code, second.FinishId) = ("e2", "B", bronze.Id);
        job.Elevations.Add(second);

        var app = await Processed(job);

        // The mullions of both elevations would share bars; each finish gets its own.
        var stocks = app.JobDataCache.StockList;
        Assert.Contains(stocks, s => s.FinishName == "Bronze");
        Assert.All(stocks, s => Assert.All(s.Pieces.Where(c => c.Label != "CleanUpCut"), c => Assert.Equal(s.FinishName, c.Finish.Name)));
    }

    [Fact]
    public async Task ACutTheUserAddedIsMadeInTheElevationsFinish()
    {
        var job = PricedJob();
        job.CutListModifications.Add(new CutListModification(CoreJobBuilder.Mullion, "e1", "extra") { Quantity = 1, Length = 50, State = CutListItemState.Added });

        var app = await Processed(job);

        var added = Assert.Single(app.JobDataCache.Elevations["e1"].CutList, c => c.Label == "extra");
        Assert.Equal("Clear Anodized", added.Finish?.Name);
    }

    [Fact]
    public async Task ACutDeletedAndAGlassCutExcludedStayOutWhenReprocessedAndOutOfTheExport()
    {
        var job = PricedJob();
        job.GlassProducts.Add(new GlassProduct("1in IGU", "t1", false) { Id = "g1", TotalMaterialThickness = 1 });
        job.Elevations[0].Commands.Add(new GlassCommand(0, 0, "g1", true, false));
        var app = await Processed(job);
        var mullion = app.JobDataCache.Elevations["e1"].UnexpandedCutList.First(c => c.PartNumber == CoreJobBuilder.Mullion);
        var lite = app.JobDataCache.Elevations["e1"].GlassCuts[0];
        // As the cut list and the glass table store them: a tombstone of the generated cut, an excluded lite.
        job.CutListModifications.Add(new CutListModification(mullion.PartNumber, "e1", mullion.Label) { Id = "d1", Quantity = mullion.Quantity, Length = mullion.Length, State = CutListItemState.Deleted });
        job.GlassListModifications.Add(new GlassCutModification(null, "g1", "e1", lite.Quantity, lite.GlassCutDimension.Width, lite.GlassCutDimension.Height, GlassCutState.Excluded) { PanelIndex = lite.PanelIndex, RowIndex = lite.RowIndex });

        await app.ProcessElevations(app.JobDataCache.Elevations.Values);

        var elevation = app.JobDataCache.Elevations["e1"];
        Assert.Equal(CutListItemState.Deleted, Assert.Single(elevation.UnexpandedCutList, c => c.Key == mullion.Key).State);
        Assert.DoesNotContain(app.JobDataCache.StockList.SelectMany(s => s.Pieces), c => c.Key == mullion.Key);
        var export = Assert.Single(new JobExportBuilder(new FinalPartsService(null), new FinalGlassService(null, new MemoryLocalSettings())).Build(app.JobDataCache, false).Elevations);
        Assert.Equal(elevation.UnexpandedCutList.Count(c => c.PartNumber == CoreJobBuilder.Mullion) - 1, export.Parts.Count(p => p.PartNumber == CoreJobBuilder.Mullion));
        // The five lites of the frame but the excluded one.
        Assert.Equal(4, export.Glass.Count);
    }

    [Fact]
    public async Task ABarTakenFromInventoryIsNotPriced()
    {
        var job = PricedJob();
        job.Inventory.Add(new InventoryItem(CoreJobBuilder.Mullion, 240f));
        var app = await Processed(job);
        var cache = app.JobDataCache;
        var service = new FinalPartsService(null);

        var parts = service.CreateFinalPartsList(cache).ToList();

        // Both mullions go on the inventory bar: none is bought, every other bar is.
        Assert.Contains(cache.StockList, s => s.IsInventoryItem && s.PartNumber == CoreJobBuilder.Mullion);
        Assert.DoesNotContain(parts, p => p.PartNumber == CoreJobBuilder.Mullion);
        var (stock, entrances, misc) = service.GetMaterialTotals(parts, useUnitPricing: false);
        Assert.Equal(cache.StockList.Count(s => !s.IsInventoryItem) * BarPrice, stock + entrances + misc);
    }

    [Fact]
    public async Task EveryBarCarriesItsFinishAndPrice()
    {
        var app = await Processed(PricedJob());
        var source = new FendeVioRuntimeDataSource(app, DispatchProxy.Create<IUserSettingsService, RuntimeDataSourceTests.TeamSettingsOnly>(),
            new FinalPartsService(null), null, new EventAggregator(), null, null, null, null);

        Assert.All(app.JobDataCache.StockList, s => Assert.Equal(("f1", "Clear Anodized"), (s.FinishId, s.FinishName)));
        var rows = source.GetStocks();
        Assert.NotEmpty(rows);
        Assert.All(rows, r => Assert.Equal(("Clear Anodized", BarPrice), (r.FinishName, r.PartPricePerPackage)));
    }
}
