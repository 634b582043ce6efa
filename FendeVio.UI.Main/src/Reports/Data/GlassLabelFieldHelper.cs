/*
 * Fills the twelve string slots of a glass label item. The slots can hold either caption text
 * naming the configured field kinds, for a legend label, or the item's own data formatted for each
 * kind. CreateLegendLabel walks the small (six) or large (twelve) field choices in the settings
 * and calls PopulateLegendField once per slot. PopulateLabelField does the same for data values.
 * Both write through SetFieldValue, which maps a slot number to its FieldN property. FormatCut
 * builds a size string from a width and two side heights.
 */
using MeasurementFormatters = ValvoTec.Controls.Input.MeasurementUtils;
using FendeVio.Models;
using FendeVio.Core.Util;

namespace FendeVio.Reports.Data;

public class GlassLabelFieldHelper
{
    /// <summary>
    /// Slots are filled in order from the matching settings properties. For a small label only
    /// Field1 to Field6 are set, so Field7 to Field12 keep their empty-string defaults.
    /// </summary>
    public static GlassLabelReportDataItem CreateLegendLabel(GlassLabelReportSettings settings, bool isSmall)
    {
        var item = new GlassLabelReportDataItem();

        if (isSmall)
        {
            PopulateLegendField(item, 1, settings.SmallGlassField1);
            PopulateLegendField(item, 2, settings.SmallGlassField2);
            PopulateLegendField(item, 3, settings.SmallGlassField3);
            PopulateLegendField(item, 4, settings.SmallGlassField4);
            PopulateLegendField(item, 5, settings.SmallGlassField5);
            PopulateLegendField(item, 6, settings.SmallGlassField6);
        }
        else
        {
            PopulateLegendField(item, 1, settings.LargeGlassField1);
            PopulateLegendField(item, 2, settings.LargeGlassField2);
            PopulateLegendField(item, 3, settings.LargeGlassField3);
            PopulateLegendField(item, 4, settings.LargeGlassField4);
            PopulateLegendField(item, 5, settings.LargeGlassField5);
            PopulateLegendField(item, 6, settings.LargeGlassField6);
            PopulateLegendField(item, 7, settings.LargeGlassField7);
            PopulateLegendField(item, 8, settings.LargeGlassField8);
            PopulateLegendField(item, 9, settings.LargeGlassField9);
            PopulateLegendField(item, 10, settings.LargeGlassField10);
            PopulateLegendField(item, 11, settings.LargeGlassField11);
            PopulateLegendField(item, 12, settings.LargeGlassField12);
        }

        return item;
    }

    public static void PopulateLegendField(GlassLabelReportDataItem item, int fieldNumber, GlassLabelField fieldType)
    {
        // Produces caption text rather than data. Both None and any enum value not listed here
        // give an empty string, so that slot prints blank.
        var value = fieldType switch
        {
            GlassLabelField.None => "",
            GlassLabelField.JobName => "Job Name",
            GlassLabelField.Description => "Description",
            GlassLabelField.ElevationMark => "Elevation Mark",
            GlassLabelField.ProductLabel => "Product Label",
            GlassLabelField.GlassType => "Glass Type",
            GlassLabelField.Area => "Area",
            GlassLabelField.Perimeter => "Perimeter",
            GlassLabelField.Width => "Width",
            GlassLabelField.Height => "Height",
            GlassLabelField.CustomCut => "Is Custom Shape",
            GlassLabelField.Cut => "Size (W x H) / (W  L  R)",
            GlassLabelField.LiteThickness => "Lite Thickness",
            GlassLabelField.UnitedInches => "United Inches",
            GlassLabelField.JobElevationFull => "Job: Elevation Mark (Full)",
            GlassLabelField.JobElevationShorthand => "Job: Elevation Mark (Short)",
            _ => ""
        };

        SetFieldValue(item, fieldNumber, value);
    }

    /// <summary>
    /// Reads the source properties of the same item it writes to, so JobName, the measurements and
    /// the other inputs must already be set before this is called. Writing a slot leaves those
    /// source properties unchanged.
    /// </summary>
    public static void PopulateLabelField(
        GlassLabelReportDataItem item,
        int fieldNumber,
        GlassLabelField fieldType,
        bool isMetric,
        string displayFormat)
    {
        // Null ElevationMark, ProductLabel and Cut become empty strings. JobName,
        // ProductGlassTypeName and Description are copied as they are, so a null there reaches the
        // slot. Numeric values go through FormatMeasurement with the caller's unit system and
        // display format.
        var value = fieldType switch
        {
            GlassLabelField.None => "",
            GlassLabelField.JobName => item.JobName,
            GlassLabelField.ElevationMark => item.ElevationMark ?? string.Empty,
            GlassLabelField.ProductLabel => item.ProductLabel ?? string.Empty,
            GlassLabelField.GlassType => item.ProductGlassTypeName,
            GlassLabelField.Description => item.Description,
            GlassLabelField.Area => MeasurementFormatters.FormatMeasurement(item.Area, isMetric, displayFormat),
            GlassLabelField.Perimeter => MeasurementFormatters.FormatMeasurement(item.Perimeter, isMetric, displayFormat),
            GlassLabelField.Width => MeasurementFormatters.FormatMeasurement(item.Width, isMetric, displayFormat),
            GlassLabelField.Height => MeasurementFormatters.FormatMeasurement(item.Height, isMetric, displayFormat),
            GlassLabelField.CustomCut => item.IsSpecialShape ? "Custom Cut" : string.Empty,
            GlassLabelField.Cut => item.Cut ?? string.Empty,
            GlassLabelField.UnitedInches => item.UnitedInches.HasValue ? MeasurementFormatters.FormatMeasurement((double)item.UnitedInches, isMetric, displayFormat) : string.Empty,
            GlassLabelField.LiteThickness => MeasurementFormatters.FormatMeasurement(item.LiteThickness, isMetric, displayFormat),
            GlassLabelField.JobElevationFull => LabelFieldHelper.FormatJobElevationFull(item.JobName, item.ElevationMark),
            GlassLabelField.JobElevationShorthand => LabelFieldHelper.FormatJobElevationShorthand(item.JobName, item.ElevationMark),
            _ => ""
        };

        SetFieldValue(item, fieldNumber, value);
    }

    /// <summary>
    /// Assigns the text to the FieldN property whose number matches fieldNumber.
    /// </summary>
    private static void SetFieldValue(GlassLabelReportDataItem item, int fieldNumber, string value)
    {
        // Numbers outside 1 to 12 match no case, so nothing is written and no exception is thrown.
        switch (fieldNumber)
        {
            case 1: item.Field1 = value; break;
            case 2: item.Field2 = value; break;
            case 3: item.Field3 = value; break;
            case 4: item.Field4 = value; break;
            case 5: item.Field5 = value; break;
            case 6: item.Field6 = value; break;
            case 7: item.Field7 = value; break;
            case 8: item.Field8 = value; break;
            case 9: item.Field9 = value; break;
            case 10: item.Field10 = value; break;
            case 11: item.Field11 = value; break;
            case 12: item.Field12 = value; break;
        }
    }

    /// <summary>
    /// Returns "width x height" when the two heights round to the same value, and "width : left :
    /// right" otherwise. For example, a width of 24 with heights of 30 and 36 gives the formatted
    /// equivalent of "24 : 30 : 36", while heights of 30 and 30 give "24 x 30".
    /// </summary>
    public static string FormatCut(double leftHeight, double rightHeight, double width, bool isMetric, string displayFormat)
    {
        var widthString = MeasurementFormatters.FormatMeasurement(width, isMetric, displayFormat);

        // Round both heights to the specified precision
        var roundedLeftHeight = MathEx.RoundToPrecision(leftHeight, 4);
        var roundedRightHeight = MathEx.RoundToPrecision(rightHeight, 4);

        // Check if the rounded heights are different
        if (roundedLeftHeight != roundedRightHeight)
        {
            // The strings are built from the raw heights, not the rounded ones. The rounding is
            // used only to decide which layout to use.
            var leftHeightString = MeasurementFormatters.FormatMeasurement(leftHeight, isMetric, displayFormat);
            var rightHeightString = MeasurementFormatters.FormatMeasurement(rightHeight, isMetric, displayFormat);
            return $"{widthString} : {leftHeightString} : {rightHeightString}";
        }

        // Heights are the same, return width x height format
        var heightString = MeasurementFormatters.FormatMeasurement(leftHeight, isMetric, displayFormat);
        return widthString + " x " + heightString;
    }
}
