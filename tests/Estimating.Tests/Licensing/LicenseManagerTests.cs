using Estimating.Tests.V15Root;
using Xunit;

namespace Estimating.Tests.Licensing;

/// <summary>
/// ValvoTec.FendeVio.Licensing's LicenseManager needs WindowsBase's DispatcherTimer, which .NET on Linux lacks: it runs under
/// Mono (<see cref="MonoHarness"/>), pointed at the licence server stand-in this test starts.
/// </summary>
[Collection(LicenceTokenFile.Name)]
public class LicenseManagerTests
{
    [Fact]
    public async Task Licence_manager_refresh_keeps_an_unverified_licence_refused()
    {
        var server = LicenseServer.Program.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        await server.StartAsync();
        try
        {
            var (exitCode, output) = MonoHarness.Run("licence " + LicenseServer.Program.Address(server) + "/");

            Assert.True(exitCode == 0, output);
            Assert.Contains("PASS The licence manager's refresh keeps an unverified licence refused, and it stops", output);
        }
        finally
        {
            await server.StopAsync();
            await server.DisposeAsync();
        }
    }
}
