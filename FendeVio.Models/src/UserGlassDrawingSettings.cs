/*
 * Holds one user's print and layout preferences for glass drawings, from printer and paper choice
 * through scales, spacing, callouts and which labels appear. Initializers give new instances their
 * defaults, and because the BSON serializer builds the object before filling stored fields, a
 * stored document that lacks a field keeps that default.
 */
namespace FendeVio.Models
{
    public class UserGlassDrawingSettings : MongoModel
    {
        public string? PrinterName { get; set; }
        public string? PaperName { get; set; }
        /// <summary>
        /// Paper size has no initializer, so width and height both start at 0 until a paper is
        /// picked.
        /// </summary>
        public int PaperWidth { get; set; }
        public int PaperHeight { get; set; }
        public bool IsLandscape { get; set; } = true;
        public double SelectedScale { get; set; } = 0.25;
        public double TopMargin { get; set; } = 0.5;
        public DrawingDistribution ElevationDistribution { get; set; } = DrawingDistribution.MultiplePerPage;
        public double ElevationSpacing { get; set; } = 0.25;
        public double DetailScale { get; set; } = 33;
        public double DetailSpacing { get; set; } = 0.25;
        public bool ShowAngles { get; set; } = true;
        public int AngularDimSize { get; set; } = 3;
        public bool ShowLengths { get; set; } = true;
        public bool ShowGlassBlockDescription { get; set; } = true;
        /// <summary>
        /// Template text with brace-wrapped tokens and CRLF line breaks, giving four lines: mark,
        /// location, description and quantity.
        /// </summary>
        public string GlassBlockDescriptionFormat { get; set; } = "Mark:{Mark} \r\nLoc: {LocationLabel} \r\nDesc: {ProductDescription}\r\nQty: {Quantity}";
        public double TitlePaddingLeft { get; set; } = 0.5;
        public double TitlePaddingTop { get; set; } = 0.5;
        public double TitlePaddingRight { get; set; } = 0.5;
        public double TitlePaddingBottom { get; set; } = 0.5;
        public double CalloutDiameter { get; set; } = 0.25;
        public double CalloutTextHeight { get; set; } = 0.15;
        public ColorDisplay ColorDisplay { get; set; } = ColorDisplay.BlackAndWhite;
        public bool ShowLiteLocations { get; set; }
        public bool IncludeTitleBlock { get; set; }
        public string? TitleBlockFilePath { get; set; }
        public bool GenerateDetailCalloutLabels { get; set; }
        public bool ShowCoordinates { get; set; }
        public bool ShowGlassLabel { get; set; }
        public bool ShowGlassProductLabel { get; set; }
        public bool ShowGlassPattern { get; set; }
        public bool ExpandGlassSheetSettings { get; set; } = true;
        public bool ExpanderDrawingsSettings { get; set; } = true;
        public DimensionMeasurmentFormat SelectedDimensionMeasurmentFormat { get; set; }
        /// <summary>
        /// Starts false, so a newly created settings object reads as not yet migrated.
        /// </summary>
        public bool HasMigratedFromLocalSettings { get; set; }
    }
}
