/*
 * Opens Access databases through ADODB with the Jet 4.0 OLE DB provider, then brings their schema
 * up to date: the master through Updater, checked against the application version, and the
 * hardware database through HardwareDbUpdater. Each database has its own MigrationLogger. Failures
 * are logged with full details and rethrown as an Exception that wraps the original.
 */
using System;
using ADODB;
using Connection = ADODB.Connection;
using FendeVio.Data.Services.MSAccess.Migration;

namespace FendeVio.Services
{
    public class MasterOpenerService
    {
        private const string ConnectionStringFormat = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Persist Security Info=False";

        private readonly MigrationLogger masterLogger;
        private readonly Updater updaterService;

        private readonly MigrationLogger hardwareLogger;
        private readonly HardwareDbUpdater hardwareUpdaterService;

        public MasterOpenerService()
        {
            masterLogger = new MigrationLogger("MasterOpenerService");
            updaterService = new Updater(masterLogger);

            hardwareLogger = new MigrationLogger("HardwareDbOpenerService");
            hardwareUpdaterService = new HardwareDbUpdater(hardwareLogger);
        }

        internal Connection OpenMaster(string masterLocation, Version appVersion)
        {
            Connection connection;

            try
            {
                connection = new ConnectionClass();
                // The path fills the Data Source slot of the connection string.
                connection.Open(string.Format(ConnectionStringFormat, masterLocation));

                // The connection is returned only after the schema update completes without
                // throwing.
                updaterService.EnsureMasterIsUpToDate(connection, appVersion);
            }
            catch (Exception e)
            {
                masterLogger.Error("Failed to open the master database: " + e.ToString());
                throw new Exception("Failed to open the master database: " + e.Message, e);
            }

            return connection;
        }

        internal Connection OpenHardwareDb(string hardwareDbLocation)
        {
            Connection connection;

            try
            {
                connection = new ConnectionClass();
                connection.Open(string.Format(ConnectionStringFormat, hardwareDbLocation));

                hardwareUpdaterService.Update(connection);
            }
            catch (Exception e)
            {
                // Errors for the hardware database go to the hardware logger, under the same
                // message text as the master.
                hardwareLogger.Error("Failed to open the master database: " + e.ToString());
                throw new Exception("Failed to open the master database: " + e.Message, e);
            }

            return connection;
        }
    }
}
