using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Jobs;
using Xunit;

namespace Estimating.Tests.Screens;

// The new-job view model's vendor list is built of VendorViewModel, whose logo is a WPF bitmap:
// its path does not run without WPF. The jobs list's row details (the elevation summaries) do.
public class JobsTests
{
    [Fact]
    public void An_elevation_summary_counts_its_entrances_and_leaves_and_names_its_type_and_finish()
    {
        var pair = new Entrance { Id = "en1", DoorLeaf1Id = "l1", DoorLeaf2Id = "l2", DoorFrame = new DoorFrame("pair") { Hand = Hand.Pair } };
        var single = new Entrance { Id = "en2", DoorLeaf1Id = "l3", DoorFrame = new DoorFrame("single") { Hand = Hand.Left } };
        var job = new Job
        {
            FinishId = "f1",
            Finishes = new List<Finish> { new("f1", "v1", "Clear"), new("f2", "v1", "Bronze") },
            Entrances = new List<Entrance> { pair, single },
        };
        var elevation = new Elevation
        {
            Code = "A1",
            Name = "Lobby",
            ElevationType = ElevationTypesEnum.PunchedOpeningWithTransom,
            Commands = new List<ElevationCommand>
            {
                new EntranceCommand { EntranceId = "en1" },
                new EntranceCommand { EntranceId = "en2" },
                new EntranceCommand { EntranceId = "missing" },
            },
        };

        var summary = JobElevationSummary.FromElevation(elevation, job);

        Assert.Equal("A1", summary.Mark);
        Assert.Equal("P.O. w/ Transom", summary.ElevationType);
        Assert.Equal("Clear", summary.FinishName);
        Assert.Equal(2, summary.EntranceCount);
        Assert.Equal(4, summary.DoorLeafCount);

        elevation.FinishId = "f2";
        elevation.ElevationType = ElevationTypesEnum.Standard;
        summary = JobElevationSummary.FromElevation(elevation, job);
        Assert.Equal("Bronze", summary.FinishName);
        Assert.Equal("Standard", summary.ElevationType);
    }
}
