using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class AdminFinishesService : ApiServiceBase, IAdminFinishesService
{
    public AdminFinishesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<Finish> CreatePredefinedAsync(Finish finish) => CreatePredefinedAsync(finish, CancellationToken.None);
    public Task<Finish> CreatePredefinedAsync(Finish finish, CancellationToken cancellationToken) => Post<Finish>("api/AdminFinishes/CreatePredefined", finish, cancellationToken);
    public Task<Finish> UpdatePredefinedAsync(Finish doc) => UpdatePredefinedAsync(doc, CancellationToken.None);
    public Task<Finish> UpdatePredefinedAsync(Finish doc, CancellationToken cancellationToken) => Put<Finish>("api/AdminFinishes/UpdatePredefined", doc, cancellationToken);
    public Task<List<Finish>> CreatePredefinedBulkAsync(List<Finish> finishes) => CreatePredefinedBulkAsync(finishes, CancellationToken.None);
    public Task<List<Finish>> CreatePredefinedBulkAsync(List<Finish> finishes, CancellationToken cancellationToken) => Post<List<Finish>>("api/AdminFinishes/CreatePredefinedBulk", finishes, cancellationToken);
    public Task UpdatePredefinedBulkAsync(List<Finish> docs) => UpdatePredefinedBulkAsync(docs, CancellationToken.None);
    public Task UpdatePredefinedBulkAsync(List<Finish> docs, CancellationToken cancellationToken) => Put("api/AdminFinishes/UpdatePredefinedBulk", docs, cancellationToken);
    public Task<List<Finish>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<Finish>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Finish>>("api/AdminFinishes/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<Finish> GetPredefinedAsync(string id) => GetPredefinedAsync(id, CancellationToken.None);
    public Task<Finish> GetPredefinedAsync(string id, CancellationToken cancellationToken) => Get<Finish>("api/AdminFinishes/GetPredefined", cancellationToken, ("id", id));
    public Task DeletePredefinedAsync(string id) => DeletePredefinedAsync(id, CancellationToken.None);
    public Task DeletePredefinedAsync(string id, CancellationToken cancellationToken) => Delete("api/AdminFinishes/DeletePredefined", null, cancellationToken, ("id", id));
}
