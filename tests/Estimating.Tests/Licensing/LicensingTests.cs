using System.Security;
using System.Text;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using Newtonsoft.Json.Linq;
using ValvoTec.FendeVio.Licensing;
using ValvoTec.FendeVio.Licensing.Services;
using ValvoTec.FendeVio.Licensing.Web;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Estimating.Tests.Licensing;

/// <summary>
/// The licence client (ValvoTec.FendeVio.Licensing) against the licence server stand-in, which refuses every request. The
/// tests share the per-user token file, so they run one after another (one collection).
/// </summary>
[Collection(LicenceTokenFile.Name)]
public sealed class LicensingTests : IAsyncLifetime
{
    private WebApplication _server = null!;
    private LicenseService _licenseService = null!;

    public async Task InitializeAsync()
    {
        _server = LicenseServer.Program.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        await _server.StartAsync();
        // The client's address setting, pointed at the stand-in (a base with a trailing '/').
        _licenseService = new LicenseService(new FileService(), new MemoryRegistry(), new ApiService())
        {
            ApiBaseUrl = LicenseServer.Program.Address(_server) + "/",
            ProductVersion = "15.0",
        };
        _licenseService.SignOut();
    }

    public async Task DisposeAsync()
    {
        _licenseService.SignOut();
        await _server.StopAsync();
        await _server.DisposeAsync();
    }

    [Fact]
    public async Task Licence_manager_signing_in_at_the_refusing_server_shows_no_licence_and_its_message()
    {
        var viewModel = new LicenseManagerViewModel(_licenseService);
        viewModel.OnDialogOpening(new DialogParameters().Add("errorMessage", null));
        viewModel.Email = "estimator@example.com";
        object? closedWith = null;
        viewModel.RequestClose += result => closedWith = result;

        await viewModel.SignIn(Password("secret"));
        viewModel.CloseCommand.Execute(null);

        Assert.Null(viewModel.Token);
        Assert.False(viewModel.HasValidLicense);
        Assert.Equal(LicenseServer.Program.RefusalMessage, viewModel.ErrorMessage);
        Assert.False(File.Exists(_licenseService.GetTokenPath()));
        Assert.Equal(false, closedWith);
    }

    [Fact]
    public async Task Refresh_at_the_refusing_server_keeps_the_licence_refused()
    {
        // What the licence manager's 600 s timer asks for (LicenseManager itself is WPF-bound:
        // its constructor needs WindowsBase's Dispatcher, which does not exist here: LicenseManagerTests runs it under Mono).
        var result = await _licenseService.RefreshToken(new LicenseToken { Email = "estimator@example.com", RefreshCode = "r1" });

        Assert.Null(result.Token);
        Assert.True(result.HasError);
        Assert.Equal(LicenseServer.Program.RefusalMessage, result.Error);
        Assert.Null(_licenseService.GetSavedToken());
    }

    [Fact]
    public void Saved_token_with_a_bad_signature_is_refused()
    {
        // Saving makes the token's folder, where the error log goes.
        SaveToken(Content(_licenseService.GetMachineId()), Convert.ToBase64String(Encoding.UTF8.GetBytes("not a signature")));
        var errorLog = Path.Combine(Path.GetDirectoryName(_licenseService.GetTokenPath())!, "error.log");
        File.Delete(errorLog);

        Assert.Null(_licenseService.GetSavedToken());
        Assert.Contains("Error validating license token signature", File.ReadAllText(errorLog));
    }

    /// <summary>Token content as the server writes it: a licence with days left for this machine.</summary>
    private static string Content(string machineId) => new JObject
    {
        ["email"] = "estimator@example.com",
        ["refreshCode"] = "r1",
        ["machineId"] = machineId,
        ["firstname"] = "Ann",
        ["lastname"] = "Estimator",
        ["daysLeft"] = 30,
        ["status"] = "Active",
        ["timestamp"] = DateTime.UtcNow.AddMinutes(-1),
        ["licenseError"] = null,
        ["expiration"] = DateTime.UtcNow.AddDays(30),
        ["team"] = new JObject(),
    }.ToString();

    private void SaveToken(string content, string signature)
    {
        var token = new JObject { ["content"] = content, ["signature"] = signature }.ToString();
        _licenseService.SaveToken(Convert.ToBase64String(Encoding.UTF8.GetBytes(token)));
    }

    private static SecureString Password(string text)
    {
        var password = new SecureString();
        foreach (var c in text) password.AppendChar(c);
        return password;
    }

    /// <summary>The per-user registry (the machine id's store), in memory.</summary>
    private sealed class MemoryRegistry : IRegistryService, IRegistryKey
    {
        private readonly Dictionary<string, object> _values = new();
        public IRegistryKey CurrentUser => this;
        public IRegistryKey CreateSubKey(string subKey) => this;
        public void SetValue(string name, object value) => _values[name] = value;
        public object GetValue(string name) => _values.TryGetValue(name, out var value) ? value : null!;
    }
}

/// <summary>The tests that write the per-user licence token file (a .NET and a Mono one) run one at a time.</summary>
[CollectionDefinition(Name)]
public sealed class LicenceTokenFile
{
    public const string Name = "Licence token file";
}
