/*
 * Builds a MigrationService over the given ADODB connection. It ensures the migration history
 * table first, then ensures the HWFinishesMigration through that same service.
 */
namespace FendeVio.Data.Services.MSAccess.Migration
{
	public class HardwareDbUpdater : UpdaterBase
	{
		#region Constructor

		public HardwareDbUpdater(ILogger logger) : base(logger)
		{
		}

		#endregion

		#region Public Methods

		public void Update(ADODB.Connection connection)
		{
			var ms = new MigrationService { Connection = connection };
			ms.EnsureMigrationHistoryTableExists();

			ms.EnsureMigration(new FendeVio.Data.Services.MSAccess.Migration.Migrations.HWFinishesMigration());
		}

		#endregion
    }
}
