/*
 * Tests the markup pane and the snapshot service that fills a job's markup summary from a
 * processed job and its data cache. Each test starts from ReportDataTests.ProcessedJob, which
 * returns the job and cache; the view-model reads both through an IAppService that answers get_Job
 * and get_JobDataCache. The view-model tests check that a rate edit reprices the pane's working
 * totals and that the job's own summary changes only when Save runs. The snapshot tests call
 * ApplySnapshot directly and check its true or false result, that a second pass changes nothing,
 * that the culture has no effect, and how it handles null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Estimating.Tests.UiMain;
using FendeVio.CommonModels;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Markup;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Reports.Data.Markup;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Services;
using ToastNotifications;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The markup pane over a processed job, and the snapshot service that prices it.</summary>
public class MarkupTests
{
    /// <summary>
    /// Each call builds a new service, so a test that uses it twice gets two separate instances;
    /// the parts and glass services get null as their first argument, and the glass service gets an
    /// in-memory settings store.
    /// </summary>
    private static MarkupSnapshotService Snapshot() =>
        new(new FinalPartsService(null), new FinalGlassService(null, new MemoryLocalSettings()), new MarkupCalculator());

    [Fact]
    public async Task A_metal_markup_edit_reprices_the_working_copy_and_leaves_the_job_baseline()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var logger = new UpdatesPanelTests.Logger();
        var vm = new MarkupViewModel(new RecordingMessageDialog(), app, Fake.Of<IUserSettingsService>(), Fake.Of<IApiClient>(),
            Fake.Of<IReportService>(), logger, Fake.Of<IErrorListService>(), Fake.Of<IReportReadinessService>(),
            new MarkupCalculator(), Snapshot(), Fake.Of<IEditorPermissionContext>(), Fake.Of<IExportService>(), new MemoryLocalSettings());

        // LoadItems fills the pane from the job, so reading JobGrandTotal after it gives the
        // baseline before any edit.
        vm.LoadItems();
        decimal before = vm.JobGrandTotal;
        decimal metal = job.MarkupSummary.TotalMetal;
        // A 25% metal and misc rate should add a quarter of the metal total to the grand total:
        // with TotalMetal at 1000, the grand total rises by 250.
        vm.MetalMiscMarkupRate = 0.25m;

        // The logger must catch nothing, so the totals cannot pass while an error was swallowed
        // along the way.
        Assert.Empty(logger.Caught);
        // With no metal the expected change is zero and the total check would pass without any
        // repricing, so metal must be positive.
        Assert.True(metal > 0);
        // Precision 2 rounds both values to two decimal places before comparing them.
        Assert.Equal(before + metal * 0.25m, vm.JobGrandTotal, 2);
        // The job's summary still holds a rate of 0, so the edit changed only the pane's working
        // copy.
        Assert.Equal(0m, job.MarkupSummary.MetalAndMiscMarkupRate);
    }

    [Fact]
    public async Task An_edit_after_a_save_stays_off_the_saved_job()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var api = Fake.Of<IApiClient>(out var apiFake);
        // Save goes through the job patch client, so the API has to hand one out.
        apiFake.On("get_JobPatchClient", _ => Fake.Of<IJobPatchClient>());
        var logger = new UpdatesPanelTests.Logger();
        var vm = new MarkupViewModel(new RecordingMessageDialog(), app, Fake.Of<IUserSettingsService>(), api,
            Fake.Of<IReportService>(), logger, Fake.Of<IErrorListService>(), Fake.Of<IReportReadinessService>(),
            new MarkupCalculator(), Snapshot(), Fake.Of<IEditorPermissionContext>(), Fake.Of<IExportService>(), new MemoryLocalSettings())
        { QuickToaster = new Notifier(_ => { }) };

        vm.LoadItems();
        vm.MetalMiscMarkupRate = 0.25m;
        // Save copies the 0.25 rate onto the job; the 0.5 edit that follows must stay in the pane,
        // and the job keeps 0.25.
        vm.SaveCommand.Execute();
        vm.MetalMiscMarkupRate = 0.5m;

        Assert.Empty(logger.Caught);
        Assert.Equal(0.25m, job.MarkupSummary.MetalAndMiscMarkupRate);
    }

    [Fact]
    public async Task The_snapshot_prices_materials_and_labor_and_a_second_pass_changes_nothing()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        // A new, empty summary gives ApplySnapshot values to fill, so the first call reports a
        // change.
        job.MarkupSummary = new MarkupSummary();
        // Single requires the processed job to have exactly one elevation; its labor minutes are
        // set by hand so the fabrication cost is known in advance.
        var labor = cache.Elevations.Values.Single().LaborSummary;
        labor.FabMinutes = 90;
        labor.EntranceFabMinutes = 30;
        // ResolveHourlyRates runs first, so the 40-an-hour rate set on the next line is the one
        // that gets priced.
        labor.ResolveHourlyRates(job.LaborConfiguration, LaborRateCategory.Storefront);
        labor.FabLaborRate = 40m;
        // With a quantity of 2, fabrication is 120 x 2 / 60 = 4 hours at 40 an hour, which gives
        // 160.
        int qty = cache.Elevations.Values.Single().Model.Quantity;

        var service = Snapshot();
        // The first pass writes the summary and returns true; a second pass over the same job and
        // cache returns false because it has nothing to change.
        Assert.True(service.ApplySnapshot(job, cache));
        Assert.False(service.ApplySnapshot(job, cache));

        // (90 + 30) minutes x quantity / 60 x 40 an hour.
        Assert.Equal(120m * qty / 60m * 40m, job.MarkupSummary.Fabrication);
        Assert.True(job.MarkupSummary.TotalMetal > 0);
        // The grand total must equal material plus labor plus outside costs.
        Assert.Equal(job.MarkupSummary.TotalMaterial + job.MarkupSummary.TotalLabor + job.MarkupSummary.TotalOutsideCosts, job.MarkupSummary.JobGrandTotal);
    }

    [Fact]
    public async Task The_snapshot_prices_the_same_under_a_comma_decimal_culture()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        job.MarkupSummary = new MarkupSummary();
        // A first pass under the test's own culture gives the reference metal total.
        Snapshot().ApplySnapshot(job, cache);
        decimal metal = job.MarkupSummary.TotalMetal;

        // The current culture is saved and then restored in the finally block, so a failing pass
        // cannot leave later tests running under de-DE, which uses a comma as its decimal
        // separator.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            // A new summary again, so this pass prices from scratch instead of returning false
            // with nothing to change.
            job.MarkupSummary = new MarkupSummary();
            Snapshot().ApplySnapshot(job, cache);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        Assert.True(metal > 0);
        // Equal metal totals show that the pricing result does not depend on the current culture's
        // number format.
        Assert.Equal(metal, job.MarkupSummary.TotalMetal);
    }

    [Fact]
    public async Task A_job_without_a_summary_is_left_alone()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        // With no summary, ApplySnapshot returns false and does not create one.
        job.MarkupSummary = null;

        Assert.False(Snapshot().ApplySnapshot(job, cache));
        Assert.Null(job.MarkupSummary);
        // A null cache throws ArgumentNullException even though the summary is null, so the cache
        // is checked before the missing summary can return false.
        Assert.Throws<ArgumentNullException>(() => Snapshot().ApplySnapshot(job, null));
    }
}
