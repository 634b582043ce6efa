/*
 * Client for finishes under api/Finishes. It creates directly or from a Calvobex request, updates,
 * lists by vendor in three route variants, and gets, deletes or gets predefined by id. Each
 * tokenless overload forwards CancellationToken.None, and each working overload is one inherited
 * verb call.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class FinishesService : ApiServiceBase, IFinishesService
{
    public FinishesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<Finish> CreateAsync(Finish finish) => CreateAsync(finish, CancellationToken.None);
    /// <summary>
    /// Create posts a Finish itself rather than a request type, and the finish read back is the
    /// result.
    /// </summary>
    public Task<Finish> CreateAsync(Finish finish, CancellationToken cancellationToken) => Post<Finish>("api/Finishes/Create", finish, cancellationToken);
    public Task<List<Finish>> GetAllByVendorIdAsync(string vendorId) => GetAllByVendorIdAsync(vendorId, CancellationToken.None);
    /// <summary>
    /// Sends only the vendorId pair; GetAllAsync and GetAllPredefinedByVendorIdAsync take the same
    /// input and result type and differ by route.
    /// </summary>
    public Task<List<Finish>> GetAllByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Finish>>("api/Finishes/GetAllByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<Finish> UpdateAsync(Finish doc) => UpdateAsync(doc, CancellationToken.None);
    /// <summary>
    /// The full finish goes as the PUT body with no id pair.
    /// </summary>
    public Task<Finish> UpdateAsync(Finish doc, CancellationToken cancellationToken) => Put<Finish>("api/Finishes/Update", doc, cancellationToken);
    public Task<Finish> CreateFromCalvobexAsync(CreateFinishFromCalvobexRequest request) => CreateFromCalvobexAsync(request, CancellationToken.None);
    /// <summary>
    /// A second creation path with its own route and request type; both create calls yield a
    /// Finish.
    /// </summary>
    public Task<Finish> CreateFromCalvobexAsync(CreateFinishFromCalvobexRequest request, CancellationToken cancellationToken) => Post<Finish>("api/Finishes/CreateFromCalvobex", request, cancellationToken);
    public Task<List<Finish>> GetAllAsync(string vendorId) => GetAllAsync(vendorId, CancellationToken.None);
    public Task<List<Finish>> GetAllAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Finish>>("api/Finishes/GetAll", cancellationToken, ("vendorId", vendorId));
    public Task<List<Finish>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<Finish>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Finish>>("api/Finishes/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<Finish> GetAsync(string id) => GetAsync(id, CancellationToken.None);
    public Task<Finish> GetAsync(string id, CancellationToken cancellationToken) => Get<Finish>("api/Finishes/Get", cancellationToken, ("id", id));
    public Task DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    /// <summary>
    /// Null body; the id pair alone names the finish.
    /// </summary>
    public Task DeleteAsync(string id, CancellationToken cancellationToken) => Delete("api/Finishes/Delete", null, cancellationToken, ("id", id));
    public Task<Finish> GetPredefinedAsync(string id) => GetPredefinedAsync(id, CancellationToken.None);
    /// <summary>
    /// Predefined lookup by id only, on its own route.
    /// </summary>
    public Task<Finish> GetPredefinedAsync(string id, CancellationToken cancellationToken) => Get<Finish>("api/Finishes/GetPredefined", cancellationToken, ("id", id));
}
