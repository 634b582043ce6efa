/*
 * Sets zero prices to NULL in Parts and JobParts, but only on rows whose supported-finish price
 * columns are all non-null and include at least one non-zero value. The supported indices come
 * from the Finishes table. Only the pPrice columns named by those indices are checked or changed,
 * and if Finishes is empty no row changes. Rows are read through read-only recordsets and changed
 * by separate UPDATE statements keyed on PartID, plus JobID for JobParts.
 */
using ADODB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Data.Services.MSAccess.Migration.Migrations
{
    public class Mark0PricesAsUnsupportedMigration : DbMigration
    {
        public override Guid Key => new Guid("27396E7A-8DE5-4289-A0F6-85DCF339A711");

        internal override void RunMigration()
        {
            // Read once and shared, so the Parts pass and the JobParts pass use the same index
            // list.
            var supportedFinishIndices = SupportedFinishIndices();
           
            Mark0PriceFinishesAsUnsupportedForPartsWithNoNullPricesAndSomeNonZeroPrices("Parts", supportedFinishIndices);
            Mark0PriceFinishesAsUnsupportedForJobPartsWithNoNullPricesAndSomeNonZeroPrices(supportedFinishIndices);
        }

        /// <summary>
        /// Sets the pPrice column to NULL on all unsupported Finish indices
        /// </summary>
        private void NullAllPricesForUndefinedFinishes(List<int> supportedFinishIndices)
        {
            // Walks the ten columns pPrice0 to pPrice9. With supported {0, 2}, columns 1 and 3
            // through 9 are set to NULL in every Parts and JobParts row.
            for (int finishIndex = 0; finishIndex < 10; finishIndex++)
            {
                if (!supportedFinishIndices.Contains(finishIndex))
                {
                    Execute($"UPDATE [Parts] SET [pPrice{finishIndex}] = NULL");
                    Execute($"UPDATE [JobParts] SET [pPrice{finishIndex}] = NULL");
                }
            }
        }

        /// <summary>
        /// Returns the Index of each Finishes row in recordset order.
        /// </summary>
        private List<int> SupportedFinishIndices()
        {
            var supportedFinishIndices = new List<int>();
            var rs = OpenReadOnlyRecordset("SELECT * FROM [Finishes]");
            while (rs.EOF != true)
            {
                supportedFinishIndices.Add((int)rs.Fields["Index"].Value);
                rs.MoveNext();
            }
            rs.Close();
            return supportedFinishIndices;
        }


        /// <summary>
        /// If a part has prices in one finish column, it is assumed to have prices in all columns.
        ///
        /// If a part has prices in any finish column, we should mark every unsupported finish column for that part as null.
        ///
        /// THIS WILL BE incorrectly cleared for parts that are not priced in any finishes, and parts that are priced but not available for all finishes.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="supportedFinishIndices"></param>
        private void Mark0PriceFinishesAsUnsupportedForPartsWithNoNullPricesAndSomeNonZeroPrices(string tableName, List<int> supportedFinishIndices)
        {
            // The read-only recordset only supplies values; changes go through Execute, so the
            // open recordset itself is never edited.
            ADODB.Recordset rs = OpenReadOnlyRecordset("SELECT [PartID], [pPrice0], [pPrice1], [pPrice2], [pPrice3], [pPrice4], [pPrice5], [pPrice6], [pPrice7], [pPrice8], [pPrice9] " +
                                                         "FROM [" + tableName + "]");
            // A PartID already updated is skipped. Because the UPDATE matches on PartID alone, one
            // statement covers every Parts row with that id.
            var migratedPartIds = new HashSet<int>();
            while (rs.EOF != true)
            {
                int partId = (int)rs.Fields["PartID"].Value;

                if (!migratedPartIds.Contains(partId) && PricesSetTo0CanBeAssumedUnsupported(rs, supportedFinishIndices))
                {
                    MarkAll0PricesAsUnsupportedForPart(rs, tableName, supportedFinishIndices);
                    migratedPartIds.Add(partId);
                }
              
                rs.MoveNext();
            }
            rs.Close();
        }


        private void Mark0PriceFinishesAsUnsupportedForJobPartsWithNoNullPricesAndSomeNonZeroPrices(List<int> supportedFinishIndices)
        {
            // JobParts rows are keyed by JobID and PartID together, so no set of handled ids is
            // kept here, and each qualifying row is updated on its own.
            ADODB.Recordset rs = OpenReadOnlyRecordset("SELECT [PartID], [JobID], [pPrice0], [pPrice1], [pPrice2], [pPrice3], [pPrice4], [pPrice5], [pPrice6], [pPrice7], [pPrice8], [pPrice9] " +
                                                         "FROM [JobParts]");

            while (rs.EOF != true)
            {
                int partId = (int)rs.Fields["PartID"].Value;
                

                if (PricesSetTo0CanBeAssumedUnsupported(rs, supportedFinishIndices))
                {
                    MarkAll0PricesAsUnsupportedForPart(rs, "JobParts", supportedFinishIndices);
                }

                rs.MoveNext();
            }
            rs.Close();
        }

        internal bool PricesSetTo0CanBeAssumedUnsupported(ADODB.Recordset rs, List<int> supportedFinishIndices)
        {
            bool anyFinishColumnIsNon0Price = false;
            bool anyFinishColumnIsNullPrice = false;

            // Only supported indices are inspected, so the value in an unsupported column never
            // affects the result.
            for (int idx = 0; idx < supportedFinishIndices.Count; ++idx)
            {
                int finishIndex = supportedFinishIndices[idx];
                string finishColumn = $"pPrice{finishIndex}";

                // A DBNull, or any value that is not a boxed decimal, becomes null here and counts
                // as a missing price.
                decimal? curPrice = rs.Fields[finishColumn].Value as decimal?;
                if (!curPrice.HasValue)
                {
                    anyFinishColumnIsNullPrice = true;
                }
                // A null price also passes this test, because null != 0 is true for nullable
                // decimals; the null flag still makes the result false.
                if (curPrice != 0)
                {
                    anyFinishColumnIsNon0Price = true;
                }
            }

            // Example: over supported {0,1,2}, prices 10, 0, 0 give true; 0, 0, 0 give false; 10,
            // null, 0 give false.
            return !anyFinishColumnIsNullPrice && anyFinishColumnIsNon0Price;
        }


        private void MarkAll0PricesAsUnsupportedForPart(ADODB.Recordset rs, string tableName, List<int> supportedFinishIndices)
        {
            int partId = (int)rs.Fields["PartID"].Value;
            // Example: PartID 42 with JobID 7 in JobParts gives WHERE [PartID] = 42 AND [JobID] =
            // 7.
            string matchForPrimaryKey = $"WHERE [PartID] = {partId}";
            if (tableName == "JobParts")
            {
                // the primary key for JobParts table is the combination of the JobID and PartID
                int jobId = (int)rs.Fields["JobID"].Value;
                matchForPrimaryKey += $" AND [JobID] = {jobId}";
            }

            var setZeroNulllStatements = new List<string>();
            for (int idx = 0; idx < supportedFinishIndices.Count; ++idx)
            {
                int finishIndex = supportedFinishIndices[idx];
                string finishColumn = $"pPrice{finishIndex}";
                decimal? curPrice = rs.Fields[finishColumn].Value as decimal?;
                // Only exact zeros in supported columns are nulled. With prices 10, 0, 0 over
                // {0,1,2}, pPrice1 and pPrice2 become NULL.
                if (curPrice.HasValue && curPrice == 0)
                {
                    setZeroNulllStatements.Add($"[{finishColumn}] = NULL");
                }
            }

            // If no zero was found, no statement runs.
            if (setZeroNulllStatements.Count > 0)
            {
                Execute($"UPDATE [{tableName}] SET " + string.Join(",", setZeroNulllStatements) + " " + matchForPrimaryKey);
            }
        }
    }
}
