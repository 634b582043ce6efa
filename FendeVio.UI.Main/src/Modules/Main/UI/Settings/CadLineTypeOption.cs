/*
 * Describes each CadLineType as a selectable option with display text and a WPF dash pattern for
 * previews. From takes the text from the enum field's Description attribute, and DashArrayFor
 * turns the catalog pattern into a DoubleCollection. All builds one option per enum value once,
 * when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Settings;

public sealed class CadLineTypeOption
{
    public CadLineTypeOption(CadLineType value, string displayName, DoubleCollection dashArray)
    {
        Value = value;
        DisplayName = displayName;
        DashArray = dashArray;
    }

    public CadLineType Value { get; }
    public string DisplayName { get; }

    /// <summary>Null when the catalog entry has no dashes.</summary>
    public DoubleCollection? DashArray { get; }

    public static CadLineTypeOption From(CadLineType value)
    {
        var displayName = value.ToString();
        var fi = typeof(CadLineType).GetField(value.ToString());
        // Falls back to the enum name when the field has no Description attribute or its text is
        // blank. A value with no named field gives null field info and also keeps the name.
        if (fi?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault()
            is DescriptionAttribute descAttr
            && !string.IsNullOrWhiteSpace(descAttr.Description))
            displayName = descAttr.Description;

        return new CadLineTypeOption(value, displayName, DashArrayFor(value));
    }

    public static DoubleCollection? DashArrayFor(CadLineType value)
    {
        var dashes = FendeVio.Core.Drawing.LineTypeCatalog.PreviewDashes(
            FendeVio.Core.Drawing.LineTypeCatalog.DefinitionFor(value).Pattern);
        return dashes.Count == 0
            ? null
            : new DoubleCollection(dashes);
    }

    public static IReadOnlyList<CadLineTypeOption> All { get; } =
        Enum.GetValues<CadLineType>()
            .Select(From)
            .ToArray();
}
