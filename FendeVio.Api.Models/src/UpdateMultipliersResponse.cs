/*
 * Number of records modified by a multiplier update, set by the constructor.
 */
namespace FendeVio.Api.Models;

public class UpdateMultipliersResponse(int modifiedRecords)
{
    public int ModifiedRecords { get; set; } = modifiedRecords;
}
