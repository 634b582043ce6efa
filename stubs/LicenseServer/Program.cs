// Stand-in for the licence server (get-license-token, refresh-license-token) the licence client of
// ValvoTec.FendeVio.Licensing posts its form to. It always refuses: every answer is HTTP 200 with no token and an error
// message, the shape the client reads. It holds no key and signs nothing, so it can grant nothing.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace LicenseServer;

public class Program
{
    public const string RefusalMessage = "No license can be granted for this account.";

    public static void Main(string[] args) => Build(args).Run();

    public static string Address(WebApplication app)
        => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var app = builder.Build();

        IResult Refuse(HttpRequest request, string route)
        {
            var form = request.HasFormContentType ? request.Form : null;
            app.Logger.LogInformation("{Route}: refused {Email} (machine {MachineId}, request {RequestCount})",
                route, form?["email"].ToString(), form?["machineId"].ToString(), form?["requestCount"].ToString());
            return Results.Json(new Dictionary<string, string?> { ["token"] = null, ["errorMessage"] = RefusalMessage });
        }

        app.MapPost("/get-license-token", (HttpRequest request) => Refuse(request, "get-license-token"));
        app.MapPost("/refresh-license-token", (HttpRequest request) => Refuse(request, "refresh-license-token"));
        return app;
    }
}
