namespace FendeVio.UI.Common.Settings
{
    /// <summary>
    /// Provides the mechanism for persisting settings, such as preferences, to and
    /// from a storage location.
    /// </summary>
    public interface IUserSettingsStore
    {
        /// <summary>
        /// Gets or sets a value indicating whether the settings store is roaming or local.
        /// </summary>
        bool IsRoaming { get; set; }

        /// <summary>
        /// Saves user roaming settings.
        /// </summary>
        /// <typeparam name="T">The type of the user settings to save.</typeparam>
        /// <param name="userSettings">The user settings to save.</param>
        /// <param name="filename">The name of a file for storing user settings.</param>
        void SaveUserSettings<T>(T userSettings, string filename = null);

        /// <summary>
        /// Loads user roaming settings.
        /// </summary>
        /// <typeparam name="T">The type of the user settings to load.</typeparam>
        /// <param name="filename">The name of a file that contains stored user settings.</param>
        /// <returns>The user's individual settings.</returns>
        T LoadUserSettings<T>(string filename = null);
    }
}
