using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class AdminDoorFramesService : ApiServiceBase, IAdminDoorFramesService
{
    public AdminDoorFramesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<DoorFrame> CreateAsync(DoorFrame doorFrame) => CreateAsync(doorFrame, CancellationToken.None);
    public Task<DoorFrame> CreateAsync(DoorFrame doorFrame, CancellationToken cancellationToken) => Post<DoorFrame>("api/AdminDoorFrames/Create", doorFrame, cancellationToken);
    public Task<DoorFrame> UpdatePredefinedAsync(DoorFrame doc) => UpdatePredefinedAsync(doc, CancellationToken.None);
    public Task<DoorFrame> UpdatePredefinedAsync(DoorFrame doc, CancellationToken cancellationToken) => Put<DoorFrame>("api/AdminDoorFrames/UpdatePredefined", doc, cancellationToken);
    public Task<List<DoorFrame>> CreatePredefinedBulkAsync(List<DoorFrame> doorFrames) => CreatePredefinedBulkAsync(doorFrames, CancellationToken.None);
    public Task<List<DoorFrame>> CreatePredefinedBulkAsync(List<DoorFrame> doorFrames, CancellationToken cancellationToken) => Post<List<DoorFrame>>("api/AdminDoorFrames/CreatePredefinedBulk", doorFrames, cancellationToken);
    public Task UpdatePredefinedBulkAsync(List<DoorFrame> docs) => UpdatePredefinedBulkAsync(docs, CancellationToken.None);
    public Task UpdatePredefinedBulkAsync(List<DoorFrame> docs, CancellationToken cancellationToken) => Put("api/AdminDoorFrames/UpdatePredefinedBulk", docs, cancellationToken);
    public Task<List<DoorFrame>> CreateBulkAsync(List<DoorFrame> doorFrames) => CreateBulkAsync(doorFrames, CancellationToken.None);
    public Task<List<DoorFrame>> CreateBulkAsync(List<DoorFrame> doorFrames, CancellationToken cancellationToken) => Post<List<DoorFrame>>("api/AdminDoorFrames/CreateBulk", doorFrames, cancellationToken);
    public Task<List<DoorFrame>> UpdateBulkAsync(List<DoorFrame> doorFrames) => UpdateBulkAsync(doorFrames, CancellationToken.None);
    public Task<List<DoorFrame>> UpdateBulkAsync(List<DoorFrame> doorFrames, CancellationToken cancellationToken) => Put<List<DoorFrame>>("api/AdminDoorFrames/UpdateBulk", doorFrames, cancellationToken);
    public Task<List<DoorFrame>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<DoorFrame>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<DoorFrame>>("api/AdminDoorFrames/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<DoorFrame> GetPredefinedAsync(string id) => GetPredefinedAsync(id, CancellationToken.None);
    public Task<DoorFrame> GetPredefinedAsync(string id, CancellationToken cancellationToken) => Get<DoorFrame>("api/AdminDoorFrames/GetPredefined", cancellationToken, ("id", id));
    public Task DeletePredefinedAsync(string id) => DeletePredefinedAsync(id, CancellationToken.None);
    public Task DeletePredefinedAsync(string id, CancellationToken cancellationToken) => Delete("api/AdminDoorFrames/DeletePredefined", null, cancellationToken, ("id", id));
}
