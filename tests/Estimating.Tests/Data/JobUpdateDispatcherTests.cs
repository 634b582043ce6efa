/*
 * Exercises the job patch dispatcher against an in-memory server. Start builds an ApiClient whose
 * HttpClient sends every request through an ApiHandler, which records it and lets JobServer
 * answer. It then seeds the dispatcher with the saved job and its token. JobServer keeps the job
 * as JSON with a token: it applies a job patch with JsonDiffPatch only when the request's token
 * matches, answers with the incremented token, and otherwise returns a 409 problem-details
 * response. Job reports are stored whole or patched onto the stored copy. Each test checks what
 * the dispatcher sends, keeps and raises across saves, flushes, refusals and abandonment.
 */
using System.Net;
using JsonDiffPatchDotNet;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FendeVio.Api.Models;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using Xunit;

namespace Estimating.Tests.Data;

public class JobUpdateDispatcherTests
{
    // The server side of PATCH api/Jobs/Patch: a request carrying the token the server holds is
    // applied and answered with the next token; a stale token is refused with problem details.
    private sealed class JobServer
    {
        /// <summary>
        /// The token the server currently accepts. Each applied job patch raises it by one, so a
        /// dispatcher started at 7 gets 8 back.
        /// </summary>
        public int Token;
        /// <summary>
        /// The stored job as JSON with the keys the tests read ("id", "name"). Each accepted update
        /// replaces it with the patched result.
        /// </summary>
        public JObject Job;
        // The stored job report (its content) and the job token it was stored at.
        public JObject Report;
        /// <summary>
        /// The job token sent with the last stored report. A later report patch applies only if its
        /// BaseSourceToken equals this value.
        /// </summary>
        public int ReportToken;
        /// <summary>
        /// Every report request received, in order, refused ones included, so tests can count them
        /// and inspect each one.
        /// </summary>
        public List<JobReportPatchRequest> ReportRequests = new();

        /// <summary>
        /// Routes by request path. The job-reports admin flag answers that the flag is enabled. The
        /// report endpoint stores or patches the report. Anything else must be the job patch, and
        /// the asserts fail the test otherwise.
        /// </summary>
        public HttpResponseMessage Answer(HttpRequestMessage request, string body)
        {
            if (request.RequestUri.AbsolutePath == "/" + AdminFlag.JobReportsPath)
            {
                return ApiHandler.Json(new AdminFlagResponse { Enabled = true });
            }
            if (request.RequestUri.AbsolutePath == "/api/Jobs/PatchReport")
            {
                var report = ApiHandler.Read<JobReportPatchRequest>(body);
                ReportRequests.Add(report);
                // A whole report is always stored. A patch (Report null) applies only onto a
                // stored report at the same base token. For example, base 2 against ReportToken 2
                // applies, but once Report is cleared every patch is refused as Unappliable.
                if (report.Report == null && (Report == null || report.BaseSourceToken != ReportToken))
                {
                    return ApiHandler.Json(new JobReportPatchResponse { Outcome = JobReportPatchOutcome.Unappliable });
                }
                // Whole reports are converted to JSON, and patches are JsonDiffPatch deltas
                // applied to the stored JSON. Either way, the stored token becomes the job token
                // the report was sent with.
                Report = report.Report != null ? JobReportContent.ToJson(report.Report) : (JObject)new JsonDiffPatch().Patch(Report, report.Patch);
                ReportToken = report.JobToken;
                return ApiHandler.Json(new JobReportPatchResponse { Outcome = JobReportPatchOutcome.Stored });
            }
            Assert.Equal(HttpMethod.Patch, request.Method);
            Assert.Equal("/api/Jobs/Patch", request.RequestUri.AbsolutePath);
            // The id in the query string must be the stored job's id.
            Assert.Equal((string)Job["id"], ApiHandler.Query(request, "id"));
            var update = ApiHandler.Read<JobUpdateRequest>(body);
            // Optimistic concurrency: the request's token must equal the server's. A mismatch
            // returns 409 as application/problem+json, which the client surfaces as
            // ApiException<ProblemDetails> (see the refused-save test).
            if (update.Token != Token)
            {
                return ApiHandler.Json(new ProblemDetails { Title = "Stale token", Status = 409 }, HttpStatusCode.Conflict, "application/problem+json");
            }
            // Applies the JSON delta, then advances the token and returns the new value as the
            // response body.
            Job = (JObject)new JsonDiffPatch().Patch(Job, update.Patch);
            Token++;
            return ApiHandler.Json(Token);
        }
    }

    /// <summary>
    /// Serializes the job with the client's settings so that the server and the dispatcher start
    /// from the same job at the same token. They agree until a test changes server.Token. The
    /// dispatcher is the concrete type behind api.JobPatchClient.
    /// </summary>
    private static (ApiHandler, JobUpdateDispatcher, JobServer, Job) Start(int token)
    {
        var job = new Job { Id = "job-1", Name = "Storefront" };
        var server = new JobServer { Token = token, Job = JObject.Parse(JsonConvert.SerializeObject(job, ApiHandler.Settings)) };
        var handler = new ApiHandler(server.Answer);
        var api = new ApiClient("http://127.0.0.1:5080", new HttpClient(handler), new MemoryCache(new MemoryCacheOptions()));
        var dispatcher = (JobUpdateDispatcher)api.JobPatchClient;
        dispatcher.SetSavedJobState(new JobModel(job) { Token = token });
        return (handler, dispatcher, server, job);
    }

    [Fact]
    public async Task AnEditIsSentAsOnePatchWithTheSavedTokenWhenFlushed()
    {
        var (handler, dispatcher, server, job) = Start(token: 7);
        var edited = job.DeepCopy();
        edited.Name = "Storefront, revised";

        // UpdateJob only queues the edit: no request leaves until FlushAsync runs.
        await dispatcher.UpdateJob(edited);
        Assert.Empty(handler.Requests);
        Assert.True(await dispatcher.FlushAsync());

        var request = Assert.Single(handler.Requests);
        // The patch carries the token the dispatcher held (7). After success, the server's reply
        // (8) becomes the dispatcher's token, the edited job becomes ServerJob, and nothing stays
        // pending.
        Assert.Equal(7, ApiHandler.Read<JobUpdateRequest>(request.Body).Token);
        Assert.Equal("Storefront, revised", (string)server.Job["name"]);
        Assert.Equal(8, dispatcher.Token);
        Assert.Equal("Storefront, revised", dispatcher.ServerJob.Name);
        Assert.Null(dispatcher.PendingJob);

        // Nothing left to send: a second flush sends nothing.
        Assert.True(await dispatcher.FlushAsync());
        Assert.Single(handler.Requests);
    }

    [Fact]
    public async Task ARefusedSaveKeepsTheServerStateAndTheNextSaveDiffsAgainstIt()
    {
        var (handler, dispatcher, server, job) = Start(token: 3);
        // The dispatcher holds 3 but the server expects 4, so the first save is refused.
        server.Token = 4; // someone else saved: the dispatcher's token is stale
        var failures = new List<JobUpdateFailedEventArgs>();
        dispatcher.JobUpdateFailed += (_, e) => failures.Add(e);

        var first = job.DeepCopy();
        first.Name = "A";
        // SaveNowAsync sends immediately and returns false on refusal, raising JobUpdateFailed
        // with the 409 exception as OriginalException.
        Assert.False(await dispatcher.SaveNowAsync(first));

        var failure = Assert.Single(failures);
        var apiException = Assert.IsType<ApiException<ProblemDetails>>(failure.OriginalException);
        Assert.Equal(409, apiException.StatusCode);
        // A refusal leaves the token and ServerJob as they were (3, "Storefront"), so the next
        // patch is still diffed from the last state the server accepted.
        Assert.Equal(3, dispatcher.Token);
        Assert.Equal("Storefront", dispatcher.ServerJob.Name);

        // The server agrees again. The second patch, diffed from "Storefront", sets the name to
        // "B" and moves the token from 3 to 4.
        server.Token = 3;
        var second = job.DeepCopy();
        second.Name = "B";
        Assert.True(await dispatcher.SaveNowAsync(second));

        // Two requests in all: the refused save and the accepted one.
        Assert.Equal(2, handler.Requests.Count);
        Assert.Equal("B", (string)server.Job["name"]);
        Assert.Equal(4, dispatcher.Token);
    }

    [Fact]
    public async Task AnEditWhoseSaveFailedIsSentByTheNextFlush()
    {
        var (handler, dispatcher, server, job) = Start(token: 3);
        server.Token = 4; // the save is refused
        var edited = job.DeepCopy();
        edited.Name = "Storefront, revised";
        // The refused edit stays pending instead of being dropped.
        Assert.False(await dispatcher.SaveNowAsync(edited));

        server.Token = 3;
        // Once the tokens match, a plain flush sends the pending edit, so the server ends with the
        // revised name and the dispatcher at 4.
        Assert.True(await dispatcher.FlushAsync());

        Assert.Equal(2, handler.Requests.Count);
        Assert.Equal("Storefront, revised", (string)server.Job["name"]);
        Assert.Equal(4, dispatcher.Token);
    }

    [Fact]
    public async Task AfterASaveTheJobReportGoesWholeThenAsAPatchAndWholeAgainWhenThePatchCannotApply()
    {
        var (handler, dispatcher, server, job) = Start(token: 1);
        // After each save, CaptureJobReport builds the report from the saved job. Only the name
        // changes between saves; the 400-character notes stay the same.
        dispatcher.CaptureJobReport = saved => new JobReport
        {
            Details = new JobDetails { Name = saved.Name, Notes = new string('n', 400) }
        };

        async Task Save(string name)
        {
            var edited = job.DeepCopy();
            edited.Name = name;
            Assert.True(await dispatcher.SaveNowAsync(edited));
        }

        await Save("A");
        // The first save stores no report yet, so the whole report is sent, tagged with the job
        // token after the save (1 becomes 2).
        var whole = Assert.Single(server.ReportRequests);
        Assert.NotNull(whole.Report);
        Assert.Equal(2, whole.JobToken);

        await Save("B");
        var patch = server.ReportRequests[1];
        // The second save sends only a patch based on token 2 and tagged 3, and the server applies
        // it, giving name "B".
        Assert.Null(patch.Report);
        Assert.Equal(2, patch.BaseSourceToken);
        Assert.Equal(3, patch.JobToken);
        Assert.Equal("B", (string)server.Report["Details"]["Name"]);

        // The server lost the stored report: the patch is refused and the whole report follows.
        server.Report = null;
        await Save("C");
        // The patch is refused as Unappliable and the dispatcher follows it with the whole report:
        // four report requests in all, and the stored report ends at job token 4.
        Assert.Equal(4, server.ReportRequests.Count);
        Assert.Null(server.ReportRequests[2].Report);
        Assert.NotNull(server.ReportRequests[3].Report);
        Assert.Equal("C", (string)server.Report["Details"]["Name"]);
        Assert.Equal(4, server.ReportToken);
    }

    [Fact]
    public async Task AfterASaveThatThrowsBeforeItIsSentTheNextEditIsScheduled()
    {
        var (handler, dispatcher, _, job) = Start(token: 5);
        var pending = 0;
        // Counts JobUpdatePending events to show that a later edit is still scheduled.
        dispatcher.JobUpdatePending += (_, _) => pending++;

        // An update of another job cannot be diffed against the saved one: the send throws.
        var other = job.DeepCopy();
        other.Id = "job-2";
        // The exception propagates from SaveNowAsync instead of becoming a false result, and
        // nothing reaches the handler.
        await Assert.ThrowsAsync<InvalidOperationException>(() => dispatcher.SaveNowAsync(other));
        Assert.Empty(handler.Requests);

        var edited = job.DeepCopy();
        edited.Name = "Storefront, revised";
        await dispatcher.UpdateJob(edited);

        // One pending notification shows that the failed send did not stop scheduling.
        // StopAndAbandon is then called so the scheduled edit is not left running after the test.
        Assert.Equal(1, pending);
        dispatcher.StopAndAbandon();
    }

    [Fact]
    public async Task AJobAbandonedWhileItsSaveIsInFlightCanBeOpenedAgain()
    {
        var job = new Job { Id = "job-1", Name = "Storefront" };
        var server = new JobServer { Token = 1, Job = JObject.Parse(JsonConvert.SerializeObject(job, ApiHandler.Settings)) };
        // Declared before the handler so that the handler's lambda can reach the dispatcher
        // created afterwards.
        JobUpdateDispatcher dispatcher = null;
        var handler = new ApiHandler((request, body) =>
        {
            // The job is closed without saving while its patch is on the way.
            dispatcher.StopAndAbandon();
            return server.Answer(request, body);
        });
        var api = new ApiClient("http://127.0.0.1:5080", new HttpClient(handler), new MemoryCache(new MemoryCacheOptions()));
        dispatcher = (JobUpdateDispatcher)api.JobPatchClient;
        dispatcher.SetSavedJobState(new JobModel(job) { Token = 1 });
        var edited = job.DeepCopy();
        edited.Name = "A";

        // The abandoned save still completes at the server: the name becomes "A" and the server's
        // token becomes 2.
        Assert.True(await dispatcher.SaveNowAsync(edited));
        Assert.Equal("A", (string)server.Job["name"]);

        // The answer to the abandoned save is dropped, so the job opens again at the server's token.
        dispatcher.SetSavedJobState(new JobModel(job) { Token = 2 });
        // Reopened at token 2 with the unedited job, the dispatcher shows exactly that state and
        // not the late reply's edit.
        Assert.Equal(2, dispatcher.Token);
        Assert.Equal("Storefront", dispatcher.ServerJob.Name);
    }

    [Fact]
    public async Task AJobOpenedAgainWhileTheAbandonedSaveIsInFlightKeepsItsOwnState()
    {
        var job = new Job { Id = "job-1", Name = "Storefront" };
        var server = new JobServer { Token = 1, Job = JObject.Parse(JsonConvert.SerializeObject(job, ApiHandler.Settings)) };
        JobUpdateDispatcher dispatcher = null;
        var handler = new ApiHandler((request, body) =>
        {
            // The job is abandoned and opened again at a newer token while its patch is on the way.
            dispatcher.StopAndAbandon();
            // Reopens at token 5 while the old request is still outstanding, so the reply arrives
            // after the new state is set.
            dispatcher.SetSavedJobState(new JobModel(job) { Token = 5 });
            return server.Answer(request, body);
        });
        var api = new ApiClient("http://127.0.0.1:5080", new HttpClient(handler), new MemoryCache(new MemoryCacheOptions()));
        dispatcher = (JobUpdateDispatcher)api.JobPatchClient;
        dispatcher.SetSavedJobState(new JobModel(job) { Token = 1 });
        var edited = job.DeepCopy();
        edited.Name = "A";

        Assert.True(await dispatcher.SaveNowAsync(edited));

        // The late answer (server token 2) does not touch the reopened state: the dispatcher keeps
        // 5 and the unedited job.
        Assert.Equal(5, dispatcher.Token);
        Assert.Equal("Storefront", dispatcher.ServerJob.Name);
    }
}
