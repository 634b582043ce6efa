/*
 * Exposes the glass type endpoints as typed asynchronous calls. Each one forwards in a single line
 * to the Get, Post, Put or Delete helper inherited from ApiServiceBase, with a fixed relative
 * route. Every operation comes as a pair: the overload without a token passes
 * CancellationToken.None to the one that takes a token, so only the second can be cancelled.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class GlassTypesService : ApiServiceBase, IGlassTypesService
{
    public GlassTypesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<GlassType>> GetPredefinedAsync() => GetPredefinedAsync(CancellationToken.None);
    public Task<List<GlassType>> GetPredefinedAsync(CancellationToken cancellationToken) => Get<List<GlassType>>("api/GlassTypes/GetPredefined", cancellationToken);
    public Task<List<GlassType>> GetAllAsync() => GetAllAsync(CancellationToken.None);
    public Task<List<GlassType>> GetAllAsync(CancellationToken cancellationToken) => Get<List<GlassType>>("api/GlassTypes/GetAll", cancellationToken);
    public Task<GlassType> CreateAsync(GlassType glassType) => CreateAsync(glassType, CancellationToken.None);
    public Task<GlassType> CreateAsync(GlassType glassType, CancellationToken cancellationToken) => Post<GlassType>("api/GlassTypes/Create", glassType, cancellationToken);
    public Task UpdateAsync(GlassType glassTypeIn) => UpdateAsync(glassTypeIn, CancellationToken.None);
    /// <summary>
    /// Update completes with no value, unlike Create, which hands back the GlassType returned by
    /// the Post helper.
    /// </summary>
    public Task UpdateAsync(GlassType glassTypeIn, CancellationToken cancellationToken) => Put("api/GlassTypes/Update", glassTypeIn, cancellationToken);
    public Task<GlassType> GetByNameAsync(string name) => GetByNameAsync(name, CancellationToken.None);
    public Task<GlassType> GetByNameAsync(string name, CancellationToken cancellationToken) => Get<GlassType>("api/GlassTypes/GetByName", cancellationToken, ("name", name));
    public Task<FileResponse> DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    /// <summary>
    /// Sends a null body and carries the id only as the ("id", id) pair. The result is a
    /// FileResponse, not the deleted GlassType.
    /// </summary>
    public Task<FileResponse> DeleteAsync(string id, CancellationToken cancellationToken) => Delete<FileResponse>("api/GlassTypes/Delete", null, cancellationToken, ("id", id));
}
