using System;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Device-local settings that never cross the network. Setting names live in
    /// LocalSettingConstants. LoadLocalSetting returns object?, so callers must convert the result,
    /// and defaultValue is returned when the setting is absent. CachedSaveDirectory also stays on
    /// this device and roots SaveDialogUsingCachedSaveDirectory.
    /// </summary>
    public interface ILocalUserSettingsService
    {
        /// <summary>
        /// Device-local cache of the export folder used by the most recent save dialog, so
        /// export save dialogs can skip expensive network-folder probing.
        /// </summary>
        string? CachedSaveDirectory { get; set; }

        /// <summary>
        /// Loads a device-local setting by its setting name (the key within the local-settings file).
        /// </summary>
        /// <param name="settingName">Setting name, e.g. "lastOpenedJob"</param>
        /// <param name="defaultValue">Value returned when the setting does not exist yet</param>
        /// <param name="showErrorAction">Optional error reporter: (title, exception)</param>
        object? LoadLocalSetting(string settingName, object defaultValue, Action<string, Exception>? showErrorAction = null);

        /// <summary>
        /// Saves a device-local setting. Unlike roaming settings, this never crosses the network.
        /// </summary>
        void SaveLocalSetting(string settingName, object value, Action<string, Exception>? showErrorAction = null);

        /// <summary>
        /// Shows a save dialog rooted in <see cref="CachedSaveDirectory"/>, suggesting a file name
        /// built from the passed <paramref name="jobName"/> and <paramref name="reportName"/>.
        /// </summary>
        /// <param name="jobName">Job name (without extension)</param>
        /// <param name="reportName">Report name (without extension, e.g. "Cut List", "Shop Drawings", "Bill of Materials")</param>
        /// <param name="fileFilter">Optional file filter string (e.g. "All Files (*.*)|*.*")</param>
        /// <param name="defaultExtension">Default file extension</param>
        string SaveDialogUsingCachedSaveDirectory(string jobName, string reportName, string fileFilter = "", string defaultExtension = ".csv");
    }
}
