/*
 * Client for framing systems under api/FramingSystems, with create, update, three vendor-scoped
 * list routes, and id-only get, delete and predefined get. Tokenless overloads hand
 * CancellationToken.None to their twins, each of which makes one inherited Get, Post, Put or
 * Delete call.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class FramingSystemsService : ApiServiceBase, IFramingSystemsService
{
    public FramingSystemsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<FramingSystem> CreateAsync(FramingSystem createFramingSystemRequest) => CreateAsync(createFramingSystemRequest, CancellationToken.None);
    /// <summary>
    /// The POST body is a FramingSystem itself, and the created system is read back.
    /// </summary>
    public Task<FramingSystem> CreateAsync(FramingSystem createFramingSystemRequest, CancellationToken cancellationToken) => Post<FramingSystem>("api/FramingSystems/Create", createFramingSystemRequest, cancellationToken);
    public Task<FramingSystem> UpdateAsync(FramingSystem doc) => UpdateAsync(doc, CancellationToken.None);
    /// <summary>
    /// The whole system goes as the PUT body with no separate id pair.
    /// </summary>
    public Task<FramingSystem> UpdateAsync(FramingSystem doc, CancellationToken cancellationToken) => Put<FramingSystem>("api/FramingSystems/Update", doc, cancellationToken);
    public Task<List<FramingSystem>> GetAllByVendorIdAsync(string vendorId) => GetAllByVendorIdAsync(vendorId, CancellationToken.None);
    /// <summary>
    /// Same vendorId input and result type as the two list calls below; only the route differs.
    /// </summary>
    public Task<List<FramingSystem>> GetAllByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<FramingSystem>>("api/FramingSystems/GetAllByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<List<FramingSystem>> GetAllAsync(string vendorId) => GetAllAsync(vendorId, CancellationToken.None);
    public Task<List<FramingSystem>> GetAllAsync(string vendorId, CancellationToken cancellationToken) => Get<List<FramingSystem>>("api/FramingSystems/GetAll", cancellationToken, ("vendorId", vendorId));
    public Task<List<FramingSystem>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    /// <summary>
    /// The predefined subset is picked by route, not by an added parameter.
    /// </summary>
    public Task<List<FramingSystem>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<FramingSystem>>("api/FramingSystems/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<FramingSystem> GetAsync(string id) => GetAsync(id, CancellationToken.None);
    /// <summary>
    /// Reads one system by the id pair, with no vendor scope.
    /// </summary>
    public Task<FramingSystem> GetAsync(string id, CancellationToken cancellationToken) => Get<FramingSystem>("api/FramingSystems/Get", cancellationToken, ("id", id));
    public Task DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    /// <summary>
    /// Null body; the id query pair is the only key sent.
    /// </summary>
    public Task DeleteAsync(string id, CancellationToken cancellationToken) => Delete("api/FramingSystems/Delete", null, cancellationToken, ("id", id));
    public Task<FramingSystem> GetPredefinedAsync(string id) => GetPredefinedAsync(id, CancellationToken.None);
    /// <summary>
    /// Id-only predefined lookup, returning a single FramingSystem.
    /// </summary>
    public Task<FramingSystem> GetPredefinedAsync(string id, CancellationToken cancellationToken) => Get<FramingSystem>("api/FramingSystems/GetPredefined", cancellationToken, ("id", id));
}
