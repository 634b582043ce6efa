/*
 * Stores per-user settings as one JSON object in UserSettings.json under the application data
 * folder, and builds save-dialog paths from them. The file text is read once into _cache, and
 * every later load or save parses that cached text, not the file. A save rewrites the whole file.
 * When the file is missing or unparsable, the cache becomes "{}", so later reads start from an
 * empty set and the next save overwrites the file. Failures are logged or passed to a caller's
 * error callback, and loads fall back to the supplied default.
 */
using CalvaVex.MVVM.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using System;
using System.Collections.Generic;
using System.IO;

using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.Utils;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Persists user settings for a WPF desktop app instance.
    /// </summary>
    public class LocalUserSettingsService : ILocalUserSettingsService
    {
        //Inject this service to provide file services that can be tested independently.
        readonly IFileService _fileService;

        private readonly IErrorLogger _errorLogger;

        //This content get loaded when first called, then resaved after each call to WriteSettingsToCacheAndFile.
        private string _cache;

        /// <summary>
        /// The path is a public field, so it can be pointed at another file before the first read
        /// or write.
        /// </summary>
        public string _userSettingsFilePath = Environment.ExpandEnvironmentVariables(
            SystemUtilities.GetApplicationDataFolder() +
            @"\UserSettings.json");


        public LocalUserSettingsService(IFileService fileService, IErrorLogger errorLogger)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;
        }


        #region SaveCSVDialog function

        /// <summary>
        /// This directory lives only in memory for this instance and overrides the saved
        /// ReportBaseFilePath setting.
        /// </summary>
        public string CachedSaveDirectory { get; set; } = null;
        public object LoadLocalSetting(string settingName, object defaultValue, Action<string, Exception> showErrorAction = null)
        {
            if (string.IsNullOrWhiteSpace(settingName))
            {
                // This throw happens before the try block, so an empty name reaches the caller;
                // SaveLocalSetting catches and logs the same error.
                throw new ArgumentException($"{nameof(settingName)} parameter cannot be null or empty.", nameof(settingName));
            }

            settingName = settingName.Trim();

            try
            {
                // Values come back as Json.NET deserialized them, such as long, double, bool,
                // string or a JToken, not as their original types.
                var userSettings = ReadCurrentSettings();

                // The file is written with camel-cased keys, so a name such as "GlassSizesVisible" is
                // stored as "glassSizesVisible".
                if (userSettings.TryGetValue(settingName, out var savedValue)
                    || userSettings.TryGetValue(new CamelCaseNamingStrategy().GetPropertyName(settingName, false), out savedValue))
                {
                    return savedValue;
                }
                else
                {
                    return defaultValue;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access denied is sent to the caller's callback when one is given, so it can be
                // shown to the user; other errors are only logged.
                if (showErrorAction != null)
                {
                    showErrorAction("Failed to load user setting (access denied). Click for more info...", ex);
                }
                else
                {
                    _errorLogger.Catch2(ex);
                }
                return defaultValue;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
                return defaultValue;
            }
        }

        public void SaveLocalSetting(string settingName, object value, Action<string, Exception> showErrorAction = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(settingName))
                {
                    throw new ArgumentException($"{nameof(settingName)} parameter cannot be null or empty.", nameof(settingName));
                }
                settingName = settingName.Trim();

                var userSettings = ReadCurrentSettings();

                // The trimmed name is stored as given; the serializer then writes it camel-cased,
                // which is why loading also tries the camel-cased key.
                userSettings[settingName] = value;

                var jsonText = SerializeSettings(userSettings);
                // The cache is replaced by the same text written to disk, so the next read matches
                // the file without reading it again.
                WriteSettingsToCacheAndFile(jsonText);
            }
            catch (UnauthorizedAccessException ex)
            {
                if (showErrorAction != null)
                {
                    showErrorAction("Failed to save user setting (access denied). Click for more info...", ex);
                }
                else
                {
                    _errorLogger.Catch2(ex);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public string SaveDialogUsingCachedSaveDirectory(string jobName, string reportName, string fileFilter = "", string defaultExtension = ".csv")
        {
            // The saved path may contain {JobName} and {CurrentDate} placeholders, which are
            // filled in below; the default path uses {JobName}.
            string saveDirectory = (string)LoadLocalSetting(LocalSettingConstants.ReportBaseFilePath,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "FendeVio\\16\\{JobName}"));

            var today = DateTime.Now;
            // yyyyMMdd gives eight digits, used in both the file name and the {CurrentDate}
            // placeholder.
            var dateString = today.ToString("yyyyMMdd");

            if (CachedSaveDirectory != null)
                saveDirectory = CachedSaveDirectory;

            // The extension's leading dot is trimmed so that ".csv" and "csv" both give
            // "Job-Report-<date>.csv".
            var fileName = _fileService.MakeFileSafeName($"{jobName}-{reportName}-{dateString}.{defaultExtension?.TrimStart('.')}");

            saveDirectory = saveDirectory.Replace("{JobName}", _fileService.MakeFileSafeName(jobName));
            saveDirectory = saveDirectory.Replace("{CurrentDate}", dateString);
            // The directory is created before the dialog opens, so the dialog can start inside it.
            _fileService.EnsureDirectoryExists(saveDirectory);

            var result = _fileService.SaveFileDialogFull(fileFilter, _fileService.MakeFileSafeName(fileName), saveDirectory);

            // A null result means no file was chosen; in that case the cached directory is left
            // unchanged.
            if (result == null)
                return null;

            var newSaveDirectoy = System.IO.Path.GetDirectoryName(result.FileName);
            // A different folder picked in the dialog becomes the starting folder for later
            // dialogs from this instance.
            if (newSaveDirectoy != saveDirectory)
            {
                CachedSaveDirectory = newSaveDirectoy;
            }
            return result.FileName;

        }
        #endregion




        #region helper functions

        //Deserialize settings or return an empty dictionary
        private Dictionary<string, object> DeserializeSettingsOrReturnEmpty(string jsonText)
        {
            Dictionary<string, object> userSettings = null;

            try
            {
                userSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonText,
                            new JsonSerializerSettings
                            {
                                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                            });
            }
            catch (Exception ex)
            {
                // A parse failure is only logged; the empty dictionary below takes its place.
                _errorLogger?.LogEventForAnalysis($"Unable to deserialize userSettings in {nameof(LoadLocalSetting)}. {ex}");
            }

            if (userSettings == null)
            {
                userSettings = new Dictionary<string, object>();
                // Resetting the cache drops the unreadable text, so it is not parsed again.
                _cache = "{}";
            }

            return userSettings;
        }

        private Dictionary<string, object> ReadCurrentSettings()
        {
            string jsonText = GetUserSettingsFileContent();

            if (jsonText != null)
            {
                return DeserializeSettingsOrReturnEmpty(jsonText);
            }
            else
            {
                // A missing file gives "{}" here, so the file is not checked for again; one
                // created later by another process goes unseen.
                _cache = "{}";

                return new Dictionary<string, object>();
            }
        }

        //Return the file content if the file exists, else return null
        private string GetUserSettingsFileContent()
        {
            // Once _cache is set, the file is never read again.
            if (_cache == null)
                if (_fileService.Exists(_userSettingsFilePath))
                    _cache = _fileService.ReadAllText(_userSettingsFilePath);

            return _cache;
        }

        private void WriteSettingsToCacheAndFile(string settingsJson)
        {
            _cache = settingsJson;
            _fileService.EnsureDirectoryExists(Path.GetDirectoryName(_userSettingsFilePath));
            _fileService.WriteAllText(_userSettingsFilePath, settingsJson);
        }

        private static string SerializeSettings(Dictionary<string, object> newFile)
        {
            // Auto type names add a $type entry for values whose runtime type differs from object,
            // which lets such values deserialize back to that type.
            return JsonConvert.SerializeObject(newFile,
                new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    TypeNameHandling = TypeNameHandling.Auto
                });
        }

        #endregion
    }
}
