/*
 * Resolves the path of the master database file. It reads location.txt from the per-user roaming
 * folder, the machine-wide common data folder, or a deprecated local app data location that is
 * copied to the roaming file when found, and it can build a default path under the user profile.
 * Each reader returns the file's first line only when that line contains Master.mdb, and null
 * otherwise. The order in which these sources are tried is left to callers.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using log4net;

namespace FendeVio.Services
{
    [Guid("47278D9D-0E80-4C42-8955-D2644CB8730C")]
    [ComVisible(true)]
    public class MasterLocatorService
    {
        /// <summary>
        /// {0} is filled with the folder returned by Environment.GetFolderPath for the matching
        /// special folder.
        /// </summary>
        private const string AppDataLocationFilePathFormat = "{0}\\CALVOBEX Estimating\\FendeVio\\15.0\\location.txt";
        private const string LocalAppDataLocationFilePathFormat = "{0}\\CALVOBEX Estimating\\FendeVio\\location.txt";
        private const string DefaultMasterLocationFormat = "{0}\\FendeVio\\15.0\\Master.mdb";

        private readonly ILog logger;

        public MasterLocatorService()
        {
            logger = LogManager.GetLogger("MasterLocatorService");
        }
        
        /// <summary>
        /// Any exception is logged and turned into null, so a caller cannot tell a missing file
        /// from an unreadable one.
        /// </summary>
        public string GetMasterLocation()
        {
            try
            {
                string applicationDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string locationFile = string.Format(AppDataLocationFilePathFormat, applicationDataFolderPath);


                logger.Debug($"Searching \"{locationFile}\" for location file.");
                if (!File.Exists(locationFile))
                {
                    logger.Debug("Not found.");
                    return null;
                }
                logger.Debug("Found location file.");

                return ReadMasterLocationFromFile(locationFile);
            }
            catch (Exception e)
            {
                logger.Error("Error checking ApplicationData folder for location.txt file", e);
                return null;
            }
        }

        /// <summary>
        /// This machine-wide file sits under FendeVio\15.0 without the company folder used by the
        /// per-user files.
        /// </summary>
        public string GetMasterLocationForMachine()
        {
            try
            {
                // C:\ProgramData
                string commonApplicationDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string locationFile = commonApplicationDataFolderPath + "\\FendeVio\\15.0\\location.txt";


                logger.Debug($"Searching \"{locationFile}\" for location file.");
                if (!File.Exists(locationFile))
                {
                    logger.Debug("Not found.");
                    return null;
                }
                logger.Debug("Found location file.");

                return ReadMasterLocationFromFile(locationFile);
            }
            catch (Exception e)
            {
                logger.Error("Error checking CommonApplicationData folder for location.txt file", e);
                return null;
            }
        }        

        /// <summary>
        /// There is no try/catch here, so read and write errors propagate. The value found is saved
        /// to the roaming file, and later GetMasterLocation calls find it there.
        /// </summary>
        public string GetMasterLocationFromDeprecatedPathAndMigrate()
        {
            logger.Debug("Searching %LocalAppData% for location file.");
            string applicationDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string locationFile = string.Format(LocalAppDataLocationFilePathFormat, applicationDataFolderPath);

            if (!File.Exists(locationFile))
            {
                logger.Debug("Not found.");
                return null;
            }                

            string location = ReadMasterLocationFromFile(locationFile);
            logger.Debug($"Found location file. Saving '{location}' to %appdata%");
            SaveMasterLocation(location);
            return location;
        }

        private string ReadMasterLocationFromFile(string filePath)
        {
            // Only CRLF separates lines. A file using bare LF keeps all of its text in the first
            // entry, so a path followed by LF and more text fails or passes the check as a whole.
            var lines = File.ReadAllText(filePath).Split(new[] { "\r\n" }, StringSplitOptions.None);
            var masterLocation = lines[0];

            // Eliminate null junk characters.
            masterLocation = masterLocation.Replace(((char)0).ToString(), string.Empty);

            // The check is case-sensitive and can match anywhere in the line, so
            // D:\Data\master.MDB returns null.
            if (!masterLocation.Contains("Master.mdb"))
            {
                return null;
            }

            return masterLocation;
        }

        /// <summary>
        /// Produces %USERPROFILE%\FendeVio\15.0\Master.mdb with the profile folder expanded.
        /// Nothing checks that the file exists.
        /// </summary>
        public string GetDefaultMasterLocation()
        {
            string userProfileFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return string.Format(DefaultMasterLocationFormat, userProfileFolder);
        }

        public void SaveMasterLocation(string masterLocation)
        {
            string applicationDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string locationFile = string.Format(AppDataLocationFilePathFormat, applicationDataFolderPath);

            // CreateDirectory creates any missing folders and does nothing if they exist.
            // WriteAllText then replaces the file contents.
            Directory.CreateDirectory(Path.GetDirectoryName(locationFile));
            File.WriteAllText(locationFile, masterLocation);
        }
    }
}
