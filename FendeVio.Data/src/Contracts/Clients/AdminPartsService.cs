/*
 * Client for admin operations on parts. It covers bulk create and update of ordinary parts, plus
 * read, update and delete of predefined parts filtered by vendor. Each overload without a token
 * hands CancellationToken.None to the overload that does the work. That overload calls one
 * inherited verb helper with a route under api/AdminParts.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class AdminPartsService : ApiServiceBase, IAdminPartsService
{
    public AdminPartsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<Part>> CreateBulkAsync(List<Part> parts) => CreateBulkAsync(parts, CancellationToken.None);
    /// <summary>
    /// The whole list goes as one POST body, and the awaited result is the list read back from the
    /// response.
    /// </summary>
    public Task<List<Part>> CreateBulkAsync(List<Part> parts, CancellationToken cancellationToken) => Post<List<Part>>("api/AdminParts/CreateBulk", parts, cancellationToken);
    public Task<List<Part>> UpdateBulkAsync(List<Part> parts) => UpdateBulkAsync(parts, CancellationToken.None);
    /// <summary>
    /// Bulk update uses the typed Put, so the updated list is read back, while
    /// UpdatePredefinedBulkAsync returns nothing.
    /// </summary>
    public Task<List<Part>> UpdateBulkAsync(List<Part> parts, CancellationToken cancellationToken) => Put<List<Part>>("api/AdminParts/UpdateBulk", parts, cancellationToken);
    public Task<List<Part>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<Part>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Part>>("api/AdminParts/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<Part> GetPredefinedAsync(string id) => GetPredefinedAsync(id, CancellationToken.None);
    public Task<Part> GetPredefinedAsync(string id, CancellationToken cancellationToken) => Get<Part>("api/AdminParts/GetPredefined", cancellationToken, ("id", id));
    public Task DeletePredefinedAsync(string id) => DeletePredefinedAsync(id, CancellationToken.None);
    /// <summary>
    /// Delete passes null as the body, so the id reaches the server only through the id query pair.
    /// </summary>
    public Task DeletePredefinedAsync(string id, CancellationToken cancellationToken) => Delete("api/AdminParts/DeletePredefined", null, cancellationToken, ("id", id));
    public Task<Part> UpdatePredefinedAsync(Part doc) => UpdatePredefinedAsync(doc, CancellationToken.None);
    public Task<Part> UpdatePredefinedAsync(Part doc, CancellationToken cancellationToken) => Put<Part>("api/AdminParts/UpdatePredefined", doc, cancellationToken);
    public Task UpdatePredefinedBulkAsync(List<Part> docs) => UpdatePredefinedBulkAsync(docs, CancellationToken.None);
    /// <summary>
    /// Unlike UpdatePredefinedAsync, this uses the untyped Put, so the task carries no result to
    /// read back.
    /// </summary>
    public Task UpdatePredefinedBulkAsync(List<Part> docs, CancellationToken cancellationToken) => Put("api/AdminParts/UpdatePredefinedBulk", docs, cancellationToken);
}
