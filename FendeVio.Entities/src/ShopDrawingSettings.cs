/*
 * Holds the settings for printing shop drawings: printer and paper, elevation and detail sheet
 * layout, title block placement and callout sizes. It has no behaviour; the two expand flags
 * default to true and every other value starts at its type default.
 */
namespace FendeVio.Entities
{
    public class ShopDrawingSettings
    {
        #region Printing settings
        public string PrinterName { get; set; }
        public string PaperName { get; set; }
        public bool IsLandscape { get; set; }
        #endregion

        #region Elevation Sheet
        public bool ExpandElevationSheetSettings { get; set; } = true;
        public double Scale { get; set; }
        #endregion

        #region Identification Settings
        public double TopMargin { get; set; }
        #endregion

        #region Identification Settings
        public int ColorDisplay { get; set; }
        #endregion

        #region Elevation Sheet Settings
        public int ElevationDistribution { get; set; }
        #endregion

        #region Detail Sheet Settings
        public bool ExpandDetailSheetSettings { get; set; } = true;
        public bool IncludeDetails { get; set; }
        public double DetailScale { get; set; }
        public double DetailSpacing { get; set; }
        public bool ShowPanelNumbers { get; set; }
        #endregion

        #region Title Block Settings
        public bool IncludeTitleBlock { get; set; }
        public string TitleBlockFilePath { get; set; }
        public double TitlePaddingLeft { get; set; }
        public double TitlePaddingTop { get; set; }
        public double TitlePaddingRight { get; set; }
        public double TitlePaddingBottom { get; set; }
        #endregion

        #region Callout Settings
        public bool IncludeSystemDetail { get; set; }
        public bool GenerateDetailCalloutLabels { get; set; }
        public double CalloutDiameter { get; set; }
        public double CalloutTextHeight { get; set; }
        #endregion
    }
}
