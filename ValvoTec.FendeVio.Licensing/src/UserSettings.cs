/*
 * Persists UserSettings, holding the last login email, as JSON in settings.json under
 * LocalApplicationData\ValvoTec\FendeVio, using invariant culture for both write and read.
 * LoadUserSettings first writes defaults when the file is missing, so a first load returns
 * settings with a null email.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;

namespace ValvoTec.FendeVio.Licensing
{
	public class UserSettings
	{
		public string LastLoginEmail { get; set; }
	}

	class UserSettingsService
	{
		const string USER_SETTINGS_FILENAME = "settings.json";

		internal void SaveUserSettings(UserSettings userSettings)
		{
			var settingsDir = GetUserSettingsDirectoryPath();

			// CreateDirectory does nothing when the folder already exists, so saving again reuses
			// it.
			if (!File.Exists(settingsDir))
			{
				Directory.CreateDirectory(settingsDir);
			}

			// Overwrites the whole file on each save.
			File.WriteAllText(Path.Combine(settingsDir, USER_SETTINGS_FILENAME),
				JsonConvert.SerializeObject(userSettings, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture }));
		}

		internal UserSettings LoadUserSettings()
		{
			var userSettingsPath = Path.Combine(GetUserSettingsDirectoryPath(), USER_SETTINGS_FILENAME);

			if (!File.Exists(userSettingsPath))
				SaveUserSettings(GetDefaultUserSettings());

			return JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(userSettingsPath),
				new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });
		}

		private string GetUserSettingsDirectoryPath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"ValvoTec", "FendeVio");
		}

		private UserSettings GetDefaultUserSettings()
		{
			return new UserSettings
			{
				LastLoginEmail = null
			};
		}
	}
}
