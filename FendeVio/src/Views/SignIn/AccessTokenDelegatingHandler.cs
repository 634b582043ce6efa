/*
 * Adds an access token to each outgoing request. On a 401 response it asks the token service for
 * one forced refresh and resends the same request once with the new token. If the refresh fails,
 * that original response is returned to the caller as is.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace FendeVio.App.Views.SignIn
{
    /// <summary>
    /// DelegatingHandler that attaches access token to outgoing requests and refreshes token on 401.
    /// Implementation uses AccessTokenService to safely fetch and refresh tokens.
    /// </summary>
    public class AccessTokenDelegatingHandler : DelegatingHandler
    {
        private readonly AccessTokenService _tokenService;
        private readonly string _tokenType;

        public AccessTokenDelegatingHandler(AccessTokenService tokenService, string tokenType = "Bearer", HttpMessageHandler innerHandler = null)
        {
            _tokenService = tokenService ?? throw new ArgumentNullException(nameof(tokenService));
            _tokenType = tokenType;
            // When no inner handler is given, one must be assigned before the first send, because
            // DelegatingHandler cannot send without it.
            if (innerHandler != null)
                InnerHandler = innerHandler;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // Obtain access token (refresh if necessary)
            var token = await _tokenService.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
            // A null or empty token, e.g. after a failed refresh, sends the request without this
            // handler setting an Authorization header.
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(_tokenType, token);
            }

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Try to refresh tokens once
                var refreshed = await _tokenService.RefreshTokensAsync(cancellationToken).ConfigureAwait(false);
                // There is only one retry. The retry's response is returned even if it is another
                // 401, so a rejected token cannot cause a loop.
                if (refreshed)
                {
                    // Dispose previous response before creating a new one
                    response.Dispose();

                    var newToken = await _tokenService.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
                    request.Headers.Authorization = new AuthenticationHeaderValue(_tokenType, newToken);

                    var retryResponse = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    return retryResponse;
                }
            }

            return response;
        }
    }
}
