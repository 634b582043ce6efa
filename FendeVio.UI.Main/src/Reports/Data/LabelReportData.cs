/*
 * Fills the eleven dynamic field slots of LabelReportDataItem. For a real label,
 * PopulateLabelField maps a chosen LabelField to a value taken from the item's own data. For a
 * legend card, CreateLegendLabel builds a placeholder item and PopulateLegendField writes each
 * field's caption instead. Both paths write through SetFieldValue, which routes by slot number.
 * Small labels use slots 1–5 and large labels 1–11; any slot not written keeps its empty default.
 * The combined job and elevation fields are formatted by the FormatJobElevation methods, and the
 * shorthand form draws on ExtractJobNameShorthand.
 */
using FendeVio.Models;
using MeasurementFormatters = ValvoTec.Controls.Input.MeasurementUtils;

namespace FendeVio.Reports.Data;

public static class LabelFieldHelper
{
    /// <summary>
    /// Creates a LabelReportDataItem configured as a "Legend" card for the given label format.
    /// </summary>
    public static LabelReportDataItem CreateLegendLabel(LabelReportSettings settings, bool isSmall, string? jobName = null)
    {
        // The placeholder values fill the item's required data. The visible slots get captions,
        // not these values, once the PopulateLegendField calls below run. A null jobName becomes
        // "Legend".
        var legend = new LabelReportDataItem(
            partNumber: "",
            displayPartNumber: "LEGEND",
            fullPartNumber: "LABEL FORMAT",
            partDescription: "Field Names Below",
            cutLength: 0.0,
            cutLabel: "LENGTH",
            parentComponent: "Legend",
            elevationMark: null,
            elevationName: null,
            finishName: "Legend",
            stockNumber: 0,
            stocksRequired: 0,
            jobName: jobName ?? "Legend",
            labelNumber: "LEGEND",
            cutNumber: 0
        );

        // A small legend writes only the five Small settings, so Field6–Field11 remain empty
        // strings.
        if (isSmall)
        {
            PopulateLegendField(legend, 1, settings.SmallField1);
            PopulateLegendField(legend, 2, settings.SmallField2);
            PopulateLegendField(legend, 3, settings.SmallField3);
            PopulateLegendField(legend, 4, settings.SmallField4);
            PopulateLegendField(legend, 5, settings.SmallField5);
        }
        else
        {
            PopulateLegendField(legend, 1, settings.LargeField1);
            PopulateLegendField(legend, 2, settings.LargeField2);
            PopulateLegendField(legend, 3, settings.LargeField3);
            PopulateLegendField(legend, 4, settings.LargeField4);
            PopulateLegendField(legend, 5, settings.LargeField5);
            PopulateLegendField(legend, 6, settings.LargeField6);
            PopulateLegendField(legend, 7, settings.LargeField7);
            PopulateLegendField(legend, 8, settings.LargeField8);
            PopulateLegendField(legend, 9, settings.LargeField9);
            PopulateLegendField(legend, 10, settings.LargeField10);
            PopulateLegendField(legend, 11, settings.LargeField11);
        }

        return legend;
    }

    /// <summary>
    /// Populates a legend field with the field type name.
    /// </summary>
    public static void PopulateLegendField(LabelReportDataItem item, int fieldNumber, LabelField fieldType)
    {
        // The captions mirror the cases in PopulateLabelField. LabelField.None and any value not
        // listed both produce an empty slot.
        var value = fieldType switch
        {
            LabelField.None => "",
            LabelField.Assembly => "Assembly",
            LabelField.PartNumber => "Part #",
            LabelField.Description => "Description",
            LabelField.StockNumber => "Stock #",
            LabelField.Job => "Job",
            LabelField.CutLabel => "Label",
            LabelField.ElevationMark => "Elev Mark",
            LabelField.ElevationDescription => "Elev Name",
            LabelField.Finish => "Stock Finish",
            LabelField.AddedDrop => "Added Drop (if exists)",
            LabelField.MiterAngles => "Miter Angles (if exists)",
            LabelField.Length => "Length",
            LabelField.JobElevationFull => "Job: Elev. Mark (Full)",
            LabelField.JobElevationShorthand => "Job: Elev. Mark (Short)",
            LabelField.AltPartNumber => "Alt Part # (w/Finish Code)",
            LabelField.DisplayPartNumber => "Part # (w/Dashes & Spaces)",
            _ => ""
        };

        SetFieldValue(item, fieldNumber, value);
    }

    /// <summary>
    /// Populates a label field with actual data.
    /// </summary>
    public static void PopulateLabelField(
        LabelReportDataItem item,
        int fieldNumber,
        LabelField fieldType,
        bool isMetric,
        string displayFormat)
    {
        // Reads only the item's data properties, never its Field slots, so slots can be filled in
        // any order. Nullable properties fall back to an empty string. ElevationDescription falls
        // back first to ElevationMark, then to empty. Length is formatted with the given isMetric
        // flag and displayFormat rather than CutLengthFormatted.
        var value = fieldType switch
        {
            LabelField.None => string.Empty,
            LabelField.Assembly => item.ParentComponent ?? string.Empty,
            LabelField.PartNumber => item.PartNumber,
            LabelField.Description => item.PartDescription,
            LabelField.StockNumber => item.StockNumberDisplay,
            LabelField.Job => item.JobName,
            LabelField.CutLabel => item.LabelNumber,
            LabelField.ElevationMark => item.ElevationMark ?? string.Empty,
            LabelField.ElevationDescription => item.ElevationName ?? item.ElevationMark ?? string.Empty,
            LabelField.Finish => item.FinishName,
            LabelField.AddedDrop => item.AddedDrop ?? string.Empty,
            LabelField.MiterAngles => item.MiterAngles ?? string.Empty,
            LabelField.Length => MeasurementFormatters.FormatMeasurement(item.CutLength, isMetric, displayFormat),
            LabelField.JobElevationFull => FormatJobElevationFull(item.JobName, item.ElevationMark),
            LabelField.JobElevationShorthand => FormatJobElevationShorthand(item.JobName, item.ElevationMark),
            LabelField.AltPartNumber => item.FullPartNumber,
            LabelField.DisplayPartNumber => item.DisplayPartNumber,
            _ => string.Empty
        };

        SetFieldValue(item, fieldNumber, value);
    }

    /// <summary>
    /// Sets a field value by field number (1-11).
    /// </summary>
    private static void SetFieldValue(LabelReportDataItem item, int fieldNumber, string value)
    {
        // A fieldNumber outside 1–11 matches no case, so the value is dropped and no slot changes.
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
        }
    }

    /// <summary>
    /// Formats "Full" style: "WoodworkingCo: Main Entrance"
    /// </summary>
    public static string FormatJobElevationFull(string? jobName, string? elevationMark)
    {
        // Whitespace-only counts as blank. If only one value is present, it is returned alone;
        // otherwise "Tower A" and "E1" give "Tower A: E1".
        if (string.IsNullOrWhiteSpace(jobName) && string.IsNullOrWhiteSpace(elevationMark))
            return string.Empty;

        if (string.IsNullOrWhiteSpace(elevationMark))
            return jobName ?? string.Empty;

        if (string.IsNullOrWhiteSpace(jobName))
            return elevationMark;

        return $"{jobName}: {elevationMark}";
    }

    /// <summary>
    /// Formats "Shorthand" style: "WC: Main Entrance" (extracts capitals + numbers from job name)
    /// </summary>
    public static string FormatJobElevationShorthand(string? jobName, string? elevationMark)
    {
        // A non-blank job name can still yield an empty shorthand when it has no capitals or
        // digits. In that case the result is just the elevation mark.
        if (string.IsNullOrWhiteSpace(jobName) && string.IsNullOrWhiteSpace(elevationMark))
            return string.Empty;

        var jobShorthand = ExtractJobNameShorthand(jobName);

        // With a blank mark, the shorthand is returned even if it is empty. For example, "main
        // street" with no mark gives "".
        if (string.IsNullOrWhiteSpace(elevationMark))
            return jobShorthand;

        if (string.IsNullOrWhiteSpace(jobShorthand))
            return elevationMark ?? string.Empty;

        return $"{jobShorthand}: {elevationMark}";
    }

    /// <summary>
    /// Extracts shorthand from job name (capitals + numbers).
    /// "WoodworkingCo Downtown Office" → "WCDO"
    /// </summary>
    public static string ExtractJobNameShorthand(string? jobName)
    {
        if (string.IsNullOrWhiteSpace(jobName))
            return string.Empty;

        var result = new System.Text.StringBuilder();
        // Hyphens, underscores, tabs and spaces all separate words, and runs of separators produce
        // no empty words.
        var words = jobName.Split([' ', '\t', '-', '_'], StringSplitOptions.RemoveEmptyEntries);

        foreach (var word in words)
        {
            if (string.IsNullOrEmpty(word)) continue;

            // Takes the first capital found anywhere in the word, not just at its start, and only
            // one per word. A word with no capital yields the default char and adds nothing.
            var firstUpper = word.FirstOrDefault(char.IsUpper);
            if (firstUpper != default)
                result.Append(firstUpper);
        }

        // Digits are collected from the whole string and appended after all the letters. For
        // example, "eastSide Tower-2B" gives S, T, B and then 2, so the result is "STB2".
        foreach (var c in jobName)
        {
            if (char.IsDigit(c))
                result.Append(c);
        }

        return result.ToString();
    }
}

/// <summary>
/// Label data is fixed by the constructor through private setters. Only Field1–Field11 are
/// public-settable, and LabelFieldHelper writes them.
/// </summary>
public class LabelReportDataItem
{
    public LabelReportDataItem(string partNumber, string displayPartNumber, string fullPartNumber, string partDescription, double cutLength, string cutLabel, string parentComponent, string? elevationMark, string? elevationName, string finishName, int stockNumber, int stocksRequired, string jobName, string labelNumber, int cutNumber, string? addedDrop = null, string? miterAngles = null)
    {
        PartNumber = partNumber;
        DisplayPartNumber = displayPartNumber;
        FullPartNumber = fullPartNumber;
        PartDescription = partDescription;
        CutLength = cutLength;
        CutLabel = cutLabel;
        ParentComponent = parentComponent;
        ElevationMark = elevationMark;
        ElevationName = elevationName;
        FinishName = finishName;
        StockNumber = stockNumber;
        StocksRequired = stocksRequired;
        JobName = jobName;
        LabelNumber = labelNumber;
        CutNumber = cutNumber;
        AddedDrop = addedDrop;
        MiterAngles = miterAngles;
    }

    public string PartNumber { get; private set; }

    /// <summary>
    /// Part number formatted with dashes and spaces for barcode display (e.g., "2020-25-0F ")
    /// </summary>
    public string DisplayPartNumber { get; private set; }

    /// <summary>
    /// Full part number with finish code for dynamic label fields (e.g., "2020250F")
    /// </summary>
    public string FullPartNumber { get; private set; }

    public string PartDescription { get; private set; }

    public double CutLength { get; private set; }
    /// <summary>
    /// Always three decimals followed by an inch mark, whatever the unit setting; 36.5 shows as
    /// 36.500".
    /// </summary>
    public string CutLengthFormatted => $"{CutLength:F3}\"";

    public string CutLabel { get; private set; }
    public int CutNumber { get; private set; }
    public string? ParentComponent { get; private set; }
    public string? ElevationMark { get; private set; }
    public string? ElevationName { get; private set; }
    public string FinishName { get; private set; }

    public int StockNumber { get; private set; }
    public int StocksRequired { get; private set; }
    /// <summary>
    /// Example: StockNumber 2 and StocksRequired 5 give "2 of 5".
    /// </summary>
    public string StockNumberDisplay => $"{StockNumber} of {StocksRequired}";

    public string JobName { get; private set; }
    public string LabelNumber { get; private set; }
    public string? AddedDrop { get; private set; }
    public string? MiterAngles { get; private set; }

    // Dynamic label fields (1-11) - mutable for legend and field population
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
}
