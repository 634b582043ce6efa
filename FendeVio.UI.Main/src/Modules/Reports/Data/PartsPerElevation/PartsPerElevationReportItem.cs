using System.Collections.Generic;
using FendeVio.Models;

namespace FendeVio.Modules.Reports.Data.PartsPerElevation;

/// <summary>
/// One report page per elevation, carrying the job and contact details repeated on each.
/// </summary>
public class PartsPerElevationReportItem
{
    public User? User { get; set; }
    public string? JobName { get; set; }
    public string? VendorName { get; set; }
    public string? FinishName { get; set; }
    public string? FramingSystemName { get; set; }
    public string? Phone { get; set; }
    public string? Company { get; set; }
    public string? Estimator { get; set; }
    public string? Email { get; set; }
    public string? Fax { get; set; }

    public string? ElevationName { get; set; }
    public string? ElevationCode { get; set; }
    /// <summary>
    /// Number of times this elevation occurs in the job.
    /// </summary>
    public int Quantity { get; set; }
    public List<ElevationPartRow> ElevationParts { get; set; } = new();
}

/// <summary>
/// One report line; cut rows and generated part rows share this shape.
/// </summary>
public class ElevationPartRow //each grouped part in a particular elevation
{
    public ElevationPartRow(string quantity, string partNumber, string description, string assemblyType, string length, double? partCost)
    {
        Quantity = quantity;
        PartNumber = partNumber;
        Description = description;
        AssemblyType = assemblyType;
        Length = length;
        PartCost = partCost;
    }
    /// <summary>
    /// Held as text so it can be written out as-is.
    /// </summary>
    public string? Quantity { get; set; }
    public string? PartNumber { get; set; }
    public string? Description { get; set; }
    public string? AssemblyType { get; set; } //Glass, LEAF, etc.
    public string? Length { get; set; } //blank for any assembly type that doesn't have a length (glass, miscellaneous, corners, etc).
    public double? PartCost { get; set; } //for just that "item (quantity*lengthIfApplicable)", not for the entire package of the part
}
