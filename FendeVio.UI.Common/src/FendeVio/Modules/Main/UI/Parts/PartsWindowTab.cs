namespace FendeVio.Modules.Main.UI.Parts;

/// <summary>
/// Indexes the sub-pages of the consolidated Parts window, shared by the toolbar
/// Job Parts/Catalog Parts buttons and the title-bar menu.
/// </summary>
public enum PartsWindowTab
{
    /// <summary>
    /// The values are indexes of the window's sub-pages and must match their order.
    /// </summary>
    Job = 0,
    Catalog = 1,
    ProfileImport = 2,
}
