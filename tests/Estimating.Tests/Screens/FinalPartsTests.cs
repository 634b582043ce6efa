using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.FinalParts;
using FendeVio.Reports.Data.FinalParts;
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
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var partTypes = Fake.Of<IPartTypesService>(out var typesFake);
        typesFake.On(nameof(IPartTypesService.GetStandardAndDatasetPartTypesAsync), _ => Task.FromResult(new List<string> { "Extrusion" }));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_PartTypes", _ => partTypes);
        var dialog = new RecordingMessageDialog();
        var vm = new FinalPartsViewModel(dialog, app, null, null, null, null, api, null, null, null,
            new FinalPartsService(null), null, null, null);

        vm.OnNavigatedTo(null);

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
}
