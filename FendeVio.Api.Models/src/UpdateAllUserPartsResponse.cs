/*
 * Counts of updated parts and of updated prices, reported separately, both zero by default.
 */
namespace FendeVio.Api.Models;

public class UpdateAllUserPartsResponse
{
    public int UpdatedPartsCount { get; set; }
    public int UpdatedPricesCount { get; set; }
}
