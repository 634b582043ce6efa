/*
 * Copies finish names from the legacy vendor finish data into a Finishes table keyed by name,
 * creating that table first when it is absent. Each name other than NoFinish is inserted once, and
 * names already in the table are skipped. An entry named exactly NoFinish is carried over only
 * when PartService reports prices in its column. Such an entry is renamed No Finish, No Finish 2
 * and so on, and the matching sFinishN column of the legacy Finish table gets the same name. A
 * counter passed by reference through the loop numbers these renames.
 */
using ADODB;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess.Migration.Migrations
{
    public class CatalogFinishMigration : DbMigration
    {
        public override Guid Key => new Guid("5AF7A810-1207-4EC0-B497-3C6010ABC2B4");

        internal override void RunMigration()
        {
            EnsureNewFinishesTableExists();
            CopyLegacyFinishesToNewFinishesTable();
        }

        private void CopyLegacyFinishesToNewFinishesTable()
        {
            var provider = new VendorConnectionProvider(Connection);
            var srv = new FinishLegacyService(provider);
            var legacyFinishes = srv.Find();

            var existingFinishes = ReadExistingFinishes();


            // Starting at 1 gives the first priced NoFinish column the bare name No Finish. The
            // counter rises only when a column is actually converted.
            int noFinishColumnCount = 1;
            foreach (var finish in legacyFinishes)
            {
                // True for every name except the exact string NoFinish.
                var isNonStandardNoFinish = finish.Name != "NoFinish";

                var isFinishAlreadyInNewTable = existingFinishes.Any(f => f.Name == finish.Name);

                if (isNonStandardNoFinish && !isFinishAlreadyInNewTable)
                {
                    Execute($"INSERT INTO [Finishes] ([Name], [Index]) VALUES ({EscapedStringWithQuotes(finish.Name)}, {finish.Index})");
                    // Adding the finish to the list makes a later legacy entry with the same name
                    // get skipped, which avoids a clash on Name, the table's primary key.
                    existingFinishes.Add(finish);
                    continue;
                }

                // A name other than NoFinish that is already in the table is left as it is.
                if (isNonStandardNoFinish) { continue; }

                MigrateIfUserUsedThisNoFinishColumnForPricing(provider, existingFinishes, ref noFinishColumnCount, finish);
            }
        }

        private void MigrateIfUserUsedThisNoFinishColumnForPricing(VendorConnectionProvider provider, List<Finish> finishes, ref int noFinishColumnCount, Finish finish)
        {
            var srv = new PartService(provider);
            // A NoFinish column with no prices is dropped and does not use up a counter value.
            if (!srv.HasPricesInColumn(finish.Index)) { return; }

            // Example: counter 1 gives an empty suffix and the name No Finish; counter 3 gives "
            // 3" and the name No Finish 3.
            var renamedToValidFinish = noFinishColumnCount == 1 ? string.Empty : $" {noFinishColumnCount}";

            ConvertNoFinishToValidFinishAddMigrate(finishes, ref noFinishColumnCount, finish, renamedToValidFinish);
        }

        private void ConvertNoFinishToValidFinishAddMigrate(List<Finish> finishes, ref int noFinishColumnCount, Finish finish, string renamedToValidFinish)
        {
            finish.Name = $"No Finish{renamedToValidFinish}";

            // The legacy Finish table column is renamed too. The name holds only fixed text and
            // digits, so it is placed directly inside single quotes.
            Execute($"UPDATE [Finish] SET sFinish{finish.Index} = '{finish.Name}'");
            Execute($"INSERT INTO [Finishes] ([Name], [Index]) VALUES ('{finish.Name}', {finish.Index})");
            finishes.Add(finish);
            noFinishColumnCount++;
        }

        private void EnsureNewFinishesTableExists()
        {
            if (!TableExists("Finishes"))
            {
                try
                {
                    // Name is the primary key, so a duplicate name fails on insert. Index is the
                    // legacy column number.
                    Execute("CREATE TABLE [Finishes] ([Name] NVARCHAR(25) CONSTRAINT PK_Finish PRIMARY KEY, [Index] LONG NOT NULL)");
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads every current row; an empty table gives an empty list. Index is cast to int to
        /// match the LONG column.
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
