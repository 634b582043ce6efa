/*
 * Tests the elevations list pane and the elevation mark rules. The pane test feeds a processed
 * job's cache through a proxy app service and checks the one row built from the cached elevation.
 * The other tests call ElevationCodeValidation directly on small jobs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Elevations;
using Xunit;

namespace Estimating.Tests.Screens;

public class ElevationsTests
{
    [Fact]
    public async Task Elevations_pane_lists_each_processed_elevation_with_its_counts()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        // The job's finish id is pointed at its finish so the row can show the finish name
        // asserted below.
        job.FinishId = job.Finish.Id;
        // Only the job data cache is answered; every other app-service member returns null.
        var app = DispatchProxy<IAppService>((name, _) => name == "get_JobDataCache" ? cache : null);

        var vm = new ElevationsViewModel(app);
        vm.OnNavigatedTo(null!);

        var row = Assert.Single(vm.Elevations);
        var elevation = cache.Elevations["e1"];
        Assert.Equal("A", row.Mark);
        Assert.Equal("E1", row.Description);
        Assert.Equal(elevation.UnexpandedCutList.Count, row.CutCount);
        Assert.Equal(elevation.GlassCuts.Count, row.GlassCount);
        Assert.Equal("Storefront 451", row.FramingSystemDescription);
        Assert.Equal("Clear Anodized", row.FinishName);
        // The horizontal at 30" across panels 2 and 3 is the one intermediate row; head and sill are not.
        Assert.Equal(1, row.IntermediateNonDoorHeadHorizontalCount);
        // The row copies the elevation's metadata.
        Assert.Equal(elevation.Metadata.Panels, row.Panels);
        Assert.Equal(3, row.PanelCount);
        Assert.False(vm.IsBusy);
    }

    [Fact]
    public void Elevations_pane_without_a_job_throws()
    {
        var app = DispatchProxy<IAppService>((_, _) => null);
        Assert.Throws<System.InvalidOperationException>(() => new ElevationsViewModel(app).OnNavigatedTo(null!));
    }

    [Fact]
    public void Elevation_marks_clash_ignoring_case_and_spaces_unless_unchanged()
    {
        var job = new Job { Elevations = new List<Elevation> { new() { Code = "A1" }, new() { Code = "2" } } };

        // The new mark is trimmed and compared without case, so " a1 " clashes with A1. A mark
        // left equal to its original code is allowed.
        Assert.False(ElevationCodeValidation.IsItValid(job, " a1 "));
        Assert.True(ElevationCodeValidation.IsItValid(job, "A1", originalCode: "A1"));
        Assert.True(ElevationCodeValidation.IsItValid(job, "A2"));
    }

    [Theory]
    [InlineData(new[] { "1", "3" }, "2")]
    [InlineData(new[] { "1", "2" }, "3")]
    [InlineData(new[] { "B", "C" }, "1")]
    [InlineData(new string[0], "1")]
    public void Next_free_mark_is_the_lowest_free_number(string[] codes, string expected)
    {
        // The next mark is the lowest positive number that no elevation uses: the gap 2 in the
        // first case, and 3 after 1 and 2. Letter codes are ignored, and an empty job starts at 1.
        var job = new Job { Elevations = codes.Select(c => new Elevation { Code = c }).ToList() };
        Assert.Equal(expected, ElevationCodeValidation.GetAvailableElevationCode(job));
    }

    /// <summary>
    /// Builds a proxy that routes every call to handler by member name, so property getters arrive
    /// as get_ followed by the property name. The handler's return value becomes the call's result.
    /// </summary>
    private static T DispatchProxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }
}
