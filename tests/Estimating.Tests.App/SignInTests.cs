using System.Net;
using Xunit;
using Estimating.Tests.Server;
using FendeVio.App.Views.SignIn;
using FendeVio.Data.Services;
using FendeVio.Models;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.Caching.Memory;

namespace Estimating.Tests.App;

/// <summary>
/// The program's sign-in path against the API stand-in (sign-in service under /signin/, the API at the
/// same address, as FENDEVIO_SERVER_URL sets them): OIDC sign-in, then the program's AccessTokenService,
/// AccessTokenDelegatingHandler and ApiClient read the team accounts whose subscription status the
/// sign-in gate (AuthenticateViewModel.ContinueStartup) reads. The gate's own decision runs in that WPF
/// view model (it shuts the Application down), which does not load without WPF.
/// </summary>
public class SignInTests
{
    /// <summary>Stands in for the program's SignInWindow: enters an e-mail address on the sign-in page.</summary>
    private sealed class FormBrowser(string email) : IBrowser
    {
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var start = new Uri(options.StartUrl);
            var form = System.Web.HttpUtility.ParseQueryString(start.Query);
            var fields = form.AllKeys.Select(k => new KeyValuePair<string, string>(k!, form[k]!)).Append(new("email", email));
            var response = await http.PostAsync(start.GetLeftPart(UriPartial.Path), new FormUrlEncodedContent(fields), cancellationToken);
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            return new BrowserResult { ResultType = BrowserResultType.Success, Response = response.Headers.Location!.ToString() };
        }
    }

    private static async Task<(ApiClient Api, LoginResult Login)> SignInAsync(string serverUrl, string email)
    {
        var oidc = new OidcClient(new OidcClientOptions
        {
            Authority = serverUrl + "/signin/",
            ClientSecret = "-",
            ClientId = "<client-id>",
            Scope = "openid profile email phone offline_access",
            RedirectUri = "http://localhost/signin-oidc",
            Browser = new FormBrowser(email),
        });
        var login = await oidc.LoginAsync(new LoginRequest());
        Assert.False(login.IsError, login.Error);

        var tokens = new AccessTokenService(oidc, login.AccessToken, login.RefreshToken, login.AccessTokenExpiration, login.IdentityToken);
        var http = new HttpClient(new AccessTokenDelegatingHandler(tokens, "Bearer", new HttpClientHandler()));
        return (new ApiClient(serverUrl, http, new MemoryCache(new MemoryCacheOptions())), login);
    }

    [Fact]
    public async Task A_signed_in_team_without_a_paid_or_trial_subscription_reads_as_neither()
    {
        await using var server = await StandIn.StartAsync();
        var (api, login) = await SignInAsync(server.Url, "estimator@glazing.example");

        var team = Assert.Single(await api.Companies.GetAssociatedTeamAccountsAsync());

        Assert.Equal("estimator@glazing.example", login.User.FindFirst("email")?.Value);
        // The name a new job takes as its estimator (Thread.CurrentPrincipal.Identity.Name).
        Assert.Equal("estimator@glazing.example", login.User.Identity?.Name);
        // Canceled: the gate lets in only Active and Trialing.
        Assert.Equal(SubscriptionStatus.Canceled, team.SubscriptionStatus);

        // Only a test's own call makes the team paid; the program then reads Active.
        lock (server.Store.Gate)
        {
            server.Store.Subscriptions[team.TeamId] = nameof(SubscriptionStatus.Active);
        }
        Assert.Equal(SubscriptionStatus.Active, Assert.Single(await api.Companies.GetAssociatedTeamAccountsAsync()).SubscriptionStatus);
    }
}
