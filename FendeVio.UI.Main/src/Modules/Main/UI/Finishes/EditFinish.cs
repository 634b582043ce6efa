using MongoDB.Bson;

using Prism.Mvvm;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

using ValvoTec.Controls.Input;

namespace FendeVio.Modules.Main.UI.Finishes;

/// <summary>
/// Context passed to each finish row for rendering/editing.
/// </summary>
public sealed record FinishRowContext(
    IReadOnlyList<Finish> Siblings,
    IReadOnlyList<Finish> CalvobexFinishes,
    bool ShowCalvobexLink)
{
    /// <summary>
    /// Keyed by finish id for row lookups. Finishes with a null or empty id are dropped, and for a
    /// duplicate id the first one in list order wins.
    /// </summary>
    public IReadOnlyDictionary<string, Finish> CalvobexFinishesById { get; } = CalvobexFinishes
        .Where(finish => !string.IsNullOrEmpty(finish.Id))
        .GroupBy(finish => finish.Id)
        .ToDictionary(group => group.Key, group => group.First());

    /// <summary>
    /// Shared instance with no siblings and no CALVOBEX finishes and the link hidden, for rows that have
    /// no real context yet.
    /// </summary>
    public static FinishRowContext Empty { get; } = new(
        Array.Empty<Finish>(),
        Array.Empty<Finish>(),
        ShowCalvobexLink: false);
}

public sealed record CalvobexLinkOption(string? FinishId, string Name)
{
    /// <summary>
    /// The "no link" choice. FinishId is null, so it never matches an entry in CalvobexFinishesById.
    /// </summary>
    public static CalvobexLinkOption NotLinked { get; } = new(null, "Not linked");
}

public class FinishPriceSourceOption : BindableBase
{
    private string _name;

    public FinishPriceSourceOption(string finishId, string name)
    {
        FinishId = finishId;
        _name = name;
    }

    public string FinishId { get; }

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }
}

/// <summary>
/// Combines <c>[InputValue, FallbackValue, InFractional, DimensionType]</c> into display text
/// using <see cref="MeasurementUtils.FormatMeasurement"/>.
/// When neither value holds a number, an empty string is returned.
/// </summary>
public class InheritedMeasurementTextConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // The input value wins and the fallback is used only when the input is not a double. For
        // example, [null, 2.5, ...] formats 2.5.
        var inputValue = values[0] as double? ?? values[1] as double?;
        if (inputValue == null)
            return string.Empty;

        var inFractional = values[2] is true;
        // A missing or non-string dimension type falls back to "Decimal".
        var dimensionType = values[3] as string ?? "Decimal";

        return MeasurementUtils.FormatMeasurement(inputValue.Value, inFractional, dimensionType);
    }

    /// <summary>
    /// One-way converter for display only. Binding this text back throws.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
