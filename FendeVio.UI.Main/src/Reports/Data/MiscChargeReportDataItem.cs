/*
 * Read-only report row pairing a miscellaneous charge's description with its amount, both set at
 * construction.
 */
namespace FendeVio.Reports.Data;

public class MiscChargeReportDataItem
{
    public MiscChargeReportDataItem(string description, decimal amount)
    {
        Description = description;
        Amount = amount;
    }

    public string Description { get; }
    public decimal Amount { get; }
}
