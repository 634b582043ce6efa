/*
 * Client for glass products under api/GlassProducts. It lists all products, creates, updates,
 * removes or fetches by id, copies predefined products, and deletes many by id list. Each working
 * overload is one inherited verb call, and each tokenless overload passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class GlassProductsService : ApiServiceBase, IGlassProductsService
{
    public GlassProductsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<GlassProduct>> GetAllAsync() => GetAllAsync(CancellationToken.None);
    public Task<List<GlassProduct>> GetAllAsync(CancellationToken cancellationToken) => Get<List<GlassProduct>>("api/GlassProducts/GetAll", cancellationToken);
    public Task<GlassProduct> CreateAsync(GlassProduct glassProductIn) => CreateAsync(glassProductIn, CancellationToken.None);
    public Task<GlassProduct> CreateAsync(GlassProduct glassProductIn, CancellationToken cancellationToken) => Post<GlassProduct>("api/GlassProducts/Create", glassProductIn, cancellationToken);
    public Task UpdateAsync(GlassProduct glassProductIn) => UpdateAsync(glassProductIn, CancellationToken.None);
    /// <summary>
    /// The untyped Put is used, so the task yields no product back.
    /// </summary>
    public Task UpdateAsync(GlassProduct glassProductIn, CancellationToken cancellationToken) => Put("api/GlassProducts/Update", glassProductIn, cancellationToken);
    public Task RemoveAsync(string id) => RemoveAsync(id, CancellationToken.None);
    public Task RemoveAsync(string id, CancellationToken cancellationToken) => Delete("api/GlassProducts/Remove", null, cancellationToken, ("id", id));
    public Task<GlassProduct> GetByIdAsync(string id) => GetByIdAsync(id, CancellationToken.None);
    /// <summary>
    /// Fetches a single product by the id query pair.
    /// </summary>
    public Task<GlassProduct> GetByIdAsync(string id, CancellationToken cancellationToken) => Get<GlassProduct>("api/GlassProducts/GetById", cancellationToken, ("id", id));
    public Task<int> CopyPredefinedAsync() => CopyPredefinedAsync(CancellationToken.None);
    /// <summary>
    /// Posts a null body with no query pairs and reads back an int from the response.
    /// </summary>
    public Task<int> CopyPredefinedAsync(CancellationToken cancellationToken) => Post<int>("api/GlassProducts/CopyPredefined", null, cancellationToken);
    public Task BulkDeleteAsync(List<string> ids) => BulkDeleteAsync(ids, CancellationToken.None);
    /// <summary>
    /// Bulk delete puts the id list in the request body, unlike RemoveAsync, which sends null as
    /// body and the id as a query pair.
    /// </summary>
    public Task BulkDeleteAsync(List<string> ids, CancellationToken cancellationToken) => Delete("api/GlassProducts/BulkDelete", ids, cancellationToken);
}
