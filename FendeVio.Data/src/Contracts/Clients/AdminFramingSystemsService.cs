using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class AdminFramingSystemsService : ApiServiceBase, IAdminFramingSystemsService
{
    public AdminFramingSystemsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<FramingSystem> CreatePredefinedAsync(FramingSystem framingSystem) => CreatePredefinedAsync(framingSystem, CancellationToken.None);
    public Task<FramingSystem> CreatePredefinedAsync(FramingSystem framingSystem, CancellationToken cancellationToken) => Post<FramingSystem>("api/AdminFramingSystems/CreatePredefined", framingSystem, cancellationToken);
    public Task<FramingSystem> UpdatePredefinedAsync(FramingSystem doc) => UpdatePredefinedAsync(doc, CancellationToken.None);
    public Task<FramingSystem> UpdatePredefinedAsync(FramingSystem doc, CancellationToken cancellationToken) => Put<FramingSystem>("api/AdminFramingSystems/UpdatePredefined", doc, cancellationToken);
    public Task<List<FramingSystem>> CreatePredefinedBulkAsync(List<FramingSystem> framingSystems) => CreatePredefinedBulkAsync(framingSystems, CancellationToken.None);
    public Task<List<FramingSystem>> CreatePredefinedBulkAsync(List<FramingSystem> framingSystems, CancellationToken cancellationToken) => Post<List<FramingSystem>>("api/AdminFramingSystems/CreatePredefinedBulk", framingSystems, cancellationToken);
    public Task UpdatePredefinedBulkAsync(List<FramingSystem> docs) => UpdatePredefinedBulkAsync(docs, CancellationToken.None);
    public Task UpdatePredefinedBulkAsync(List<FramingSystem> docs, CancellationToken cancellationToken) => Put("api/AdminFramingSystems/UpdatePredefinedBulk", docs, cancellationToken);
    public Task<List<FramingSystem>> CreateBulkAsync(List<FramingSystem> framingSystems) => CreateBulkAsync(framingSystems, CancellationToken.None);
    public Task<List<FramingSystem>> CreateBulkAsync(List<FramingSystem> framingSystems, CancellationToken cancellationToken) => Post<List<FramingSystem>>("api/AdminFramingSystems/CreateBulk", framingSystems, cancellationToken);
    public Task<List<FramingSystem>> UpdateBulkAsync(List<FramingSystem> framingSystems) => UpdateBulkAsync(framingSystems, CancellationToken.None);
    public Task<List<FramingSystem>> UpdateBulkAsync(List<FramingSystem> framingSystems, CancellationToken cancellationToken) => Put<List<FramingSystem>>("api/AdminFramingSystems/UpdateBulk", framingSystems, cancellationToken);
    public Task<List<FramingSystem>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<FramingSystem>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<FramingSystem>>("api/AdminFramingSystems/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<FramingSystem> GetPredefinedAsync(string id) => GetPredefinedAsync(id, CancellationToken.None);
    public Task<FramingSystem> GetPredefinedAsync(string id, CancellationToken cancellationToken) => Get<FramingSystem>("api/AdminFramingSystems/GetPredefined", cancellationToken, ("id", id));
    public Task DeletePredefinedAsync(string id) => DeletePredefinedAsync(id, CancellationToken.None);
    public Task DeletePredefinedAsync(string id, CancellationToken cancellationToken) => Delete("api/AdminFramingSystems/DeletePredefined", null, cancellationToken, ("id", id));
}
