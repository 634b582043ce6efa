namespace FendeVio.Modules.Main.Controls;

/// <summary>
/// Item in a combo box that may be shown as a divider.
/// </summary>
public interface IComboDividerOption
{
    /// <summary>
    /// True when the item is drawn as a divider rather than as a choice.
    /// </summary>
    bool IsDivider { get; }
}
