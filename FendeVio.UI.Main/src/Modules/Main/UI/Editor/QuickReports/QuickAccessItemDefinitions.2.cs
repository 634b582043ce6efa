/*
 * Holds two fixed catalogues of quick-access entries: exports that write files and views that open
 * screens in the editor tab area. Both are static readonly lists filled once by collection
 * initializers, so every caller shares the same list and definition instances, and readonly fixes
 * only the field reference, not the list contents. Five Ids (FinalParts, FinalGlass, CutList,
 * StockList, Markup) occur in both lists, so an Id alone does not tell an export from a view; the
 * list it comes from does. Only view entries can carry a shortcut text.
 */
using System.Collections.Generic;

namespace FendeVio.Modules.Main.UI.Editor.QuickReports
{
    /// <summary>
    /// Static export and view items shipped with the application.
    /// </summary>
    public static class QuickAccessItemDefinitions
    {
        // Exports that produce files rather than opening a screen.
        public static readonly List<QuickAccessExportDefinition> Exports = new()
        {
            new QuickAccessExportDefinition { Id = "FinalSummary", Name = "Final Summary",       Description = "Export final summary to CSV" },
            new QuickAccessExportDefinition { Id = "Markup",       Name = "Markup Summary",      Description = "Export contractor markup summary to CSV" },
            new QuickAccessExportDefinition { Id = "FinalParts",   Name = "Final Parts",         Description = "Export final parts list to CSV" },
            new QuickAccessExportDefinition { Id = "FinalGlass",   Name = "Final Glass",         Description = "Export final glass list to CSV" },
            new QuickAccessExportDefinition { Id = "CutList",      Name = "Cut List",            Description = "Export optimized cut list to CSV" },
            new QuickAccessExportDefinition { Id = "StockList",    Name = "Stock List",          Description = "Export optimized stock list to CSV" },
            new QuickAccessExportDefinition { Id = "TigerStop",    Name = "TigerStop",           Description = "Export cut list for TigerStop machine" },
            new QuickAccessExportDefinition { Id = "ThirdPartyApp", Name = "Export Reports Data (JSON)", Description = "Export reports to third party application" },
        };

        // Screens that can be opened in the editor tab area.
        public static readonly List<QuickAccessViewDefinition> Views = new()
        {
            // Surfaced at the top of the Views list
            new QuickAccessViewDefinition { Id = "FinalParts",          Name = "Final Parts",                  Description = "View and edit final parts list",               Shortcut = "Ctrl+Shift+P" },
            new QuickAccessViewDefinition { Id = "FinalGlass",          Name = "Glass Cuts",         Description = "View and edit the glass cut list",            Shortcut = "Ctrl+Shift+G" },
            new QuickAccessViewDefinition { Id = "CutList",             Name = "Cut List (Optimized)",         Description = "View optimized cut list",                     Shortcut = "Ctrl+Shift+C" },
            new QuickAccessViewDefinition { Id = "StockList",           Name = "Stock List (Optimized)",       Description = "View optimized stock list" },
            new QuickAccessViewDefinition { Id = "Markup",              Name = "Markup",             Description = "View and edit markup",                       Shortcut = "Ctrl+Shift+M" },
            new QuickAccessViewDefinition { Id = "OperableWindows",     Name = "Operable Windows",             Description = "View and edit operable windows",             Shortcut = "Ctrl+Shift+W" },

            new QuickAccessViewDefinition { Id = "Doors",               Name = "Doors...",                     Description = "View and edit doors/entrances" },
            new QuickAccessViewDefinition { Id = "ElevationsOverview",  Name = "Elevations Overview",          Description = "View elevations overview" },
            new QuickAccessViewDefinition { Id = "ElevationsLabor",     Name = "Elevations Labor",             Description = "View elevations labor report" },
            new QuickAccessViewDefinition { Id = "JobLaborOverview",    Name = "Job Labor Rules",              Description = "View and manage labor rules across all elevations", Shortcut = "Ctrl+L" },
            new QuickAccessViewDefinition { Id = "ShopDrawings",        Name = "Shop Drawings",                Description = "View and generate shop drawings",           Shortcut = "Ctrl+D" },
            new QuickAccessViewDefinition { Id = "CoverPage",           Name = "Cover Page",                   Description = "View and edit cover page" },
            new QuickAccessViewDefinition { Id = "IrregularGlass",      Name = "Irregular Glass",              Description = "View irregular glass drawings",             Shortcut = "Ctrl+Shift+D" },
        };
    }

    /// <summary>
    /// Plain data holder for one export entry. Every string property starts as an empty string, so
    /// an instance built without an initializer has non-null, empty values.
    /// </summary>
    public class QuickAccessExportDefinition
    {
        /// <summary>
        /// Key of the entry. The same values are reused by view entries, so it is unique only
        /// within the Exports list.
        /// </summary>
        public string Id          { get; set; } = string.Empty;
        /// <summary>
        /// Display label, which may differ from the Id, for example Id "ThirdPartyApp" with a JSON
        /// export label.
        /// </summary>
        public string Name        { get; set; } = string.Empty;
        /// <summary>
        /// Free text describing what the export produces.
        /// </summary>
        public string Description { get; set; } = string.Empty;
    }

    /// <summary>
    /// Data holder for one view entry. It mirrors the export definition but adds an optional
    /// shortcut.
    /// </summary>
    public class QuickAccessViewDefinition
    {
        /// <summary>
        /// Key of the view. It is unique only within the Views list, since export entries reuse
        /// values such as "CutList".
        /// </summary>
        public string Id          { get; set; } = string.Empty;
        /// <summary>
        /// Display label, which need not match the export label for the same Id, as with
        /// "FinalGlass": "Glass Cuts" here and "Final Glass" among the exports.
        /// </summary>
        public string Name        { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the other properties it is nullable with no default, so entries such as StockList
        /// or Doors that set nothing keep null. It holds key text such as "Ctrl+Shift+P", and this
        /// class neither parses nor registers it.
        /// </summary>
        public string? Shortcut   { get; set; }
        /// <summary>
        /// Free text describing the screen.
        /// </summary>
        public string Description { get; set; } = string.Empty;
    }
}
