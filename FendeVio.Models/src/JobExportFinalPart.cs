/*
 * Carries one part line of a job export as stored values: part number, finish, quantities, package
 * and unit prices, totals and weights. Most strings default to empty, but FinishSuffix has no
 * default and Length is nullable. Unknown stored elements are ignored on read.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

/// <summary>
/// A fully-componented part row inside a JobExport, pre-computed for the
/// quote render.
/// </summary>
[BsonIgnoreExtraElements]
public class JobExportFinalPart
{
    public string FullPartNumber { get; set; } = "";
    public string PartNumber { get; set; } = "";
    public string FinishSuffix { get; set; }
    public string FinishName { get; set; } = "";
    public double UnitsNeeded { get; set; }
    public string Description { get; set; } = "";
    public string Type { get; set; } = "";
    public double? Length { get; set; }
    public int PackagesToOrder { get; set; }
    public int UnitsPerPackage { get; set; }
    public decimal PackagePrice { get; set; }
    public decimal UnitPrice { get; set; }
    public double Multiplier { get; set; }
    public decimal TotalByPackage { get; set; }
    public decimal TotalByUnit { get; set; }
    public string Handling { get; set; } = "";
    public string HowCreated { get; set; } = "";
    public double PackageWeight { get; set; }
    public double TotalWeight { get; set; }
}
