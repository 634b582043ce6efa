using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.IO;
using CalvaVex.MVVM.IO;
using FendeVio.UI.Common.Utils;

namespace FendeVio.Modules.Main.Services;

public class LocalUserSettingsService : ILocalUserSettingsService
{
    private readonly IFileService _fileService;
    private readonly IErrorLogger _errorLogger;
    /// <summary>
    /// Raw JSON of the settings file; null means not read yet, and "{}" is used after a missing or
    /// unreadable file.
    /// </summary>
    private string _cache;
    /// <summary>
    /// Environment variables in the folder path are expanded once, when the service is created.
    /// </summary>
    public string _userSettingsFilePath = Environment.ExpandEnvironmentVariables(SystemUtilities.GetApplicationDataFolder() + @"\UserSettings.json");

    public string CachedSaveDirectory { get; set; }

    public LocalUserSettingsService(IFileService fileService, IErrorLogger errorLogger)
    {
        _fileService = fileService;
        _errorLogger = errorLogger;
    }
    /// <summary>
    /// Names are trimmed, so " a " and "a" read the same entry; any failure returns defaultValue
    /// instead of throwing.
    /// </summary>
    public object LoadLocalSetting(string settingName, object defaultValue, Action<string, Exception> showErrorAction = null)
    {
        if (String.IsNullOrWhiteSpace(settingName))
            throw new ArgumentException("settingName parameter cannot be null or empty.", "settingName");

        settingName = settingName.Trim();

        try
        {
            var settings = ReadCurrentSettings();

            if (settings.TryGetValue(settingName, out var value))
            {
                // Values come from a Dictionary<string, object> deserialization, so complex values
                // come back as JSON tokens, not typed objects.
                return value;
            }
            return defaultValue;
        }
        catch (UnauthorizedAccessException ex)
        {
            if (showErrorAction != null)
                showErrorAction("Failed to load user setting (access denied). Click for more info...", ex);
            else
                _errorLogger.Catch2(ex, true);
            return defaultValue;
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
            return defaultValue;
        }
    }

    /// <summary>
    /// A blank name raises inside the try, so it is logged, not thrown to the caller.
    /// </summary>
    public void SaveLocalSetting(string settingName, object value, Action<string, Exception> showErrorAction = null)
    {
        try
        {
            if (String.IsNullOrWhiteSpace(settingName))
                throw new ArgumentException("settingName parameter cannot be null or empty.", "settingName");

            settingName = settingName.Trim();
            // Read-modify-write of the whole file; every save rewrites all settings.
            var settings = ReadCurrentSettings();
            settings[settingName] = value;

            var currentSettings = SerializeSettings(settings);
            WriteSettingsToCacheAndFile(currentSettings);
        }
        catch (UnauthorizedAccessException ex)
        {
            if (showErrorAction != null)
                showErrorAction("Failed to save user setting (access denied). Click for more info...", ex);
            else
                _errorLogger.Catch2(ex, true);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
        }
    }



    /// <summary>
    /// Uses <see cref="LocalSettingConstants.ReportBaseFilePath"/> as the default save location unless <see cref="CachedSaveDirectory"/> has been set.<br/>
    /// Shows the standard save dialog and returns the path where the file is saved.<br/>
    /// Returns null if the dialog is cancelled.<br/>
    /// Sets <see cref="CachedSaveDirectory"/> to the directory chosen by the user (if different from the setting value) for related operations.<br/>
    /// Note: setting <see cref="CachedSaveDirectory"/> to null will result in the fallback directory (the reports folder) being used.
    /// </summary>
    public string SaveDialogUsingCachedSaveDirectory(string jobName, string reportName, string fileFilter = "", string defaultExtension = ".csv")
    {
        var dirSetting = (string)LoadLocalSetting(LocalSettingConstants.ReportBaseFilePath,
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"FendeVio\16\{JobName}"));
        // dateStr feeds both the file name and the {CurrentDate} token; for example 2024-03-05
        // gives "20240305".
        var now = DateTime.Now;
        var dateStr = now.ToString("yyyyMMdd");
        // A directory remembered from an earlier dialog overrides the saved setting for this
        // session.
        if (CachedSaveDirectory != null)
            dirSetting = CachedSaveDirectory;

        // Built from the raw job name and extension, e.g. job "A", report "Bid", ".csv" gives
        // "A-Bid-20240305.csv".
        var fileName = _fileService.MakeFileSafeName($"{jobName}-{reportName}-{dateStr}.{defaultExtension?.TrimStart('.')}");

        // Tokens are replaced after the override, so a remembered directory that has no tokens is
        // used as is.
        dirSetting = dirSetting.Replace("{JobName}", _fileService.MakeFileSafeName(jobName));
        dirSetting = dirSetting.Replace("{CurrentDate}", dateStr);
        // The folder is created before the dialog opens, so the initial directory exists.
        _fileService.EnsureDirectoryExists(dirSetting);
        var file = _fileService.SaveFileDialogFull(fileFilter, _fileService.MakeFileSafeName(fileName), dirSetting);
        if (file is null) return null;

        var directory = Path.GetDirectoryName(file.FileName);
        // Only a directory that differs from the resolved default is remembered; choosing the
        // default keeps the current cache.
        if (directory != dirSetting)
            CachedSaveDirectory = directory;

        return file.FileName;
    }

    private Dictionary<string, object> DeserializeSettingsOrReturnEmpty(string jsonText)
    {
        Dictionary<string, object> settings = null;
        try
        {
            settings = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonText,
                new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
        }
        catch (Exception ex)
        {
            _errorLogger?.LogEventForAnalysis($"Unable to deserialize userSettings in {nameof(LoadLocalSetting)}. {ex}");
        }
        // A null result, such as from empty or "null" text, counts the same as a parse error.
        if (settings == null)
        {
            settings = new();
            // Resetting the cache means later reads start from an empty set instead of reparsing
            // bad text.
            _cache = "{}";
        }

        return settings;
    }

    /// <summary>
    /// Read currentSettings from file or from cache. Returns a dictionary, never null.
    /// </summary>
    private Dictionary<string, object> ReadCurrentSettings()
    {
        var currentSettingsText = GetUserSettingsFileContent();
        if (currentSettingsText is not null)
        {
            var settings = DeserializeSettingsOrReturnEmpty(currentSettingsText);
            return settings;
        }
        _cache = "{}";
        return new();
    }

    /// <summary>
    /// Retrieves the content of the user settings file, either from the cache or by reading
    /// from the file system if the cache is empty and the file exists.
    /// </summary>
    private string? GetUserSettingsFileContent()
    {
        // The file is read at most once while the cache is non-null, so changes to the file from
        // outside are not seen.
        if (_cache == null && _fileService.Exists(_userSettingsFilePath))
            _cache = _fileService.ReadAllText(_userSettingsFilePath);

        return _cache;
    }

    /// <summary>
    /// Write settingsJson to cache and file system.
    /// </summary>
    private void WriteSettingsToCacheAndFile(string settingsJson)
    {
        // The cache is updated before the write, so if the write fails the in-memory settings are
        // ahead of the file.
        _cache = settingsJson;
        _fileService.EnsureDirectoryExists(Path.GetDirectoryName(_userSettingsFilePath));
        _fileService.WriteAllText(_userSettingsFilePath, settingsJson);
    }

    /// <summary>
    /// Converts settings to a json string for storage.
    /// </summary>
    private static string SerializeSettings(Dictionary<string, object> newFile)
    {
        var jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto
        };

        return JsonConvert.SerializeObject(newFile, jsonSerializerSettings);
    }
}
