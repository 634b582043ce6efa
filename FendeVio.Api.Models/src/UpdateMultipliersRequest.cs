/*
 * Ids of records for one vendor, with a single float multiplier for them.
 */
using System.Collections.Generic;

namespace FendeVio.Api.Models;

public class UpdateMultipliersRequest
{
    public IEnumerable<string> Ids { get; set; }
    public string VendorId { get; set; }
    public float Multiplier { get; set; }
}
