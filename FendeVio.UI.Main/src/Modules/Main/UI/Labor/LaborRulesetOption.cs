/*
 * Combo box item that is either a labeled entry, a divider, or a catalog-flagged choice carrying
 * an optional LaborRuleset.
 */
using FendeVio.Modules.Main.Controls;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Labor;

public class LaborRulesetOption : IComboDividerOption
{
    public string DisplayName { get; set; } = string.Empty;
    public bool IsDivider { get; set; }
    public bool IsCatalogOption { get; set; }
    public LaborRuleset? Configuration { get; set; }

    public override string ToString() => DisplayName;
}
