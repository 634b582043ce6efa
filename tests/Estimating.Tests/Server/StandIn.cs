using Xunit;
using FendeVio.Data.Services;
using FendeVio.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace Estimating.Tests.Server;

/// <summary>
/// The API stand-in, started by a test on a free 127.0.0.1 port, and the program's clients joined
/// to it as the program joins them: an ApiClient over an HttpClient carrying the Dataset and
/// SessionId headers, and a hub connection with the same headers and the Newtonsoft protocol.
/// </summary>
internal sealed class StandIn : IAsyncDisposable
{
    private readonly WebApplication _app;
    private readonly List<IAsyncDisposable> _connections = [];

    public string Url { get; }

    /// <summary>The server's store; a test sets in it what no client can (a team's subscription).</summary>
    public ApiServer.Store Store => _app.Services.GetRequiredService<ApiServer.Store>();

    private StandIn(WebApplication app)
    {
        _app = app;
        Url = ApiServer.Program.Address(app);
    }

    public static async Task<StandIn> StartAsync()
    {
        var app = ApiServer.Program.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        await app.StartAsync();
        return new StandIn(app);
    }

    /// <summary>A signed-in session of a team: its dataset (made on first use) and its ApiClient.</summary>
    public async Task<(ApiClient Api, TeamDataset Dataset)> SessionAsync(string teamId, string sessionId, HttpMessageHandler? handler = null)
    {
        var http = handler == null ? new HttpClient() : new HttpClient(handler);
        http.BaseAddress = new Uri(Url + "/");
        var api = new ApiClient(Url, http, new MemoryCache(new MemoryCacheOptions()));
        var datasets = await api.Datasets.SearchAsync(teamId);
        var dataset = datasets.Count == 0 ? await api.Datasets.InitializeDatasetAsync(teamId) : datasets[0];
        http.DefaultRequestHeaders.Add("Dataset", dataset.Id);
        http.DefaultRequestHeaders.Add("SessionId", sessionId);
        return (api, dataset);
    }

    /// <summary>A started hub connection for a session, its session begun.</summary>
    public async Task<HubConnection> HubAsync(string datasetId, string sessionId, Action<HubConnection>? handlers = null)
    {
        var connection = new HubConnectionBuilder()
            .WithUrl(Url + "/hub", options =>
            {
                options.Headers.Add("SessionId", sessionId);
                options.Headers.Add("Dataset", datasetId);
            })
            .AddNewtonsoftJsonProtocol()
            .Build();
        _connections.Add(connection);
        handlers?.Invoke(connection);
        await connection.StartAsync();
        var session = await connection.InvokeAsync<FendeVio.Api.Models.Hubs.BeginSessionResponse>("BeginSession", new FendeVio.Api.Models.Hubs.BeginSessionRequest { DeviceName = sessionId });
        Assert.True(session.SessionStarted);
        return connection;
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var connection in _connections)
        {
            await connection.DisposeAsync();
        }
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}

/// <summary>Records the paths and bodies of the requests an HttpClient sends.</summary>
internal sealed class RecordingHandler : DelegatingHandler
{
    public List<string> Paths { get; } = [];
    public List<(string Path, string Body)> Bodies { get; } = [];

    public RecordingHandler() : base(new HttpClientHandler()) { }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        lock (Paths)
        {
            Paths.Add(request.RequestUri!.AbsolutePath);
            Bodies.Add((request.RequestUri!.AbsolutePath, body));
        }
        return await base.SendAsync(request, cancellationToken);
    }
}
