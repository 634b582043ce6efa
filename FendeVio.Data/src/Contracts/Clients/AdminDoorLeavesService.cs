using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class AdminDoorLeavesService : ApiServiceBase, IAdminDoorLeavesService
{
    public AdminDoorLeavesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<DoorLeaf>> CreateBulkAsync(List<DoorLeaf> doorLeaves) => CreateBulkAsync(doorLeaves, CancellationToken.None);
    public Task<List<DoorLeaf>> CreateBulkAsync(List<DoorLeaf> doorLeaves, CancellationToken cancellationToken) => Post<List<DoorLeaf>>("api/AdminDoorLeaves/CreateBulk", doorLeaves, cancellationToken);
    public Task<List<DoorLeaf>> UpdateBulkAsync(List<DoorLeaf> doorLeaves) => UpdateBulkAsync(doorLeaves, CancellationToken.None);
    public Task<List<DoorLeaf>> UpdateBulkAsync(List<DoorLeaf> doorLeaves, CancellationToken cancellationToken) => Put<List<DoorLeaf>>("api/AdminDoorLeaves/UpdateBulk", doorLeaves, cancellationToken);
    public Task<List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<DoorLeaf>>("api/AdminDoorLeaves/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<DoorLeaf> GetPredefinedAsync(string id) => GetPredefinedAsync(id, CancellationToken.None);
    public Task<DoorLeaf> GetPredefinedAsync(string id, CancellationToken cancellationToken) => Get<DoorLeaf>("api/AdminDoorLeaves/GetPredefined", cancellationToken, ("id", id));
    public Task DeletePredefinedAsync(string id) => DeletePredefinedAsync(id, CancellationToken.None);
    public Task DeletePredefinedAsync(string id, CancellationToken cancellationToken) => Delete("api/AdminDoorLeaves/DeletePredefined", null, cancellationToken, ("id", id));
    public Task<DoorLeaf> UpdatePredefinedAsync(DoorLeaf doc) => UpdatePredefinedAsync(doc, CancellationToken.None);
    public Task<DoorLeaf> UpdatePredefinedAsync(DoorLeaf doc, CancellationToken cancellationToken) => Put<DoorLeaf>("api/AdminDoorLeaves/UpdatePredefined", doc, cancellationToken);
    public Task UpdatePredefinedBulkAsync(List<DoorLeaf> docs) => UpdatePredefinedBulkAsync(docs, CancellationToken.None);
    public Task UpdatePredefinedBulkAsync(List<DoorLeaf> docs, CancellationToken cancellationToken) => Put("api/AdminDoorLeaves/UpdatePredefinedBulk", docs, cancellationToken);
}
