/*
 * Feeds the labor breakdown view model three labor lines from a faked report data source and
 * follows it through its events. The active-elevation filter narrows the list to one mark, and a
 * labor-updated event re-reads the source under the same filter. Closing the job empties the list,
 * and after Closed no update reaches it. The source returns a new copy of the shared list on every
 * call, so lines added or cleared later show up on the next read.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Labor;
using FendeVio.Reports.Data;
using FendeVio.UI.Main.UI.Labor;
using Prism.Events;
using Xunit;
using LaborApplication = FendeVio.Reports.Data.LaborApplication;
using LaborCategory = FendeVio.Reports.Data.LaborCategory;

namespace Estimating.Tests.Screens;

/// <summary>
/// The labor hub's detailed breakdown: the open job's labor lines from the report data source,
/// limited to the active elevation while the labor rules screen filters by it.
/// </summary>
public class LaborBreakdownTests
{
    [Fact]
    public void The_breakdown_lists_the_jobs_labor_lines_and_follows_the_elevation_filter()
    {
        // Two lines are on mark A and one is on mark B, so filtering by B leaves only Set frame.
        var lines = new List<LaborReportDataItem>
        {
            new("Assemble", LaborCategory.Fabrication, LaborApplication.PerPanel, 15, "A", "Lobby", 0, 2, 40m, "5 min x 3 panels"),
            new("Glaze", LaborCategory.Glazing, LaborApplication.PerLite, 12, "A", "Lobby", 0, 2, 60m),
            new("Set frame", LaborCategory.Installation, LaborApplication.PerElevation, 30, "B", "Office", 1, 1, 50m) { IsModified = true },
        };
        var job = new Job { Name = "Lobby" };
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        var source = Fake.Of<IFendeVioReportDataSource>(out var sourceFake);
        sourceFake.On(nameof(IFendeVioReportDataSource.GetLabor), _ => lines.ToList());
        var events = new EventAggregator();

        var vm = new ElevationLaborReportViewModel(app, source, events, new UpdatesPanelTests.Logger());

        Assert.Equal(new[] { "Assemble", "Glaze", "Set frame" }, vm.LaborLineItems.Select(l => l.Label));
        var assemble = vm.LaborLineItems[0];
        Assert.Equal(("A", "Lobby", 2, "5 min x 3 panels"), (assemble.ElevationMark, assemble.ElevationDescription, assemble.ElevationQuantity, assemble.Calculation));
        // The expected values agree with 15 minutes at 40 an hour for the amount (15 × 40 / 60 =
        // 10) and with 15 minutes times the elevation quantity 2 for the total (30).
        Assert.Equal(10m, assemble.Amount);
        Assert.Equal(30d, assemble.TotalMinutes);
        Assert.True(vm.LaborLineItems[2].IsModified);

        events.GetEvent<LaborActiveElevationFilterChangedEvent>().Publish(new LaborActiveElevationFilterChangedPayload(true, "B"));
        Assert.Equal("Set frame", Assert.Single(vm.LaborLineItems).Label);

        // Reprocessed labor keeps the filter.
        lines.Add(new("Caulk", LaborCategory.Misc, LaborApplication.PerElevation, 20, "B", "Office", 1, 1, 50m));
        events.GetEvent<ElevationLaborSummariesUpdatedEvent>().Publish();
        Assert.Equal(new[] { "Set frame", "Caulk" }, vm.LaborLineItems.Select(l => l.Label));

        events.GetEvent<LaborActiveElevationFilterChangedEvent>().Publish(new LaborActiveElevationFilterChangedPayload(false, "B"));
        Assert.Equal(4, vm.LaborLineItems.Count);

        // Closing the job empties the list and drops the filter for the next one.
        events.GetEvent<LaborActiveElevationFilterChangedEvent>().Publish(new LaborActiveElevationFilterChangedPayload(true, "A"));
        events.GetEvent<JobClosedEvent>().Publish();
        Assert.Empty(vm.LaborLineItems);
        // Opening re-reads the source, and the close dropped the filter on A, so all four lines
        // come back.
        vm.Opening();
        Assert.Equal(4, vm.LaborLineItems.Count);

        // A closed pane no longer refreshes.
        vm.Closed();
        // Clearing the source shows that the later update is ignored, since a re-read would have
        // emptied the list.
        lines.Clear();
        events.GetEvent<ElevationLaborSummariesUpdatedEvent>().Publish();
        Assert.Equal(4, vm.LaborLineItems.Count);
    }
}
