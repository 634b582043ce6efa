/*
 * Checks two parts of the jobs screen that run without WPF. The first is the summary built for
 * each elevation from the elevation and its job. The second is the jobs list's load, which must
 * not list a job twice when a second load starts before the first finishes. The load test keeps
 * each service fetch open on its own TaskCompletionSource, so both loads are in flight before
 * either gets an answer.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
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
        // The pair entrance carries two leaf ids and the single entrance one leaf id; with the
        // unmatched "missing" command below, they feed the entrance and leaf counts asserted after
        // the summary is built.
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

        // The elevation sets no FinishId here, so the expected "Clear" is the job's own finish f1.
        var summary = JobElevationSummary.FromElevation(elevation, job);

        Assert.Equal("A1", summary.Mark);
        Assert.Equal("P.O. w/ Transom", summary.ElevationType);
        Assert.Equal("Clear", summary.FinishName);
        // There are three entrance commands but a count of two, because the "missing" id matches
        // no entrance of the job.
        Assert.Equal(2, summary.EntranceCount);
        Assert.Equal(4, summary.DoorLeafCount);

        elevation.FinishId = "f2";
        elevation.ElevationType = ElevationTypesEnum.Standard;
        // The summary is built again after the elevation changes, and the elevation's own finish
        // f2 then names "Bronze" in place of the job's.
        summary = JobElevationSummary.FromElevation(elevation, job);
        Assert.Equal("Bronze", summary.FinishName);
        Assert.Equal("Standard", summary.ElevationType);
    }

    [Fact]
    public async Task A_reload_started_while_the_jobs_list_loads_lists_each_job_once()
    {
        var pending = new List<TaskCompletionSource<List<JobMetadata>>>();
        var jobs = Fake.Of<IJobsService>(out var jobsFake);
        // Every call adds a new pending source and returns its task, so each load that reaches the
        // service stays unfinished until the loop below completes it.
        jobsFake.On("GetByDatasetIdJobMetadataAsync", _ =>
        {
            pending.Add(new TaskCompletionSource<List<JobMetadata>>());
            return pending[^1].Task;
        });
        var pins = Fake.Of<IUserPinsService>(out var pinsFake);
        pinsFake.On("GetByUserAsync", _ => Task.FromResult(new List<UserPin>()));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_Jobs", _ => jobs).On("get_UserPins", _ => pins);
        var vm = new JobsListViewModel(null!, null!, api, null!, null!, null!, null!, new UpdatesPanelTests.Logger(), null!, null!, null!);

        var first = vm.LoadJobsData();
        var second = vm.LoadJobsData();
        foreach (var load in pending)
            load.SetResult(new List<JobMetadata> { new(null) { Id = "j1", Name = "Lobby" } });
        await Task.WhenAll(first, second);

        Assert.Equal("j1", Assert.Single(vm.AllJobsCollection).Id);
        Assert.False(vm.IsBusy);
    }
}
