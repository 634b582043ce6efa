using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class AdminEntrancesService : ApiServiceBase, IAdminEntrancesService
{
    public AdminEntrancesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<Entrance> CreatePredefinedAsync(Entrance entrance) => CreatePredefinedAsync(entrance, CancellationToken.None);
    public Task<Entrance> CreatePredefinedAsync(Entrance entrance, CancellationToken cancellationToken) => Post<Entrance>("api/AdminEntrances/CreatePredefined", entrance, cancellationToken);
    public Task<Entrance> UpdatePredefinedAsync(Entrance doc) => UpdatePredefinedAsync(doc, CancellationToken.None);
    public Task<Entrance> UpdatePredefinedAsync(Entrance doc, CancellationToken cancellationToken) => Put<Entrance>("api/AdminEntrances/UpdatePredefined", doc, cancellationToken);
    public Task<List<Entrance>> CreatePredefinedBulkAsync(List<Entrance> entrances) => CreatePredefinedBulkAsync(entrances, CancellationToken.None);
    public Task<List<Entrance>> CreatePredefinedBulkAsync(List<Entrance> entrances, CancellationToken cancellationToken) => Post<List<Entrance>>("api/AdminEntrances/CreatePredefinedBulk", entrances, cancellationToken);
    public Task UpdatePredefinedBulkAsync(List<Entrance> docs) => UpdatePredefinedBulkAsync(docs, CancellationToken.None);
    public Task UpdatePredefinedBulkAsync(List<Entrance> docs, CancellationToken cancellationToken) => Put("api/AdminEntrances/UpdatePredefinedBulk", docs, cancellationToken);
    public Task<List<Entrance>> CreateBulkAsync(List<Entrance> entrances) => CreateBulkAsync(entrances, CancellationToken.None);
    public Task<List<Entrance>> CreateBulkAsync(List<Entrance> entrances, CancellationToken cancellationToken) => Post<List<Entrance>>("api/AdminEntrances/CreateBulk", entrances, cancellationToken);
    public Task<List<Entrance>> UpdateBulkAsync(List<Entrance> doorLeaves) => UpdateBulkAsync(doorLeaves, CancellationToken.None);
    public Task<List<Entrance>> UpdateBulkAsync(List<Entrance> doorLeaves, CancellationToken cancellationToken) => Put<List<Entrance>>("api/AdminEntrances/UpdateBulk", doorLeaves, cancellationToken);
    public Task<List<Entrance>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<Entrance>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Entrance>>("api/AdminEntrances/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<Entrance> GetPredefinedAsync(string id) => GetPredefinedAsync(id, CancellationToken.None);
    public Task<Entrance> GetPredefinedAsync(string id, CancellationToken cancellationToken) => Get<Entrance>("api/AdminEntrances/GetPredefined", cancellationToken, ("id", id));
    public Task DeletePredefinedAsync(string id) => DeletePredefinedAsync(id, CancellationToken.None);
    public Task DeletePredefinedAsync(string id, CancellationToken cancellationToken) => Delete("api/AdminEntrances/DeletePredefined", null, cancellationToken, ("id", id));
}
