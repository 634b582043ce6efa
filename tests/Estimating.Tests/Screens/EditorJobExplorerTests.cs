/*
 * Tests the job explorer pane in the editor while a job is open. The first tests cover
 * drag-and-drop reordering, which must change both the tree rows and the Job's own elevation list
 * and then send the job through UpdateJob. A print test follows the two dialogs that Print opens
 * in sequence: first the elevation picker, then the shop drawings. The last test runs real
 * processing through AppService and its pipeline. It checks that each elevation's row reports its
 * own processing state from the state events, including a failure.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Estimating.Tests.Core;
using Estimating.Tests.UiMain;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.ShopDrawings;
using FendeVio.Processing;
using FendeVio.UI.Common.Prism;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The job explorer as the editor's pane holds an open job: elevations reordered by drag and drop, each row showing its elevation's processing.</summary>
public class EditorJobExplorerTests
{
    [Fact]
    public void Dragging_elevations_reorders_the_tree_and_the_job_and_saves_the_job()
    {
        // Four elevations in order A, B, C, D; Code is the mark each row shows.
        var job = new Job
        {
            Id = "j1",
            Elevations = new List<Elevation> { new() { Id = "a", Code = "A" }, new() { Id = "b", Code = "B" }, new() { Id = "c", Code = "C" }, new() { Id = "d", Code = "D" } },
        };
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        var patch = Fake.Of<IJobPatchClient>(out var patchFake);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var logger = new UpdatesPanelTests.Logger();
        var vm = new JobExplorerViewModel(new EventAggregator(), app, api, Fake.Of<IMessageDialog>(), logger,
            Fake.Of<IErrorListService>(), Fake.Of<IJobOperationsService>(), Fake.Of<ILaborRulesetOptionService>(),
            Fake.Of<IEditorPermissionContext>())
        {
            Job = new ExplorerJobListItem(job),
        };
        ExplorerElevationListItem Item(string mark) => vm.Job.Elevations.OfType<ExplorerElevationListItem>().Single(e => e.Mark == mark);

        // The first argument is the row being moved and the second is the anchor: A goes after D
        // to give B, C, D, A? No: D goes after A, giving A, D, B, C.
        vm.MoveAfter(Item("D"), Item("A"));
        // A then goes before C: taking A out of A, D, B, C leaves D, B, C, and A lands before C,
        // giving D, B, A, C.
        vm.MoveBefore(Item("A"), Item("C"));

        Assert.Equal("DBAC", string.Concat(vm.Job.Elevations.OfType<ExplorerElevationListItem>().Select(e => e.Mark)));
        Assert.Equal("DBAC", string.Concat(job.Elevations.Select(e => e.Code)));
        // Each move saves the whole job once, so two moves give two UpdateJob calls, and no
        // exception reaches the error logger.
        Assert.All(patchFake.Calls, c => Assert.Same(job, c.Args![0]));
        Assert.Equal(2, patchFake.Calls.Count(c => c.Name == "UpdateJob"));
        Assert.Empty(logger.Caught);
    }

    [Fact]
    public void Dropping_the_last_elevation_below_the_one_above_it_keeps_the_order_and_saves_the_job()
    {
        var job = new Job { Id = "j1", Elevations = new List<Elevation> { new() { Id = "a", Code = "A" }, new() { Id = "b", Code = "B" } } };
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        var patch = Fake.Of<IJobPatchClient>(out var patchFake);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var vm = new JobExplorerViewModel(new EventAggregator(), app, api, Fake.Of<IMessageDialog>(), new UpdatesPanelTests.Logger(),
            Fake.Of<IErrorListService>(), Fake.Of<IJobOperationsService>(), Fake.Of<ILaborRulesetOptionService>(),
            Fake.Of<IEditorPermissionContext>())
        {
            Job = new ExplorerJobListItem(job),
        };
        var rows = vm.Job.Elevations.OfType<ExplorerElevationListItem>().ToList();

        // B already follows A, so the order stays A, B, yet the drop still saves the job once.
        vm.MoveAfter(rows[1], rows[0]);

        Assert.Equal("AB", string.Concat(job.Elevations.Select(e => e.Code)));
        Assert.Single(patchFake.Calls, c => c.Name == "UpdateJob");
    }

    [Fact]
    public void Print_offers_the_jobs_elevations_and_opens_the_shop_drawings_with_the_chosen_ones()
    {
        var job = new Job { Id = "j1", Elevations = new List<Elevation> { new() { Id = "a", Code = "A" }, new() { Id = "b", Code = "B" } } };
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        // Only the second elevation, b, is returned as the user's pick from the print dialog.
        var chosen = new List<ElevationWrapper> { new(job.Elevations[1]) };
        var vm = new JobExplorerViewModel(new EventAggregator(), app, Fake.Of<IApiClient>(), Fake.Of<IMessageDialog>(), new UpdatesPanelTests.Logger(),
            Fake.Of<IErrorListService>(), Fake.Of<IJobOperationsService>(), Fake.Of<ILaborRulesetOptionService>(),
            Fake.Of<IEditorPermissionContext>())
        {
            Job = new ExplorerJobListItem(job),
            WindowManager = Fake.Of<IWindowManager>(out var windows),
        };
        // Only the elevation picker returns the choice; every other dialog, including the shop
        // drawings view, returns null.
        windows.On("ShowDialog", a => (string)a![0]! == "PrintElevationsView" ? chosen : null);

        vm.OpenPrintCommand.Execute();

        Assert.Equal(new object[] { "PrintElevationsView", "ShopDrawingsView" }, windows.Calls.Select(c => c.Args![0]));
        // The picker is offered every elevation of the job in the job's order, and the shop
        // drawings receive exactly the list the picker returned.
        var offered = (PrintNavigationRequest)((NavigationParameters)windows.Calls[0].Args![1]!)["request"];
        Assert.Equal(new[] { "a", "b" }, offered.Elevations.Select(e => e.Id));
        Assert.Same(chosen, ((NavigationParameters)windows.Calls[1].Args![1]!)["elevationWrappers"]);
    }

    [Fact]
    public async Task Processing_shows_on_each_elevations_row_and_a_failure_stays_on_its_row()
    {
        // The built job's own elevation, A, processes normally; the added elevation B points at a
        // framing system the job does not have.
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Elevations.Add(new Elevation { Id = "e2", Code = "B", Quantity = 1, NumberOfPanels = 1, OriginalWidth = 60, OriginalHeight = 100, FrameId = "gone", ElevationType = ElevationTypesEnum.Storefront });
        var events = new EventAggregator();
        // The test's own thread stands for the UI thread: states reach the rows as they are published.
        events.GetEvent<ElevationProcessingStateChangedEvent>().SynchronizationContext = null;
        var dialog = new RecordingMessageDialog();
        var logger = new UpdatesPanelTests.Logger();
        var container = new DryIoc.Container();
        container.RegisterInstance(typeof(IErrorLogger), logger);
        // A real scheduler and pipeline run the processing, so the state events come from the code
        // the editor uses.
        var app = new AppService(events, new JobProcessingScheduler(new JobProcessingPipeline(CoreJobBuilder.Engine().engine)), dialog, container,
            new ErrorListService(events, dialog), NullLogger<AppService>.Instance, new ErrorContext()) { Job = job };
        var vm = new JobExplorerViewModel(events, app, Fake.Of<IApiClient>(), Fake.Of<IMessageDialog>(), logger,
            Fake.Of<IErrorListService>(), Fake.Of<IJobOperationsService>(), Fake.Of<ILaborRulesetOptionService>(),
            Fake.Of<IEditorPermissionContext>())
        {
            Job = new ExplorerJobListItem(job),
        };
        ExplorerElevationListItem Item(string mark) => vm.Job.Elevations.OfType<ExplorerElevationListItem>().Single(e => e.Mark == mark);
        var shownOnA = new List<string>();
        // Every change of A's status text is recorded, so both the transition and the final value
        // are checked.
        Item("A").PropertyChanged += (_, e) => { if (e.PropertyName == nameof(ExplorerElevationListItem.ProcessingStatusText)) shownOnA.Add(Item("A").ProcessingStatusText); };

        await app.ProcessElevations(app.JobDataCache.Elevations.Values);

        // A's row shows "Processing..." while it runs and is cleared when it succeeds.
        Assert.Equal(new[] { "Processing...", "" }, shownOnA);
        // B's framing system is gone from the job: its metadata fails, and the row keeps saying so.
        Assert.StartsWith("FirstPass failed: ", Item("B").ProcessingStatusText);
    }
}
