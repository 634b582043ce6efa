/*
 * Adds a required numeric Type column to Elevations, with existing rows set to 0. It also
 * redefines Code as a required six-character text column that defaults to ?.
 */
using System;

namespace FendeVio.Data.Services.MSAccess.Migration.Migrations
{
    public class AddElevationTypeMigration: DbMigration
    {
        public override Guid Key => new Guid("79A6562F-F313-4CC9-A4EE-709B4B2B60DA");
        internal override void RunMigration()
        {
            AddElevationTypeColumn();
            ChangeCodeFieldFrom4To6CharactersLong();
        }

        private void AddElevationTypeColumn()
        {
            if (!FieldExistsInTable("Elevations", "Type"))
            {
                // The order matters: the column is added as nullable, every row is set to 0, and
                // only then is NOT NULL applied, which existing null rows would block.
                Execute("ALTER TABLE [Elevations] ADD COLUMN [Type] LONG");
                Execute("UPDATE [Elevations] Set [Type] = 0");
                Execute("ALTER TABLE [Elevations] ALTER COLUMN [Type] LONG NOT NULL DEFAULT 0");
            }
               
        }
        
        private void ChangeCodeFieldFrom4To6CharactersLong()
        {
            // This step has no existence check, so it runs on every execution of this migration.
            Execute("ALTER TABLE [Elevations] ALTER COLUMN [Code] NVARCHAR(6) NOT NULL DEFAULT \"?\"");
        }
    }
}
