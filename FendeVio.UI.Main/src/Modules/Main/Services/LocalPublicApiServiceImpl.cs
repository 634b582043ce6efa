/*
 * Ties a loopback HTTP listener to the session's entitlements and a known actor email.
 * RefreshAsync decides what happens: without an assistant entitlement or an email it stops.
 * Otherwise, if not already listening, it binds a free port, writes the discovery file and runs
 * ServeAsync on a background task. StopAsync undoes each step, and StateChanged fires only when a
 * listener starts or an existing one is stopped. The entitlement properties call IAppService on
 * every read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FendeVio.Modules.Main.Services;

/// <summary>One tool group of the local API and who may use it.</summary>
public record AgentToolGroupAccess(string Name, bool AllowedForCustomers, bool IsReadOnly);

/// <summary>
/// The local public API: an HTTP server on 127.0.0.1 that runs only while the session holds the AI
/// Assistant entitlement. It answers only requests that carry the actor's email in the
/// <c>X-Actor-Email</c> header; the tree holds no routes for it, so every such request gets 404.
/// The discovery file (per user) names the URL while the server runs.
/// </summary>
public sealed class LocalPublicApiServiceImpl : ILocalPublicApiService, IDisposable
{
    public const string ActorHeader = "X-Actor-Email";

    private static readonly string[] AssistantEntitlements = { "customer.ai_assistant", "internal.dev" };
    private static readonly string[] AdminEntitlements = { "customer.admin", "internal.admin" };

    private readonly IAppService _appService;
    private readonly string _discoveryDirectory;
    private HttpListener? _listener;
    private CancellationTokenSource? _stop;

    public LocalPublicApiServiceImpl(IAppService appService)
        : this(appService, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FendeVio", "v16"))
    {
    }

    public LocalPublicApiServiceImpl(IAppService appService, string discoveryDirectory)
    {
        _appService = appService ?? throw new ArgumentNullException(nameof(appService));
        _discoveryDirectory = discoveryDirectory;
    }

    public bool IsRunning => _listener?.IsListening == true;
    public string? Url { get; private set; }
    public string? DiscoveryFilePath { get; private set; }
    public string? ActorEmail { get; private set; }
    public bool IsAdminSession => HasAny(AdminEntitlements);
    public bool IsEntitled => HasAny(AssistantEntitlements);
    public IReadOnlyList<string> CurrentScopes { get; private set; } = Array.Empty<string>();
    public IReadOnlyList<AgentToolGroupAccess> ToolGroups { get; private set; } = Array.Empty<AgentToolGroupAccess>();
    public string? ToolCatalogUrl => Url == null ? null : Url + "/tools";
    public string? ToolCatalogJsonUrl => Url == null ? null : Url + "/tools.json";

    public event EventHandler? StateChanged;

    private bool HasAny(IEnumerable<string> entitlements)
    {
        foreach (var entitlement in entitlements)
            if (_appService.HasEntitlement(entitlement))
                return true;
        return false;
    }

    public async Task RefreshAsync(string? actorEmail = null)
    {
        // A null argument keeps the earlier email, so RefreshAsync() re-checks entitlements for
        // the last known actor.
        ActorEmail = actorEmail ?? ActorEmail;
        if (!IsEntitled || string.IsNullOrEmpty(ActorEmail))
        {
            await StopAsync();
            return;
        }

        // ServeAsync reads ActorEmail for each request, so a changed email takes effect without a
        // restart.
        if (IsRunning)
            return;

        var port = FreeLoopbackPort();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _listener = listener;
        _stop = new CancellationTokenSource();
        Url = $"http://127.0.0.1:{port}";

        Directory.CreateDirectory(_discoveryDirectory);
        DiscoveryFilePath = Path.Combine(_discoveryDirectory, $"local-api-{Environment.UserName}.json");
        // Url has no trailing slash while the listener prefix does; the file holds only url and
        // actor.
        File.WriteAllText(DiscoveryFilePath, JsonConvert.SerializeObject(new { url = Url, actor = ActorEmail }));

        // The loop keeps this token, so cancelling _stop in StopAsync ends it even though a later
        // start replaces _stop.
        _ = Task.Run(() => ServeAsync(listener, _stop.Token));
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    public Task StopAsync()
    {
        // Captured before clearing; repeated StopAsync calls still clear Url and the file path but
        // raise no event.
        var wasRunning = _listener != null;
        // Cancel comes before Close, so ServeAsync's filter treats the GetContextAsync failure
        // that Close causes as a stop.
        _stop?.Cancel();
        try { _listener?.Close(); } catch (ObjectDisposedException) { }
        _listener = null;
        Url = null;
        // ActorEmail is kept, which lets a later RefreshAsync restart for the same actor.
        if (DiscoveryFilePath != null && File.Exists(DiscoveryFilePath))
            File.Delete(DiscoveryFilePath);
        DiscoveryFilePath = null;
        if (wasRunning)
            StateChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    private async Task ServeAsync(HttpListener listener, CancellationToken token)
    {
        while (!token.IsCancellationRequested && listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                // Failures while stopping end the loop; any other exception escapes the background
                // task.
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (token.IsCancellationRequested || !listener.IsListening)
            {
                return;
            }

            var actor = context.Request.Headers[ActorHeader];
            // The match ignores case. A missing header is null and never equals the non-empty
            // ActorEmail, so it gets 401. Responses have no body.
            context.Response.StatusCode = string.Equals(actor, ActorEmail, StringComparison.OrdinalIgnoreCase)
                ? (int)HttpStatusCode.NotFound
                : (int)HttpStatusCode.Unauthorized;
            context.Response.Close();
        }
    }

    /// <summary>
    /// Port 0 makes the system choose a free loopback port; the probe releases it before
    /// HttpListener binds that number.
    /// </summary>
    private static int FreeLoopbackPort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// StopAsync does all its work before returning a completed task, so Dispose finishes the
    /// shutdown synchronously.
    /// </summary>
    public void Dispose() => StopAsync();
}
