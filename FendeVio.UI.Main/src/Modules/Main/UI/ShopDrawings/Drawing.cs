/*
 * Holds the data and options used to build shop drawings. DetailData carries one detail's
 * entities, size values and labels. Drawing extends the Eyeshot Drawing control with a
 * millimetre-to-sheet-units factor and a colour shared by every instance. DrawingSettings is a set
 * of display and dimension options whose defaults come from its constructor, and it can be
 * shallow-copied with Clone.
 */
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    /// <summary>
    /// Plain data holder that sets nothing itself, so every property keeps its type default until a
    /// caller fills it.
    /// </summary>
    public class DetailData
    {
        public string ElevationId { get; set; }
        /// <summary>
        /// Not initialised here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<Entity> Entities { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double MinXValue { get; set; }
        public double MinYValue { get; set; }
        public bool Added { get; set; }
        public string FileName { get; set; }
        // Label for callouts
        public string CalloutLabel { get; set; }

        /// <summary>
        /// Leaves all properties at their defaults: null strings and list, 0 for the doubles and
        /// false for Added.
        /// </summary>
        public DetailData() { }
    }

    /// <summary>
    /// Extends the Eyeshot Drawing control and keeps its default construction.
    /// </summary>
    public class Drawing : devDept.Eyeshot.Control.Drawing
    {
        /// <summary>
        /// Gets the factor from millimetres to the units of the active sheet. It reads ActiveSheet
        /// on every call, so the result follows the current sheet, and it throws if no sheet is
        /// active because Units is read from a null reference.
        /// </summary>
        double GetUnitsConversionFactor()
        {
            var inputUnits = devDept.Geometry.linearUnitsType.Millimeters;
            var outputUnits = base.ActiveSheet.Units;

            return devDept.Geometry.Utility.GetLinearUnitsConversionFactor(inputUnits, outputUnits);
        }

        /// <summary>
        /// Static and mutable, so one value is shared by every Drawing, and a change made through
        /// any of them is seen by all.
        /// </summary>
        public static System.Drawing.Color DrawingColor = System.Drawing.Color.Black;

        /// <summary>
        /// Fixed to the XY plane and cannot be reassigned after construction.
        /// </summary>
        readonly Plane _plane = Plane.XY;

        public Drawing() { }
    }

    /// <summary>
    /// The constructor sets most defaults. ShowFaceCaps and FaceCoverStrokeColor get theirs from
    /// initialisers, which run before the constructor body. DimensionArrowType and
    /// ShowLayerFaceCovers are set by neither, so they start at 0 and false.
    /// </summary>
    public class DrawingSettings
    {
        public DrawingSettings()
        {
            BackgroundColor = 0;
            BubbleSize = 3;
            BubbleLabelSize = 1.5;
            UseSimpleBubbles = true;
            ShowFeetInDimensions = false;
            DimensionColor = 1;
            DrawHorizontalPositionsFromTopOfSubSill = false;
            DrawHorizontalPositionsFromSubsill = true;
            DrawHorizontalPositionsFromFinishFloor = false;
            DrawWallJambDimension = false;
            DrawDoorJambDimension = true;
            DrawRoughOpeningDimension = true;
            DrawElevationBubbles = false;
            DrawDimensionLabels = true;
            DetailScale = 0.33;
            OneBubblePerType = true;
            ShowLayerLeftDimensions = true;
            ShowLayerRightDimensions = true;
            ShowLayerTopDimensions = true;
            ShowLayerGlassLabels = false;
            ShowLayerGlassSizes = false;
            ShowLayerCaulkJoint = true;
            ShowLayerCallouts = false;
            ShowLayerGlass = false;
            ShowLayerMetal = true;
            ShowLayerMetal = true;
            ShowLayerDoors = true;
            OnlyShowGlassInfoForAssignedGlass = true;
            ShowJobName = true;
            ShowElevationCode = true;
            ShowSortNumber = true;
            ShowElevationName = true;
            ShowElevationQuantity = true;
            ShowFramingSystem = true;
            ShowFinish = true;
            ShowCurrentDate = false;
            UseCustomElevationDescriptionFormat = false;
            // Tokens in braces mark the values to fill in, and the CRLF pairs split the text into
            // three lines.
            ElevationDescriptionFormat = "Job #: {JobName}, Window {Mark} ({Quantity} Thus)\r\nFinish: {Finish}, {FramingSystem}\r\n{CurrentDate}";
            RoundLastPanel = false;
            HorizontalGlassStopsRunFullLength = true;
            DecimalPrecision = 4;
            // Every dimension text below starts with the same "<>" token, followed by its own
            // suffix.
            DimensionTextRoughOpening = "<> R.O.";
            DimensionTextWallJamb = "<> Wall Jamb";
            DimensionTextDoorJamb = "<> Dr Jamb";
            DimensionTextFrame = "<> Frame";
            // The verbatim string keeps the backslash literal, so the text holds the two
            // characters backslash and X rather than an escape sequence.
            DimensionTextDaylightOpening = @"<>\XDLO";
            DimensionTextEntrance = "<> Entrance";
            DimensionTextHorizontalsFromFinishFloor = "<> AFF";
        }

        public int BackgroundColor { get; set; }
        public int DimensionColor { get; set; }
        public bool ShowFeetInDimensions { get; set; }
        public bool ShowFaceCaps { get; set; } = true;
        /// <summary>
        /// FromArgb with alpha 255 gives a fully opaque GreenYellow.
        /// </summary>
        public System.Drawing.Color FaceCoverStrokeColor { get; set; } = System.Drawing.Color.FromArgb(255, System.Drawing.Color.GreenYellow);
        public bool DrawHorizontalPositionsFromTopOfSubSill { get; set; }
        public bool DrawHorizontalPositionsFromSubsill { get; set; }
        public bool DrawWallJambDimension { get; set; }
        public bool DrawDoorJambDimension { get; set; }
        public bool DrawElevationBubbles { get; set; }
        public bool DrawDimensionLabels { get; set; }
        public bool UseSimpleBubbles { get; set; }
        public double BubbleSize { get; set; }
        public double BubbleLabelSize { get; set; }
        public double DetailScale { get; set; }

        /// <summary>
        /// Reading or writing this property raises a compiler warning, but the constructor still
        /// gives it a true default for any code that reads it.
        /// </summary>
        [Obsolete("Option is no longer used as of 15.4.1")]
        public bool OneBubblePerType { get; set; }
        public bool ShowLayerLeftDimensions { get; set; }
        public bool ShowLayerRightDimensions { get; set; }
        public bool ShowLayerTopDimensions { get; set; }
        public bool ShowLayerGlassLabels { get; set; }
        public bool ShowLayerGlassSizes { get; set; }
        public bool ShowLayerCaulkJoint { get; set; }
        public bool ShowLayerCallouts { get; set; }
        public bool ShowLayerGlass { get; set; }
        public bool ShowLayerMetal { get; set; }
        public bool ShowLayerDoors { get; set; }
        public bool ShowJobName { get; set; }
        public bool ShowElevationCode { get; set; }
        public bool ShowSortNumber { get; set; }
        public bool ShowElevationName { get; set; }
        public bool ShowElevationQuantity { get; set; }
        public bool ShowFramingSystem { get; set; }
        public bool ShowFinish { get; set; }
        public bool ShowCurrentDate { get; set; }
        public bool UseCustomElevationDescriptionFormat { get; set; }
        public string ElevationDescriptionFormat { get; set; }
        public bool RoundLastPanel { get; set; }
        public bool HorizontalGlassStopsRunFullLength { get; set; }
        public int DecimalPrecision { get; set; }
        public int DimensionArrowType { get; set; }
        public bool ShowLayerFaceCovers { get; set; }

        public bool DrawRoughOpeningDimension { get; set; }
        public string DimensionTextRoughOpening { get; set; }
        public string DimensionTextWallJamb { get; set; }
        public string DimensionTextDoorJamb { get; set; }
        public string DimensionTextFrame { get; set; }
        public string DimensionTextDaylightOpening { get; set; }
        public string DimensionTextEntrance { get; set; }
        public string DimensionTextHorizontalsFromFinishFloor { get; set; }
        public bool DrawHorizontalPositionsFromFinishFloor { get; set; }
        public bool OnlyShowGlassInfoForAssignedGlass { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every member here is an int, bool, double,
        /// immutable string or Color struct, so the copy shares no mutable state, and editing it
        /// leaves the original unchanged.
        /// </summary>
        public DrawingSettings Clone()
        {
            return (DrawingSettings)MemberwiseClone();
        }
    }
}
