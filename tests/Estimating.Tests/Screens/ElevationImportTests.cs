/*
 * Exercises two ways elevations enter a job. Shape-exchange openings, described by named
 * horizontal and vertical grid offsets, are converted by ShapeExchangeImporter into elevations
 * whose commands are checked directly. They are then imported into a job through
 * JobOperationsService, where events and the data cache record the changes. Copying from another
 * job runs through ImportElevationViewModel against an in-process server session: the view model
 * loads the job list, the test selects an elevation, and the import runs under a hand-pumped
 * synchronization context that is cleared afterwards. The bulk import view model is checked for
 * reading a shape file and enabling Import All.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Estimating.Tests.Core;
using Estimating.Tests.Server;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Elevations;
using FendeVio.UI.Common.UI;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>Elevations imported into a job: shape-exchange openings the way the bulk import creates them, and elevations copied from another job.</summary>
public class ElevationImportTests
{
    /// <summary>
    /// Builds a job with one framing system fs1 that holds a single horizontal assembly h1; the
    /// import tests expect every generated horizontal to use h1 and every elevation to sit on fs1.
    /// </summary>
    private static Job JobWithSystem()
    {
        var system = new FramingSystem { Id = "fs1", Description = "Storefront 451", Profile = 2 };
        system.Assemblies.Add(new HorizontalAssembly { Id = "h1", Type = AssemblyType.ExtentionMember, Order = 0 });
        var job = new Job { Id = "j1" };
        job.FramingSystems.Add(system);
        return job;
    }

    /// <summary>
    /// Import row whose mark, size, quantity, system, finish and labor ruleset the first test reads
    /// back from the created elevation; later tests change Mark or FramingSystemId on a copy to
    /// make further rows.
    /// </summary>
    private static ElevationImportItem Item(ShapeOpening opening) => new()
    {
        Mark = "A1", Quantity = 2, Width = 120, Height = 100, NumberOfPanels = 1,
        FramingSystemId = "fs1", ElevationType = ElevationTypesEnum.Standard, ShapeExchangeObject = opening,
        FinishId = "f1", LaborRulesetId = "lr1",
    };

    [Fact]
    public void Grid_lines_become_horizontals_centred_on_them_and_fixed_widths_for_the_odd_panels()
    {
        // Horizontal lines at 0 and 100 bound the 100-high opening, leaving 48 as the only
        // interior line; vertical lines at 0, 40, 80 and 140 give three panel spans of 40, 40 and
        // 60.
        var opening = new ShapeOpening
        {
            Url = "https://example.invalid/openings/1",
            Grids = new[]
            {
                new ShapeGrid { Name = "horizontals", Offsets = new double[] { 0, 48, 100 } },
                new ShapeGrid { Name = "verticals", Offsets = new double[] { 0, 40, 80, 140 } },
            },
        };

        // The importer gets null dependencies; this test relies on the row conversion not touching
        // them.
        var elevation = new ShapeExchangeImporter(null!, null!).CreateElevationsFromImportItems(JobWithSystem(), new List<ElevationImportItem> { Item(opening) }).Single();

        Assert.Equal("A1", elevation.Code);
        Assert.Equal((120, 100, 2), (elevation.OriginalWidth, elevation.OriginalHeight, elevation.Quantity));
        Assert.Equal("fs1", elevation.FrameId);
        Assert.Equal("f1", elevation.FinishId);
        Assert.Equal("lr1", elevation.Labor.RulesetId);
        Assert.Equal(opening.Url, elevation.ReferenceUri);
        Assert.True(elevation.IsDirty);

        var horizontal = Assert.Single(elevation.Commands.OfType<HorizontalCommand>());
        Assert.Equal(47, horizontal.Y);
        Assert.Equal("h1", horizontal.AssemblyId);

        // Panels 40-2-1 = 37, 40-1-1 = 38 and 60-1-2 = 57 wide: three widths, the first group stays flexible.
        Assert.Equal(3, elevation.NumberOfPanels);
        // Each fixed width is paired with its single panel number, a null width read as 0, so the
        // list compares as plain tuples: panel 1 at 37 has no command, panel 2 is pinned at 38 and
        // panel 3 at 57.
        var fixedWidths = elevation.Commands.OfType<FixedWidthCommand>().Select(c => (c.Width ?? 0, c.Panels.Single())).ToList();
        Assert.Equal(new List<(double, int)> { (38, 2), (57, 3) }, fixedWidths);
    }

    [Fact]
    public void Equal_panels_get_no_fixed_width_and_boundary_grid_lines_no_horizontal()
    {
        // Spans 0 to 40 and 40 to 80 are equal, and 0 and 100 are only the bottom and top edges of
        // the opening.
        var opening = new ShapeOpening
        {
            Grids = new[]
            {
                new ShapeGrid { Name = "horizontals", Offsets = new double[] { 0, 100 } },
                new ShapeGrid { Name = "verticals", Offsets = new double[] { 0, 40, 80 } },
            },
        };

        var elevation = new ShapeExchangeImporter(null!, null!).CreateElevationsFromImportItems(JobWithSystem(), new List<ElevationImportItem> { Item(opening) }).Single();

        Assert.Equal(2, elevation.NumberOfPanels);
        Assert.Empty(elevation.Commands.OfType<HorizontalCommand>());
        Assert.Empty(elevation.Commands.OfType<FixedWidthCommand>());
    }

    [Fact]
    public async System.Threading.Tasks.Task Import_onto_the_jobs_own_system_replaces_the_elevation_of_the_same_mark_keeping_its_id_and_adds_the_new_ones_on_that_system()
    {
        // The job already holds an elevation marked A1 on fs1, 60 by 60 with id old, which the
        // import later replaces.
        var job = JobWithSystem();
        job.Elevations.Add(new Elevation { Id = "old", Code = "A1", FrameId = "fs1", OriginalWidth = 60, OriginalHeight = 60 });
        var cache = new JobDataCache(job);
        var events = new EventAggregator();
        var added = new List<string>();
        var changed = new List<Elevation>();
        // These subscriptions record which ids were announced as added and which elevations as
        // changed, so the test can tell a replacement from an addition.
        events.GetEvent<ElevationAddedEvent>().Subscribe(added.Add);
        events.GetEvent<ElevationDetailsChangedEvent>().Subscribe(changed.Add);
        // The import screen offers the job's own systems as Job.
        var selections = new List<FramingSystemSelection> { new("fs1", "Storefront 451", "", VendorObjectCopySource.Job, job.FramingSystems[0]) };
        var grids = new[] { new ShapeGrid { Name = "horizontals", Offsets = new double[] { 0, 48, 100 } } };
        var b2 = Item(new ShapeOpening { Grids = grids });
        b2.Mark = "B2";
        var items = new List<ElevationImportItem> { Item(new ShapeOpening { Grids = grids }), b2 };
        // A real JobOperationsService over faked app, API and cache clients is needed here, since
        // ImportElevationsAsync applies rows to the job rather than only converting them.
        var importer = new ShapeExchangeImporter(new JobOperationsService(events, Fake.Of<IAppService>(), Fake.Of<IApiClient>(), Fake.Of<IDataCacheClient>()), new UpdatesPanelTests.Logger());

        // A row with no framing system, or without overwrite an existing mark, stops the import before anything changes.
        var c3 = Item(new ShapeOpening());
        c3.Mark = "C3";
        c3.FramingSystemId = null!;
        // B2 is a valid row, yet the call fails on C3 and the job still has one elevation
        // afterwards, so the rows are validated before any is applied.
        var noSystem = await importer.ImportElevationsAsync(job, cache, events, new List<ElevationImportItem> { b2, c3 }, selections);
        Assert.False(noSystem.IsSuccess);
        Assert.Contains("C3", noSystem.ErrorMessage);
        // Without overwriteExisting, the A1 row clashes with the existing A1 and the whole import
        // is refused.
        var refused = await importer.ImportElevationsAsync(job, cache, events, items, selections);
        Assert.False(refused.IsSuccess);
        Assert.Contains("A1", refused.ErrorMessage);
        Assert.Single(job.Elevations);

        var result = await importer.ImportElevationsAsync(job, cache, events, items, selections, overwriteExisting: true);

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(new[] { "A1", "B2" }, job.Elevations.Select(e => e.Code));
        // The selection offered as the job's own system reuses fs1 rather than adding a copy, so
        // the job still has exactly one framing system.
        Assert.Equal("fs1", Assert.Single(job.FramingSystems).Id);
        Assert.All(job.Elevations, e => Assert.Equal(("fs1", "h1"), (e.FrameId, Assert.Single(e.Commands.OfType<HorizontalCommand>()).AssemblyId)));
        var replaced = job.Elevations[0];
        // The replacement takes over the old elevation's id and first position, while its size
        // comes from the row: 120 instead of 60.
        Assert.Equal("old", replaced.Id);
        Assert.Equal(120, replaced.OriginalWidth);
        Assert.Same(replaced, cache.Elevations["old"].Model);
        // The replaced elevation is announced only as changed and B2 only as added;
        // ImportedElevationIds lists both in row order.
        Assert.Equal(new[] { replaced }, changed);
        Assert.Equal(new[] { job.Elevations[1].Id }, added);
        Assert.Equal(new[] { "old", job.Elevations[1].Id }, result.ImportedElevationIds);
    }

    [Fact]
    public async Task Importing_an_elevation_from_another_job_saves_its_entrance_and_glass_with_it()
    {
        // StandIn runs the server in process; the session yields the API client the view model
        // uses.
        await using var server = await StandIn.StartAsync();
        var (api, _) = await server.SessionAsync("team-a", "session-1");
        var vendor = await api.Vendors.CreateAsync(new Vendor(null, "Northline Glass"));
        // The frame's closer is in the vendor catalogue, not in the job: adding the entrance fetches it.
        await api.Parts.CreateAsync(new Part(null, vendor.Id) { DisplayPartNumber = "NL-100", Description = "Closer" });
        var frame = new DoorFrame("Narrow stile") { Id = "df1", VendorId = vendor.Id };
        frame.AccessoryLists.Add(new AccessoryList { Type = AccessoryType.PerDoorFrame, AccessoryParts = new List<AccessoryPart> { new("NL100", null) } });
        var source = new Job { Name = "Clinic", Vendor = vendor, VendorId = vendor.Id };
        source.Entrances.Add(new Entrance { Id = "ent1", VendorId = vendor.Id, DoorFrame = frame, DoorFrameId = "df1" });
        source.GlassProducts.Add(new GlassProduct("1in IG Clear", GlassTypes.GetPredefinedTypes()[0].Id, false) { Id = "g1" });
        var entry = new Elevation { Id = "e1", Code = "A", Name = "Entry", ElevationType = ElevationTypesEnum.PunchedOpening };
        entry.Commands.Add(new EntranceCommand { EntranceId = "ent1", StartPanel = 1, EndPanel = 1 });
        entry.Commands.Add(new GlassCommand(1, 1, "g1", true, false));
        source.Elevations.Add(entry);
        // The source job is stored on the server; the view model reads it back from there rather
        // than using this object.
        await api.Jobs.CreateAsync(source);
        var target = await api.Jobs.CreateAsync(new Job { Name = "Lobby", Vendor = vendor, VendorId = vendor.Id });
        var opened = await api.Jobs.GetByJobIdAsync(target.Id);
        var dispatcher = (JobUpdateDispatcher)api.JobPatchClient;
        // Seeding the patch dispatcher with the job as loaded lets FlushAsync later send the
        // import's changes, which the re-read job must show.
        dispatcher.SetSavedJobState(opened);
        var job = opened.Job;
        var cache = new JobDataCache(job);
        var app = Fake.Of<IAppService>(out var appFake);
        // The faked app service's property getters return this opened job and its cache, so the
        // view model and JobOperationsService act on them.
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var events = new EventAggregator();
        var imported = new TaskCompletionSource<List<Elevation>>();
        // The imported event is what the UI pump waits for; SetResult would throw if the event
        // were published twice.
        events.GetEvent<ElevationsImportedEvent>().Subscribe(list => imported.SetResult(list));
        var logger = new UpdatesPanelTests.Logger();
        var vm = new ImportElevationViewModel(app, api, events, logger, Fake.Of<IUserSettingsService>(), Fake.Of<FendeVio.UI.Main.Reports.IReportService>(),
            new JobOperationsService(events, app, api, Fake.Of<IDataCacheClient>()));
        var loaded = new TaskCompletionSource();
        // LoadJobsData works in the background, and IsBusy dropping to false marks the job list as
        // loaded.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.IsBusy) && !vm.IsBusy) loaded.TrySetResult(); };

        vm.LoadJobsData();
        await loaded.Task;
        // Only the source job is listed, although the server also holds the open target job.
        vm.SelectedJob = Assert.Single(vm.AllJobsCollection);
        vm.SelectedItems.Add(Assert.Single(vm.SelectedJob.ElevationItems));
        // The import runs as on the program's UI thread, where awaited calls resume from its queue.
        var ui = new UiThread();
        SynchronizationContext.SetSynchronizationContext(ui);
        vm.ImportCommand.Execute();
        // Continuations posted to the context run here on the test thread until the imported event
        // has fired.
        ui.RunUntil(imported.Task);
        // Clearing the context stops later awaits from posting to a queue that nothing pumps any
        // more.
        SynchronizationContext.SetSynchronizationContext(null);
        // The re-read below sees the import only after these pending patches are written.
        Assert.True(await dispatcher.FlushAsync());

        Assert.Empty(logger.Caught);
        var saved = (await api.Jobs.GetByJobIdAsync(target.Id)).Job;
        var copy = Assert.Single(saved.Elevations);
        Assert.Equal("A", copy.Code);
        // The copy gets a new id, while entrance ent1 and glass g1 keep theirs and the fetched
        // part appears once.
        Assert.NotEqual("e1", copy.Id);
        Assert.Equal("ent1", Assert.Single(saved.Entrances).Id);
        Assert.Equal("g1", Assert.Single(saved.GlassProducts).Id);
        Assert.Equal("NL100", Assert.Single(saved.Parts).PartNumber);
    }

    [Fact]
    public void A_browsed_shape_file_enables_Import_All_once_its_openings_are_listed()
    {
        // The temp file holds one opening and is deleted right after the path is set, so the
        // setter must read and list the openings before returning.
        var file = System.IO.Path.GetTempFileName();
        System.IO.File.WriteAllText(file, "{\"openings\":[{\"mark\":\"A1\",\"width\":36,\"height\":84,\"quantity\":1}]}");
        // Dependencies that the file-reading path does not use are passed as null.
        var vm = new BulkElevationImportViewModel(null!, new UpdatesPanelTests.Logger(), Fake.Of<IAppService>(), null!, null!, null!, null!, null!);
        // The button asks the command again each time it reports a change.
        var enabled = false;
        // enabled holds the last CanExecute answer given after a change notice, and stays false if
        // none arrives.
        vm.ImportAllCommand.CanExecuteChanged += (_, _) => enabled = vm.ImportAllCommand.CanExecute();

        try { vm.SelectedFilePath = file; }
        finally { System.IO.File.Delete(file); }

        Assert.Equal("A1", Assert.Single(vm.ElevationsToImport).Mark);
        Assert.True(enabled);
    }

    /// <summary>Imports the source job's first elevation into an empty job of the same vendor, on a UI thread, and returns that job and what the error logger caught.</summary>
    private static async Task<(Job Target, Exception Caught)> ImportFirstElevationOfAsync(Func<Vendor, Job> makeSource)
    {
        await using var server = await StandIn.StartAsync();
        var (api, _) = await server.SessionAsync("team-a", "session-1");
        var vendor = await api.Vendors.CreateAsync(new Vendor(null, "Northline Glass"));
        // makeSource builds the source job for the vendor, so each caller supplies the faulty data
        // it tests.
        await api.Jobs.CreateAsync(makeSource(vendor));
        var target = await api.Jobs.CreateAsync(new Job { Name = "Lobby", Vendor = vendor, VendorId = vendor.Id });
        // No dispatcher is seeded or flushed here; the returned job is the in-memory one the view
        // model edits.
        var job = (await api.Jobs.GetByJobIdAsync(target.Id)).Job;
        var cache = new JobDataCache(job);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var events = new EventAggregator();
        var logger = new UpdatesPanelTests.Logger();
        var vm = new ImportElevationViewModel(app, api, events, logger, Fake.Of<IUserSettingsService>(), Fake.Of<FendeVio.UI.Main.Reports.IReportService>(),
            new JobOperationsService(events, app, api, Fake.Of<IDataCacheClient>()));
        var loaded = new TaskCompletionSource();
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.IsBusy) && !vm.IsBusy) loaded.TrySetResult(); };
        vm.LoadJobsData();
        await loaded.Task;
        vm.SelectedJob = Assert.Single(vm.AllJobsCollection);
        // The first listed elevation is taken even when the source has several.
        vm.SelectedItems.Add(vm.SelectedJob.ElevationItems[0]);

        var ui = new UiThread();
        SynchronizationContext.SetSynchronizationContext(ui);
        try
        {
            vm.ImportCommand.Execute();
            // Polls every 10 ms until the logger records an exception, while UI continuations keep
            // running; WaitAsync ends the wait with a timeout after 30 seconds.
            ui.RunUntil(Task.Run(async () => { while (logger.Caught.Count == 0) await Task.Delay(10); }).WaitAsync(TimeSpan.FromSeconds(30)));
        }
        finally
        {
            // Cleared in finally so that a timeout does not leave the context installed on this
            // thread.
            SynchronizationContext.SetSynchronizationContext(null);
        }

        // Exactly one exception must have been caught.
        return (job, Assert.Single(logger.Caught));
    }

    [Fact]
    public async Task Importing_an_elevation_whose_entrance_needs_a_part_missing_from_the_catalogue_reports_the_part_instead_of_crashing()
    {
        // No part NL100 is created on the server, so the frame's per-door-frame accessory cannot
        // be resolved.
        var (_, caught) = await ImportFirstElevationOfAsync(vendor =>
        {
            var frame = new DoorFrame("Narrow stile") { Id = "df1", VendorId = vendor.Id };
            frame.AccessoryLists.Add(new AccessoryList { Type = AccessoryType.PerDoorFrame, AccessoryParts = new List<AccessoryPart> { new("NL100", null) } });
            var source = new Job { Name = "Clinic", Vendor = vendor, VendorId = vendor.Id };
            source.Entrances.Add(new Entrance { Id = "ent1", VendorId = vendor.Id, DoorFrame = frame, DoorFrameId = "df1" });
            var entry = new Elevation { Id = "e1", Code = "A", Name = "Entry", ElevationType = ElevationTypesEnum.PunchedOpening };
            entry.Commands.Add(new EntranceCommand { EntranceId = "ent1", StartPanel = 1, EndPanel = 1 });
            source.Elevations.Add(entry);
            return source;
        });

        Assert.Contains("NL100", caught.Message);
    }

    [Fact]
    public async Task Importing_from_a_job_with_two_elevations_of_the_same_code_reports_the_duplicate_instead_of_crashing()
    {
        var (target, caught) = await ImportFirstElevationOfAsync(vendor =>
        {
            var source = new Job { Name = "Clinic", Vendor = vendor, VendorId = vendor.Id };
            source.Elevations.Add(new Elevation { Id = "e1", Code = "A", Name = "Entry", ElevationType = ElevationTypesEnum.PunchedOpening });
            // Both source elevations share code A; only e1 is selected, yet the duplicate is still
            // reported.
            source.Elevations.Add(new Elevation { Id = "e2", Code = "A", Name = "Side", ElevationType = ElevationTypesEnum.PunchedOpening });
            return source;
        });

        Assert.Contains("Duplicate elevation names", caught.Message);
        // The target job gains no elevation when the duplicate is found.
        Assert.Empty(target.Elevations);
    }
}
