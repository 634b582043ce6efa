/*
 * Builds one overview row on an elevation's metadata, adding counts and labels and unit-converted
 * figures; the isMetric flag given at construction picks the divisors for area and perimeter.
 */
using FendeVio.Core.Metadata;

namespace FendeVio.Modules.Main.UI.Elevations;

public class ElevationOverview : ElevationMetadata
{
    private readonly bool isMetric;

    public ElevationOverview(ElevationMetadata elevationMetadata, bool isMetric) : base(elevationMetadata)
    {
        this.isMetric = isMetric;
    }

    public int CutCount { get; set; }

    public int GlassCount{ get; set; }

    public double GlassPerimeter { get; set; }
    public int? PanelCount => this.Panels?.Count;
    public string Description { get; set; }
    public string Mark { get; set; }
    public int Quantity { get; set; }
    public int DoorLeafCount { get; set; }
    public int EntranceCount { get; set; }
    public int IntermediateNonDoorHeadHorizontalCount { get; set; }
    public string FramingSystemDescription { get; set; }
    public string FinishName { get; set; }
    public string LaborConfigurationName { get; set; }

    /// <summary>
    /// Divides by 144 for imperial or 1,000,000 for metric: an area of 2880 gives 20, and 2,000,000
    /// gives 2 in metric.
    /// </summary>
    public double AreaSqFt => ElevationRegionArea / (isMetric ? 1000000 : 144);

    /// <summary>
    /// A missing region gives 0; otherwise the perimeter is divided by 12 or 1000, so 240 becomes
    /// 20 imperial.
    /// </summary>
    public double PerimeterInFeet => (ElevationRegion?.GetPerimeter() ?? 0) / (isMetric ? 1000 : 12);
    public double ActualWidth => IsPunchOpening ? RoughOpeningWidth : ActualRoughOpeningWidth;
}
