/*
 * Creates a Settings table with a single MEMO column, Data, only when no table of that name
 * exists. An existing table is left untouched.
 */
using System;

namespace FendeVio.Data.Services.MSAccess.Migration.Migrations
{
    public class AddVendorSettingsMigration: DbMigration
    {
        public override Guid Key => new Guid("91699A8F-75AB-4452-9606-F62B1E473A46");
        internal override void RunMigration()
        {
            if (!TableExists("Settings"))
            {
                Execute("CREATE TABLE [Settings] (Data MEMO)");
            }
        }
    }
}
