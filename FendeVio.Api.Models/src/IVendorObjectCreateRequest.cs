/*
 * Lets create requests expose the vendor and dataset ids they target.
 */
namespace FendeVio.Api.Models;

public interface IVendorObjectCreateRequest
{
    public string VendorId { get; set; }

    public string DatasetId { get; set; }
}
