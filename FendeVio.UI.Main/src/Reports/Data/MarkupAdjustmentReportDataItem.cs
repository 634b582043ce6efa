/*
 * Read-only report row holding a markup adjustment's description, amount and category text, all
 * set once at construction.
 */
namespace FendeVio.Reports.Data;

public class MarkupAdjustmentReportDataItem
{
    public MarkupAdjustmentReportDataItem(string description, decimal amount, string category)
    {
        Description = description;
        Amount = amount;
        Category = category;
    }

    public string Description { get; }
    public decimal Amount { get; }
    public string Category { get; }
}
