using System;
using System.IO;
using System.Runtime.InteropServices;
using log4net;

namespace FendeVio.Services
{
    [ComVisible(true)]
    [Guid("8ce4db59-5ca6-4703-8a28-e48fa01db368")]
    public class VendorBackupService
    {
        readonly ILog _logger;

        public VendorBackupService()
        {
            _logger = LogManager.GetLogger(nameof(VendorBackupService));
        }

        /// <summary>
        /// Backup the specified vendor file.
        /// </summary>
        /// <param name="vendorFilePath">The path to the vendor file to backup.</param>
        /// <returns>
        /// True if the vendor was successfully backed up or the up-to-date
        /// backup already existed. False if the backup failed for any reason.
        /// The reason should be logged at the warn level.
        /// </returns>
        public bool EnsureVendorFileIsBackedUp(string vendorFilePath)
        {
            if (vendorFilePath == null)
                throw new ArgumentNullException(nameof(vendorFilePath));
            if (Path.GetExtension(vendorFilePath).ToLower() != ".mdb")
                throw new InvalidOperationException($"Cannot backup a vendor file that does not use the .mdb extension.");

            try
            {
                var backupFilePath = this.GetTheBackupFilePath(vendorFilePath);

                // If backup exists, use it (if it was written today) or overwrite it.
                if (File.Exists(backupFilePath))
                {
                    // DateTime.Today is local midnight, so any write earlier today counts as
                    // current.
                    if (File.GetLastWriteTime(backupFilePath) >= DateTime.Today)
                    {
                        _logger.Debug($"Found recent backup at '{backupFilePath}'. Skipping.");
                        return true;
                    }
                    _logger.Debug($"Backup at '{backupFilePath}' is out of date.");
                }

                // No recent backup, so backup now.
                _logger.Info($"Backing up '{vendorFilePath}' '{backupFilePath}'.");
                File.Copy(vendorFilePath, backupFilePath, true);
                _logger.Info($"Backup completed.");
                return true;
            }
            catch (Exception e)
            {
                _logger.Warn($"Vendor backup failed: {e.Message}");
                return false;
            }
        }

        string GetTheBackupFilePath(string vendorFilePath)
        {
            // Example: "Acme.mdb" on a Monday gives "Acme Monday.bak" in the same folder. The day
            // name follows the current culture.
            var backupFileName = Path.GetFileNameWithoutExtension(vendorFilePath) + " " + GetTheDay() + ".bak";
            return Path.Combine(Path.GetDirectoryName(vendorFilePath), backupFileName);
        }

        string GetTheDay()
        {
            return DateTime.Now.ToString("dddd");
        }

    }
}
