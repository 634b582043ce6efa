/*
 * Tests the final parts pane's view model over a job that ReportDataTests.ProcessedJob has already
 * processed. The tests check one row per stock part number, full part numbers and cost totals.
 * They also check how adjustments are stored in job.FinalPartAdjustments, whether they are made on
 * a row, through the Add Part dialog or by AdjustListItemTo0. Those adjustments must survive a
 * JSON round trip and a reopened pane, and Reset must undo them. Every pane comes from Opened,
 * whose faked window manager runs a real AddFinalPartViewModel filled by a Filled action. One test
 * saves through a JobUpdateDispatcher to a server from StandIn.StartAsync and reads the job back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.Core;
using Estimating.Tests.Server;
using Estimating.Tests.UiMain;
using FendeVio.Core.Processing;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.FinalParts;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.UI.Common.Prism;
using Newtonsoft.Json;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The final parts pane over a processed job: one row per part and finish, priced and numbered.</summary>
public class FinalPartsTests
{
    [Fact]
    public async Task Opening_the_pane_lists_each_part_with_its_full_number_and_totals_the_cost()
    {
        // The suffix style and finish suffix are set before the pane opens, so the rows' full part
        // numbers are computed with them.
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        job.Vendor.PartSuffixStyle = PartSuffixStyle.ObeFinishAndLength;
        job.Finish.PartSuffix = "BK";
        var dialog = new RecordingMessageDialog();
        var vm = Opened(job, cache, dialog);

        Assert.Empty(dialog.Shown);
        Assert.False(vm.IsBusy);
        var rows = vm.FinalParts.OfType<FinalPartViewModel>().ToList();
        // Several stock entries with one part number fold into a single row, so the expected count
        // is the number of distinct part numbers, not of stock entries.
        Assert.Equal(cache.StockList.Select(s => s.PartNumber).Distinct().Count(), rows.Count);
        // Stock lengths take the finish suffix and the length in feet and inches (the vendor's style).
        Assert.All(rows, r => Assert.Equal(Part.ComputeFullPartNumber(PartSuffixStyle.ObeFinishAndLength, r.Part, "BK"), r.FullPartNumber));
        // Keeps the previous check from passing trivially: at least one row's full number must
        // differ from its plain display number, so a suffix was really applied.
        Assert.Contains(rows, r => r.FullPartNumber != r.Part.DisplayPartNumber);
        Assert.Equal(rows.Sum(r => r.Total), vm.TotalCost);
        // Each stock entry is expected to add one PackagePrice, so five stock entries would total
        // five times PackagePrice.
        Assert.Equal(cache.StockList.Count * ReportDataTests.PackagePrice, vm.TotalCost);
    }

    [Fact]
    public async Task A_saved_adjustment_reopened_sits_on_its_parts_row_and_resets_to_the_generated_count()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        var row = Opened(job, cache).FinalParts.OfType<FinalPartViewModel>().First();
        var generated = row.UnitsNeeded;
        // Raising the row's count is expected to write an adjustment into the job. The serialise
        // and deserialise round trip replaces it with fresh objects, so the reopened pane shares
        // no references with the first one.
        row.UnitsNeeded = generated + 4;
        // Saved and read back as the job's stored adjustments.
        job.FinalPartAdjustments = JsonConvert.DeserializeObject<List<MiscPartListItem>>(JsonConvert.SerializeObject(job.FinalPartAdjustments));

        var logger = new UpdatesPanelTests.Logger();
        // A second pane is built over the same job and cache, so it must rebuild its rows and
        // adjustments from the stored list alone.
        var reopened = Opened(job, cache, logger: logger);

        var rows = reopened.FinalParts.OfType<FinalPartViewModel>().ToList();
        Assert.Equal(cache.StockList.Select(s => s.PartNumber).Distinct().Count(), rows.Count);
        var adjusted = Assert.Single(rows, r => r.PartNumber == row.PartNumber);
        // The row shows the generated count plus the stored adjustment. For example, 10 generated
        // and 4 added show 14, marked "Modified".
        Assert.Equal((generated + 4, "Modified"), (adjusted.UnitsNeeded, adjusted.State));
        // Reset works on the selected rows, so the adjusted row is selected first. Reset must also
        // remove the stored adjustment from the job.
        reopened.SelectedItems!.Add(adjusted);
        reopened.ResetCommand.Execute();
        Assert.Equal((generated, "Generated"), (adjusted.UnitsNeeded, adjusted.State));
        Assert.Empty(job.FinalPartAdjustments);
        Assert.Empty(logger.Caught);
    }

    [Fact]
    public async Task A_part_saved_in_the_Add_Part_dialog_sits_on_its_row_after_reopening_and_resets()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        var dialog = new RecordingMessageDialog();
        var logger = new UpdatesPanelTests.Logger();
        // The faked ShowDialog in Opened runs this fill. It then saves the dialog, and the pane
        // receives whatever the dialog went back with.
        var vm = Opened(job, cache, dialog, logger, fill: Filled(CoreJobBuilder.Mullion, 3, "spare closers"));
        var row = vm.FinalParts.OfType<FinalPartViewModel>().Single(r => r.PartNumber == CoreJobBuilder.Mullion);
        var generated = row.UnitsNeeded;

        vm.AddAdjustmentCommand.Execute();

        var stored = Assert.Single(job.FinalPartAdjustments);
        Assert.Equal((3.0, "spare closers"), (stored.Quantity, stored.Reason));
        // The row's adjustment carries the stored id, which Reset and delete look up.
        Assert.Equal((generated + 3, "Modified", stored.Id), (row.UnitsNeeded, row.State, row.Adjustments.Last().Id));
        // The same JSON round trip as a save and reload, before a fresh pane is opened over the
        // stored list.
        job.FinalPartAdjustments = JsonConvert.DeserializeObject<List<MiscPartListItem>>(JsonConvert.SerializeObject(job.FinalPartAdjustments));
        var reopened = Opened(job, cache, logger: logger);
        var adjusted = Assert.Single(reopened.FinalParts.OfType<FinalPartViewModel>(), r => r.PartNumber == CoreJobBuilder.Mullion);
        Assert.Equal((generated + 3, "Modified"), (adjusted.UnitsNeeded, adjusted.State));
        reopened.SelectedItems!.Add(adjusted);
        reopened.ResetCommand.Execute();
        Assert.Equal((generated, "Generated"), (adjusted.UnitsNeeded, adjusted.State));
        Assert.Empty(job.FinalPartAdjustments);
        Assert.Empty(dialog.Shown);
        Assert.Empty(logger.Caught);
    }

    [Fact]
    public async Task An_edit_of_a_part_added_in_the_same_visit_reaches_the_job_and_the_server_and_is_there_after_reopening()
    {
        // The server is disposed when the test ends.
        await using var server = await StandIn.StartAsync();
        var (api, dataset) = await server.SessionAsync("team-a", "session-1");
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        job.DatasetId = dataset.Id;
        await api.Jobs.CreateAsync(job);
        // The session's patch client is used as a JobUpdateDispatcher so it can be seeded and
        // flushed. It is given the server's copy of the job as its saved state.
        var dispatcher = (JobUpdateDispatcher)api.JobPatchClient;
        dispatcher.SetSavedJobState(await api.Jobs.GetByJobIdAsync(job.Id));
        // A catalog part the elevations do not use.
        var threshold = new Part("THD13", "v1") { DisplayPartNumber = "THD13", Description = "Threshold", Type = "Hardware", UnitsPerPackage = 1, Multiplier = 1,
            Prices = new List<PartFinish> { new PartFinish(job.Finish.Id) { Price = ReportDataTests.PackagePrice } } };
        var logger = new UpdatesPanelTests.Logger();
        // The catalog part is the only one the faked GetParts returns, so the dialog can offer a
        // part that the job does not use.
        var vm = Opened(job, cache, logger: logger, patch: dispatcher, catalog: threshold, fill: Filled("THD13", 5, "site stock"));
        vm.AddAdjustmentCommand.Execute();
        var row = Assert.Single(vm.FinalParts.OfType<FinalPartViewModel>(), r => r.PartNumber == "THD13");

        // The part is not generated by the elevations, so the row's count is the adjustment alone.
        // Editing the adjustment from 5 to 6 makes the row show 6.
        var adjustment = Assert.Single(row.Adjustments);
        adjustment.Quantity = 6;
        adjustment.Reason = "site stock, 6";
        // An adjustment edit is sent with the screen's next save.
        vm.UpdateJobIfAnyPendingChanges();
        // The pending edit is handed to the dispatcher. FlushAsync must report true before the
        // server's copy is read.
        Assert.True(await dispatcher.FlushAsync());

        Assert.Equal(6, row.UnitsNeeded);
        var stored = Assert.Single(job.FinalPartAdjustments);
        Assert.Equal((6.0, "site stock, 6"), (stored.Quantity, stored.Reason));
        var saved = (await api.Jobs.GetByJobIdAsync(job.Id)).Job;
        var onServer = Assert.Single(saved.FinalPartAdjustments);
        // The matching Id shows that the server holds the same adjustment that was edited, not a
        // second one.
        Assert.Equal((stored.Id, 6.0, "site stock, 6"), (onServer.Id, onServer.Quantity, onServer.Reason));
        // The pane is reopened from the server's list, so the value shown comes from what was
        // saved.
        job.FinalPartAdjustments = saved.FinalPartAdjustments;
        var reopened = Opened(job, cache, logger: logger);
        Assert.Equal(6, Assert.Single(reopened.FinalParts.OfType<FinalPartViewModel>(), r => r.PartNumber == "THD13").UnitsNeeded);
        Assert.Empty(logger.Caught);
    }

    [Fact]
    public async Task A_part_opened_for_edit_in_the_Add_Part_dialog_shows_its_values_and_saves_over_itself()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        var mullion = job.Parts.Single(p => p.PartNumber == CoreJobBuilder.Mullion);
        // Storing the adjustment through the cache is expected to add it to
        // job.FinalPartAdjustments, which the next line requires.
        cache.AddOrUpdateFinalPartAdjustment(new MiscPartListItem { PartId = mullion.Id, PartNumber = mullion.PartNumber, Quantity = 3, Reason = "spare closers", FinishId = job.Finish.Id }, mullion);
        var stored = Assert.Single(job.FinalPartAdjustments);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var partTypes = Fake.Of<IPartTypesService>(out var typesFake);
        typesFake.On(nameof(IPartTypesService.GetStandardAndDatasetPartTypesAsync), _ => Task.FromResult(new List<string> { "Extrusion" }));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_PartTypes", _ => partTypes).On("get_JobPatchClient", _ => Fake.Of<IJobPatchClient>());
        var catalogClient = Fake.Of<IDataCacheClient>(out var catalogFake);
        catalogFake.On(nameof(IDataCacheClient.GetParts), _ => Task.FromResult(new List<Part>()));
        var logger = new UpdatesPanelTests.Logger();
        // The dialog is built directly rather than through Opened, so it can be opened for an
        // existing adjustment instead of a new one.
        var editor = new AddFinalPartViewModel(null, new RecordingMessageDialog(), app, null, null, api, logger, catalogClient) { WindowManager = Fake.Of<IWindowManager>() };

        // The request travels under WindowManager.RequestParameterName, as it does in the faked
        // ShowDialog in Opened.
        editor.OnNavigatedTo(new NavigationContext(null, new Uri("AddFinalPartView", UriKind.Relative),
            new NavigationParameters { { WindowManager.RequestParameterName, new AddFinalPartNavigationRequest(stored) } }));
        var form = editor.MiscPart;
        // The form must show the stored part, quantity, reason and finish before anything is
        // edited.
        Assert.Equal((CoreJobBuilder.Mullion, 3, "spare closers", job.Finish.Id), (form.Part?.PartNumber, form.Quantity, form.Reason, form.Finish?.Id));
        form.Quantity = 5;
        editor.SaveCommand.Execute();

        var saved = Assert.Single(job.FinalPartAdjustments);
        // Same Id, new quantity: the save replaced the stored entry rather than adding another.
        Assert.Equal((stored.Id, 5.0), (saved.Id, saved.Quantity));
        Assert.Empty(logger.Caught);
    }

    [Fact]
    public async Task An_edit_of_the_adjustment_that_set_a_generated_row_to_zero_reaches_the_job()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        var logger = new UpdatesPanelTests.Logger();
        var vm = Opened(job, cache, logger: logger);
        var row = vm.FinalParts.OfType<FinalPartViewModel>().First();
        var generated = row.UnitsNeeded;
        // Setting the row to zero adds an adjustment that cancels the generated count.
        vm.AdjustListItemTo0(row);

        var adjustment = row.Adjustments.Last();
        // Units are the generated count plus the adjustment, so keeping one unit needs 1 −
        // generated. With 8 generated that is −7.
        adjustment.Quantity = 1 - generated;
        adjustment.Reason = "one kept";

        // The edit of the adjustment reaches the job with no save command run.
        var stored = Assert.Single(job.FinalPartAdjustments);
        Assert.Equal((1.0 - generated, "one kept"), (stored.Quantity, stored.Reason));
        Assert.Equal(1, row.UnitsNeeded);
        Assert.Empty(logger.Caught);
    }

    /// <summary>The Add Part dialog filled as the user fills it: the part, its quantity and a reason (the part's one finish is picked for it).</summary>
    private static Action<AddFinalPartViewModel> Filled(string partNumber, int quantity, string reason) => d =>
    {
        // Single requires the part number to appear exactly once in the dialog's Parts; it throws
        // otherwise.
        d.MiscPart.Part = d.Parts.Single(p => p.PartNumber == partNumber);
        d.MiscPart.Quantity = quantity;
        d.MiscPart.Reason = reason;
    };

    /// <summary>
    /// The pane opened over the job, as the editor navigates to it. Its window manager opens the
    /// Add Part dialog over the vendor's catalog, has it filled by fill and saved, and hands back
    /// what the dialog went back with.
    /// </summary>
    private static FinalPartsViewModel Opened(Job job, JobDataCache cache, RecordingMessageDialog? dialog = null, UpdatesPanelTests.Logger? logger = null,
        IJobPatchClient? patch = null, Part? catalog = null, Action<AddFinalPartViewModel>? fill = null)
    {
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var partTypes = Fake.Of<IPartTypesService>(out var typesFake);
        typesFake.On(nameof(IPartTypesService.GetStandardAndDatasetPartTypesAsync), _ => Task.FromResult(new List<string> { "Extrusion" }));
        var api = Fake.Of<IApiClient>(out var apiFake);
        // Tests that do not check saving get a fake patch client.
        patch ??= Fake.Of<IJobPatchClient>();
        apiFake.On("get_PartTypes", _ => partTypes).On("get_JobPatchClient", _ => patch);
        dialog ??= new RecordingMessageDialog();
        logger ??= new UpdatesPanelTests.Logger();
        var vm = new FinalPartsViewModel(dialog, app, null, null, null, null, api, null, null, null,
            new FinalPartsService(null), logger, null, null);
        var catalogClient = Fake.Of<IDataCacheClient>(out var catalogFake);
        catalogFake.On(nameof(IDataCacheClient.GetParts), _ => Task.FromResult(catalog == null ? new List<Part>() : new List<Part> { catalog }));
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        // The dialog's view name arrives as the first argument and its navigation request as the
        // second.
        windowsFake.On(nameof(IWindowManager.ShowDialog), a =>
        {
            var window = Fake.Of<IWindowManager>(out var windowFake);
            var addPart = new AddFinalPartViewModel(null, dialog, app, null, null, api, logger, catalogClient) { WindowManager = window };
            addPart.OnNavigatedTo(new NavigationContext(null, new Uri((string)a![0]!, UriKind.Relative),
                new NavigationParameters { { WindowManager.RequestParameterName, a[1] } }));
            // Any test that runs AddAdjustmentCommand must pass fill; otherwise this call fails.
            fill!(addPart);
            addPart.SaveCommand.Execute();
            // Returns the argument of the dialog's one single-argument GoBack call, or null if
            // there was none. SingleOrDefault throws if there were two or more.
            return windowFake.Calls.SingleOrDefault(c => c.Name == nameof(IWindowManager.GoBack) && c.Args!.Length == 1).Args?[0];
        });
        vm.WindowManager = windows;
        // Navigating to the pane builds its rows from the job and cache set up above.
        vm.OnNavigatedTo(null);
        return vm;
    }
}
