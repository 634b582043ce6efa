/*
 * Two schema migrations: one adds a NoCleanupCuts flag to Parts and JobParts wherever the column
 * is missing, and the other widens ElevationCode in elevOptimizerCuts to six characters.
 */
using System;
using FendeVio.Data.Services.MSAccess.Migration;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess.Migrations
{
    internal class AddCleanupCutOptOutToParts : DbMigration
    {

        private const int MAX_RECORDS_PER_BATCH = 2000;

        public override Guid Key { get; } = new Guid("F5DDCEF2-03E8-4206-BB2B-830BEAF78182");

        internal override void RunMigration()
        {
            if (!FieldExistsInTable("Parts", "NoCleanupCuts"))
            {
               // The order matters: add the column as nullable, set every existing row to False,
               // then make it NOT NULL with a default, so no row is null when the constraint is
               // applied.
               Execute("ALTER TABLE [Parts] ADD COLUMN [NoCleanupCuts] BIT ");
               Execute("UPDATE [Parts] SET [NoCleanupCuts] = False");
               Execute("ALTER TABLE [Parts] ALTER COLUMN [NoCleanupCuts] BIT NOT NULL DEFAULT False");
            }
            
            if (!FieldExistsInTable("JobParts", "NoCleanupCuts"))
            {
                try
                {
                    // On JobParts the column stays nullable with no default. A failure is rethrown
                    // with the table and column named in the message and the original error kept
                    // as the inner exception.
                    Execute("ALTER TABLE [JobParts] ADD COLUMN [NoCleanupCuts] BIT");
                }
                catch (Exception e)
                {
                    throw new Exception("Error updating the 'JobParts' table with the 'NoCleanupCuts' column. Inner error: " + e.Message, e );
                }
            }
        }
    }

    public class CutListElevationCodeMigration : DbMigration
    {
        // The key for the migration is formatted as a GUID of format dd313e5b-3ec0-40ce-909b-ef3c4a74086a.   
        public override Guid Key { get; } = new Guid("F9D6C347-045C-4923-A1C6-B68401D03A1A");

        internal override void RunMigration()
        {
            ChangeCodeFieldFrom4To6CharactersLong();
        }

        private void ChangeCodeFieldFrom4To6CharactersLong()
        {
            // This runs with no schema probe first.
            Execute("ALTER TABLE [elevOptimizerCuts] ALTER COLUMN [ElevationCode] NVARCHAR(6)");
        }
    
    }
}
