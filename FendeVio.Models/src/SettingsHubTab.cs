namespace FendeVio.Models;

/// <summary>
/// Identifies which settings tab should be selected when opening the settings hub.
/// </summary>
public enum SettingsHubTab
{
    /// <summary>
    /// Explicit numbers keep each tab stable if the order of declarations changes.
    /// </summary>
    General = 0,
    Team = 1,
    TeamLinks = 2
}
