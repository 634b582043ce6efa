/*
 * Checks RemoteJobConflictDetector.Overlaps, which compares a server job with a pending job only
 * over the elevations named as affected, matched by id. Each test builds both jobs from one deep
 * copy, so a single edited field is the only difference between them.
 */
using FendeVio.Data.Services;
using FendeVio.Models;
using Xunit;

namespace Estimating.Tests.Data;

public class RemoteJobConflictDetectorTests
{
    private static Job JobWith(params Elevation[] elevations)
    {
        var job = new Job { Id = "job-1" };
        job.Elevations.AddRange(elevations);
        return job;
    }

    [Fact]
    public void OnlyAChangeToAnAffectedElevationOverlaps()
    {
        var server = JobWith(new Elevation { Id = "e1", Name = "E1", Quantity = 1 }, new Elevation { Id = "e2", Name = "E2", Quantity = 1 });
        var pending = server.DeepCopy();
        pending.Elevations[1].Quantity = 4;

        // The quantity of e2 changed, but only e1 is named, so there is no overlap.
        Assert.False(RemoteJobConflictDetector.Overlaps(server, pending, ["e1"]));
        Assert.True(RemoteJobConflictDetector.Overlaps(server, pending, ["e1", "e2"]));
        // No affected elevation known: treated as a conflict.
        Assert.True(RemoteJobConflictDetector.Overlaps(server, pending, []));
        // Blank ids are skipped.
        Assert.False(RemoteJobConflictDetector.Overlaps(server, pending, [" ", ""]));
        // A missing job on either side is no conflict.
        Assert.False(RemoteJobConflictDetector.Overlaps(null, pending, ["e2"]));
    }

    [Fact]
    public void AnElevationAddedOrRemovedOnOneSideOverlaps()
    {
        var server = JobWith(new Elevation { Id = "e1", Name = "E1" });
        var pending = server.DeepCopy();
        // The elevation e3 exists only in the pending job.
        pending.Elevations.Add(new Elevation { Id = "e3", Name = "E3" });

        Assert.True(RemoteJobConflictDetector.Overlaps(server, pending, ["e3"]));
        // The order of the arguments does not matter for an elevation present on one side only.
        Assert.True(RemoteJobConflictDetector.Overlaps(pending, server, ["e3"]));
        // Missing on both sides compares equal.
        Assert.False(RemoteJobConflictDetector.Overlaps(server, server.DeepCopy(), ["e9"]));
    }
}
