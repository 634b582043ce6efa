namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Loads and saves persisted grid sort settings.
/// </summary>
public interface IGridSortService
{
    /// <summary>
    /// Returns defaultValue when no setting is saved under settingName.
    /// </summary>
    object LoadSortSetting(string settingName, object defaultValue);

    void SaveSortSetting(string settingName, object value);
}
