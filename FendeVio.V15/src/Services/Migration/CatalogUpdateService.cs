/*
 * Exposes catalog repair and update to COM callers: each method builds a new Updater with its own
 * logger and hands it the caller's ADODB connection.
 */
using System;
using System.Runtime.InteropServices;
using ADODB;
using FendeVio.Data.Services.MSAccess.Migration;

namespace FendeVio.Services.Migration
{
    [ComVisible(true)]
    [Guid("AEA4ED4B-D282-4330-80E7-32F6DBC9313F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CatalogUpdateService : ICatalogUpdateService
    {
        /// <summary>
        /// Nothing here catches exceptions, so any failure inside the Updater reaches the COM
        /// caller.
        /// </summary>
        public void RepairAndReset(Connection connection)
        {
            var updater = new Updater(new MigrationLogger("Updater"));
            updater.RepairAndReset(connection);
        }

        /// <summary>
        /// The update always runs with no message shown, and the method always returns true.
        /// </summary>
        public bool UpdateIfApprovedByUser(Connection connection, string appVersion)
        {
            var updater = new Updater(new MigrationLogger("Updater"));
            updater.EnsureVendorIsUpToDate(connection, appVersion);
            return true;
        }
    }
}
