/*
 * Carries the data for one glass label as a mutable object. Its twelve display slots default to
 * empty strings, and the source values below are what GlassLabelFieldHelper reads to fill those
 * slots.
 */
namespace FendeVio.Reports.Data;

public class GlassLabelReportDataItem
{
    /// <summary>
    /// A slot that is never assigned prints as an empty string, never null. This is how the unused
    /// slots of small or legend labels end up blank.
    /// </summary>
    public string Field1 { get; set; } = string.Empty;
    public string Field2 { get; set; } = string.Empty;
    public string Field3 { get; set; } = string.Empty;
    public string Field4 { get; set; } = string.Empty;
    public string Field5 { get; set; } = string.Empty;
    public string Field6 { get; set; } = string.Empty;
    public string Field7 { get; set; } = string.Empty;
    public string Field8 { get; set; } = string.Empty;
    public string Field9 { get; set; } = string.Empty;
    public string Field10 { get; set; } = string.Empty;
    public string Field11 { get; set; } = string.Empty;
    public string Field12 { get; set; } = string.Empty;

    // Source data for field population
    public string? ElevationMark { get; set; }
    /// <summary>
    /// Declared non-nullable but initialised with null!, so the value is null until a caller
    /// assigns it. PopulateLabelField copies it into a slot without substituting anything.
    /// </summary>
    public string JobName { get; set; } = null!;
    public string? Description { get; set; }
    public string? LocationLabel { get; set; }
    public double Perimeter { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public string ProductGlassTypeName { get; set; } = null!;
    public string? ProductLabel { get; set; }
    public double Area { get; set; }
    public bool IsSpecialShape { get; set; }
    /// <summary>
    /// Nullable so that a missing value can give an empty slot rather than a formatted zero.
    /// </summary>
    public double? UnitedInches { get; set; }
    public string? Cut { get; set; }
    public double LiteThickness { get; set; }
}
