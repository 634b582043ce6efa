/*
 * Client for door frames, covering reads, creation, update and deletion under api/DoorFrames. Two
 * addressing schemes exist side by side: GetById, GetPredefined and DeleteById send both id and
 * vendorId, while Get, Delete and GetPredefined2 send only id. Three list calls take a vendorId
 * and differ only in route: all by vendor, all, and predefined by vendor. Each tokenless overload
 * forwards CancellationToken.None to its twin, which issues one inherited Get, Post, Put or
 * Delete.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class DoorFramesService : ApiServiceBase, IDoorFramesService
{
    public DoorFramesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<DoorFrame> GetByIdAsync(string id, string vendorId) => GetByIdAsync(id, vendorId, CancellationToken.None);
    /// <summary>
    /// Sends id and vendorId as two query pairs, in that order.
    /// </summary>
    public Task<DoorFrame> GetByIdAsync(string id, string vendorId, CancellationToken cancellationToken) => Get<DoorFrame>("api/DoorFrames/GetById", cancellationToken, ("id", id), ("vendorId", vendorId));
    public Task<DoorFrame> GetPredefinedAsync(string id, string vendorId) => GetPredefinedAsync(id, vendorId, CancellationToken.None);
    public Task<DoorFrame> GetPredefinedAsync(string id, string vendorId, CancellationToken cancellationToken) => Get<DoorFrame>("api/DoorFrames/GetPredefined", cancellationToken, ("id", id), ("vendorId", vendorId));
    public Task<DoorFrame> CreateAsync(CreateDoorFrameRequest doorFrameRequest) => CreateAsync(doorFrameRequest, CancellationToken.None);
    /// <summary>
    /// Posts the request type but reads back a full DoorFrame.
    /// </summary>
    public Task<DoorFrame> CreateAsync(CreateDoorFrameRequest doorFrameRequest, CancellationToken cancellationToken) => Post<DoorFrame>("api/DoorFrames/Create", doorFrameRequest, cancellationToken);
    public Task DeleteByIdAsync(string id, string vendorId) => DeleteByIdAsync(id, vendorId, CancellationToken.None);
    /// <summary>
    /// Null body; the frame to delete is named by the id and vendorId query pairs together, unlike
    /// DeleteAsync, which sends only id.
    /// </summary>
    public Task DeleteByIdAsync(string id, string vendorId, CancellationToken cancellationToken) => Delete("api/DoorFrames/DeleteById", null, cancellationToken, ("id", id), ("vendorId", vendorId));
    public Task<List<DoorFrame>> GetAllByVendorIdAsync(string vendorId) => GetAllByVendorIdAsync(vendorId, CancellationToken.None);
    /// <summary>
    /// Same vendorId query and result type as GetAllAsync and GetAllPredefinedByVendorIdAsync; only
    /// the route tells the three apart.
    /// </summary>
    public Task<List<DoorFrame>> GetAllByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<DoorFrame>>("api/DoorFrames/GetAllByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<DoorFrame> UpdateAsync(DoorFrame doorFrame) => UpdateAsync(doorFrame, CancellationToken.None);
    /// <summary>
    /// The frame goes whole as the PUT body with no id pair, and the updated frame is read back.
    /// </summary>
    public Task<DoorFrame> UpdateAsync(DoorFrame doorFrame, CancellationToken cancellationToken) => Put<DoorFrame>("api/DoorFrames/Update", doorFrame, cancellationToken);
    public Task<List<DoorFrame>> GetAllAsync(string vendorId) => GetAllAsync(vendorId, CancellationToken.None);
    public Task<List<DoorFrame>> GetAllAsync(string vendorId, CancellationToken cancellationToken) => Get<List<DoorFrame>>("api/DoorFrames/GetAll", cancellationToken, ("vendorId", vendorId));
    public Task<List<DoorFrame>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    /// <summary>
    /// Restricts to predefined frames by route, not by an extra parameter.
    /// </summary>
    public Task<List<DoorFrame>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<DoorFrame>>("api/DoorFrames/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<DoorFrame> GetAsync(string id) => GetAsync(id, CancellationToken.None);
    public Task<DoorFrame> GetAsync(string id, CancellationToken cancellationToken) => Get<DoorFrame>("api/DoorFrames/Get", cancellationToken, ("id", id));
    public Task DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    /// <summary>
    /// Single-key delete: only the id query pair is sent, with a null body.
    /// </summary>
    public Task DeleteAsync(string id, CancellationToken cancellationToken) => Delete("api/DoorFrames/Delete", null, cancellationToken, ("id", id));
    public Task<DoorFrame> GetPredefined2Async(string id) => GetPredefined2Async(id, CancellationToken.None);
    /// <summary>
    /// Predefined lookup without a vendorId, on its own route separate from GetPredefinedAsync.
    /// </summary>
    public Task<DoorFrame> GetPredefined2Async(string id, CancellationToken cancellationToken) => Get<DoorFrame>("api/DoorFrames/GetPredefined2", cancellationToken, ("id", id));
}
