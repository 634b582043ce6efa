/*
 * Tests the finishes view model opened in job mode against faked services. OpenJobFinishes builds
 * a job with two finishes and answers the api, app service and telemetry through dispatch proxies.
 * It records each job save as a list of finish names and every FinishesUpdatedEvent that is
 * published. The tests rename the job's chosen finish and make another finish the job's, then
 * check the job, the saves and the event. They also check the price multiplier text helpers under
 * the invariant culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Finishes;
using FendeVio.Modules.Main.UI.Parts;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

public class FinishesTests
{
    /// <summary>
    /// Builds an implementation of T on UpdatesPanelTests.FakeApi whose Handler receives each
    /// invoked method's MethodInfo name and arguments. Property reads therefore arrive as
    /// "get_Name", which is how the handlers below pick what to answer.
    /// </summary>
    private static T Proxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }

    /// <summary>The job's finishes (Clear chosen, Bronze) as the Parts window opens them in job mode.</summary>
    private static (FinishesViewModel Vm, Job Job, List<string> Saved, List<FinishesUpdatedEventArgs> Published, UpdatesPanelTests.Logger Logger) OpenJobFinishes()
    {
        var clear = new Finish("f1", "v1", "Clear");
        var job = new Job
        {
            VendorId = "v1",
            Vendor = new Vendor("v1", "Kawneer"),
            FinishId = "f1",
            Finish = clear,
            FinishName = "Clear",
            Finishes = new List<Finish> { clear, new("f2", "v1", "Bronze") },
        };
        var saved = new List<string>();
        var patch = Proxy<IJobPatchClient>((name, a) =>
        {
            // Each UpdateJob call is recorded as the comma-joined finish names of the job it was
            // given. A test can then check both how many saves happened and what list each one
            // carried.
            if (name == "UpdateJob") saved.Add(string.Join(",", ((Job)a![0]!).Finishes.Select(f => f.Name)));
            return Task.CompletedTask;
        });
        // Only the JobPatchClient getter is answered. The app service hands back the same job
        // instance every time, so the asserts read whatever the view model wrote into it.
        var api = Proxy<IApiClient>((name, _) => name == "get_JobPatchClient" ? patch : null);
        var app = Proxy<IAppService>((name, _) => name == "get_Job" ? job : null);
        var events = new EventAggregator();
        var published = new List<FinishesUpdatedEventArgs>();
        // Subscribing published.Add keeps every payload in publish order, so Assert.Single can
        // prove the event fired exactly once.
        events.GetEvent<FinishesUpdatedEvent>().Subscribe(published.Add);
        var logger = new UpdatesPanelTests.Logger();
        var vm = new FinishesViewModel(new RecordingMessageDialog(), api, app, Proxy<ITelemetry>((_, _) => null), logger, events);

        vm.OnNavigatedTo(new NavigationContext(null!, null!, new NavigationParameters { { "request", new FinishListNavigationRequest(true) } }));
        return (vm, job, saved, published, logger);
    }

    [Fact]
    public async Task Renaming_the_jobs_chosen_finish_saves_the_job_and_tells_the_other_editors()
    {
        var (vm, job, saved, published, logger) = OpenJobFinishes();
        Assert.Empty(logger.Caught);
        Assert.Equal(new[] { "Clear", "Bronze" }, vm.FinishesList.Select(f => f.Name));

        // f1 is both a row in the list and the job's FinishId, so renaming it must also reach
        // job.FinishName.
        var row = vm.FinishesList.Single(f => f.Model.Id == "f1");
        Assert.True(row.IsJobFinish);
        vm.EditFinishCommand.Execute(row);
        row.Name = "Clear Anodized";
        Assert.True(await vm.SaveEditAsync());

        Assert.Empty(logger.Caught);
        // One save, with the new name in first place and Bronze unchanged: "Clear
        // Anodized,Bronze".
        Assert.Equal(new[] { "Clear Anodized,Bronze" }, saved);
        Assert.Equal("Clear Anodized", job.FinishName);
        // job.Finish now points at the job list's first entry, and that entry is a different
        // object from the row's model. The rename is therefore written into the job's own list,
        // not shared by reference with the grid row.
        Assert.Same(job.Finishes[0], job.Finish);
        Assert.NotSame(row.Model, job.Finishes[0]);
        Assert.True(vm.ShouldReOptimizeStocksOnClose);
        var update = Assert.Single(published);
        Assert.True(update.IsJob);
        Assert.Equal("v1", update.VendorId);
        Assert.False(update.ReloadFinishList);
    }

    [Fact]
    public void Setting_the_selected_finish_as_the_jobs_saves_the_job_with_it()
    {
        var (vm, job, saved, _, logger) = OpenJobFinishes();
        var bronze = vm.FinishesList.Single(f => f.Name == "Bronze");

        Assert.True(vm.SetJobFinishCommand.CanExecute(bronze));
        vm.SetJobFinishCommand.Execute(bronze);

        Assert.Empty(logger.Caught);
        Assert.Equal(("f2", "Bronze"), (job.FinishId, job.FinishName));
        Assert.Single(saved);
        // IsJobFinish is a nullable bool. After the switch only the Bronze row is flagged and
        // Clear reads false.
        Assert.Equal(new bool?[] { false, true }, vm.FinishesList.Select(f => f.IsJobFinish));
    }

    [Fact]
    public void The_price_multiplier_reads_with_two_to_four_decimals_and_one_when_unset()
    {
        var culture = CultureInfo.CurrentCulture;
        // Forces a dot decimal separator so the expected strings hold on any machine. The finally
        // block restores the caller's culture for later tests.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // Worked cases: null reads as "1.00", 0.5 is padded to "0.50", 1.125 keeps its third
            // decimal, and 1/3 stops at four decimals, "0.3333".
            Assert.Equal("1.00", FinishPriceMultiplierText.FormatMultiplier(null));
            Assert.Equal("0.50", FinishPriceMultiplierText.FormatMultiplier(0.5m));
            Assert.Equal("1.125", FinishPriceMultiplierText.FormatMultiplier(1.125m));
            Assert.Equal("0.3333", FinishPriceMultiplierText.FormatMultiplier(1m / 3m));
            Assert.Equal("Ultra Pine's prices are Wood Standard's prices × 0.50. Change Wood Standard's price instead.",
                FinishPriceMultiplierText.DescribeEditRefused("Ultra Pine", "Wood Standard", 0.5m));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
