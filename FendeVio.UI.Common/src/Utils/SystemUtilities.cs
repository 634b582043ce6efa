using System;
using System.IO;

namespace FendeVio.UI.Common.Utils
{
    /// <summary>
    /// Where the program keeps its per-user files: settings JSON, grid layouts, fonts and the local
    /// cache database.
    /// </summary>
    public static class SystemUtilities
    {
        private const string ProductFolder = "FendeVio";
        private const string VersionFolder = "16";
        private const string LocalCacheDatabaseFileName = "LocalCache.db";

        /// <summary>
        /// The roaming application data folder of this version ("...\AppData\Roaming\FendeVio\16").
        /// Callers may still pass it through Environment.ExpandEnvironmentVariables; it holds no
        /// variables.
        /// </summary>
        public static string GetApplicationDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductFolder, VersionFolder);
        }

        /// <summary>
        /// The application data folder with environment variables expanded.
        /// </summary>
        public static string GetExpandedApplicationDataFolder()
        {
            return Environment.ExpandEnvironmentVariables(GetApplicationDataFolder());
        }

        /// <summary>
        /// The SQLite file of the local cache, in the application data folder.
        /// </summary>
        public static string GetLocalCacheDatabasePath()
        {
            return Path.Combine(GetExpandedApplicationDataFolder(), LocalCacheDatabaseFileName);
        }
    }
}
