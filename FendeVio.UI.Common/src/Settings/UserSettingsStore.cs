using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

// The settings files the earlier version kept (one JSON file per settings type); read again to carry
// settings over.

namespace FendeVio.UI.Common.Settings
{
    public class UserSettingsStore : IUserSettingsStore
    {
        /// <summary>
        /// Roaming keeps the files in the roaming application data folder; false uses the local
        /// one.
        /// </summary>
        public bool IsRoaming { get; set; } = true; // roaming by default

        public void SaveUserSettings<T>(T userSettings, string filename = null)
        {
            if (filename == null)
            {
                // Without a name the file is the type name plus ".json", so each settings type
                // gets its own file.
                filename = typeof(T).Name + ".json";
            }

            string directoryPath = GetUserSettingsDirectoryPath();

            if (!File.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            File.WriteAllText(Path.Combine(directoryPath, filename), JsonConvert.SerializeObject(userSettings));
        }

        public T LoadUserSettings<T>(string filename = null)
        {
            if (filename == null)
            {
                filename = typeof(T).Name + ".json";
            }

            var fullpath = Path.Combine(GetUserSettingsDirectoryPath(), filename);
            // A missing file gives default(T), which is null for reference types, so callers must
            // handle that.
            if (!File.Exists(fullpath))
                return default(T);

            return JsonConvert.DeserializeObject<T>(File.ReadAllText(fullpath), new JsonSerializerSettings
            {
                Culture = CultureInfo.InvariantCulture,
            });
        }

        private string GetUserSettingsDirectoryPath()
        {
            string rootPath;
            if (IsRoaming)
            {
                // this is the folder under Documents and Settings/<User Name>/ApplicationData
                rootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            else
            {
                // this is the folder under Documents and Settings/<User Name>/Local Settings/Application Data
                rootPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            // The folder includes the version segment, so settings saved under another version
            // folder are not found here.
            return Path.Combine(rootPath, "CALVOBEX Estimating", "FendeVio", "15.0");
        }
    }
}
