// Stand-in for the program's servers on one address: the REST API (api/...) and SignalR hub (/hub),
// a small working replacement that stores in memory what the clients of FendeVio.Data send and
// answers from what is stored, and a plain sign-in service (/signin/). Bind it to this machine
// only, e.g. --urls http://127.0.0.1:5080.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace ApiServer;

public class Program
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// Builds the server; a test starts it with --urls http://127.0.0.1:0 and reads the bound
    /// address with <see cref="Address"/>.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.AddSingleton<Store>();
        builder.Services.AddSignalR().AddNewtonsoftJsonProtocol();

        var app = builder.Build();
        app.MapHub<ApiHub>("/hub");
        RestApi.Map(app);
        SignIn.Map(app);
        return app;
    }

    /// <summary>The first address the started server listens on.</summary>
    public static string Address(WebApplication app)
        => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
}
