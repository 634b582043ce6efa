/*
 * Covers the parts catalog: lookups by vendor and part number, bulk lookup, create, update and
 * delete, multiplier updates, syncing job parts and predefined parts into a catalog, and reads of
 * predefined parts. Each overload with a token makes one inherited helper call with a fixed route
 * and name/value pairs, and its twin without a token passes CancellationToken.None. Several
 * methods take the same arguments and differ only in route, such as Delete and Delete2 or GetAll
 * and GetAllByVendorId, so choosing a method means choosing the route.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class PartsService : ApiServiceBase, IPartsService
{
    public PartsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<Part> GetByVendorPartNumberAsync(string vendorId, string partNumber) => GetByVendorPartNumberAsync(vendorId, partNumber, CancellationToken.None);
    /// <summary>
    /// Both values travel as pairs; the finish-number lookup below takes the same two strings but
    /// calls a different route.
    /// </summary>
    public Task<Part> GetByVendorPartNumberAsync(string vendorId, string partNumber, CancellationToken cancellationToken) => Get<Part>("api/Parts/GetByVendorPartNumber", cancellationToken, ("vendorId", vendorId), ("partNumber", partNumber));
    public Task<Part> GetByFinishPartNumberAsync(string vendorId, string partNumber) => GetByFinishPartNumberAsync(vendorId, partNumber, CancellationToken.None);
    public Task<Part> GetByFinishPartNumberAsync(string vendorId, string partNumber, CancellationToken cancellationToken) => Get<Part>("api/Parts/GetByFinishPartNumber", cancellationToken, ("vendorId", vendorId), ("partNumber", partNumber));
    public Task<List<Part>> GetAllPartNumbersAsync(string vendorId, List<string> partNumbers) => GetAllPartNumbersAsync(vendorId, partNumbers, CancellationToken.None);
    /// <summary>
    /// A lookup sent as a Post: the list of part numbers is the body and only the vendor id is a
    /// pair, so the list never becomes name/value pairs.
    /// </summary>
    public Task<List<Part>> GetAllPartNumbersAsync(string vendorId, List<string> partNumbers, CancellationToken cancellationToken) => Post<List<Part>>("api/Parts/GetAllPartNumbers", partNumbers, cancellationToken, ("vendorId", vendorId));
    public Task<Part> CreateAsync(Part part) => CreateAsync(part, CancellationToken.None);
    public Task<Part> CreateAsync(Part part, CancellationToken cancellationToken) => Post<Part>("api/Parts/Create", part, cancellationToken);
    public Task<Part> UpdateAsync(Part doc) => UpdateAsync(doc, CancellationToken.None);
    /// <summary>
    /// Returns the Part produced by the Put helper, unlike the void update calls in other services.
    /// </summary>
    public Task<Part> UpdateAsync(Part doc, CancellationToken cancellationToken) => Put<Part>("api/Parts/Update", doc, cancellationToken);
    public Task DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    /// <summary>
    /// Delete and Delete2Async send identical arguments, a null body and an id pair, and differ
    /// only in route.
    /// </summary>
    public Task DeleteAsync(string id, CancellationToken cancellationToken) => Delete("api/Parts/Delete", null, cancellationToken, ("id", id));
    public Task<List<Part>> GetAllByVendorIdAsync(string vendorId) => GetAllByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<Part>> GetAllByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Part>>("api/Parts/GetAllByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task UpdateMultipliersAsync(UpdateMultipliersRequest request) => UpdateMultipliersAsync(request, CancellationToken.None);
    /// <summary>
    /// The multiplier changes go in the request body and no value comes back.
    /// </summary>
    public Task UpdateMultipliersAsync(UpdateMultipliersRequest request, CancellationToken cancellationToken) => Put("api/Parts/UpdateMultipliers", request, cancellationToken);
    public Task SyncJobPartsToCatalogAsync(SyncPartsToCatalogRequest request) => SyncJobPartsToCatalogAsync(request, CancellationToken.None);
    public Task SyncJobPartsToCatalogAsync(SyncPartsToCatalogRequest request, CancellationToken cancellationToken) => Post("api/Parts/SyncJobPartsToCatalog", request, cancellationToken);
    public Task<PartSyncResponse> SyncPredefinedPartsToUserCatalogAsync(PartSyncRequest request) => SyncPredefinedPartsToUserCatalogAsync(request, CancellationToken.None);
    /// <summary>
    /// Unlike SyncJobPartsToCatalogAsync, which returns nothing, this sync hands back a
    /// PartSyncResponse.
    /// </summary>
    public Task<PartSyncResponse> SyncPredefinedPartsToUserCatalogAsync(PartSyncRequest request, CancellationToken cancellationToken) => Post<PartSyncResponse>("api/Parts/SyncPredefinedPartsToUserCatalog", request, cancellationToken);
    public Task<List<Part>> GetAllAsync(string vendorId) => GetAllAsync(vendorId, CancellationToken.None);
    public Task<List<Part>> GetAllAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Part>>("api/Parts/GetAll", cancellationToken, ("vendorId", vendorId));
    public Task<List<Part>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<Part>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Part>>("api/Parts/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<Part> GetAsync(string id) => GetAsync(id, CancellationToken.None);
    public Task<Part> GetAsync(string id, CancellationToken cancellationToken) => Get<Part>("api/Parts/Get", cancellationToken, ("id", id));
    public Task Delete2Async(string id) => Delete2Async(id, CancellationToken.None);
    public Task Delete2Async(string id, CancellationToken cancellationToken) => Delete("api/Parts/Delete2", null, cancellationToken, ("id", id));
    public Task<Part> GetPredefinedAsync(string id) => GetPredefinedAsync(id, CancellationToken.None);
    /// <summary>
    /// Reads by id from the predefined route; GetAsync sends the same id pair to the regular route.
    /// </summary>
    public Task<Part> GetPredefinedAsync(string id, CancellationToken cancellationToken) => Get<Part>("api/Parts/GetPredefined", cancellationToken, ("id", id));
}
