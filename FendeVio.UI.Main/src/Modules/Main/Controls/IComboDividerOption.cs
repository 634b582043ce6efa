namespace FendeVio.Modules.Main.Controls;

/// <summary>
/// Marks a combo-box option item as a non-selectable divider row. Implemented by <see cref="Hub.LaborHubScopeOption"/> and <see cref="UI.Labor.LaborRulesetOption"/> so the
/// XAML ItemTemplateSelector can pick the divider DataTemplate based on interface check.
/// </summary>
public interface IComboDividerOption
{
    /// <summary>
    /// Templates pick the divider row by this flag alone, so a divider item must also be kept out
    /// of selection by its consumer.
    /// </summary>
    bool IsDivider { get; }
}
