/*
 * Carries print and layout options for shop drawings: printer and paper, scales, margins, spacing,
 * title-block and detail options, callout sizing and cover-page switches, with initializer
 * defaults for most numeric values.
 */
namespace FendeVio.Models
{
    public class ShopDrawingSettings : MongoModel
    {
        public string? PrinterName { get; set; }
        public string? PaperName { get; set; }
        /// <summary>
        /// Paper width and height have no initializer and start at 0 until set.
        /// </summary>
        public int PaperWidth { get; set; }
        public int PaperHeight { get; set; }
        public bool IsLandscape { get; set; } = true;
        public double SelectedScale { get; set; } = 0.25;
        public double TopMargin { get; set; } = 0.5;
        public double ElevationSpacing { get; set; } = 0.25;
        public DrawingDistribution ElevationDistribution { get; set; }
        public bool ShowPanelNumbers { get; set; }
        public bool ShowGlass { get; set; }
        public bool IncludeTitleBlock { get; set; }
        public string? TitleBlockFilePath { get; set; }
        public double DetailScale { get; set; } = 33;
        public double DetailSpacing { get; set; } = 0.25;

        public ColorDisplay ColorDisplay { get; set; } = ColorDisplay.BlackAndWhite;

        public bool IncludeDetails { get; set; }
        public bool IncludeSystemDetail { get; set; }
        public bool GenerateDetailCalloutLabels { get; set; }
        /// <summary>
        /// All four title paddings default to 0.5.
        /// </summary>
        public double TitlePaddingLeft { get; set; } = 0.5;
        public double TitlePaddingTop { get; set; } = 0.5;
        public double TitlePaddingRight { get; set; } = 0.5;
        public double TitlePaddingBottom { get; set; } = 0.5;
        public double CalloutDiameter { get; set; } = 0.25;
        public double CalloutTextHeight { get; set; } = 0.15;
        /// <summary>
        /// These three Expand flags and ExpanderCoverPage all default to true.
        /// </summary>
        public bool ExpandElevationSheetSettings { get; set; } = true;
        public bool ExpandDetailSheetSettings { get; set; } = true;
        public bool ExpandDrawingsSettings { get; set; } = true;
        public bool IncludeCoverPage { get; set; }
        public bool ExpanderCoverPage { get; set; } = true;
        public bool UseTitleBlockAttributesAsOverridesInCoverPage { get; set; }

        /// <summary>
        /// Defaults to false; nothing in this class sets it.
        /// </summary>
        public bool HasMigratedFromLocalSettings { get; set; }
    }
}
