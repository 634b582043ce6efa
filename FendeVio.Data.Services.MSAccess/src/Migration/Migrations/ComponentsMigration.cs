using System;

namespace FendeVio.Data.Services.MSAccess.Migration.Migrations
{
    public class ComponentsMigration : DbMigration
    {
        public override Guid Key => new Guid("31824056-0753-4680-B4CF-B9B4C00D45AC");
        internal override void RunMigration()
        {
            // Each check looks at the table it alters; each adds the
            // column only when that check reports it missing.
            if (!FieldExistsInTable("Frames", "Data"))
            {
                Execute("ALTER TABLE [Frames] ADD COLUMN [Data] MEMO");
            }
            
            if (!FieldExistsInTable("DoorFrames", "Data"))
            {
                Execute("ALTER TABLE [DoorFrames] ADD COLUMN [Data] MEMO");
            }

            if (!FieldExistsInTable("Doors", "Data"))
            {
                Execute("ALTER TABLE [Doors] ADD COLUMN [Data] MEMO");
            }
        }
    }
}
