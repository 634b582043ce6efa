/*
 * Tests of the editor tool tabs and the helpers behind them. They cover deleting an annotation or
 * an operable window through its tab, and the splice cascades that drop automatically generated
 * receptor and vertical splices. They also cover the fixed-panel conflict resolver, which unfixes
 * panels or widens a door frame, and the purge of unused operable window templates. Each test
 * builds an elevation in memory, runs the action, and checks both the wrapper's command list and
 * the underlying model. It also checks the save and reprocessing calls recorded on the app service
 * and the patch client.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Estimating.Tests.Core;
using Estimating.Tests.UiMain;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Cascades;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances;
using FendeVio.UI.Main.UI.Editor.ToolTabs.OperableWindows;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The editor's tool tabs of src/UI/Main (annotations, splice cascades, entrance conflicts).</summary>
public class ToolTabsTests
{
    /// <summary>
    /// Builds elevation "E1" with the given commands in the given order and wraps it; the asserts
    /// below compare whole sequences, so they rely on that order.
    /// </summary>
    private static ElevationWrapper Wrap(params ElevationCommand[] commands)
    {
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.AddRange(commands);
        return new ElevationWrapper(elevation);
    }

    [Fact]
    public async Task Deleting_an_annotation_from_the_tool_tab_removes_it_from_the_elevation_and_saves_the_job()
    {
        var note = new TextAnnotation("E1", 10, 20, "Field verify", 4, System.Drawing.Color.Blue);
        var elevation = new Elevation { Id = "E1" };
        elevation.Annotations.Add(note);
        var wrapper = new ElevationWrapper(elevation);
        var job = new Job();

        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var app = Fake.Of<IAppService>(out var appFake);
        // The app service answers with both the active elevation, from which the tab reads
        // annotations, and the job, which goes to the save.
        appFake.On("get_ActiveElevation", _ => wrapper).On("get_Job", _ => job);
        var permissions = Fake.Of<IEditorPermissionContext>(out var permissionFake);
        permissionFake.On("get_CanEditActiveJob", _ => true);

        var viewModel = new AnnotationToolTabViewModel(new MemoryLocalSettings(), new EventAggregator(),
            Fake.Of<IErrorLogger>(), app, api, permissions);
        // Activate loads the active elevation's annotations into ElevationAnnotations; the single
        // row shows the annotation's text as its Note.
        viewModel.Activate();
        var shown = Assert.Single(viewModel.ElevationAnnotations);
        Assert.Equal("Field verify", shown.Note);

        viewModel.DeleteElevationAnnotationCommand.Execute(shown);
        // Yields once so that the command's remaining async work, including the save, runs before
        // the asserts.
        await Task.Yield();

        Assert.Empty(viewModel.ElevationAnnotations);
        Assert.Empty(elevation.Annotations);
        Assert.True(elevation.IsDirty);
        Assert.Contains(appFake.Calls, c => c.Name == nameof(IAppService.ProcessActiveElevation));
        Assert.Contains(patchCalls.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob) && c.Args![0] == job);
    }

    [Fact]
    public void Receptor_cascade_removes_only_the_generated_receptor_splices()
    {
        var generatedHead = new SpliceCommand { Type = SpliceType.Receptor, IsAutomaticallyGenerated = true, Selection = new List<int> { (int)SpliceDirection.Head } };
        var generatedSill = new SpliceCommand { Type = SpliceType.Receptor, IsAutomaticallyGenerated = true, Selection = new List<int> { (int)SpliceDirection.Sill } };
        var manualHead = new SpliceCommand { Type = SpliceType.Receptor, IsAutomaticallyGenerated = false, Selection = new List<int> { (int)SpliceDirection.Head } };
        var generatedVertical = new SpliceCommand { Type = SpliceType.Vertical, IsAutomaticallyGenerated = true, Selection = new List<int> { 1 } };
        var elevation = Wrap(generatedHead, generatedSill, manualHead, generatedVertical);

        // Every generated receptor splice is removed, head or sill. The manual receptor and the
        // generated vertical stay, in their original order.
        SpliceCascades.RemoveGeneratedReceptorCommands(elevation);

        Assert.Equal(new ElevationCommand[] { manualHead, generatedVertical }, elevation.ElevationCommands);
    }

    [Fact]
    public void Vertical_splice_cascade_filters_by_the_affected_verticals_and_always_takes_the_all_verticals_splice()
    {
        var onTwo = new SpliceCommand { Type = SpliceType.Vertical, IsAutomaticallyGenerated = true, Selection = new List<int> { 2 } };
        var onFour = new SpliceCommand { Type = SpliceType.Vertical, IsAutomaticallyGenerated = true, Selection = new List<int> { 4 } };
        var onAll = new SpliceCommand { Type = SpliceType.Vertical, IsAutomaticallyGenerated = true, Selection = new List<int> { -1 } };
        var manual = new SpliceCommand { Type = SpliceType.Vertical, IsAutomaticallyGenerated = false, Selection = new List<int> { 2 } };
        var elevation = Wrap(onTwo, onFour, onAll, manual);

        // With filter {2}, onTwo matches directly and onAll's -1 selection counts as every
        // vertical, so both go. onFour is outside the filter, and manual was never generated.
        SpliceCascades.RemoveGeneratedVerticalSpliceCommands(elevation, new List<int> { 2 });
        Assert.Equal(new ElevationCommand[] { onFour, manual }, elevation.ElevationCommands);

        // No filter: every generated vertical splice goes.
        SpliceCascades.RemoveGeneratedVerticalSpliceCommands(elevation);
        Assert.Equal(new ElevationCommand[] { manual }, elevation.ElevationCommands);
    }

    [Fact]
    public async Task Unfixing_panels_trims_the_fixed_width_commands_and_drops_the_emptied_ones()
    {
        var twoAndThree = new FixedWidthCommand { Panels = new List<int> { 2, 3 } };
        var threeOnly = new FixedWidthCommand { Panels = new List<int> { 3 } };
        var five = new FixedWidthCommand { Panels = new List<int> { 5 } };
        var elevation = Wrap(twoAndThree, threeOnly, five);

        // Unfixing panel 3 shrinks twoAndThree to {2}, leaves threeOnly empty so it is removed,
        // and leaves five untouched. The result is true because something changed, and the wrapper
        // and the model's Commands must agree afterwards.
        var changed = await new FixedPanelConflictResolver().ResolveByUnfixingPanelsAsync(elevation, new[] { 3 });

        Assert.True(changed);
        Assert.Equal(new ElevationCommand[] { twoAndThree, five }, elevation.ElevationCommands);
        Assert.Equal(new[] { 2 }, twoAndThree.Panels);
        Assert.Equal(new ElevationCommand[] { twoAndThree, five }, elevation.Model.Commands);
        Assert.True(elevation.Model.IsDirty);

        // With no panels to unfix, nothing changes and the result is false.
        Assert.False(await new FixedPanelConflictResolver().ResolveByUnfixingPanelsAsync(elevation, new int[0]));
    }

    [Fact]
    public async Task Matching_the_door_frame_sets_its_width_and_unfixes_the_panels_the_entrance_spans()
    {
        // The frame starts 36 wide; matching is expected to set it to the 40.5 passed below.
        var entrance = new Entrance { Id = "EN1", DoorFrame = new DoorFrame("3070") { Width = 36 } };
        var spanned = new FixedWidthCommand { Panels = new List<int> { 2, 3 } };
        var outside = new FixedWidthCommand { Panels = new List<int> { 1 } };
        var elevation = Wrap(new EntranceCommand { EntranceId = "EN1", StartPanel = 2, EndPanel = 3 }, spanned, outside);

        // The entrance covers panels 2 to 3. The frame is widened to 40.5 and the fixed-width
        // command on those panels is removed, while the one on panel 1 stays.
        var resolved = await new FixedPanelConflictResolver().ResolvByMatchingDoorFrameAsync(entrance, 40.5, elevation);

        Assert.True(resolved);
        Assert.Equal(40.5, entrance.DoorFrame.Width);
        Assert.DoesNotContain(spanned, elevation.ElevationCommands);
        Assert.Contains(outside, elevation.ElevationCommands);
        // A fresh Entrance with no id set is not resolved, and the method returns false.
        Assert.False(await new FixedPanelConflictResolver().ResolvByMatchingDoorFrameAsync(new Entrance(), 40.5, elevation));
    }

    [Fact]
    public void The_doors_tool_tab_takes_a_subframe_as_wide_as_its_opening_its_stored_jambs_and_its_caulks()
    {
        var frame = CoreJobBuilder.Entrance().DoorFrame;
        frame.FrameType = DoorFrameType.Subframe;
        // Only the right jamb is changed, to 2.25. The left jamb keeps the profile the builder
        // gives it, which the width check counts as 1.75.
        frame.Assemblies.Single(a => a.Type == AssemblyType.RightDoorJamb).Profile = 2.25;
        (frame.CaulkBetweenSubFrameLeft, frame.CaulkBetweenSubFrameRight) = (0.25, 0.25);
        var metadata = new ElevationMetadata();
        metadata.Panels.AddRange(new[] { 1, 2, 3 }.Select(n => new MetaPanel { Number = n, Width = 42, IsFixedWidth = true }));

        // The check the doors tool tab runs on an entrance over fixed-width panels.
        var conflict = new FixedPanelConflictResolver().CheckForConflict(metadata, new[] { 2 }, new Entrance { DoorFrame = frame }, new Elevation());

        // 36 + 1.75 + 2.25 + 2 x 0.25 against the fixed 42" panel.
        Assert.Equal((40.5, 42.0), (conflict.DoorFrameWidth, conflict.FixedPanelsWidth));
    }

    [Fact]
    public async Task Deleting_an_operable_window_from_the_tool_tab_removes_its_command_and_saves_the_job()
    {
        var template = new StandardPanelWindowTemplate { Id = "T1" };
        var job = new Job();
        job.OperableWindowTemplates.Add(template);
        var known = new OperableWindowCommand { OperableWindowTemplateId = "T1" };
        var orphan = new OperableWindowCommand { OperableWindowTemplateId = "gone" };
        var elevation = Wrap(known, orphan);

        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        // UpdateJob calls land in patchCalls, which the last assert checks for this job instance.
        apiFake.On("get_JobPatchClient", _ => patch);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        var permissions = Fake.Of<IEditorPermissionContext>();

        var viewModel = new OperableWindowToolTabViewModel(app, new EventAggregator(), new MemoryLocalSettings(), api,
            Fake.Of<IErrorLogger>(), Fake.Of<IDrawingBehaviorsService>(), permissions) { ActiveElevation = elevation };
        // Loads one row per operable window command and resolves each template id against the job.
        // T1 finds its template; the orphan's "gone" id finds none, so its row keeps a null
        // template.
        viewModel.LoadCommandsFomActiveElevation();

        Assert.Equal(2, viewModel.Commands.Count);
        Assert.Same(template, viewModel.Commands[0].WindowTemplate);
        Assert.Null(viewModel.Commands[1].WindowTemplate);

        // Deleting by the command object removes it from the model and from the tab's rows, marks
        // the elevation dirty, clears IsBusy once done, and saves the job. The orphan stays.
        viewModel.DeleteCommand.Execute(known);
        await Task.Yield();

        Assert.Equal(new ElevationCommand[] { orphan }, elevation.Model.Commands);
        Assert.Single(viewModel.Commands);
        Assert.True(elevation.Model.IsDirty);
        Assert.False(viewModel.IsBusy);
        Assert.Contains(patchCalls.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob) && c.Args![0] == job);
    }

    [Fact]
    public async Task Purging_operable_window_templates_keeps_the_used_ones_and_tells_the_tool_tab()
    {
        var used = new StandardPanelWindowTemplate { Id = "USED" };
        var unused1 = new StandardPanelWindowTemplate { Id = "A" };
        var unused2 = new StandardPanelWindowTemplate { Id = "B" };
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.Add(new OperableWindowCommand { OperableWindowTemplateId = "USED" });
        var job = new Job();
        job.Elevations.Add(elevation);
        job.OperableWindowTemplates.AddRange(new[] { unused1, used, unused2 });
        // The app service answers with this cache and this job. The elevation's one command refers
        // to USED, so that template is the only one in use.
        var cache = new JobDataCache(job);

        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_JobDataCache", _ => cache).On("get_Job", _ => job);
        var events = new EventAggregator();
        var purged = 0;
        // Counts publications of OperableWindowsPurgedEvent, so the second run can show that no
        // event fires.
        events.GetEvent<OperableWindowsPurgedEvent>().Subscribe(() => purged++);
        var toaster = new ToastNotifications.Notifier(_ => { });

        // The first run removes A and B, saves, reprocesses the elevations and publishes the event
        // once.
        await JobExplorerViewModel.PurgeUnusedOperableWindowTemplates(app, api, events, toaster);

        Assert.Equal(new OperableWindowTemplate[] { used }, job.OperableWindowTemplates);
        Assert.Equal(1, purged);
        Assert.Contains(patchCalls.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob));
        Assert.Contains(appFake.Calls, c => c.Name == nameof(IAppService.ProcessElevations));

        // Nothing left to purge: no save and no event.
        patchCalls.Calls.Clear();
        await JobExplorerViewModel.PurgeUnusedOperableWindowTemplates(app, api, events, toaster);
        Assert.Equal(1, purged);
        Assert.Empty(patchCalls.Calls);
    }
}
