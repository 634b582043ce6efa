using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class AdminGlassProductsService : ApiServiceBase, IAdminGlassProductsService
{
    public AdminGlassProductsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

}
