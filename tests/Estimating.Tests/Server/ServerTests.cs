/*
 * Runs the program's data services against a live server from StandIn.StartAsync, with each test
 * starting its own. A session call yields an ApiClient and the team's dataset. OpenJobAsync then
 * loads a job and seeds the client's JobUpdateDispatcher with it, which each save needs because
 * the dispatcher saves against that state and its token. The tests cover patched saves,
 * stale-token refusal, job reports, hub pushes to a second session, the parts cache, job
 * transfers, team links, copying to another vendor and the audit feed. Pushes are awaited through
 * TaskCompletionSource with a bounded wait.
 */
using Xunit;
using Estimating.Tests.Core;
using Estimating.Tests.UiMain;
using FendeVio.Core;
using FendeVio.Modules.Main.Services;
using FendeVio.Processing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using FendeVio.Api.Models;
using FendeVio.Api.Models.Hubs;
using FendeVio.Api.Models.Notifications;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Data.Services.SignalR;
using FendeVio.Models;
using Microsoft.AspNetCore.SignalR.Client;

namespace Estimating.Tests.Server;

/// <summary>
/// The program's data jobs against the API stand-in: each test starts its own server.
/// </summary>
public class ServerTests
{
    /// <summary>
    /// Upper bound on waiting for a hub push. WaitAsync throws a TimeoutException past it, so a
    /// lost push fails the test instead of hanging it.
    /// </summary>
    private static readonly TimeSpan PushWait = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Opens a job the way the program does before editing: the loaded model becomes the
    /// dispatcher's saved state, so a later SaveNowAsync is made against that state and the token
    /// it was loaded at.
    /// </summary>
    private static async Task<(JobModel Job, JobUpdateDispatcher Dispatcher)> OpenJobAsync(ApiClient api, string jobId)
    {
        var model = await api.Jobs.GetByJobIdAsync(jobId);
        // The cast holds because a session's ApiClient uses a JobUpdateDispatcher as its patch
        // client.
        var dispatcher = (JobUpdateDispatcher)api.JobPatchClient;
        dispatcher.SetSavedJobState(model);
        return (model, dispatcher);
    }

    [Fact]
    public async Task Job_created_changed_and_saved_by_patch_reads_back_changed()
    {
        await using var server = await StandIn.StartAsync();
        var (api, dataset) = await server.SessionAsync("team-a", "session-1");

        var created = await api.Jobs.CreateAsync(new Job { Name = "Lobby storefront" });
        var (model, dispatcher) = await OpenJobAsync(api, created.Id);
        // Edits go on a deep copy, so the dispatcher's saved state stays as loaded and the change
        // can be found against it.
        var edited = model.Job.DeepCopy();
        edited.Name = "Lobby storefront, rev B";

        // SaveNowAsync returns true when the server takes the save.
        Assert.True(await dispatcher.SaveNowAsync(edited));

        var saved = await api.Jobs.GetByJobIdAsync(created.Id);
        Assert.Equal("Lobby storefront, rev B", saved.Job.Name);
        // The server files the job under the session's dataset, even though the created Job named
        // none.
        Assert.Equal(dataset.Id, saved.Job.DatasetId);
        Assert.Equal(dispatcher.Token, saved.Token);
        // Each accepted save moves the token. The dispatcher now holds the server's new token,
        // which differs from the token the job was opened at.
        Assert.NotEqual(model.Token, saved.Token);
        Assert.Contains(await api.Jobs.GetByDatasetIdAsync(), j => j.Id == created.Id && j.Name == "Lobby storefront, rev B");
    }

    [Fact]
    public async Task A_save_from_a_stale_token_is_refused_and_leaves_the_job_as_saved()
    {
        await using var server = await StandIn.StartAsync();
        var (first, _) = await server.SessionAsync("team-a", "session-1");
        // Two sessions of the same team share a dataset, so both can open the one job at the same
        // token.
        var (second, _) = await server.SessionAsync("team-a", "session-2");
        var created = await first.Jobs.CreateAsync(new Job { Name = "Clinic" });
        var (firstModel, firstDispatcher) = await OpenJobAsync(first, created.Id);
        var (secondModel, secondDispatcher) = await OpenJobAsync(second, created.Id);
        JobUpdateFailedEventArgs? failure = null;
        // Only the second dispatcher is watched, and its failure event carries the server's
        // refusal.
        secondDispatcher.JobUpdateFailed += (_, e) => failure = e;

        var firstEdit = firstModel.Job.DeepCopy();
        firstEdit.Name = "Clinic, first";
        // The first save moves the server's token, which leaves the second session's saved state
        // stale.
        Assert.True(await firstDispatcher.SaveNowAsync(firstEdit));
        var secondEdit = secondModel.Job.DeepCopy();
        secondEdit.Name = "Clinic, second";
        // A save from the old token returns false rather than throwing.
        Assert.False(await secondDispatcher.SaveNowAsync(secondEdit));

        // The refusal arrives as an ApiException with ProblemDetails and status 409, Conflict.
        var refused = Assert.IsType<ApiException<ProblemDetails>>(failure!.OriginalException);
        Assert.Equal(409, refused.StatusCode);
        // A refused save leaves the dispatcher at the token it had, and the server keeps the first
        // session's name and token.
        Assert.Equal(secondModel.Token, secondDispatcher.Token);
        var saved = await first.Jobs.GetByJobIdAsync(created.Id);
        Assert.Equal("Clinic, first", saved.Job.Name);
        Assert.Equal(firstDispatcher.Token, saved.Token);
    }

    [Fact]
    public async Task Job_reports_go_whole_then_as_a_patch_and_read_back_at_the_saved_token()
    {
        await using var server = await StandIn.StartAsync();
        // Records every request's path and body, so the test can tell whole reports from patched
        // ones.
        var requests = new RecordingHandler();
        var (api, _) = await server.SessionAsync("team-a", "session-1", requests);
        var created = await api.Jobs.CreateAsync(new Job { Name = "Tower" });
        var (model, dispatcher) = await OpenJobAsync(api, created.Id);
        // Each save builds its report through this callback, and only the name differs between the
        // two saves.
        dispatcher.CaptureJobReport = job => new JobReport { Details = new JobDetails { Name = job.Name, Notes = new string('n', 400) } };
        Exception? reportFailure = null;
        dispatcher.JobReportFailed += (_, e) => reportFailure = e.OriginalException;
        // Picks out the bodies sent to the report patch endpoint, in the order they went.
        List<string> ReportBodies() => requests.Bodies.Where(b => b.Path.EndsWith("/api/Jobs/PatchReport")).Select(b => b.Body).ToList();

        var edited = model.Job.DeepCopy();
        edited.Name = "Tower, north";
        Assert.True(await dispatcher.SaveNowAsync(edited));
        // Reading the report back after each save shows what the server holds at that point.
        var first = await api.Jobs.GetReportAsync(created.Id);
        edited = edited.DeepCopy();
        edited.Name = "Tower, south";
        Assert.True(await dispatcher.SaveNowAsync(edited));
        var second = await api.Jobs.GetReportAsync(created.Id);

        Assert.Null(reportFailure);
        Assert.Equal("Tower, north", first.Report.Details.Name);
        Assert.Equal("Tower, south", second.Report.Details.Name);
        // The stored report is tagged with the token of the save that produced it.
        Assert.True(second.Report.MatchesToken(dispatcher.Token));
        var sent = ReportBodies();
        Assert.Equal(2, sent.Count);
        // The first report goes whole and the second goes as a patch against it.
        Assert.Contains("\"report\":{", sent[0]);
        Assert.Contains("\"patch\":{", sent[1]);
    }

    [Fact]
    public async Task A_second_session_gets_JobChanged_through_its_socket_client_and_takes_the_saved_job_and_the_servers_processing_of_it()
    {
        await using var server = await StandIn.StartAsync();
        var (api, dataset) = await server.SessionAsync("team-a", "session-1");
        var (otherApi, _) = await server.SessionAsync("team-a", "session-2");
        // The built job has an elevation e1, which the edit and the cut-list check below both use.
        var created = await api.Jobs.CreateAsync(CoreJobBuilder.BuildJob(withDoor: false));

        // The second session has the job open, joined as the program joins it: AppService holds the
        // job, the patch client its saved state, and SocketClientService publishes the hub's pushes.
        var (engine, _, _) = CoreJobBuilder.Engine();
        // The second session's own event aggregator. The hub client publishes into it, and the
        // sync service and the error list share it.
        var events = new Prism.Events.EventAggregator();
        var dialog = new RecordingMessageDialog();
        var errors = new ErrorListService(events, dialog);
        var (otherModel, otherDispatcher) = await OpenJobAsync(otherApi, created.Id);
        // AppService holds the open job, and its scheduler and pipeline run the same engine the
        // test later uses to recompute the cuts.
        var app = new AppService(events, new JobProcessingScheduler(new JobProcessingPipeline(engine)),
            dialog, new NoResolver(), errors, NullLogger<AppService>.Instance,
            new ErrorContext()) { Job = otherModel.Job };
        // RemoteJobSyncService applies a pushed change to the app service's job, reading it
        // through the second session's API client.
        var sync = new RemoteJobSyncService(app, otherApi, events, new ErrorLogger(dialog, null), errors, engine);
        // RunContinuationsAsynchronously keeps the test's continuation from running inline on the
        // hub's receive callback.
        var pushed = new TaskCompletionSource<JobChangedNotification>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribed before the hub connects, so no push can be missed.
        events.GetEvent<JobChangedEvent>().Subscribe(n => pushed.TrySetResult(n));
        var hub = new HubConnectionBuilder()
            .WithUrl(server.Url + "/hub", options =>
            {
                // These headers name session-2 and its dataset to the hub.
                options.Headers.Add("SessionId", "session-2");
                options.Headers.Add("Dataset", dataset.Id);
            })
            .AddNewtonsoftJsonProtocol()
            .Build();
        // Disposes the hub connection when the test ends.
        await using var _ = hub;
        // Once Initialize completes, the hub's job-change pushes reach the aggregator as
        // JobChangedEvent, which the wait below relies on.
        await new SocketClientService(hub, events, new ErrorLogger(dialog, null)).Initialize();

        // The first session saves the edit, and widening the elevation changes what processing
        // produces for it.
        var (model, dispatcher) = await OpenJobAsync(api, created.Id);
        var edited = model.Job.DeepCopy();
        edited.Elevations[0].Name = "Lobby north";
        edited.Elevations[0].OriginalWidth = 150;
        Assert.True(await dispatcher.SaveNowAsync(edited));

        // Waits for the push that the first session's save sets off.
        var change = await pushed.Task.WaitAsync(PushWait);
        RemoteJobApplyCompletedEventArgs? completed = null;
        // Subscribed before applying, so the completion the apply raises is captured.
        sync.ApplyCompleted += (_, e) => completed = e;
        // Takes the server's version whole, replacing both the second session's open job and its
        // saved state.
        await sync.ApplyTakingTheirsAsync(change);

        Assert.False(completed!.FetchFailed);
        // The server's saved job, at the pushed token, is now the second session's open job and its saved baseline.
        Assert.Equal("Lobby north", app.Job!.Elevations[0].Name);
        Assert.Equal("Lobby north", otherDispatcher.ServerJob.Elevations[0].Name);
        // Both sessions now hold the same token, and it has moved on from the one the second
        // session opened at.
        Assert.Equal(dispatcher.Token, otherDispatcher.Token);
        Assert.NotEqual(otherModel.Token, otherDispatcher.Token);
        // The widened elevation's cuts are the server's processing of it, as this tree's engine makes them.
        var local = new FendeVio.Core.Processing.JobDataCache(edited);
        await engine.GenerateElevationMetadata(local.Elevations["e1"], edited.FramingSystems[0], edited);
        engine.UpdateCutListsForMultipleElevations([local.Elevations["e1"]], local);
        var received = app.JobDataCache!.Elevations["e1"];
        Assert.NotEmpty(received.CutList);
        // Compares the part, length and quantity of each cut, in order.
        Assert.Equal(local.Elevations["e1"].CutList.Select(c => (c.PartNumber, c.Length, c.Quantity)), received.CutList.Select(c => (c.PartNumber, c.Length, c.Quantity)));
        Assert.NotNull(received.Metadata);
    }

    [Fact]
    public async Task Parts_of_a_vendor_come_through_the_data_cache_and_a_second_read_is_served_from_it()
    {
        await using var server = await StandIn.StartAsync();
        var requests = new RecordingHandler();
        var (api, dataset) = await server.SessionAsync("team-a", "session-1", requests);
        var vendor = await api.Vendors.CreateAsync(new Vendor(null, "Northline Glass"));
        await api.Parts.CreateAsync(new Part(null, vendor.Id) { DisplayPartNumber = "NL-100", Description = "Head" });
        await api.Parts.CreateAsync(new Part(null, vendor.Id) { DisplayPartNumber = "NL-200", Description = "Sill" });
        // DataCacheClient reads parts through the API client and keeps them for later reads.
        IDataCacheClient cache = new DataCacheClient(api);
        // Counts the part-list requests sent, which is how a cached read is told apart from a
        // server read.
        int PartReads() => requests.Paths.Count(p => p.EndsWith("/api/Parts/GetAllByVendorId"));

        var first = await cache.GetParts(vendor.Id, dataset.Id);
        var second = await cache.GetParts(vendor.Id, dataset.Id);

        // Part numbers come back as the display numbers without the dash. Order makes the check
        // independent of the order the parts are returned in.
        Assert.Equal(["NL100", "NL200"], first.Select(p => p.PartNumber).Order());
        Assert.Equal(["NL100", "NL200"], second.Select(p => p.PartNumber).Order());
        // The second read sent no request.
        Assert.Equal(1, PartReads());
        // Each read returns separate part instances.
        Assert.NotSame(first[0], second[0]);

        // A part saved since moves the collection's update marker, so the next read goes to the server.
        await api.Parts.CreateAsync(new Part(null, vendor.Id) { DisplayPartNumber = "NL-300", Description = "Jamb" });
        var third = await cache.GetParts(vendor.Id, dataset.Id);
        // The new part shows up, and the request count goes up by one.
        Assert.Equal(3, third.Count);
        Assert.Equal(2, PartReads());
    }

    [Fact]
    public async Task A_job_sent_to_another_team_is_pushed_to_it_and_accepting_copies_it_into_its_dataset()
    {
        await using var server = await StandIn.StartAsync();
        var (sender, datasetA) = await server.SessionAsync("team-a", "session-a");
        var (recipient, datasetB) = await server.SessionAsync("team-b", "session-b");
        var pushed = new TaskCompletionSource<TransferChange>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Session a joins the hub with no handler, while session b listens for TransferChanged.
        await server.HubAsync(datasetA.Id, "session-a");
        await server.HubAsync(datasetB.Id, "session-b", h => h.On<TransferChange>("TransferChanged", c => pushed.TrySetResult(c)));
        var job = await sender.Jobs.CreateAsync(new Job { Name = "Warehouse" });
        var vendor = await recipient.Vendors.CreateAsync(new Vendor(null, "Southline Metals"));

        // Sending takes the job id and the receiving team's id.
        Assert.True(await sender.Transfers.SendJobAsync(new SendJobRequest(job.Id, "team-b"), CancellationToken.None));

        var change = await pushed.Task.WaitAsync(PushWait);
        Assert.Equal(TransferChangeType.Created, change.Type);
        var transfer = Assert.Single(await recipient.Transfers.GetJobsAsync());
        // The transfer has the id the push reported, names the sending team and carries the job's
        // name as its description.
        Assert.Equal((change.Transfer.Id, "team-a", "Warehouse"), (transfer.Id, transfer.FromTeamId, transfer.Description));
        // Accepting needs a vendor from the receiving team's dataset, and the returned object is
        // disposed at once.
        using (await recipient.Transfers.AcceptTransferAsync(transfer.Id, vendor.Id, CancellationToken.None)) { }
        var copy = Assert.Single(await recipient.Jobs.GetByDatasetIdAsync());
        // The copy lands in team-b's dataset under the chosen vendor, with an id of its own.
        Assert.Equal(("Warehouse", vendor.Id, datasetB.Id), (copy.Name, copy.VendorId, copy.DatasetId));
        Assert.NotEqual(job.Id, copy.Id);
        // An accepted transfer drops off the recipient's list, and the sender still has its
        // original job.
        Assert.Empty(await recipient.Transfers.GetJobsAsync());
        Assert.Equal(job.Id, Assert.Single(await sender.Jobs.GetByDatasetIdAsync()).Id);
    }

    [Fact]
    public async Task A_team_link_invite_sent_by_one_team_shows_for_the_other_and_accepting_links_both()
    {
        await using var server = await StandIn.StartAsync();
        var (_, datasetA) = await server.SessionAsync("team-a", "session-a");
        var (_, datasetB) = await server.SessionAsync("team-b", "session-b");
        var pushed = new TaskCompletionSource<TeamLinkInviteChange>(TaskCreationOptions.RunContinuationsAsynchronously);
        var linked = new TaskCompletionSource<TeamLinkChange>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Each team's hub connection listens for its own push: team-a for the link, team-b for the
        // invite.
        var hubA = await server.HubAsync(datasetA.Id, "session-a", h => h.On<TeamLinkChange>("TeamLinkChanged", c => linked.TrySetResult(c)));
        var hubB = await server.HubAsync(datasetB.Id, "session-b", h => h.On<TeamLinkInviteChange>("TeamLinkInviteChanged", c => pushed.TrySetResult(c)));
        // TeamLinkService is built on the hub connection, not on the API client.
        ITeamLinkService teamA = new TeamLinkService(hubA);
        ITeamLinkService teamB = new TeamLinkService(hubB);

        // Team-b's link code is what team-a sends to address its invite.
        var codeB = await teamB.GetLinkCode();
        var sent = await teamA.SendInvite(new TeamLinkSendInviteRequest(codeB.Code));

        Assert.True(sent.Success);
        var change = await pushed.Task.WaitAsync(PushWait);
        Assert.Equal(TeamLinkInviteChangeType.Added, change.Type);
        Assert.Equal(sent.Invite.Id, change.InviteId);
        var invite = Assert.Single(await teamB.GetInvites());
        // The invite records team-a as source and team-b as target.
        Assert.Equal(("team-a", "team-b"), (invite.SourceTeamId, invite.TargetTeamId));

        // The same invite again is refused while it is pending; accepting it links the teams.
        var again = await teamA.SendInvite(new TeamLinkSendInviteRequest(codeB.Code));
        // Sending the same code again while the first invite is pending returns this error type
        // instead of a second invite.
        Assert.Equal(TeamLinkSendInviteResult.ErrorTypeInviteAlreadyPending, again.Error.Type);
        Assert.True((await teamB.AcceptInvite(new TeamLinkAcceptInviteRequest(invite.Id))).Success);
        Assert.Equal(TeamLinkChangeType.Added, (await linked.Task.WaitAsync(PushWait)).Type);
        // Each team lists one link naming the other team as target, and the accepted invite leaves
        // team-b's invite list.
        Assert.Equal("team-b", Assert.Single(await teamA.GetLinks()).TargetTeamId);
        Assert.Equal("team-a", Assert.Single(await teamB.GetLinks()).TargetTeamId);
        Assert.Empty(await teamB.GetInvites());
    }

    [Fact]
    public async Task A_job_copied_to_another_vendor_is_under_that_vendor_with_the_chosen_finish()
    {
        await using var server = await StandIn.StartAsync();
        var (api, _) = await server.SessionAsync("team-a", "session-1");
        var northline = await api.Vendors.CreateAsync(new Vendor(null, "Northline Glass"));
        var ridge = await api.Vendors.CreateAsync(new Vendor(null, "Ridge Aluminum"));
        var bronze = await api.Finishes.CreateAsync(new Finish(null, northline.Id, "Bronze #40"));
        var clear = await api.Finishes.CreateAsync(new Finish(null, ridge.Id, "Clear anodized"));
        // The job starts under the first vendor, with its bronze finish as the only entry in
        // Finishes.
        var job = await api.Jobs.CreateAsync(new Job { Name = "Lobby", Vendor = northline, VendorId = northline.Id, Finish = bronze, FinishId = bronze.Id, FinishName = bronze.Name, Finishes = [bronze] });

        // The request names the target vendor, that vendor's finish and a new name for the copy.
        var copy = await api.Jobs.CopyToVendorAsync(new CopyToVendorRequest(job.Id, ridge.Id, clear.Id) { Name = "Lobby, Ridge" });

        var saved = (await api.Jobs.GetByJobIdAsync(copy.Id)).Job;
        Assert.Equal(("Lobby, Ridge", ridge.Id, "Ridge Aluminum"), (saved.Name, saved.VendorId, saved.Vendor?.Name));
        // The finish id, the finish name and the Finish object all switch to the chosen finish.
        Assert.Equal((clear.Id, "Clear anodized", clear.Id), (saved.FinishId, saved.FinishName, saved.Finish?.Id));
        Assert.Equal(clear.Id, Assert.Single(saved.Finishes).Id);
        // The original job stays under the first vendor.
        Assert.Equal(northline.Id, (await api.Jobs.GetByJobIdAsync(job.Id)).Job.VendorId);
    }

    [Fact]
    public async Task A_teams_change_log_holds_its_own_writes_and_none_of_another_team()
    {
        await using var server = await StandIn.StartAsync();
        var (other, _) = await server.SessionAsync("team-a", "session-a");
        var (api, dataset) = await server.SessionAsync("team-b", "session-b");
        // Team-a writes a job too, and that write must not appear in team-b's feed.
        await other.Jobs.CreateAsync(new Job { Name = "Warehouse" });
        var job = await api.Jobs.CreateAsync(new Job { Name = "Clinic" });

        var log = await api.AdminAuditRecords.GetFeedAsync(100, null, null, null, null, null, null);

        // The feed holds exactly two records, team-b's job and then team-b's dataset, and team-a's
        // job is absent.
        Assert.Equal([("Jobs", job.Id), ("Dataset", dataset.Id)], log.Records.Select(r => (r.CollectionName, r.EntityId)));
    }
}
