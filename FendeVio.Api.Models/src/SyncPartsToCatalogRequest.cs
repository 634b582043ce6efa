/*
 * Vendor id, the parts to push and the property names to sync; both collections stay null unless
 * set.
 */
using System.Collections.Generic;
using FendeVio.Models;

namespace FendeVio.Api.Models;

public class SyncPartsToCatalogRequest
{
    public string VendorId { get; set; }
    public List<Part> PartsToUpdate { get; set; }
    public string[] PropertiesToSync { get; set; }
}
