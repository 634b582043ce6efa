/*
 * Adds a Finish column (25 characters) and a Note column (50 characters) to MiscJobParts, each
 * only when missing, so either one may already exist without error.
 */
using System;

namespace FendeVio.Data.Services.MSAccess.Migration.Migrations
{
    public class FinalPartsFinishMigration : DbMigration
    {
        public override Guid Key => new Guid("60644031-3EA1-4F6B-8002-9C053BA8049C");
        internal override void RunMigration()
        {
            if (!FieldExistsInTable("MiscJobParts", "Finish"))
            {
                Execute("ALTER TABLE [MiscJobParts] ADD COLUMN [Finish] NVARCHAR(25)");
            }

            if (!FieldExistsInTable("MiscJobParts", "Note"))
            {
                Execute("ALTER TABLE [MiscJobParts] ADD COLUMN [Note] NVARCHAR(50)");
            }
        }
    }
}
