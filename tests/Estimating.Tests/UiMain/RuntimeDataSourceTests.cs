using System.Reflection;
using Estimating.Tests.Core;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Processing;
using FendeVio.Reports.Data.FinalParts;
using FendeVioReportingDemo;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.UiMain;

/// <summary>
/// The program's report data source serves the labor and optimized cut reports from a job the
/// AppService processed with FendeVio.Core.
/// </summary>
public class RuntimeDataSourceTests
{
    /// <summary>Team settings as the server would give them; nothing else of the service is called.</summary>
    public class TeamSettingsOnly : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name == nameof(IUserSettingsService.GetTeamWbpSettingsAsync)
                ? Task.FromResult(new TeamWbpSettings("d1", null) { CutOrder = CutsInOrder.LongestToShortest })
                : throw new NotSupportedException(targetMethod.Name);
    }

    private sealed class NullErrorLogger : IErrorLogger
    {
        public Task Catch(Exception e, bool showMessage = true) => Task.CompletedTask;
        public Task Log(Exception e, Dictionary<string, object> data = null) => Task.CompletedTask;
        public void LogSync(Exception e, Dictionary<string, object> data = null) { }
        public void Catch2(Exception e, bool showMessage = true, Dictionary<string, object> data = null) { }
        public Task LogEventForAnalysis(string message, Dictionary<string, object> data = null) => Task.CompletedTask;
    }

    [Fact]
    public async Task ServesLaborLinesAndNumberedCutsOfAProcessedJob()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Finishes.Add(job.Finish);
        job.LaborConfiguration = new LaborSettings();
        job.Vendor = new Vendor("v1", "Storefront Supply");
        foreach (var part in job.Parts)
            part.Prices = new List<PartFinish> { new PartFinish(job.Finish.Id) { Price = 10m } };
        // The elevation follows a job ruleset and changes none of its rules; its excluded rule counts not.
        job.LaborRulesets.Add(new LaborRuleset("r1", "ds", "Crew")
        {
            LineItems = new List<LaborRule> { new LaborRule("Assemble", LaborCategory.Fabrication, LaborApplication.PerPanel, 5), new LaborRule("Sweep", LaborCategory.Misc, LaborApplication.PerElevation, 9) }
        });
        job.Elevations[0].Labor = new ElevationLaborRules
        {
            RulesetId = "r1",
            LineItems = { new LaborRuleModification("Sweep", LaborCategory.Misc, LaborApplication.PerElevation, 9, LaborLineItemState.Excluded) }
        };

        var events = new EventAggregator();
        var dialog = new RecordingMessageDialog();
        var errors = new ErrorListService(events, dialog);
        var (engine, _, _) = CoreJobBuilder.Engine();
        var app = new AppService(events, new JobProcessingScheduler(new JobProcessingPipeline(engine)), dialog, new NoResolver(),
            errors, NullLogger<AppService>.Instance, new ErrorContext()) { Job = job };
        await app.ProcessElevations(app.JobDataCache.Elevations.Values);

        var source = new FendeVioRuntimeDataSource(app, DispatchProxy.Create<IUserSettingsService, TeamSettingsOnly>(),
            new FinalPartsService(null), new NullErrorLogger(), events, null, null, null, null);

        // One line for the elevation's one labor item: 5 minutes for each of its 3 panels, at the job's fab rate.
        var labor = Assert.Single(source.GetLabor());
        Assert.Equal(("Assemble", "A", 15d, 40m), (labor.Label, labor.ElevationMark, labor.MinutesPerElevation, labor.LaborCategoryHourlyRate));
        Assert.Equal(FendeVio.Reports.Data.LaborCategory.Fabrication, labor.Category);

        // Each bar's pieces are numbered 1.. in their order on the bar (longest first), the drop next.
        var cuts = source.GetOptimizedCuts();
        Assert.Equal(app.JobDataCache.StockList.Count, cuts.Count(c => c.IsDrop));
        foreach (var bar in cuts.GroupBy(c => (c.PartNumber, c.StockNumber)))
        {
            Assert.Equal(Enumerable.Range(1, bar.Count()), bar.Select(c => c.CutNumber));
            var pieces = bar.Where(c => !c.IsDrop).Select(c => c.CutLength).ToList();
            Assert.Equal(pieces.OrderByDescending(l => l), pieces);
        }
    }

    [Fact]
    public async Task TheEntrancePartsReportListsTheDoorFramesPerEntranceAccessories()
    {
        // The door frame editor files a frame's accessories as its one PerEntrance list.
        var job = CoreJobBuilder.BuildJob();
        job.Parts.Add(new Part("HW25", "v1") { DisplayPartNumber = "HW25", Description = "Closer", Handling = PartHandling.Count });
        var accessories = new AccessoryList { Type = AccessoryType.PerEntrance };
        accessories.AccessoryParts.Add(new AccessoryPart("HW25", "Hardware") { Quantity = 2 });
        job.Entrances[0].DoorFrame.AccessoryLists.Add(accessories);

        var app = await AppServiceProcessingTests.Processed(job);
        var source = new FendeVioRuntimeDataSource(app, DispatchProxy.Create<IUserSettingsService, TeamSettingsOnly>(), null,
            new NullErrorLogger(), new EventAggregator(), null, null, null, null);

        var row = Assert.Single(source.GetEntranceParts(job.Elevations[0].Id), r => r.PartNumber == "HW25");
        Assert.Equal(("D1", 2d, "PerEntrance"), (row.EntranceMark, row.Quantity, row.Component));
    }
}
