namespace FendeVio.Api.Models;

/// <summary>
/// VendorId is optional; CalvobexFinishId is the only source reference.
/// </summary>
public class CreateFinishFromCalvobexRequest
{
    public string? VendorId { get; set; }
    public string CalvobexFinishId { get; set; }
}
