/*
 * Builds dropdown data for the glass editor and finds the glass command that governs a cut. Glass
 * types are keyed by their value as text, with null becoming empty, and map to display text;
 * duplicate keys make ToDictionary throw.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.CommonModels;
using FendeVio.Models;
using FendeVio.Models.Commands;
using GlassCommand = FendeVio.Models.Commands.GlassCommand;

namespace FendeVio.Modules.Main.UI.Glass;

public static class GlassCommandHelpers
{
    public static List<DropdownItem<GlassProduct>> BuildGlassProductOptions(IEnumerable<GlassProduct> products)
    {
        return products.Select(p => new DropdownItem<GlassProduct>(p, p.Description)).ToList();
    }

    public static Dictionary<string, string> BuildGlassTypeLookup(IEnumerable<DropdownItem> glassTypes)
    {
        return glassTypes.ToDictionary(x => x.Value?.ToString() ?? string.Empty, x => x.DisplayText);
    }

    public static GlassCommand? FindGlassCommandForCut(Elevation elevation, GlassCutsDataRow row)
    {
        var commands = elevation.Commands.OfType<GlassCommand>().ToList();
        // Most specific match wins: a command for the cut's exact row, panel and door leaf lite
        // that is neither row-wide nor elevation-wide, then a row-wide command for that row, then
        // any elevation-wide one; null if none matches.
        return commands.FirstOrDefault(gc =>
                   gc.RowIndex == row.Model.RowIndex && gc.ColumnIndex == row.Model.PanelIndex &&
                   gc.DoorLeafLiteIndex == row.Model.DoorLeafLiteIndex && !gc.IsAddToRow && !gc.IsAddToElevation) ??
               commands.FirstOrDefault(gc => gc.RowIndex == row.Model.RowIndex && gc.IsAddToRow) ??
               commands.FirstOrDefault(gc => gc.IsAddToElevation);
    }
}
