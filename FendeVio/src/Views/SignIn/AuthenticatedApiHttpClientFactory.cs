/*
 * Builds HttpClients whose requests carry Windows default credentials, a bearer token from the
 * shared AccessTokenService and an X-API-Version header.
 */
using System.Net.Http;
using System.Reflection;
using FendeVio.Data.Services;

namespace FendeVio.App.Views.SignIn
{
    public class AuthenticatedApiHttpClientFactory : IAuthenticatedApiHttpClientFactory
    {
        private readonly AccessTokenService _accessTokenService;

        public AuthenticatedApiHttpClientFactory(AccessTokenService accessTokenService)
        {
            _accessTokenService = accessTokenService;
        }

        public HttpClient CreateClient()
        {
            var innerHandler = new HttpClientHandler { UseDefaultCredentials = true };
            // Every client gets its own handler chain, but all of them share one token service, so
            // a refresh by any client updates the token the others use.
            var handler = new AccessTokenDelegatingHandler(_accessTokenService, innerHandler: innerHandler);

            var httpClient = new HttpClient(handler);

            httpClient.DefaultRequestHeaders.Add("X-API-Version", Assembly.GetEntryAssembly()?.GetName().Version?.ToString()); // should match app version

            return httpClient;
        }
    }
}
