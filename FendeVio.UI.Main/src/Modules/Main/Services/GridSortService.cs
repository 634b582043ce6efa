/*
 * Persists per-grid sort settings as one JSON dictionary in GridSortSettings.json under the
 * application data folder, keyed by setting name. Saving reads, updates and rewrites the whole
 * file, so other settings survive. Loading falls back to the caller's default when the file or the
 * key is absent.
 */
using CalvaVex.MVVM.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using TypeInfo = System.Reflection.TypeInfo;

namespace FendeVio.Modules.Main.Services
{
    using FendeVio.UI.Common.Utils;

    public class GridSortService : IGridSortService
    {
        private readonly IFileService _fileService;

        public GridSortService(IFileService fileService)
        {
            _fileService = fileService;
        }

        public object LoadSortSetting(string settingName, object defaultValue)
        {
            // Names must be non-empty and contain no spaces; an empty or spaced name throws
            // ArgumentException whose message is the parameter name.
            if (settingName is null)
            {
                throw new ArgumentNullException(nameof(settingName));
            }
            if (settingName == "" || settingName == " " || settingName.Contains(" "))
            {
                throw new ArgumentException(nameof(settingName));
            }
            string fullPath = Environment.ExpandEnvironmentVariables(SystemUtilities.GetApplicationDataFolder() + "\\GridSortSettings.json");
            if (_fileService.Exists(fullPath))
            {
                //Read existing file
                string fileContents = _fileService.ReadAllText(fullPath);
                // Read without the TypeNameHandling setting used on save, so a stored object comes
                // back as a Json.NET token or primitive rather than its saved type, and callers
                // must convert it.
                var settingsDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(fileContents);

                
                if (settingsDict.ContainsKey(settingName))
                {
                    return settingsDict[settingName];
                }
                else
                {
                    return defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
        }

        public void SaveSortSetting(string settingName, object value)
        {
            if (settingName is null)
            {
                throw new ArgumentNullException(nameof(settingName));
            }
            if (settingName == "" || settingName == " " || settingName.Contains(" "))
            {
                throw new ArgumentException(nameof(settingName));
            }
            string appDataFolder = Environment.ExpandEnvironmentVariables(SystemUtilities.GetApplicationDataFolder());
            string fullPath = appDataFolder + "\\GridSortSettings.json";

            if (_fileService.Exists(fullPath))
            {
                //Read existing file
                string fileContents = _fileService.ReadAllText(fullPath);
                var settingsDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(fileContents);
                // Adds the key or overwrites its earlier value.
                settingsDict[settingName] = value;
                // TypeNameHandling.Auto writes a $type entry for values whose runtime type differs
                // from the declared object type.
                var jsonString = JsonConvert.SerializeObject(settingsDict, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });

                _fileService.WriteAllText(fullPath, jsonString);
            }
            else
            {
                //Create new file
                _fileService.EnsureDirectoryExists(appDataFolder);
                var settingsDict = new Dictionary<string, object> { { settingName, value } };
                var jsonString = JsonConvert.SerializeObject(settingsDict, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
                _fileService.EnsureDirectoryExists(Path.GetDirectoryName(fullPath));
                _fileService.WriteAllText(fullPath, jsonString);
            }
        }
    }
}
