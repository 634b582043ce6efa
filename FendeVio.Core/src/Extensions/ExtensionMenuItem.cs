namespace FendeVio.Core.Extensions;

/// <summary>
/// Represents a menu item added by an extension.
/// </summary>
public class ExtensionMenuItem
{
    /// <summary>
    /// Gets or sets the menu item ID (should be unique within the extension).
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    /// Gets or sets the menu item text.
    /// </summary>
    public string? Text { get; set; }

    /// <summary>
    /// Gets or sets the tooltip text.
    /// </summary>
    public string? Tooltip { get; set; }

    /// <summary>
    /// Gets or sets the icon file path (relative to extension folder).
    /// </summary>
    public string? IconPath { get; set; }

    /// <summary>
    /// Gets or sets the view name to open when clicked (must be a valid view name in the host application).
    /// </summary>
    public string? ViewName { get; set; }

    /// <summary>
    /// Gets or sets the name of a host command to run when clicked.
    /// </summary>
    public string? HostCommand { get; set; }

    /// <summary>
    /// Gets or sets whether this menu item requires admin privileges to click.
    /// </summary>
    public bool RequiresAdmin { get; set; }

    /// <summary>
    /// Gets or sets whether the extension view should be opened full-screen.
    /// </summary>
    public bool FullScreen { get; set; }

    /// <summary>
    /// Gets or sets whether the menu item is enabled.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the menu item is visible.
    /// </summary>
    public bool Visible { get; set; } = true;
}
