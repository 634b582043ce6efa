/*
 * Adds a PartSuffix text column to Finishes and a UseStockLengthSuffix flag to VendorInfo, each
 * only when missing. The flag is seeded from the database file name.
 */
using System;
using System.IO;
using System.Linq;

namespace FendeVio.Data.Services.MSAccess.Migration.Migrations
{
    public class PartSuffixMigration : DbMigration
    {

        public override Guid Key => new Guid("65D044F5-48C4-418E-87C3-67AB2CECC080");
        internal override void RunMigration()
        {
            if (!FieldExistsInTable("Finishes", "PartSuffix"))
            {
                Execute("ALTER TABLE [Finishes] ADD COLUMN [PartSuffix] NVARCHAR(8)");
            }

            if (!FieldExistsInTable("VendorInfo", "UseStockLengthSuffix"))
            {
                // Whether the flag is on depends on the database file name containing ZENVAVIO.
                bool isZENVAVIO = Path.GetFileName(Connection.GetDatabaseFilePath()).Contains("ZENVAVIO");

                // The column is added as nullable, filled, and then made NOT NULL, because the
                // constraint needs a value in every existing row. Contains is case-sensitive, so a
                // file name with zenvavio in lowercase yields False.
                Execute("ALTER TABLE [VendorInfo] ADD COLUMN [UseStockLengthSuffix] BIT");
                Execute("UPDATE [VendorInfo] SET [UseStockLengthSuffix] = " + (isZENVAVIO ? "True" : "False"));
                Execute("ALTER TABLE [VendorInfo] ALTER COLUMN [UseStockLengthSuffix] BIT NOT NULL DEFAULT False");
            }
        }
    }
}
