/*
 * Names the vendor and part to deprecate; a replacement part number is optional and null unless
 * set.
 */
namespace FendeVio.Api.Models;

public class DeprecatePartRequest(string vendorId, string partNumber)
{
    public string VendorId { get; set; } = vendorId;
    public string PartNumber { get; set; } = partNumber;
    public string? ReplacementPartNumber { get; set; }
}
