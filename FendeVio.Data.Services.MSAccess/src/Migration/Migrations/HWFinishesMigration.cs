/*
 * Fills the Finishes table from the legacy hardware finish list, creating the table first when it
 * is missing. Each legacy name other than NoFinish is inserted once with its index, unless a row
 * with that name already exists. Entries named NoFinish are always skipped, with no check of their
 * prices. Names are passed through EscapedStringWithQuotes before insertion.
 */
using ADODB;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess.Migration.Migrations
{
    public class HWFinishesMigration : DbMigration
    {
        public override Guid Key => new Guid("CF9A5E18-8820-493F-A09C-B3C72D71228F");

        internal override void RunMigration()
        {
            EnsureNewFinishesTableExists();
            CopyLegacyFinishesToNewFinishesTable();
        }

        private void CopyLegacyFinishesToNewFinishesTable()
        {
            var provider = new HardwareConnectionProvider(Connection);
            var srv = new HardwareFinishLegacyService(provider);
            var legacyFinishes = srv.Find();

            var existingFinishes = ReadExistingFinishes();


            foreach (var finish in legacyFinishes)
            {
                var isNonStandardNoFinish = finish.Name != "NoFinish";

                var isFinishAlreadyInNewTable = existingFinishes.Any(f => f.Name == finish.Name);

                if (isNonStandardNoFinish && !isFinishAlreadyInNewTable)
                {
                    Execute($"INSERT INTO [Finishes] ([Name], [Index]) VALUES ({EscapedStringWithQuotes(finish.Name)}, {finish.Index})");
                    // Keeps a later duplicate in the legacy list from colliding with the Name
                    // primary key.
                    existingFinishes.Add(finish);
                    continue;
                }
            }
        }

        private void EnsureNewFinishesTableExists()
        {
            if (!TableExists("Finishes"))
            {
                try
                {
                    // Here Index defaults to 0. If a Finishes table already exists, it is used as
                    // it is, whatever its definition.
                    Execute("CREATE TABLE [Finishes] ([Name] NVARCHAR(25) CONSTRAINT PK_Finish PRIMARY KEY, [Index] LONG NOT NULL DEFAULT 0)");
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reading the current rows lets a rerun skip names that were already inserted; an empty
        /// table gives an empty list.
        /// </summary>
        private List<Finish> ReadExistingFinishes()
        {
            var rs = OpenReadOnlyRecordset("SELECT * FROM [Finishes]");

            var finishes = new List<Finish>();

            while (rs.EOF != true)
            {
                var f = new Finish();
                f.Name = (string)rs.Fields["Name"].Value;
                f.Index = (int)rs.Fields["Index"].Value;

                finishes.Add(f);

                rs.MoveNext();
            }

            return finishes;
        }
    }
}
