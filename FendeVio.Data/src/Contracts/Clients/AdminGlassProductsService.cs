/*
 * Ties the admin glass products contract to the shared API base without adding any requests of its
 * own.
 */
using System.Net.Http;

namespace FendeVio.Data.Contracts;

public class AdminGlassProductsService : ApiServiceBase, IAdminGlassProductsService
{
    public AdminGlassProductsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }
}
