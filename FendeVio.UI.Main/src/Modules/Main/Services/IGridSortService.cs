namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Store for grid sort descriptors and related grid settings. Setting names namespace via a dotted
/// prefix (e.g. <c>FramingSystems.SortDescriptors</c>, <c>Assemblies.SortDescriptors</c>,
/// <c>Glass.DisplayMode</c>).
/// </summary>
public interface IGridSortService
{
    /// <summary>
    /// Returns defaultValue when nothing is stored under settingName; setting names use the dotted
    /// prefix scheme above.
    /// </summary>
    object? LoadSortSetting(string settingName, object? defaultValue);
    /// <summary>
    /// Stores under the same name that LoadSortSetting reads, so keys must match exactly across the
    /// two calls.
    /// </summary>
    void SaveSortSetting(string settingName, object? value);
}
