/*
 * Typed client for the vendor routes under api/Vendors: reads of predefined and all vendors,
 * lookups by id or short name, and create, update, copy and delete. Each method only picks the
 * HTTP verb, route and parameters and leaves sending, reading the reply and errors to
 * ApiServiceBase. Overloads without a token use CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class VendorsService : ApiServiceBase, IVendorsService
{
    public VendorsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<Vendor>> GetPredefinedAsync() => GetPredefinedAsync(CancellationToken.None);
    public Task<List<Vendor>> GetPredefinedAsync(CancellationToken cancellationToken) => Get<List<Vendor>>("api/Vendors/GetPredefined", cancellationToken);
    public Task<List<VendorConfidenceSummary>> GetPredefinedQualityAsync() => GetPredefinedQualityAsync(CancellationToken.None);
    public Task<List<VendorConfidenceSummary>> GetPredefinedQualityAsync(CancellationToken cancellationToken) => Get<List<VendorConfidenceSummary>>("api/Vendors/GetPredefinedQuality", cancellationToken);
    public Task<Vendor> GetByIdAsync(string vendorId) => GetByIdAsync(vendorId, CancellationToken.None);
    public Task<Vendor> GetByIdAsync(string vendorId, CancellationToken cancellationToken) => Get<Vendor>("api/Vendors/GetById", cancellationToken, ("vendorId", vendorId));
    public Task DeleteVendorAsync(string vendorId) => DeleteVendorAsync(vendorId, CancellationToken.None);
    public Task DeleteVendorAsync(string vendorId, CancellationToken cancellationToken) => Delete("api/Vendors/DeleteVendor", null, cancellationToken, ("vendorId", vendorId));
    public Task<Vendor> CopyPredefinedAsync(string vendorId) => CopyPredefinedAsync(vendorId, CancellationToken.None);
    /// <summary>
    /// Copying posts no body: the predefined vendor is named only by the vendorId parameter, and
    /// the reply is read as the new Vendor.
    /// </summary>
    public Task<Vendor> CopyPredefinedAsync(string vendorId, CancellationToken cancellationToken) => Post<Vendor>("api/Vendors/CopyPredefined", null, cancellationToken, ("vendorId", vendorId));
    public Task<List<Vendor>> GetAllAsync() => GetAllAsync(CancellationToken.None);
    public Task<List<Vendor>> GetAllAsync(CancellationToken cancellationToken) => Get<List<Vendor>>("api/Vendors/GetAll", cancellationToken);
    public Task<Vendor> CreateAsync(Vendor vendor) => CreateAsync(vendor, CancellationToken.None);
    public Task<Vendor> CreateAsync(Vendor vendor, CancellationToken cancellationToken) => Post<Vendor>("api/Vendors/Create", vendor, cancellationToken);
    public Task UpdateAsync(Vendor vendor) => UpdateAsync(vendor, CancellationToken.None);
    /// <summary>
    /// Update uses Put and returns no Vendor, unlike Create, which posts the vendor as the body and
    /// reads the created one back.
    /// </summary>
    public Task UpdateAsync(Vendor vendor, CancellationToken cancellationToken) => Put("api/Vendors/Update", vendor, cancellationToken);
    public Task<Vendor> GetByShortNameAsync(string shortName) => GetByShortNameAsync(shortName, CancellationToken.None);
    /// <summary>
    /// Short name lookups go to their own route and read a single Vendor, the same shape of reply
    /// as GetByIdAsync.
    /// </summary>
    public Task<Vendor> GetByShortNameAsync(string shortName, CancellationToken cancellationToken) => Get<Vendor>("api/Vendors/GetByShortName", cancellationToken, ("shortName", shortName));
}
