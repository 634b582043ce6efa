using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Core.Processing;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.FinalParts;
using FendeVio.Reports.Data.FinalParts;
using Newtonsoft.Json;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The final parts pane over a processed job: one row per part and finish, priced and numbered.</summary>
public class FinalPartsTests
{
    [Fact]
    public async Task Opening_the_pane_lists_each_part_with_its_full_number_and_totals_the_cost()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        job.Vendor.PartSuffixStyle = PartSuffixStyle.ObeFinishAndLength;
        job.Finish.PartSuffix = "BK";
        var dialog = new RecordingMessageDialog();
        var vm = Opened(job, cache, dialog);

        Assert.Empty(dialog.Shown);
        Assert.False(vm.IsBusy);
        var rows = vm.FinalParts.OfType<FinalPartViewModel>().ToList();
        Assert.Equal(cache.StockList.Select(s => s.PartNumber).Distinct().Count(), rows.Count);
        // Stock lengths take the finish suffix and the length in feet and inches (the vendor's style).
        Assert.All(rows, r => Assert.Equal(Part.ComputeFullPartNumber(PartSuffixStyle.ObeFinishAndLength, r.Part, "BK"), r.FullPartNumber));
        Assert.Contains(rows, r => r.FullPartNumber != r.Part.DisplayPartNumber);
        Assert.Equal(rows.Sum(r => r.Total), vm.TotalCost);
        Assert.Equal(cache.StockList.Count * ReportDataTests.PackagePrice, vm.TotalCost);
    }

    [Fact]
    public async Task A_saved_adjustment_reopened_sits_on_its_parts_row_and_resets_to_the_generated_count()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        var row = Opened(job, cache).FinalParts.OfType<FinalPartViewModel>().First();
        var generated = row.UnitsNeeded;
        row.UnitsNeeded = generated + 4;
        // Saved and read back as the job's stored adjustments.
        job.FinalPartAdjustments = JsonConvert.DeserializeObject<List<MiscPartListItem>>(JsonConvert.SerializeObject(job.FinalPartAdjustments));

        var logger = new UpdatesPanelTests.Logger();
        var reopened = Opened(job, cache, logger: logger);

        var rows = reopened.FinalParts.OfType<FinalPartViewModel>().ToList();
        Assert.Equal(cache.StockList.Select(s => s.PartNumber).Distinct().Count(), rows.Count);
        var adjusted = Assert.Single(rows, r => r.PartNumber == row.PartNumber);
        Assert.Equal((generated + 4, "Modified"), (adjusted.UnitsNeeded, adjusted.State));
        reopened.SelectedItems!.Add(adjusted);
        reopened.ResetCommand.Execute();
        Assert.Equal((generated, "Generated"), (adjusted.UnitsNeeded, adjusted.State));
        Assert.Empty(job.FinalPartAdjustments);
        Assert.Empty(logger.Caught);
    }

    /// <summary>The pane opened over the job, as the editor navigates to it.</summary>
    private static FinalPartsViewModel Opened(Job job, JobDataCache cache, RecordingMessageDialog? dialog = null, UpdatesPanelTests.Logger? logger = null)
    {
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var partTypes = Fake.Of<IPartTypesService>(out var typesFake);
        typesFake.On(nameof(IPartTypesService.GetStandardAndDatasetPartTypesAsync), _ => Task.FromResult(new List<string> { "Extrusion" }));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_PartTypes", _ => partTypes).On("get_JobPatchClient", _ => Fake.Of<IJobPatchClient>());
        var vm = new FinalPartsViewModel(dialog ?? new RecordingMessageDialog(), app, null, null, null, null, api, null, null, null,
            new FinalPartsService(null), logger ?? new UpdatesPanelTests.Logger(), null, null);
        vm.OnNavigatedTo(null);
        return vm;
    }
}
