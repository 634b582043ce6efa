/*
 * Drives the editor's tool-tab view models: horizontal add and delete, merge, exclude, assembly,
 * doors, panel and labor. Each test checks the elevation commands they leave and that they save
 * the job. Most tests replace services with Fake.Of proxies that answer members by name and record
 * calls. Services wires an IApiClient whose JobPatchClient fake records UpdateJob, and Saved looks
 * for that call with the test's job. The exclude and assembly tests run against the StandIn server
 * instead: OpenOnStandInAsync creates and reloads a job and seeds the real dispatcher, then the
 * test flushes it and reads the job back. Tests that run a command await Task.Yield() once before
 * asserting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Labor;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel;
using FendeVio.Modules.Main.UI.Labor;
using FendeVio.UI.Common.Prism;
using Estimating.Tests.Server;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The editor's tool tabs of src/Modules/Main/UI/Editor/ToolTabs.</summary>
public class EditorToolTabsTests
{
    [Fact]
    public async Task Adding_a_horizontal_above_the_frame_bottom_puts_it_on_the_selected_panels_moves_the_glass_above_up_a_row_and_saves_the_job()
    {
        var assembly = new FramingSystemAssembly { Id = "H1", Type = AssemblyType.ExtentionMember, Name = "Horizontal" };
        var framingSystem = new FramingSystem();
        framingSystem.Assemblies.Add(assembly);
        // The upper glass starts in row 1 with its lite at Y 60, and the lower glass in row 0 with
        // its lite at Y 0.
        var upperGlass = new GlassCommand(1, 1, "G1", false, false) { Id = "GC1" };
        var lowerGlass = new GlassCommand(0, 1, "G1", false, false) { Id = "GC0" };
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.AddRange(new ElevationCommand[] { upperGlass, lowerGlass });
        var wrapper = new ElevationWrapper(elevation) { FramingSystem = framingSystem };
        var metadata = new ElevationMetadata { FrameHeight = 100 };
        // Three full-height panels on a frame 100 high. Panels 1 and 2 are selected below.
        metadata.Panels.AddRange(new[] { 1, 2, 3 }.Select(n => new MetaPanel { Number = n, Y = 0, TopY = 100 }));
        metadata.Lites.Add(new MetaLite { Y = 60, GlassCommandId = "GC1" });
        metadata.Lites.Add(new MetaLite { Y = 0, GlassCommandId = "GC0" });
        var job = new Job { Vendor = new Vendor("V1", "Vendor") };

        // Wires the fakes inline, the same way Services does, and keeps the patch client's
        // recorder to check the save.
        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_ActiveElevation", _ => wrapper).On("get_Job", _ => job).On("get_CurrentElevationMetadata", _ => metadata);
        var permissions = Fake.Of<IEditorPermissionContext>(out var permissionFake);
        permissionFake.On("get_CanEditActiveJob", _ => true);

        var viewModel = new HorizontalToolTabAddViewModel(app, new EventAggregator(), new RecordingMessageDialog(),
            Fake.Of<IDrawingBehaviorsService>(), new MemoryLocalSettings(), api, Fake.Of<IErrorLogger>(), permissions,
            Fake.Of<IErrorContext>());
        viewModel.Activate();
        viewModel.OnNavigatedTo(new NavigationContext(null!, null!, new NavigationParameters()));
        viewModel.SelectedPanels.Add(1);
        viewModel.SelectedPanels.Add(2);
        // 36 above the frame bottom lies between the lower lite (Y 0) and the upper lite (Y 60).
        viewModel.HorizontalWrapper.Position = 36;
        Assert.True(viewModel.AddHorizontalCommand.CanExecute());

        viewModel.AddHorizontalCommand.Execute();
        await Task.Yield();

        var added = Assert.Single(elevation.Commands.OfType<HorizontalCommand>());
        Assert.Equal(36, added.Y);
        // The horizontal lands only on the selected panels, at the given position, using the
        // framing system's assembly H1.
        Assert.Equal(new List<int> { 1, 2 }, added.Panels);
        Assert.Equal("H1", added.AssemblyId);
        // The new horizontal adds a row below the upper lite, so its glass moves from row 1 to row
        // 2, while the lower glass stays in row 0.
        Assert.Equal(2, upperGlass.RowIndex);
        Assert.Equal(0, lowerGlass.RowIndex);
        Assert.True(elevation.IsDirty);
        Assert.Contains(appFake.Calls, c => c.Name == nameof(IAppService.ProcessActiveElevation));
        // A save is an UpdateJob call on the patch client with the very job instance the app
        // service returned.
        Assert.Contains(patchCalls.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob) && c.Args![0] == job);
    }
    [Fact]
    public async Task Adding_a_horizontal_above_the_highest_horizontal_of_a_panel_with_only_its_sill_and_head_measures_from_the_frame_bottom()
    {
        var assembly = new FramingSystemAssembly { Id = "H1", Type = AssemblyType.ExtentionMember, Name = "Horizontal" };
        var framingSystem = new FramingSystem();
        framingSystem.Assemblies.Add(assembly);
        var elevation = new Elevation { Id = "E1" };
        var wrapper = new ElevationWrapper(elevation) { FramingSystem = framingSystem };
        var metadata = new ElevationMetadata { FrameHeight = 100 };
        var panel = new MetaPanel { Number = 1, Y = 0, TopY = 100 };
        // Only a sill at Y 0 and a head at Y 98 bound the panel.
        panel.Horizontals.Add(new MetaHorizontal(new FramingSystemAssembly { Type = AssemblyType.Sill, Profile = 4 }) { Y = 0 });
        panel.Horizontals.Add(new MetaHorizontal(new FramingSystemAssembly { Type = AssemblyType.Head, Profile = 2 }) { Y = 98 });
        metadata.Panels.Add(panel);
        var (app, appFake, api, _) = Services(new Job { Vendor = new Vendor("V1", "Vendor") }, wrapper);
        appFake.On("get_CurrentElevationMetadata", _ => metadata);
        var permissions = Fake.Of<IEditorPermissionContext>(out var permissionFake);
        permissionFake.On("get_CanEditActiveJob", _ => true);
        var viewModel = new HorizontalToolTabAddViewModel(app, new EventAggregator(), new RecordingMessageDialog(),
            Fake.Of<IDrawingBehaviorsService>(), new MemoryLocalSettings(), api, Fake.Of<IErrorLogger>(), permissions,
            Fake.Of<IErrorContext>());
        viewModel.Activate();
        viewModel.OnNavigatedTo(new NavigationContext(null!, null!, new NavigationParameters()));
        viewModel.SelectedPanels.Add(1);
        // Measures the position from the panel's highest horizontal instead of from the frame
        // bottom.
        viewModel.PointOfOrigin = "above the highest horizontal";
        viewModel.HorizontalWrapper.Position = 36;

        viewModel.AddHorizontalCommand.Execute();
        await Task.Yield();

        // The panel has no horizontal between its tracks, so the origin is 0, not the sill's top.
        Assert.Equal(36, Assert.Single(elevation.Commands.OfType<HorizontalCommand>()).Y);
    }

    [Fact]
    public async Task Deleting_equally_spaced_horizontals_keeps_the_glass_of_the_bottom_row_in_its_row_and_saves_the_job()
    {
        // A command of two equally spaced horizontals. Deleting it must not move the bottom glass
        // out of row 0.
        var spaced = new SpacedHorizontalCommand { Count = 2, AssemblyId = "H1" };
        var bottomGlass = new GlassCommand(0, 1, "G1", false, false) { Id = "GC0" };
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.AddRange(new ElevationCommand[] { spaced, bottomGlass });
        var wrapper = new ElevationWrapper(elevation);
        var metadata = new ElevationMetadata { FrameHeight = 100 };
        metadata.Lites.Add(new MetaLite { Y = 0, GlassCommandId = "GC0" });
        var job = new Job { Vendor = new Vendor("V1", "Vendor") };
        var (app, appFake, api, patch) = Services(job, wrapper);
        // The delete also reads the job data cache, so it is answered here.
        appFake.On("get_CurrentElevationMetadata", _ => metadata).On("get_JobDataCache", _ => new JobDataCache(job));
        var viewModel = new HorizontalToolTabViewModel(app, new EventAggregator(), new RecordingMessageDialog(), new MemoryLocalSettings(),
            Fake.Of<IErrorLogger>(), api, Fake.Of<IDrawingBehaviorsService>(), Fake.Of<IEditorPermissionContext>());
        viewModel.OnActiveElevationChanged(wrapper);

        // Deleted by the command's id. Afterwards only the glass command remains.
        viewModel.DeleteHorizontalCommand.Execute(spaced.Id);
        await Task.Yield();

        Assert.Equal(new ElevationCommand[] { bottomGlass }, elevation.Commands);
        Assert.Equal(0, bottomGlass.RowIndex);
        Assert.True(Saved(patch, job));
    }

    /// <summary>The fakes of a tab that saves through IApiClient: the app service answers the job and the elevation.</summary>
    private static (IAppService App, Fake AppFake, IApiClient Api, Fake Patch) Services(Job job, ElevationWrapper wrapper)
    {
        // The returned Fake is the patch client's call recorder, not the client itself. Saved
        // inspects it.
        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_ActiveElevation", _ => wrapper).On("get_Job", _ => job);
        return (app, appFake, api, patchCalls);
    }

    /// <summary>
    /// Compares the argument by reference: only an UpdateJob carrying this exact job counts.
    /// </summary>
    private static bool Saved(Fake patch, Job job) =>
        patch.Calls.Any(c => c.Name == nameof(IJobPatchClient.UpdateJob) && c.Args![0] == job);

    /// <summary>A job holding the elevation, created on the API stand-in and opened as the editor opens it.</summary>
    private static async Task<(ApiClient Api, JobUpdateDispatcher Dispatcher, Job Job)> OpenOnStandInAsync(StandIn server, ElevationCommand command)
    {
        var (api, _) = await server.SessionAsync("team-a", "session-1");
        var elevation = new Elevation { Id = "E1", Name = "A" };
        elevation.Commands.Add(command);
        var created = await api.Jobs.CreateAsync(new Job { Name = "Lobby", Elevations = { elevation } });
        // Reloaded from the server so that the job, its ids and its token are those the editor
        // would open with. Seeding the dispatcher with this model makes later flushes patch
        // against it.
        var model = await api.Jobs.GetByJobIdAsync(created.Id);
        Assert.Single(model.Job.Elevations[0].Commands);
        var dispatcher = (JobUpdateDispatcher)api.JobPatchClient;
        dispatcher.SetSavedJobState(model);
        return (api, dispatcher, model.Job);
    }

    [Fact]
    public async Task Picking_a_merged_lite_in_delete_mode_removes_its_merge_and_saves_the_job()
    {
        var elevation = new Elevation { Id = "E1" };
        // A merge spanning panels 1 and 2, starting at horizontal row 0.
        elevation.Commands.Add(new MergeCommand { FromPanel = 1, ToPanel = 2, FromHorizontal = 0, ToHorizontal = -1 });
        var job = new Job();
        var (app, appFake, api, patch) = Services(job, new ElevationWrapper(elevation));
        var dialog = new RecordingMessageDialog();
        var viewModel = new MergeToolTabViewModel(app, new EventAggregator(), dialog, new MemoryLocalSettings(), api,
            Fake.Of<IDrawingBehaviorsService>(), Fake.Of<IEditorPermissionContext>());

        // A pick that carries no lite is reported instead of escaping the event handler.
        viewModel.DeleteExistingMerge(null!, new LiteSelectionChangedEventArgs(new List<MetaLite>()));
        // The empty pick is reported through exactly one dialog.
        Assert.Single(dialog.Shown);

        // A lite from row 0 to row 1 over panels 1 and 2 matches the merge's panels and starting
        // row, so that merge is the one removed.
        var lite = new MetaLite { BottomHorizontal = new MetaHorizontal(null!) { RowNumber = 0 }, TopHorizontal = new MetaHorizontal(null!) { RowNumber = 1 } };
        lite.PanelNumbers.AddRange(new[] { 1, 2 });
        viewModel.DeleteExistingMerge(null!, new LiteSelectionChangedEventArgs(new List<MetaLite> { lite }));
        await Task.Yield();

        Assert.Empty(elevation.Commands);
        Assert.True(elevation.IsDirty);
        Assert.Contains(appFake.Calls, c => c.Name == nameof(IAppService.ProcessElevations));
        Assert.True(Saved(patch, job));
    }

    [Fact]
    public async Task Deleting_an_exclude_removes_it_from_the_list_and_the_job_saved_on_the_server()
    {
        await using var server = await StandIn.StartAsync();
        var (api, dispatcher, job) = await OpenOnStandInAsync(server, new ExcludeCommand { Type = "Vertical", Number = 2 });
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        var viewModel = new ExcludeToolTabViewModel(app, new EventAggregator(), api, new MemoryLocalSettings(),
            Fake.Of<IDrawingBehaviorsService>(), Fake.Of<IEditorPermissionContext>());
        viewModel.OnActiveElevationChanged(new ElevationWrapper(job.Elevations[0]));

        // The exclude list holds the one loaded command. Deleting it by id and flushing sends the
        // change, and reloading confirms the server no longer has it.
        viewModel.DeleteExcludeCommand.Execute(Assert.Single(viewModel.Excluded).Id);
        Assert.True(await dispatcher.FlushAsync());

        Assert.Empty(viewModel.Excluded);
        var saved = await api.Jobs.GetByJobIdAsync(job.Id);
        Assert.Empty(saved.Job.Elevations[0].Commands);
    }

    [Fact]
    public async Task Deleting_an_assembly_assignment_removes_it_from_the_job_saved_on_the_server()
    {
        await using var server = await StandIn.StartAsync();
        // A mullion assignment at column 1. Its generated Id is what the delete command takes.
        var assignment = new UpdateAssemblyCommand { AssemblyId = "A2", Type = AssemblyType.Mullion, MetaColumnNumber = 1 };
        var (api, dispatcher, job) = await OpenOnStandInAsync(server, assignment);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        var viewModel = new AssemblyToolTabViewModel(app, new EventAggregator(), api, new MemoryLocalSettings(),
            Fake.Of<IDrawingBehaviorsService>(), Fake.Of<IEditorPermissionContext>())
        { ActiveElevation = new ElevationWrapper(job.Elevations[0]) };

        viewModel.DeleteElementCommand.Execute(assignment.Id);
        Assert.True(await dispatcher.FlushAsync());

        var saved = await api.Jobs.GetByJobIdAsync(job.Id);
        Assert.Empty(saved.Job.Elevations[0].Commands);
        // Besides saving, the delete reprocesses the active elevation.
        Assert.Contains(appFake.Calls, c => c.Name == nameof(IAppService.ProcessElevation));
    }

    [Fact]
    public async Task Deleting_an_assembly_assignment_whose_reprocess_fails_tells_the_user()
    {
        await using var server = await StandIn.StartAsync();
        var assignment = new UpdateAssemblyCommand { AssemblyId = "A2", Type = AssemblyType.Mullion, MetaColumnNumber = 1 };
        var (api, _, job) = await OpenOnStandInAsync(server, assignment);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job)
            .On(nameof(IAppService.ProcessElevation), _ => throw new InvalidOperationException("The framing system is missing."));
        // A notifier with an empty display callback, which keeps its notifications for the assert.
        var toaster = new ToastNotifications.Notifier(_ => { });
        var viewModel = new AssemblyToolTabViewModel(app, new EventAggregator(), api, new MemoryLocalSettings(),
            Fake.Of<IDrawingBehaviorsService>(), Fake.Of<IEditorPermissionContext>())
        { ActiveElevation = new ElevationWrapper(job.Elevations[0]), QuickToaster = toaster };

        viewModel.DeleteElementCommand.Execute(assignment.Id);
        await Task.Yield();

        Assert.Equal("The framing system is missing.", Assert.Single(toaster.Notifications).Message);
    }

    [Fact]
    public async Task Deleting_a_door_removes_the_entrance_command_of_its_panel_and_saves_the_job()
    {
        // The first door spans panels 2 and 3, and the other starts at 4. Deleting by panel 2
        // removes only the first.
        var door = new EntranceCommand { EntranceId = "EN1", StartPanel = 2, EndPanel = 3 };
        var other = new EntranceCommand { EntranceId = "EN2", StartPanel = 4 };
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.AddRange(new ElevationCommand[] { door, other });
        var wrapper = new ElevationWrapper(elevation);
        var job = new Job();
        var (app, _, api, patch) = Services(job, wrapper);
        var viewModel = DoorsToolTab(app, api, wrapper);

        viewModel.DeleteEntranceCommand.Execute(2);
        await Task.Yield();

        Assert.Equal(new ElevationCommand[] { other }, elevation.Commands);
        Assert.True(Saved(patch, job));
    }

    [Fact]
    public async Task Deleting_a_door_before_any_drawing_keeps_the_elevations_centerlines_where_they_were()
    {
        var door = new EntranceCommand { EntranceId = "EN1", StartPanel = 2, EndPanel = 2 };
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.Add(door);
        // A centerline whose current and original positions are both 40.
        elevation.CenterLines.Add(new CenterLine { VerticalNumber = 1, Position = 40, OriginalPosition = 40 });
        var wrapper = new ElevationWrapper(elevation);
        var (app, _, api, _) = Services(new Job(), wrapper);
        var viewModel = DoorsToolTab(app, api, wrapper);

        // No drawing has reported its verticals to the tab yet.
        viewModel.DeleteEntranceCommand.Execute(2);
        await Task.Yield();

        // OriginalPosition is still 40: with no reported verticals, the delete leaves the
        // centerlines as they were.
        Assert.Equal(40, Assert.Single(elevation.CenterLines).OriginalPosition);
        Assert.Empty(elevation.Commands);
    }

    [Fact]
    public async Task Editing_a_door_drops_the_generated_splices_of_its_verticals_only()
    {
        var door = new EntranceCommand { EntranceId = "EN1", StartPanel = 3, EndPanel = 4 };
        // The door covers panels 3 and 4. One generated vertical splice selects 3, at the door;
        // the other selects 5, beyond it.
        var atDoor = new SpliceCommand { Type = SpliceType.Vertical, IsAutomaticallyGenerated = true, Selection = new List<int> { 3 } };
        var beyondDoor = new SpliceCommand { Type = SpliceType.Vertical, IsAutomaticallyGenerated = true, Selection = new List<int> { 5 } };
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.AddRange(new ElevationCommand[] { door, atDoor, beyondDoor });
        var wrapper = new ElevationWrapper(elevation);
        var job = new Job();
        var (app, _, api, patch) = Services(job, wrapper);
        var viewModel = DoorsToolTab(app, api, wrapper);

        viewModel.UpdateAssemblyCommand(door);
        await Task.Yield();

        // The splice at the door is gone, the one beyond it is kept, and the door command ends up
        // after it.
        Assert.Equal(new ElevationCommand[] { beyondDoor, door }, elevation.Commands);
        Assert.True(Saved(patch, job));
    }

    [Fact]
    public async Task Editing_a_shared_door_leaf_into_a_copy_for_this_elevation_resizes_the_copys_frame_only()
    {
        // One entrance with a frame 84 high, used below by elevations E1 and E2.
        var shared = new Entrance
        {
            Id = "EN1", Description = "Pair",
            DoorFrame = new DoorFrame("Frame") { Id = "F1", Height = 84, Width = 72 },
            DoorLeaf1 = new DoorLeaf { Id = "L1", OpeningHeight = 84, OpeningWidth = 72 },
        };
        var door = new EntranceCommand { EntranceId = "EN1", StartPanel = 1, EndPanel = 1 };
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.Add(door);
        var other = new Elevation { Id = "E2" };
        other.Commands.Add(new EntranceCommand { EntranceId = "EN1", StartPanel = 1, EndPanel = 1 });
        var job = new Job { VendorId = "V1", Elevations = { elevation, other }, Entrances = { shared } };
        var cache = new JobDataCache(job);
        // Every cached elevation's metadata maps the door to the shared entrance, so the tab sees
        // the entrance in use in more than one elevation.
        foreach (var cached in cache.Elevations.Values)
            cached.Metadata = new ElevationMetadata { Entrances = { new MetaEntrance(door, shared) } };
        var wrapper = new ElevationWrapper(elevation);
        var (app, appFake, api, _) = Services(job, wrapper);
        appFake.On("get_JobDataCache", _ => cache);
        var dialog = Fake.Of<IMessageDialog>(out var dialogFake);
        // Every prompt is answered Yes. Per the asserts, this takes the path that copies the
        // entrance for this elevation.
        dialogFake.On(nameof(IMessageDialog.PromptModal), _ => ModalReturn.Yes);
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        // The leaf editor dialog returns leaf L1 with its opening height raised from 84 to 96.
        windowsFake.On(nameof(IWindowManager.ShowDialog), _ => new DoorLeaf { Id = "L1", OpeningHeight = 96, OpeningWidth = 72 });
        var logger = new UpdatesPanelTests.Logger();
        var viewModel = new DoorsToolTabViewModel(app, new EventAggregator(), new MemoryLocalSettings(), dialog,
            Fake.Of<IJobOperationsService>(), logger, api, Fake.Of<IDrawingBehaviorsService>(),
            Fake.Of<IEditorPermissionContext>(), Fake.Of<IUserSettingsService>())
        { ActiveElevation = wrapper, WindowManager = windows };

        // Edits the leaf of the door at panel 1.
        viewModel.EditDoorLeafCommand.Execute(1);
        await Task.Yield();

        Assert.Empty(logger.Caught);
        // The door now points at a new entrance whose frame height follows the edited leaf (96),
        // while the shared entrance keeps 84, and nothing was logged as caught.
        Assert.NotEqual("EN1", door.EntranceId);
        Assert.Equal(96, job.Entrances.Single(e => e.Id == door.EntranceId).DoorFrame!.Height);
        Assert.Equal(84, shared.DoorFrame.Height);
    }

    private static DoorsToolTabViewModel DoorsToolTab(IAppService app, IApiClient api, ElevationWrapper wrapper) =>
        new(app, new EventAggregator(), new MemoryLocalSettings(), new RecordingMessageDialog(),
            Fake.Of<IJobOperationsService>(), Fake.Of<IErrorLogger>(), api, Fake.Of<IDrawingBehaviorsService>(),
            Fake.Of<IEditorPermissionContext>(), Fake.Of<IUserSettingsService>())
        { ActiveElevation = wrapper };

    [Fact]
    public async Task Deleting_a_panel_width_removes_its_command_and_saves_the_job()
    {
        // A fixed width of 30 on panel 1. The delete takes the command's id.
        var width = new FixedWidthCommand { Width = 30, Panels = new List<int> { 1 } };
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.Add(width);
        var wrapper = new ElevationWrapper(elevation);
        var job = new Job();
        var (app, appFake, api, patch) = Services(job, wrapper);
        var viewModel = new PanelToolTabViewModel(app, new EventAggregator(), new RecordingMessageDialog(), new MemoryLocalSettings(),
            api, Fake.Of<IEditorPermissionContext>())
        { ActiveElevation = wrapper };

        viewModel.DeletePanelCommand.Execute(width.Id);
        await Task.Yield();

        Assert.Empty(elevation.Commands);
        // Removing the width reprocesses the active elevation before saving.
        Assert.Contains(appFake.Calls, c => c.Name == nameof(IAppService.ProcessElevation));
        Assert.True(Saved(patch, job));
    }

    [Fact]
    public void Selecting_every_free_panel_between_two_fixed_centerlines_blocks_width_editing()
    {
        var elevation = new Elevation { Id = "E1", NumberOfPanels = 3 };
        var wrapper = new ElevationWrapper(elevation);
        var metadata = new ElevationMetadata();
        for (var i = 0; i <= 3; i++)
            metadata.Verticals.Add(new MetaVertical { VerticalNumber = i, IsFixed = i == 1, X = i * 40, Assembly = new FramingSystemAssembly { Profile = 2 } });
        metadata.Panels.AddRange(new[] { 1, 2, 3 }.Select(n => new MetaPanel { Number = n }));
        var job = new Job { Vendor = new Vendor("V1", "Vendor") };
        var (app, appFake, api, _) = Services(job, wrapper);
        appFake.On("get_CurrentElevationMetadata", _ => metadata).On("get_JobDataCache", _ => new JobDataCache(job));
        var logger = new UpdatesPanelTests.Logger();
        var viewModel = new PanelToolTabAddViewModel(app, new EventAggregator(), new MemoryLocalSettings(), api,
            Fake.Of<IDrawingBehaviorsService>(), logger, Fake.Of<IEditorPermissionContext>(), Fake.Of<IErrorContext>());
        viewModel.Activate();
        // Switches the add tab to width editing before panels are selected.
        viewModel.SelectedSubCommand = "Width";

        // Panel 1 is the only free panel between centerlines 0 and 1.
        viewModel.SelectedPanels.Add(1);

        Assert.Empty(logger.Caught);
        // Width editing is turned off for this selection, and selecting the panel raised no caught
        // exception.
        Assert.False(viewModel.PanelsWrapper!.CanEditWidth);
    }

    [Fact]
    public async Task Removing_the_labor_ruleset_of_an_elevation_clears_it_and_saves_the_job()
    {
        // The elevation starts with labor ruleset R1.
        var elevation = new Elevation { Id = "E1", Labor = new ElevationLaborRules { RulesetId = "R1" } };
        var job = new Job { Elevations = { elevation } };
        var (app, appFake, api, patch) = Services(job, new ElevationWrapper(elevation));
        var viewModel = new LaborToolTabViewModel(app, new EventAggregator(), api, new MemoryLocalSettings(), Fake.Of<IErrorLogger>(),
            Fake.Of<IEditorPermissionContext>());
        // The grid row shown for E1, carrying the same ruleset id.
        var row = new ElevationWithLaborViewModel { ElevationId = "E1", LaborConfigurationId = "R1", LaborConfigurationName = "Crew A" };

        viewModel.RemoveLaborConfigCommand.Execute(row);
        await Task.Yield();

        // Removal clears both the elevation's Labor and the row's ruleset id, and marks the
        // elevation dirty.
        Assert.Null(elevation.Labor);
        Assert.True(elevation.IsDirty);
        Assert.Null(row.LaborConfigurationId);
        // All elevations are then reprocessed and the job is saved.
        Assert.Contains(appFake.Calls, c => c.Name == nameof(IAppService.ProcessElevations));
        Assert.True(Saved(patch, job));
    }
}
