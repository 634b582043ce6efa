/*
 * Job, vendor and finish ids come from the constructor; Name is optional and stays null unless
 * set.
 */
namespace FendeVio.Api.Models;

public class CopyToVendorRequest(string jobId, string vendorId, string finishId)
{
	public string JobId { get; set; } = jobId;
	public string VendorId { get; set; } = vendorId;
	public string FinishId { get; set; } = finishId;
	public string? Name { get; set; }
}
