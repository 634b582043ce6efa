/*
 * Picks a vendor and which part sync actions to run; every flag defaults to false, so an unset
 * request enables none.
 */
namespace FendeVio.Api.Models;

public class PartSyncRequest
{
    public string VendorId { get; set; }
    public bool InsertMissing { get; set; }
    public bool UpdateExisting { get; set; }
    public bool UpdatePrices { get; set; }
    public bool UpdateMultipliers { get; set; }
    public bool UpdateOtherFields { get; set; }
}
