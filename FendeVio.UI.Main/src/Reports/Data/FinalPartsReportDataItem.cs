/*
 * Holds one row of a final parts report as an immutable positional record with value equality:
 * quantities, part identifiers, finish, length, package and unit pricing, and weights, with
 * StockNumber and CutNumber defaulting to null when omitted.
 */
namespace FendeVio.Reports.Data;

public record FinalPartsReportDataItem(
    int Quantity,
    int PartHandling,
    string PartNumber,
    string DisplayPartNumber,
    string PartSuffix,
    string FullPartNumber,
    string AltPartNumber,
    string Description,
    string FinishName,
    string FinishId,
    string PartType,
    double? Length,
    double Multiplier,
    int UnitsPerPackage,
    int PackagesToOrder,
    decimal PricePerPackage,
    decimal UnitPrice,
    decimal TotalPriceByPackage,
    decimal TotalPriceByUnit,
    double WeightPerPackage,
    double TotalWeight,
    bool PriceByPackage,
    string HowCreated,
    int? StockNumber = null,
    int? CutNumber = null
);
