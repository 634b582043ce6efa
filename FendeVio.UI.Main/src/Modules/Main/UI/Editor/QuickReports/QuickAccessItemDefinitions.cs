/*
 * Holds the fixed catalogue of items offered in the Reports Explorer: eight export entries and
 * thirteen view entries, each a plain definition object with an Id, a display name, a description
 * and, for views only, an optional shortcut label. Both lists are built once, when the static
 * class is first used. Several Ids (FinalParts, FinalGlass, CutList, StockList, Markup) appear in
 * both lists, so the same Id can name an export and a view at once, and the display names can
 * differ between the two (FinalGlass is "Final Glass" as an export but "Glass Cuts" as a view).
 * Within each list every Id is distinct.
 */
namespace FendeVio.Modules.Main.UI.Editor.QuickReports;

/// <summary>
/// Definitions of the export and view items shown in the Reports Explorer,
/// with their names, descriptions and keyboard shortcuts.
/// </summary>
public static class QuickAccessItemDefinitions
{
    /// <summary>Export items — open an export dialog or generate a file.</summary>
    public static readonly List<QuickAccessExportDefinition> Exports = new()
    {
        new() { Id = "FinalSummary", Name = "Final Summary", Description = "Export final summary to CSV" },
        new() { Id = "Markup", Name = "Markup Summary", Description = "Export contractor markup summary to CSV" },
        new() { Id = "FinalParts", Name = "Final Parts", Description = "Export final parts list to CSV" },
        new() { Id = "FinalGlass", Name = "Final Glass", Description = "Export final glass list to CSV" },
        new() { Id = "CutList", Name = "Cut List", Description = "Export optimized cut list to CSV" },
        new() { Id = "StockList", Name = "Stock List", Description = "Export optimized stock list to CSV" },
        new() { Id = "TigerStop", Name = "TigerStop", Description = "Export cut list for TigerStop machine" },
        new() { Id = "ThirdPartyApp", Name = "Export Reports Data (JSON)", Description = "Export reports to third party application" },
    };

    /// <summary>View items — search matches and opens a view.</summary>
    public static readonly List<QuickAccessViewDefinition> Views = new()
    {
        // Parts, glass and cut lists
        new() { Id = "FinalParts", Name = "Final Parts", Description = "View and edit final parts list", Shortcut = "Ctrl+Shift+P" },
        new() { Id = "FinalGlass", Name = "Glass Cuts", Description = "View and edit the glass cut list", Shortcut = "Ctrl+Shift+G" },
        new() { Id = "CutList", Name = "Cut List (Optimized)", Description = "View optimized cut list", Shortcut = "Ctrl+Shift+C" },
        new() { Id = "StockList", Name = "Stock List (Optimized)", Description = "View optimized stock list" },

        // Pricing / Markup
        new() { Id = "Markup", Name = "Markup", Description = "View and edit markup", Shortcut = "Ctrl+Shift+M" },

        // Element editors
        new() { Id = "OperableWindows", Name = "Operable Windows", Description = "View and edit operable windows", Shortcut = "Ctrl+Shift+W" },
        new() { Id = "Doors", Name = "Doors...", Description = "View and edit doors/entrances" },

        // Reports
        new() { Id = "ElevationsOverview", Name = "Elevations Overview", Description = "View elevations overview" },
        new() { Id = "ElevationsLabor", Name = "Elevations Labor", Description = "View elevations labor report" },
        new() { Id = "JobLaborOverview", Name = "Job Labor Rules", Description = "View and manage labor rules across all elevations", Shortcut = "Ctrl+L" },
        new() { Id = "ShopDrawings", Name = "Shop Drawings", Description = "View and generate shop drawings", Shortcut = "Ctrl+D" },

        // Document elements
        new() { Id = "CoverPage", Name = "Cover Page", Description = "View and edit cover page" },

        // General
        new() { Id = "IrregularGlass", Name = "Irregular Glass", Description = "View irregular glass drawings", Shortcut = "Ctrl+Shift+D" },
    };

}

/// <summary>Definition for an export item in the Reports Explorer.</summary>
public class QuickAccessExportDefinition
{
    /// <summary>
    /// Defaults to an empty string, so an entry built with an initializer that leaves Id out has an
    /// empty Id rather than null.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Display text, which need not match the Id; for example, Id "ThirdPartyApp" is shown as
    /// "Export Reports Data (JSON)".
    /// </summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Free text with no length or format rule; every shown entry sets it.
    /// </summary>
    public string Description { get; set; } = string.Empty;
}

/// <summary>Definition for a view item in the Reports Explorer.</summary>
public class QuickAccessViewDefinition
{
    /// <summary>
    /// Distinct within Views, but it may match an export Id, so any lookup by Id has to know which
    /// list it searches.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// The text shown for the view; defaults to empty rather than null.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Like the export description, an unconstrained string that defaults to empty.
    /// </summary>
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// A display string such as "Ctrl+Shift+P", not a parsed key gesture; it stays null for views
    /// that set none, for example StockList, Doors and CoverPage, so readers must handle null.
    /// </summary>
    public string? Shortcut { get; set; }
}
