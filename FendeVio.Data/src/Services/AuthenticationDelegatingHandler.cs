/*
 * Sits in the HttpClient pipeline and refreshes the OIDC access token before a request goes out,
 * when the token is close to expiry. It then puts the new bearer token on the current request and
 * on the shared client's default headers. The oidcClient and apiClient properties must be set
 * before any request is sent while refreshToken is non-null.
 */
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Results;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace FendeVio.Data.Services;

public class AuthenticationDelegatingHandler : DelegatingHandler
{
    public OidcClient oidcClient { get; set; } = null!;

    public DateTime accessTokenExpiration { get; set; }

    public string? refreshToken { get; set; }

    public ApiClient apiClient { get; set; } = null!;

    public AuthenticationDelegatingHandler()
    {
        refreshToken = null;
       
        InnerHandler = new HttpClientHandler();
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // With no refresh token, requests pass through without any token handling.
        if (refreshToken != null)
        {
            var fiveMinutesFromNow = DateTime.Now.Add(new TimeSpan(0, 5, 0));
            // Refreshes when expiry is less than five minutes away: at 10:00, an expiry of 10:03
            // is before 10:05, so a refresh happens.
            if (accessTokenExpiration < fiveMinutesFromNow)
            {
                // the access token is about to expire, get a new one
                RefreshTokenResult accessToken = await oidcClient.RefreshTokenAsync(refreshToken);

                // The new expiry and refresh token replace the old ones, so the next request
                // compares against the renewed values.
                accessTokenExpiration = accessToken.AccessTokenExpiration.LocalDateTime;
                refreshToken = accessToken.RefreshToken;
 
                // set request bearer token
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken.AccessToken);

                // set client bearer token
                apiClient.HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken.AccessToken);
            }
        }

        // The inner HttpClientHandler set in the constructor performs the actual send.
        return await base.SendAsync(request, cancellationToken);
    }
}
