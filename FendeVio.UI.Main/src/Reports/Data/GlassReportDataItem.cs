/*
 * Holds one glass lite row for the glass report. The constructor sets identity and product fields;
 * sizes, quantity and pricing inputs come through setters. Block sizes, block area, block price,
 * the minimum check and the total are computed each time they are read, so they always reflect the
 * current property values. Block sizes round each dimension up to an even whole number. Block area
 * divides by 1,000,000 when metric and by 144 otherwise, and is raised to MinimumBlockArea.
 */
using System.Drawing;
using FendeVio.Models;

namespace FendeVio.Reports.Data;

public class GlassReportDataItem
{
    public GlassReportDataItem(string elevationMark, string elevationDescription, string productId, string productDescription, bool isMetric)
    {
        ElevationMark = elevationMark;
        ElevationDescription = elevationDescription;
        ProductId = productId;
        ProductDescription = productDescription;
        IsMetric = isMetric;
    }

    // Elevation
    public string ElevationMark { get; set; }
    public int ElevationSortOrder { get; set; }
    public string ElevationDescription { get; set; }

    // Lite
    public double Width { get; set; }
    public double Height { get; set; }
    public int Quantity { get; set; }

    // Product
    public string ProductId { get; set; }
    public string ProductDescription { get; set; }
    /// <summary>
    /// Get-only, so the unit divisor used by BlockArea and IsUnderMinimum is fixed when the item is
    /// created.
    /// </summary>
    public bool IsMetric { get; }
    public decimal ProductPricePerSquareUnit { get; set; }
    public string ProductLabel { get; set; }
    public int ProductPanes { get; set; }
    public string ProductColor { get; set; }
    public double ProductThickness { get; set; }
    public double GlassWeightConstant => 1.635;

    // Block Measurements
    public double BlockWidth => this.RoundUpToEvenInteger(Width);
    public double BlockHeight => this.RoundUpToEvenInteger(Height);
    /// <summary>
    /// Example (imperial): Width 35.2 and Height 47 give blocks 36 × 48 = 1728, and 1728 / 144 =
    /// 12. If MinimumBlockArea is 15, the result is 15.
    /// </summary>
    public double BlockArea => Math.Max((BlockWidth * BlockHeight) / (IsMetric ? 1000000 : 144), MinimumBlockArea);
    public bool IsSpecialShape { get; set; }
    public bool IsRaked { get; set; }
    public double? LeftHeight { get; set; }
    public double? RightHeight { get; set; }
    public bool IsDoorGlass { get; set; }
    public int ShapeGroup { get; set; }
    /// <summary>
    /// Uses the clamped BlockArea, so a lite under the minimum is priced as if it had the minimum
    /// area.
    /// </summary>
    public decimal BlockPrice => (decimal)BlockArea * ProductPricePerSquareUnit;
    public double Area { get; set; }
    public double Weight { get; set; }
    public double Perimeter { get; set; }
    public double MinimumBlockArea { get; set; }
    /// <summary>
    /// Recomputes the unclamped area, because BlockArea is already raised to the minimum and could
    /// not fall below it.
    /// </summary>
    public bool IsUnderMinimum => ((BlockWidth * BlockHeight) / (IsMetric ? 1000000 : 144)) < MinimumBlockArea;
    public string Supplier { get; set; }
    /// <summary>
    /// Per-lite block price times Quantity; a Quantity of 0 gives 0.
    /// </summary>
    public decimal TotalPriceByBlock => BlockPrice * this.Quantity;

    public string LocationCode { get; set; }
    public string ProductGlassTypeName { get; set; }

    // Drawing
    public string Drawing { get; set; }
    public Image MakeupImage { get; set; }
    public Dictionary<string, double> XData { get; set; }

    /// <summary>
    /// Rounds up, then bumps odd results by one: 35.2 → 36, 36.5 → 37 → 38, and 36 stays 36.
    /// </summary>
    private double RoundUpToEvenInteger(double value) => Math.Ceiling(value) % 2.0 == 0 ? Math.Ceiling(value) : Math.Ceiling(value) + 1;
}
