/*
 * Drives RemoteJobSyncService against a real HTTP endpoint. Serve starts an HttpListener on a free
 * loopback port that answers one path with fixed JSON and every other path with 404. Each test
 * builds an AppService holding an unprocessed job, an ApiClient aimed at that endpoint and the
 * sync service, then applies a change notification. The first test serves the processed job at the
 * path the client is expected to request for job j1 and token 7, and checks that cuts, joints,
 * optimized stock, alerts and the patch token all take the server's values. The second serves only
 * an unrelated path, so the fetch fails and the open job stays as built.
 */
using System.Net;
using System.Net.Sockets;
using Estimating.Tests.Core;
using FendeVio.Api.Models.Notifications;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Processing;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.UiMain;

/// <summary>
/// A job changed on another computer: RemoteJobSyncService fetches the server's processed state of the
/// job from the API (a server the test starts on 127.0.0.1) and applies it to the open job.
/// </summary>
public class RemoteJobSyncTests
{
    /// <summary>
    /// Error logger that drops everything except Catch2, whose exceptions it keeps in Caught so a
    /// test can assert that the sync path reported no error through it.
    /// </summary>
    private sealed class NullErrorLogger : IErrorLogger
    {
        public Task Catch(Exception e, bool showMessage = true) => Task.CompletedTask;
        public Task Log(Exception e, Dictionary<string, object> data = null) => Task.CompletedTask;
        public void LogSync(Exception e, Dictionary<string, object> data = null) { }
        public List<Exception> Caught { get; } = new();
        public void Catch2(Exception e, bool showMessage = true, Dictionary<string, object> data = null) => Caught.Add(e);
        public Task LogEventForAnalysis(string message, Dictionary<string, object> data = null) => Task.CompletedTask;
    }

    /// <summary>
    /// Processed state the server returns: token 7, elevation e1 with 12 joints and one cut of M100
    /// (quantity 2, length 98.25), and one Error alert on e1; it carries no stock list.
    /// </summary>
    private const string Overlay = """
        {
          "jobId": "j1",
          "token": 7,
          "elevationArtifacts": [
            { "elevationId": "e1", "joints": 12,
              "cutList": [ { "partNumber": "M100", "elevationId": "e1", "label": "V1", "quantity": 2, "length": 98.25 } ] }
          ],
          "alerts": [ { "code": "E003", "message": "Cut too long", "resolution": "Split it", "severity": "Error", "elevationId": "e1" } ]
        }
        """;

    private static (HttpListener Listener, string BaseUrl) Serve(string path, string json)
    {
        // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so
        // HttpListener can register the same port for its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        var baseUrl = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(baseUrl);
        listener.Start();
        _ = Task.Run(async () =>
        {
            // Serves requests one at a time until the listener stops; stopping makes
            // GetContextAsync throw, and the catch ends the loop instead of faulting the task.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                // Only the exact path gets the JSON body; any other path gets 404 with an empty
                // body, which is how the second test makes the fetch fail.
                var found = context.Request.Url!.AbsolutePath == path;
                context.Response.StatusCode = found ? 200 : 404;
                if (found)
                {
                    var bytes = System.Text.Encoding.UTF8.GetBytes(json);
                    await context.Response.OutputStream.WriteAsync(bytes);
                }
                context.Response.Close();
            }
        });
        return (listener, baseUrl);
    }

    [Fact]
    public async Task TakingTheirsAppliesTheServersProcessedJob()
    {
        var (listener, baseUrl) = Serve("/api/Jobs/j1/processed/7", Overlay);
        try
        {
            var events = new EventAggregator();
            var dialog = new RecordingMessageDialog();
            var errors = new ErrorListService(events, dialog);
            var (engine, _, _) = CoreJobBuilder.Engine();
            var app = new AppService(events, new JobProcessingScheduler(new JobProcessingPipeline(engine)), dialog, new NoResolver(),
                errors, NullLogger<AppService>.Instance, new ErrorContext()) { Job = CoreJobBuilder.BuildJob(withDoor: false) };
            var api = new ApiClient(baseUrl, new HttpClient { BaseAddress = new Uri(baseUrl) }, new MemoryCache(new MemoryCacheOptions()));
            var logger = new NullErrorLogger();
            var sync = new RemoteJobSyncService(app, api, events, logger, errors, engine);
            RemoteJobApplyCompletedEventArgs completed = null;
            sync.ApplyCompleted += (_, e) => completed = e;

            // Notification for j1 at token 7, matching the served path; the call is awaited so
            // every assertion below sees the finished apply.
            await sync.ApplyTakingTheirsAsync(new JobChangedNotification { JobId = "j1", Token = 7 });

            Assert.Empty(logger.Caught);
            Assert.NotNull(completed);
            Assert.False(completed.FetchFailed);
            var elevation = app.JobDataCache.Elevations["e1"];
            var cut = Assert.Single(elevation.CutList);
            Assert.Equal(("M100", 98.25, 2), (cut.PartNumber, cut.Length, cut.Quantity));
            Assert.Equal(12, elevation.Joints);
            // No stock list came with the change, so the cuts were optimized here.
            Assert.Equal(2, app.JobDataCache.StockList.Sum(s => s.Cuts.Count));
            var alert = Assert.Single(errors.JobErrors);
            Assert.Equal(("E003", ErrorSeverity.Error, "e1"), (alert.Code, alert.Severity, alert.ElevationId));
            // The server's state, with its token, is the new saved state of the job.
            Assert.Equal(7, api.JobPatchClient.Token);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task AChangeThatCannotBeFetchedIsReportedAndChangesNothing()
    {
        // Nothing is served at the job's processed path, so the client's request gets 404.
        var (listener, baseUrl) = Serve("/elsewhere", "{}");
        try
        {
            var events = new EventAggregator();
            var dialog = new RecordingMessageDialog();
            var errors = new ErrorListService(events, dialog);
            var (engine, _, _) = CoreJobBuilder.Engine();
            var app = new AppService(events, new JobProcessingScheduler(new JobProcessingPipeline(engine)), dialog, new NoResolver(),
                errors, NullLogger<AppService>.Instance, new ErrorContext()) { Job = CoreJobBuilder.BuildJob(withDoor: false) };
            var api = new ApiClient(baseUrl, new HttpClient { BaseAddress = new Uri(baseUrl) }, new MemoryCache(new MemoryCacheOptions()));
            var sync = new RemoteJobSyncService(app, api, events, new NullErrorLogger(), errors, engine);
            RemoteJobApplyCompletedEventArgs completed = null;
            sync.ApplyCompleted += (_, e) => completed = e;

            await sync.ApplyTakingTheirsAsync(new JobChangedNotification { JobId = "j1", Token = 7 });

            // completed is dereferenced directly, so the test also requires ApplyCompleted to fire
            // when the fetch fails.
            Assert.True(completed.FetchFailed);
            // The built job is unprocessed, so an empty cut list shows that nothing was applied
            // after the failed fetch.
            Assert.Empty(app.JobDataCache.Elevations["e1"].CutList);
        }
        finally
        {
            listener.Stop();
        }
    }
}
