using IdentityModel.OidcClient;

namespace FendeVio.App.Views.SignIn;

// Holds the current access token and updates it whenever the token is refreshed.
internal class FendeVioAccessTokenProvider
{
    /// <summary>
    /// Starts with the token issued at sign-in. OnTokenRefreshed replaces it later, once it is
    /// subscribed to refresh events.
    /// </summary>
    public FendeVioAccessTokenProvider(string initalAccessToken)
    {
        AccessToken = initalAccessToken;
    }

    public string AccessToken { get; private set; }

    internal void OnTokenRefreshed(object sender, TokenRefreshedEventArgs e)
    {
        AccessToken = e.AccessToken;
    }
}
