/*
 * Client for the admin glass type endpoints. Each method forwards to an inherited Get or Post
 * helper with a fixed route under api/AdminGlassTypes. Every overload without a token passes
 * CancellationToken.None to its token-taking twin.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class AdminGlassTypesService : ApiServiceBase, IAdminGlassTypesService
{
    public AdminGlassTypesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<GlassType> GetByNameAsync(string glassTypeName) => GetByNameAsync(glassTypeName, CancellationToken.None);
    /// <summary>
    /// The name travels as the glassTypeName query pair, not in the route path or a body.
    /// </summary>
    public Task<GlassType> GetByNameAsync(string glassTypeName, CancellationToken cancellationToken) => Get<GlassType>("api/AdminGlassTypes/GetByName", cancellationToken, ("glassTypeName", glassTypeName));
    public Task<List<GlassType>> GetAllAsync() => GetAllAsync(CancellationToken.None);
    public Task<List<GlassType>> GetAllAsync(CancellationToken cancellationToken) => Get<List<GlassType>>("api/AdminGlassTypes/GetAll", cancellationToken);
    public Task<GlassType> CreateAsync(CreateGlassTypeRequest glassType) => CreateAsync(glassType, CancellationToken.None);
    public Task<GlassType> CreateAsync(CreateGlassTypeRequest glassType, CancellationToken cancellationToken) => Post<GlassType>("api/AdminGlassTypes/Create", glassType, cancellationToken);
}
