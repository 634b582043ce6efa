/*
 * Tests when an entrance mark counts as taken. Elevations are built holding one entrance command
 * per mark. IsMarkInUse is then asked with or without an active elevation wrapper, and with or
 * without an edited command to skip.
 */
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Entrances;
using Xunit;

namespace Estimating.Tests.Screens;

public class EntrancesTests
{
    private static Elevation ElevationWith(string id, params string[] marks)
    {
        var elevation = new Elevation { Id = id };
        foreach (var mark in marks)
            elevation.Commands.Add(new EntranceCommand { Code = mark });
        return elevation;
    }

    [Fact]
    public void A_mark_is_taken_when_any_elevation_of_the_job_holds_it_whatever_its_case_and_spaces()
    {
        var job = new Job { Elevations = new List<Elevation> { ElevationWith("e1", "D1"), ElevationWith("e2", "D2") } };

        // Marks are trimmed and compared without case. A blank mark and a null job never count as
        // in use.
        Assert.True(EntranceMarkValidator.IsMarkInUse(job, null, " d1 "));
        Assert.True(EntranceMarkValidator.IsMarkInUse(job, null, "D2"));
        Assert.False(EntranceMarkValidator.IsMarkInUse(job, null, "D3"));
        Assert.False(EntranceMarkValidator.IsMarkInUse(job, null, "  "));
        Assert.False(EntranceMarkValidator.IsMarkInUse(null, null, "D1"));
    }

    [Fact]
    public void The_active_elevation_counts_with_its_unsaved_commands_and_the_edited_command_is_skipped()
    {
        var stored = ElevationWith("e1", "D1");
        var job = new Job { Elevations = new List<Elevation> { stored, ElevationWith("e2", "D2") } };
        // The wrapper is over the stored e1, so its unsaved commands take the place of that
        // elevation's stored ones.
        var active = new ElevationWrapper(stored);

        // The mark was renamed in the editor but not saved: the stored "D1" no longer counts.
        active.ElevationCommands[0] = new EntranceCommand { Code = "D9" };

        Assert.False(EntranceMarkValidator.IsMarkInUse(job, active, "D1"));
        Assert.True(EntranceMarkValidator.IsMarkInUse(job, active, "D9"));

        // Passing the command being edited leaves it out of the check. An entrance can then keep
        // its own mark, while D2 on the other elevation still clashes.
        var own = (EntranceCommand)active.ElevationCommands[0];
        Assert.False(EntranceMarkValidator.IsMarkInUse(job, active, "D9", own));
        Assert.True(EntranceMarkValidator.IsMarkInUse(job, active, "D2", own));
    }
}
