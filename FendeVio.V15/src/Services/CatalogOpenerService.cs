/*
 * Opens Access catalog files through Jet OLEDB and makes one the active catalog.
 * ChangeActiveCatalog calls OpenAndUpdateCatalog, which backs the file up, opens it and runs the
 * legacy updates and then the version update the user must approve. Only after that is the old
 * catalog connection closed and the new one stored in IAppService. A declined update gives null
 * and leaves the active catalog as it was.
 */
using ADODB;
using JRO;
using log4net;
using System;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Data.Services.MSAccess.Migration;
using FendeVio.Services.Migration;

namespace FendeVio.Services
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("029321B7-77DD-48E6-ADAE-C90E29431EA3")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class CatalogOpenerService : ICatalogOpenerService
    {
        private readonly IAppService appService;
        private readonly ICatalogUpdateService catalogUpdateService;
        private readonly ILog logger;

        public CatalogOpenerService(IAppService appService,
            ICatalogService catalogService, ICatalogUpdateService catalogUpdateService)
        {
            this.appService = appService;
            this.catalogUpdateService = catalogUpdateService;
            this.logger = LogManager.GetLogger("CatalogOpenerService");
        }

        /// <summary>
        /// Changes the active catalog.
        /// </summary>
        /// <param name="sVendorFilePath">The vendor file path.</param>
        public Connection ChangeActiveCatalog(string sVendorFilePath)
        {
            // Taken before opening the new file, so the old connection is closed only once the new
            // one is ready.
            var oldConnection = appService.CatalogConnection;

            var connection = OpenAndUpdateCatalog(sVendorFilePath);

            // Null means the user declined the update; the previous catalog stays active and open.
            if (connection == null)
            {
                return null;
            }

            try
            {
                // Closed only when it is still open, since closing an already closed ADODB
                // connection raises an error.
                if (oldConnection != null && oldConnection.State != (int)ObjectStateEnum.adStateClosed)
                {
                    oldConnection.Close();
                }
            }
            catch (Exception ex)
            {
                // This isn't a really big deal. It just means that the old connection isn't actually "closed", but the next
                // step is to change the Global catalog... the new connection is set and used as intended.

                logger.Warn("Unable to close previously opened catalog. Ignoring.  Message: " + ex.Message);
            }

            appService.CatalogConnection = connection;

            return connection;
        }

        public Connection OpenAndUpdateCatalog(string catalogFilePath)
        {
            var backupService = new VendorBackupService();
            // The backup is made before any connection is opened or any update touches the file.
            backupService.EnsureVendorFileIsBackedUp(catalogFilePath);

            var connection = OpenAConnectionToAnAccessDbFile(catalogFilePath);
            
            if (connection == null)
            {
                throw new Exception($"Unknown issue opening the database file at '{catalogFilePath}'. Connection object is null.");
            }
            
            if (connection.State != (int)ObjectStateEnum.adStateOpen)
            {
                throw new Exception($"Unknown issue opening the database file at '{catalogFilePath}'. Connection not in the 'open' state.");
            }

            var legacyVendorUpdater = new LegacyVendorUpdater(new MigrationLogger("LegacyVendorUpdater"));
            // The legacy updates run on every open, before the user is asked about the version
            // update.
            legacyVendorUpdater.RunUpdates(connection);
            
            // A declined update closes the new connection and returns null, which
            // ChangeActiveCatalog treats as "keep the current catalog".
            if (!catalogUpdateService.UpdateIfApprovedByUser(connection, appService.AppVersion.ToString()))
            {
                if (connection.State != (int)ObjectStateEnum.adStateClosed)
                {
                    connection.Close();
                }
                
                connection = null;
            }

            return connection;
        }

        public Connection OpenAConnectionToAnAccessDbFile(string sVendorFilePath)
        {
            // The file path goes straight into the Jet connection string; a failed Open throws a
            // COM exception instead of returning.
            var connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sVendorFilePath + ";Persist Security Info=False";
            var connection = new Connection();

            connection.Open(connectionString);

            return connection;
        }
    }
}
