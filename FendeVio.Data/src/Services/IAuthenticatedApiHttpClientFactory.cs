/*
 * Declares one factory method that hands out an HttpClient.
 */
using System.Net.Http;

namespace FendeVio.Data.Services
{
    public interface IAuthenticatedApiHttpClientFactory
    {
        HttpClient CreateClient();
    }
}
