/*
 * Client for door leaves, with the same shape as the door frame client: reads, creation, update
 * and deletion under api/DoorLeaves. Some calls key an item by id plus vendorId (GetById,
 * GetPredefined, DeleteById), others by id alone (Get, Delete, GetPredefined2). Three
 * vendor-scoped list calls share parameters and result type but hit different routes. Tokenless
 * overloads pass CancellationToken.None, and each working overload is a single inherited verb
 * call.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class DoorLeavesService : ApiServiceBase, IDoorLeavesService
{
    public DoorLeavesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<DoorLeaf> GetByIdAsync(string id, string vendorId) => GetByIdAsync(id, vendorId, CancellationToken.None);
    /// <summary>
    /// id and vendorId both go as query pairs; neither is placed in the route path.
    /// </summary>
    public Task<DoorLeaf> GetByIdAsync(string id, string vendorId, CancellationToken cancellationToken) => Get<DoorLeaf>("api/DoorLeaves/GetById", cancellationToken, ("id", id), ("vendorId", vendorId));
    public Task<DoorLeaf> GetPredefinedAsync(string id, string vendorId) => GetPredefinedAsync(id, vendorId, CancellationToken.None);
    public Task<DoorLeaf> GetPredefinedAsync(string id, string vendorId, CancellationToken cancellationToken) => Get<DoorLeaf>("api/DoorLeaves/GetPredefined", cancellationToken, ("id", id), ("vendorId", vendorId));
    public Task<DoorLeaf> CreateAsync(CreateDoorLeafRequest createDoorLeafRequest) => CreateAsync(createDoorLeafRequest, CancellationToken.None);
    /// <summary>
    /// Creation posts a CreateDoorLeafRequest but reads back a full DoorLeaf.
    /// </summary>
    public Task<DoorLeaf> CreateAsync(CreateDoorLeafRequest createDoorLeafRequest, CancellationToken cancellationToken) => Post<DoorLeaf>("api/DoorLeaves/Create", createDoorLeafRequest, cancellationToken);
    public Task DeleteByIdAsync(string id, string vendorId) => DeleteByIdAsync(id, vendorId, CancellationToken.None);
    /// <summary>
    /// Null body; both query pairs are needed to name the leaf, whereas DeleteAsync sends only id.
    /// </summary>
    public Task DeleteByIdAsync(string id, string vendorId, CancellationToken cancellationToken) => Delete("api/DoorLeaves/DeleteById", null, cancellationToken, ("id", id), ("vendorId", vendorId));
    public Task<List<DoorLeaf>> GetAllByVendorIdAsync(string vendorId) => GetAllByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<DoorLeaf>> GetAllByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<DoorLeaf>>("api/DoorLeaves/GetAllByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<DoorLeaf> UpdateAsync(DoorLeaf doorLeaf) => UpdateAsync(doorLeaf, CancellationToken.None);
    /// <summary>
    /// The whole leaf goes as the PUT body with no separate id pair, and the updated leaf is read
    /// back.
    /// </summary>
    public Task<DoorLeaf> UpdateAsync(DoorLeaf doorLeaf, CancellationToken cancellationToken) => Put<DoorLeaf>("api/DoorLeaves/Update", doorLeaf, cancellationToken);
    public Task<List<DoorLeaf>> GetAllAsync(string vendorId) => GetAllAsync(vendorId, CancellationToken.None);
    public Task<List<DoorLeaf>> GetAllAsync(string vendorId, CancellationToken cancellationToken) => Get<List<DoorLeaf>>("api/DoorLeaves/GetAll", cancellationToken, ("vendorId", vendorId));
    public Task<List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    /// <summary>
    /// Predefined filtering is chosen by route; the parameters match GetAllByVendorIdAsync and
    /// GetAllAsync.
    /// </summary>
    public Task<List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<DoorLeaf>>("api/DoorLeaves/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<DoorLeaf> GetAsync(string id) => GetAsync(id, CancellationToken.None);
    public Task<DoorLeaf> GetAsync(string id, CancellationToken cancellationToken) => Get<DoorLeaf>("api/DoorLeaves/Get", cancellationToken, ("id", id));
    public Task DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    /// <summary>
    /// Id-only delete with a null body.
    /// </summary>
    public Task DeleteAsync(string id, CancellationToken cancellationToken) => Delete("api/DoorLeaves/Delete", null, cancellationToken, ("id", id));
    public Task<DoorLeaf> GetPredefined2Async(string id) => GetPredefined2Async(id, CancellationToken.None);
    /// <summary>
    /// Predefined lookup by id alone on the GetPredefined2 route, separate from the vendor-scoped
    /// GetPredefinedAsync.
    /// </summary>
    public Task<DoorLeaf> GetPredefined2Async(string id, CancellationToken cancellationToken) => Get<DoorLeaf>("api/DoorLeaves/GetPredefined2", cancellationToken, ("id", id));
}
