/*
 * One stock line for a report, as a positional record: every field is init-only, and two items are
 * equal when all thirteen fields match.
 */
namespace FendeVio.Reports.Data
{
    public record StockReportDataItem(
        int Quantity,
        string PartId,
        string DisplayPartNumber,
        string PartNumber,
        string PartSuffix,
        string AlternatePartNumber,
        string PartDescription,
        string PartType,
        decimal PartPricePerPackage,
        double PartMultiplier,
        double StockLength,
        string FinishName,
        bool FromInventory);
}
