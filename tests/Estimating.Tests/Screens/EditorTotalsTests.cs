/*
 * Checks that the totals pane takes the counts of the active elevation of a processed job from
 * that elevation's cached processed data, and its area from the elevation's size.
 */
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.Totals;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The elevation totals pane over a processed job.</summary>
public class EditorTotalsTests
{
    [Fact]
    public async Task The_totals_of_the_active_elevation_come_from_its_processed_metadata()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        var elevation = cache.Elevations["e1"];
        // The fake app service answers only the three getters the totals calculation reads. The
        // active elevation is a new wrapper over the job's stored e1.
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache)
            .On("get_ActiveElevation", _ => new ElevationWrapper(job.Elevations.Single(e => e.Id == "e1")));
        var vm = new ElevationTotalsViewModel(new EventAggregator(), app);

        vm.CalculateElevationTotals();

        Assert.Equal(elevation.UnexpandedCutList.Count, vm.MetalCuts);
        Assert.True(vm.MetalCuts > 0);
        Assert.Equal(elevation.GlassCuts.Count(), vm.GlassCount);
        Assert.Equal(elevation.Metadata.JointCount, vm.Joints);
        // 120" x 100" is 83.3 square feet, shown rounded up.
        Assert.Equal(84, vm.Area);
        // The processed job has no entrance and no labor ruleset, so the entrance count stays zero
        // and the ruleset shows as None.
        Assert.Equal(0, vm.EntranceCount);
        Assert.False(vm.HasLaborConfiguration);
        Assert.Equal("None", vm.LaborRulesetDisplayName);
    }
}
