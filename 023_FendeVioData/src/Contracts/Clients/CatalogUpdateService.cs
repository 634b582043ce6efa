using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class CatalogUpdateService : ApiServiceBase, ICatalogUpdateService
{
    public CatalogUpdateService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

}
