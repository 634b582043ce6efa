/*
 * Vendor and job ids for syncing finishes from a catalog; neither is validated here.
 */
namespace FendeVio.Api.Models;

public class SyncFinishesFromCatalogRequest
{
    public string VendorId { get; set; }
    public string JobId { get; set; }
}
