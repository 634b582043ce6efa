/*
 * Holds the values for a final summary report: contact and job details, a list of framing system
 * descriptions with notes, element counts, areas and perimeters, and material and labor costs
 * split by category. The types are plain property bags with no logic, so the code that builds a
 * report must fill every value. Costs use decimal, while areas and perimeters use double.
 */
using System.Collections.Generic;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Modules.Reports.Data.FinalSummary;
public class FinalSummaryReportData
{
    public User? User { get; set; }
    public string? Estimator { get; set; }
    public string? Email { get; set; }
    public string? Company { get; set; }
    public string? Phone { get; set; }

    public string? JobName { get; set; }
    public string? JobStatus { get; set; }
    public string? JobFinishName { get; set; }
    public string? JobNotes { get; set; }
    public string? VendorName { get; set; }

    /// <summary>
    /// Only a flag carried to the report layout; nothing here reads it.
    /// </summary>
    public bool DisplayFramingSystemHeaderInTelerikReport { get; set; }
    /// <summary>
    /// Has no initializer, so it stays null until a builder assigns a list.
    /// </summary>
    public List<FramingSystemReportItem> FramingSystems { get; set; }

    public int ElevationCount { get; set; }
    public int FramePanels { get; set; }
    public int EntranceCount { get; set; }
    public int DoorLeafCount { get; set; }

    public double JobArea { get; set; }
    public double GlassArea { get; set; }
    public double GlassPerimeter { get; set; }
    public double JobPerimeter { get; set; }

    public int LiteCount { get; set; }
    public int JointCount { get; set; }
    public int CutCount { get; set; }

    public decimal LaborCost { get; set; }
    public decimal GlassCost { get; set; }
    public decimal StockMaterialCost { get; set; }
    public decimal MiscMaterialCost { get; set; }
    public decimal EntranceMaterialCost { get; set; }
}

public class FramingSystemReportItem
{
    /// <summary>
    /// The arguments are non-nullable, but the properties are nullable with public setters, so
    /// either value can later be replaced or cleared.
    /// </summary>
    public FramingSystemReportItem(string description, string notes)
    {
        Description = description; 
        Notes = notes;
    }

    public string? Description { get; set; }
    public string? Notes { get; set; }
}
