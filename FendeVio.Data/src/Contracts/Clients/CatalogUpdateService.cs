/*
 * Hands its base URL and HttpClient to ApiServiceBase and adds no requests.
 */
using System.Net.Http;

namespace FendeVio.Data.Contracts;

public class CatalogUpdateService : ApiServiceBase, ICatalogUpdateService
{
    public CatalogUpdateService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }
}
