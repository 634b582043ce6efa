/*
 * User id and vendor id for a vendor access flag request; both must be set at initialization.
 */
namespace FendeVio.Api.Models;

public class UserFlagsVendorAccessRequest
{
    public required string UserId { get; set; }
    public required string VendorId { get; set; }
}
