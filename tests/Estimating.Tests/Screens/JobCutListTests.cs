/*
 * Builds a processed job for each test, opens JobCutListViewModel over it, and then drives
 * loading, cell edits and cut additions. ProcessedJob sets zero vendor clean-up defaults and a
 * half-inch finish clean-up at each end, and gives every part a price in that finish. It then
 * generates metadata for elevation e1 and updates its cut lists, so the cache holds generated
 * cuts. Open gathers the job, the cache, the view model, the controllers of the engine and patch
 * proxies and a logger into a Screen. Tests read Calls from those controllers and Caught from the
 * logger, which lists the exceptions the view model handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Estimating.Tests.Core;
using Estimating.Tests.UiMain;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.CutList;
using FendeVio.Reports.Data;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.Reports;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The job cut list of a processed job as the view model loads it: one row for each cut of each
/// elevation, with its elevation mark, assembly type and finish, flagged where the cut is longer
/// than the stock left after the finish's clean-up cuts.
/// </summary>
public class JobCutListTests
{
    private static async Task<(Job Job, JobDataCache Cache)> ProcessedJob()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        // The vendor defaults are zero, so only the finish's clean-up cuts shorten the usable
        // stock.
        job.Vendor = new Vendor("v1", "Acme Glass") { DefaultCleanUpCutStart = 0, DefaultCleanUpCutEnd = 0 };
        job.Finish = new Finish("f1", "v1", "Clear Anodized") { CleanUpCutStart = 0.5, CleanUpCutEnd = 0.5 };
        job.FinishId = job.Finish.Id;
        job.Finishes.Add(job.Finish);
        // Every part gets a price of 10 in finish f1.
        foreach (var part in job.Parts)
            part.Prices = new List<PartFinish> { new("f1") { Price = 10 } };
        // Only the engine is taken from the builder's tuple.
        var (engine, _, _) = CoreJobBuilder.Engine();
        var cache = new JobDataCache(job);
        var elevation = cache.Elevations["e1"];
        await engine.GenerateElevationMetadata(elevation, job.FramingSystems[0], job);
        engine.UpdateCutListsForMultipleElevations(new List<ElevationDataCache> { elevation }, cache);
        return (job, cache);
    }

    /// <summary>
    /// Holds what the tests read after Open; Engine and Patch are proxy controllers whose Calls
    /// record what the screen invoked.
    /// </summary>
    private sealed class Screen
    {
        public Job Job = null!;
        public JobDataCache Cache = null!;
        public JobCutListViewModel Vm = null!;
        public Fake Engine = null!, Patch = null!;
        /// <summary>
        /// Collects the exceptions the view model catches: none is expected on success and one on
        /// each handled failure.
        /// </summary>
        public UpdatesPanelTests.Logger Logger = new();
    }

    /// <summary>
    /// The cut list of a processed job, opened; its mullion bar is one inch longer than the mullion
    /// cut, so the finish's clean-up cuts (1/2" each end) leave too little.
    /// </summary>
    private static async Task<Screen> Open()
    {
        var s = new Screen();
        (s.Job, s.Cache) = await ProcessedJob();
        // Worked example: the bar is the mullion cut + 0.75, and clean-up of 0.5 at each end
        // leaves cut - 0.25 of usable stock, so the mullion cut exceeds it by 0.25.
        var mullionCut = s.Cache.Elevations["e1"].UnexpandedCutList.First(c => c.PartNumber == CoreJobBuilder.Mullion).Length;
        s.Job.Parts.First(p => p.PartNumber == CoreJobBuilder.Mullion).Length = (float)(mullionCut + 0.75);

        var app = Fake.Of<IAppService>(out var appFake);
        // The app gives the job, the cache and dataset id d1.
        appFake.On("get_Job", _ => s.Job).On("get_JobDataCache", _ => s.Cache).On("get_DatasetId", _ => "d1");
        var catalog = Fake.Of<IDataCacheClient>(out var catalogFake);
        // The catalog returns a copy of the job's parts, so a part absent from the job is also
        // absent from the catalog.
        catalogFake.On("GetParts", _ => Task.FromResult(new List<Part>(s.Job.Parts)));
        var patch = Fake.Of<IJobPatchClient>(out s.Patch);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        // The processing engine is a proxy, so calls such as OptimizePart are recorded in
        // s.Engine.Calls and do no processing.
        s.Vm = new JobCutListViewModel(new EventAggregator(), new RecordingMessageDialog(), app, Fake.Of<IJobProcessingEngine>(out s.Engine),
            api, new MemoryLocalSettings(), Fake.Of<IUserSettingsService>(), s.Logger, null!,
            catalog, Fake.Of<IErrorListService>(), Fake.Of<IReportReadinessService>(), Fake.Of<IReportService>(),
            Fake.Of<IFendeVioReportDataSource>());

        // Navigating in starts the first load of the rows.
        s.Vm.OnNavigatedTo(new NavigationContext(null!, new Uri("JobCutListView", UriKind.Relative), new NavigationParameters()));
        return s;
    }

    [Fact]
    public async Task Rows_of_a_processed_job_carry_mark_type_finish_and_the_exceeds_stock_flag()
    {
        var s = await Open();

        Assert.Empty(s.Logger.Caught);
        Assert.False(s.Vm.IsBusy);
        var expected = s.Cache.Elevations["e1"].UnexpandedCutList;
        Assert.Equal(expected.Count, s.Vm.CutListItems.Count);
        // The rows match the cache's unexpanded cut list one to one and in the same order.
        Assert.Equal(expected.Select(c => (c.PartNumber, c.Quantity, c.Length)), s.Vm.CutListItems.Select(r => (r.PartNumber, r.Quantity, r.Length)));
        Assert.All(s.Vm.CutListItems, r =>
        {
            Assert.Equal("A", r.ElevationMark);
            Assert.Equal("Clear Anodized", r.FinishName);
            // Only the mullion row is flagged, by the 0.25 shortfall set up in Open.
            Assert.Equal(r.PartNumber == CoreJobBuilder.Mullion, r.ExceedsStockLength);
        });
        Assert.Contains(s.Vm.CutListItems, r => r.AssemblyTypeName == "Left Jamb");
    }

    [Fact]
    public async Task A_reload_whose_vendor_fetch_fails_leaves_the_cut_list_no_longer_busy()
    {
        var s = await Open();
        // Without a vendor the reload fails; one exception is logged, and IsBusy is still cleared.
        s.Job.Vendor = null;

        await s.Vm.LoadItems();

        Assert.Single(s.Logger.Caught);
        Assert.False(s.Vm.IsBusy);
    }

    [Fact]
    public async Task Shortening_a_generated_cut_stores_a_modification_and_replaces_the_cut_in_the_elevation_cut_lists()
    {
        var s = await Open();
        var row = s.Vm.CutListItems.First(r => r.PartNumber == CoreJobBuilder.Mullion);
        var oldLength = row.Length;
        // One inch shorter is cut - 1, which now fits the usable stock of cut - 0.25.
        row.Length = oldLength - 1;

        // The command gets the column name, the old and new values and the row, as the grid's cell
        // edit does.
        s.Vm.CellEditedCommand.Execute(new CellEditedCommandParameters("Length", oldLength, row.Length, row));

        Assert.Empty(s.Logger.Caught);
        var modification = Assert.Single(s.Job.CutListModifications);
        // The modification records Modified, the new length and the row's key, and the row takes
        // the modification's Id.
        Assert.Equal((CutListItemState.Modified, oldLength - 1, row.Key), (modification.State, modification.Length, modification.Key));
        Assert.Equal(modification.Id, row.Id);
        Assert.False(row.ExceedsStockLength);

        var elevation = s.Cache.Elevations["e1"];
        // The unexpanded list still has one line for the key, now with the new length, Modified
        // state, the job's finish and the elevation model.
        var line = Assert.Single(elevation.UnexpandedCutList, c => c.Key == row.Key);
        Assert.Equal((oldLength - 1, CutListItemState.Modified, "Clear Anodized"), (line.Length, line.State, line.Finish.Name));
        Assert.Same(elevation.Model, line.Elevation);
        // The expanded list holds one piece per unit of quantity, each with quantity 1 and the new
        // length.
        var pieces = elevation.CutList.Where(c => c.Key == row.Key).ToList();
        Assert.Equal(modification.Quantity, pieces.Count);
        Assert.All(pieces, p => Assert.Equal((1, oldLength - 1), (p.Quantity, p.Length)));
        // The mullion part is sent for re-optimization, and the job is sent for update.
        Assert.Contains(s.Engine.Calls, c => c.Name == "OptimizePart" && (string)c.Args![0]! == CoreJobBuilder.Mullion);
        Assert.Contains(s.Patch.Calls, c => c.Name == "UpdateJob");
    }

    [Fact]
    public async Task A_cut_added_in_the_dialog_for_a_part_missing_from_the_catalog_is_not_listed()
    {
        var s = await Open();
        var rows = s.Vm.CutListItems.Count;
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        // The dialog answers with a cut for part x1, which the catalog lacks.
        windowsFake.On(nameof(IWindowManager.ShowDialog), _ => new CutListItemViewModel
            { Part = new Part("x1", "v1") { DisplayPartNumber = "THD13" }, ElevationId = "e1", Length = 36, Quantity = 1 });
        s.Vm.WindowManager = windows;

        // The unknown part makes the add fail: one exception is logged, and nothing is stored or
        // listed.
        s.Vm.OpenAddCutViewCommand.Execute();

        Assert.Single(s.Logger.Caught);
        Assert.Empty(s.Job.CutListModifications);
        Assert.Equal(rows, s.Vm.CutListItems.Count);
    }

    [Fact]
    public async Task A_cut_inserted_in_the_grid_for_a_part_missing_from_the_catalog_is_taken_off_the_grid()
    {
        var s = await Open();
        var cut = new CutListItemViewModel { Part = new Part("x1", "v1") { DisplayPartNumber = "THD13" }, ElevationId = "e1", Length = 36, Quantity = 1 };
        // The row is built as the grid would insert it, from the view model's elevation map and
        // assembly-type descriptions.
        var row = new CutListGridItemViewModel(new CutListItem(cut.ToModel()), cut.Part, s.Vm.ElevationsById!, s.Vm._assemblyTypeToDescriptionMap);
        s.Vm.CutListItems.Add(row);

        // The failing add logs once and takes the inserted row back off the grid.
        s.Vm.AddCutCommand.Execute(row);

        Assert.Single(s.Logger.Caught);
        Assert.DoesNotContain(row, s.Vm.CutListItems);
    }
}
