/*
 * Client for the vendor update route: it asks the API for the catalog change sets of one vendor
 * and passes the vendor id and the DateTime request as named parameters. The short overload can't
 * be cancelled.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class VendorUpdateService : ApiServiceBase, IVendorUpdateService
{
    public VendorUpdateService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<CatalogChangeSetData>> GetVendorUpdatesAsync(string vendorId, DateTime request) => GetVendorUpdatesAsync(vendorId, request, CancellationToken.None);
    public Task<List<CatalogChangeSetData>> GetVendorUpdatesAsync(string vendorId, DateTime request, CancellationToken cancellationToken) => Get<List<CatalogChangeSetData>>("api/VendorUpdate/GetVendorUpdates", cancellationToken, ("vendorId", vendorId), ("request", request));
}
