/*
 * Stores and reads the parts attached to a job in the JobParts table of an Access database through
 * an ADO connection taken from the connection provider when the service is built. Writes are SQL
 * text assembled by hand: Insert and Update list the columns and values in matching order, and
 * both check that exactly one row changed. Reads go through the base class query helpers, which
 * call CreateEntityFromFields for each row; the ten price columns become the part's finishes,
 * indexed 0 to 9. GetJobPartsDictionary then names those finishes from the finish service and
 * drops any it cannot name. SavePartToJobParts copies a row from the Parts table, and
 * EnsurePartIsSavedToJob does so only when FindOne finds no row for that job and part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using FendeVio.Entities;
using log4net;
using ADODB;
using FendeVio.Entities.Lists;
using System.Globalization;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through IJobPartService, so
    /// any member COM callers need must also be declared on that interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("7b22cdc2-30f6-4ce4-8f68-25eb6d115b6f")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IJobPartService))]
    public class JobPartService : AdoEntityServiceBase<Part>, IJobPartService
    {
        /// <summary>
        /// The price column names below end in the digits 0 to 9, and SetFinishPriceIfHasValue
        /// builds the same names as "pPrice" plus the index, so renaming them here alone would
        /// break reading finishes.
        /// </summary>
        private const string TableName = "JobParts";
        private const string JobIdFieldName = "JobID";
        private const string PartIdFieldName = "PartID";
        private const string PartNumberFieldName = "sPartNumber";
        private const string DescriptionFieldName = "sDescription";
        private const string MultiplierFieldName = "pMultiplier";
        private const string Price0FieldName = "pPrice0";
        private const string Price1FieldName = "pPrice1";
        private const string Price2FieldName = "pPrice2";
        private const string Price3FieldName = "pPrice3";
        private const string Price4FieldName = "pPrice4";
        private const string Price5FieldName = "pPrice5";
        private const string Price6FieldName = "pPrice6";
        private const string Price7FieldName = "pPrice7";
        private const string Price8FieldName = "pPrice8";
        private const string Price9FieldName = "pPrice9";
        private const string StockLengthFieldName = "pStockLength";
        private const string WeightFieldName = "pWeight";
        private const string PartTypeFieldName = "sPartType";
        private const string ChargeTypeFieldName = "sChargeType";
        private const string ProfileFieldName = "pProfile";
        private const string DepthFieldName = "pDepth";
        private const string PackageQuantityFieldName = "pPackageQty";
        private const string CatalogCodeFieldName = "sCatalogCode";
        private const string CatalogPageFieldName = "sCatalogPage";
        private const string DetailNameFieldName = "sDetailName";
        private const string UserIdFieldName = "UserID";
        private const string EditDateFieldName = "dEditDate";
        private const string SupplierFieldName = "Supplier";
        private const string DoesNotNeedCleanupCutsFieldName = "NoCleanupCuts";
        /// <summary>
        /// Supplies the known finishes that GetJobPartsDictionary uses to name and filter each
        /// part's finishes.
        /// </summary>
        private readonly IFinishService finishService;
        
        /// <summary>Initializes a new instance of the <see cref="JobPartService"/> class.</summary>
        /// <param name="connectionProvider">The connection provider.</param>
        public JobPartService(IVendorConnectionProvider connectionProvider, IFinishService finishService) 
            : base(LogManager.GetLogger("JobPartService"))
        {
            // The connection is read once here; later changes to the provider's connection are not
            // seen by this instance.
            this.Connection = connectionProvider.Connection;
            this.finishService = finishService;
        }

        /// <summary>Inserts the specified part.</summary>
        /// <param name="part">The part.</param>
        /// <exception cref="System.Exception">Failed to insert part into the database.</exception>
        public void Insert(Part part)
        {
            // Insert refuses to build SQL when there is no open connection.
            if (this.Connection == null || this.Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // Both keys must be positive: zero or a negative JobID or PartID throws before any SQL
            // is built.
            if (part.JobID <= 0)
            {
                throw new ArgumentException("Cannot insert a part into JobParts table without a valid Job ID");
            }

            if (part.PartID <= 0)
            {
                throw new ArgumentException("Cannot insert a part into JobParts table without a valid Part ID");
            }

            // The column list below and the VALUES list after it must stay in the same order, one
            // value per column; adding a column means adding it at the matching position in both.
            var sql = new StringBuilder();
            sql.Append("INSERT INTO ");
            sql.Append(TableName + " (");
            sql.Append(JobIdFieldName);
            sql.Append(", ");
            sql.Append(PartIdFieldName);
            sql.Append(", ");
            sql.Append(PartNumberFieldName);
            sql.Append(", ");
            sql.Append(DescriptionFieldName);
            sql.Append(", ");
            sql.Append(MultiplierFieldName);
            sql.Append(", ");
            sql.Append(Price0FieldName);
            sql.Append(", ");
            sql.Append(Price1FieldName);
            sql.Append(", ");
            sql.Append(Price2FieldName);
            sql.Append(", ");
            sql.Append(Price3FieldName);
            sql.Append(", ");
            sql.Append(Price4FieldName);
            sql.Append(", ");
            sql.Append(Price5FieldName);
            sql.Append(", ");
            sql.Append(Price6FieldName);
            sql.Append(", ");
            sql.Append(Price7FieldName);
            sql.Append(", ");
            sql.Append(Price8FieldName);
            sql.Append(", ");
            sql.Append(Price9FieldName);
            sql.Append(", ");
            sql.Append(StockLengthFieldName);
            sql.Append(", ");
            sql.Append(WeightFieldName);
            sql.Append(", ");
            sql.Append(PartTypeFieldName);
            sql.Append(", ");
            sql.Append(PackageQuantityFieldName);
            sql.Append(", ");
            sql.Append(CatalogCodeFieldName);
            sql.Append(", ");
            sql.Append(CatalogPageFieldName);
            sql.Append(", ");
            sql.Append(DetailNameFieldName);
            sql.Append(", ");
            sql.Append(DoesNotNeedCleanupCutsFieldName);
            sql.Append(", ");
            sql.Append(SupplierFieldName);
            sql.Append(") VALUES (");
            // Integer keys are written straight into the text with no quoting.
            sql.Append(part.JobID);
            sql.Append(", ");
            sql.Append(part.PartID);
            sql.Append(", ");
            sql.Append(EscapedStringWithQuotes(part.PartNumber));
            sql.Append(", ");
            sql.Append(EscapedStringWithQuotes(part.Description));
            sql.Append(", ");
            // Invariant culture keeps '.' as the decimal separator: a multiplier of 1.5 under a
            // culture that writes "1,5" would otherwise be split into two values and shift every
            // column after it.
            sql.Append(part.Multiplier.ToString(CultureInfo.InvariantCulture));
            sql.Append(", ");
            // Price slot 0 is written through ValueOrNull, so a part with no price in a slot can
            // store NULL there; CreateEntityFromFields later creates a finish only for slots that
            // read back as decimal.
            sql.Append(ValueOrNull(part.GetPrice(0)));
            sql.Append(", ");
            sql.Append(ValueOrNull(part.GetPrice(1)));
            sql.Append(", ");
            sql.Append(ValueOrNull(part.GetPrice(2)));
            sql.Append(", ");
            sql.Append(ValueOrNull(part.GetPrice(3)));
            sql.Append(", ");
            sql.Append(ValueOrNull(part.GetPrice(4)));
            sql.Append(", ");
            sql.Append(ValueOrNull(part.GetPrice(5)));
            sql.Append(", ");
            sql.Append(ValueOrNull(part.GetPrice(6)));
            sql.Append(", ");
            sql.Append(ValueOrNull(part.GetPrice(7)));
            sql.Append(", ");
            sql.Append(ValueOrNull(part.GetPrice(8)));
            sql.Append(", ");
            sql.Append(ValueOrNull(part.GetPrice(9)));
            sql.Append(", ");
            sql.Append(part.StockLength.ToString(CultureInfo.InvariantCulture));
            sql.Append(", ");
            sql.Append(part.Weight.ToString(CultureInfo.InvariantCulture));
            sql.Append(", ");
            sql.Append(EscapedStringWithQuotes(part.PartType));
            sql.Append(", ");
            sql.Append(part.PackageQuantity);
            sql.Append(", ");
            sql.Append(EscapedStringWithQuotes(part.CatalogCode));
            sql.Append(", ");
            sql.Append(EscapedStringWithQuotes(part.CatalogPage));
            sql.Append(", ");
            sql.Append(EscapedStringWithQuotes(part.DetailName));
            sql.Append(", ");
            // A bool appended to a StringBuilder becomes the text True or False, which Access SQL
            // reads as a boolean literal.
            sql.Append(part.DoesNotNeedCleanupCuts);
            sql.Append(", ");
            sql.Append(EscapedStringWithQuotes(part.Supplier));
            sql.Append(")");

            // The full statement is logged at debug level before it runs, so the exact SQL of a
            // failed insert can be found in the log.
            var commandText = sql.ToString();                
            _logger.Debug(commandText);
            object recordsAffected;
            Connection.Execute(commandText, out recordsAffected);

            // ADO returns the affected count as an object; anything other than exactly one
            // inserted row is treated as failure.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert part into the database.");
            }                
        }

        /// <summary>Finds the one by partId and jobId</summary>
        /// <param name="partId">The part identifier</param>
        /// <param name="jobId">The job Id</param>
        /// <returns>The <see cref="Part"/>.</returns> 
        public Part FindOne(int partId, int jobId)
        {
            // Returns whatever FindOneWithQuery gives for the composite key of part and job;
            // EnsurePartIsSavedToJob treats a null result as "not yet in this job".
            return FindOneWithQuery("SELECT * FROM [JobParts] " +
                                    $"WHERE [{PartIdFieldName}] = {partId} AND " +
                                    $"[{JobIdFieldName}] = {jobId}");
        }

        /// <summary>Finds the one by part number and jobId</summary>
        /// <param name="partNumber">The part number</param>
        /// <param name="jobId">The job Id</param>
        /// <returns>The <see cref="Part"/>.</returns> 
        public Part FindOne(string partNumber, int jobId)
        {
            // Matches on part number rather than PartID; the number is passed through
            // EscapedStringWithQuotes before it is placed in the WHERE clause.
            return FindOneWithQuery("SELECT * FROM [JobParts] " +
                                    $"WHERE [{PartNumberFieldName}] = {EscapedStringWithQuotes(partNumber)} AND " +
                                    $"[{JobIdFieldName}] = {jobId}");
        }

        /// <summary>Finds the by job identifier.</summary>
        /// <param name="jobId">The job identifier.</param>
        public IEnumerable<Part> FindByJobId(int jobId)
        {
            // Every row of the job is turned into a Part by CreateEntityFromFields; the other job
            // lookups below all build on this query.
            return FindManyWithQuery($"SELECT * FROM [{TableName}] WHERE [{JobIdFieldName}] = {jobId}");
        }

        /// <summary>
        /// Finds the parts for the specified job identifier
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <returns>The part list.</returns>
        public PartList FindPartsByJobId(int jobId)
        {
            // Wraps the same rows that FindByJobId returns in a PartList, with no filtering or
            // finish naming.
            var partListParts = FindByJobId(jobId);
            return new PartList(partListParts);
        }

        /// <summary>
        /// Gets the parts for a job given a job ID, keyed by part ID.
        /// Finishes that are not known to the finish service are removed from each part.
        /// </summary>
        public PartDictionary GetJobPartsDictionary(int jobId)
        {
            // Known finishes keyed by Index; ToDictionary throws if the finish service returns two
            // finishes with the same Index.
            var finishes = finishService.Find().ToDictionary(f => f.Index);

            var partDictionary = new PartDictionary();

            // The finishes on each part were built from its price columns, so each Index here is a
            // price slot number from 0 to 9.
            foreach (var part in this.FindByJobId(jobId))
            {
                foreach (var partFinish in part.Finishes)
                {
                    // When the index is unknown, TryGetValue leaves finish null and the name
                    // becomes null, marking the finish for removal.
                    finishes.TryGetValue(partFinish.Index, out Finish finish);
                    partFinish.FinishName = finish?.Name;
                }

                // Drops unnamed finishes: if a part has prices in slots 0 and 3 and the finish
                // service knows only index 0, the part keeps one finish. A known finish whose Name
                // is null is dropped too.
                part.Finishes.RemoveAll(p => p.FinishName == null);

                // If the job holds more than one row with the same PartID, only the first one read
                // is kept and later ones are skipped without error.
                if (!partDictionary.ContainsKey(part.PartID))
                {
                    partDictionary.Add(part.PartID, part);
                }
            }

            return partDictionary;
        }

        /// <summary>
        /// Gets the job parts in a dictionary with the part number as the key.
        /// This allows for parts with same part number and different details to work.
        /// This is used for the mass part price updates.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <returns>Dictionary with part numbers as keys.</returns>
        public Dictionary<string, Part> GetDictionaryWithPartNumberKeys(int jobId)
        {
            // Keyed by part number, so parts with different PartIDs but the same number collapse
            // to one entry.
            var dictionaryWithPartNumberKeys = new Dictionary<string, Part>();
            foreach (var part in this.FindByJobId(jobId))
            {
                // For a repeated part number the first part read wins and later ones are ignored.
                if (!dictionaryWithPartNumberKeys.ContainsKey(part.PartNumber))
                {
                    dictionaryWithPartNumberKeys.Add(part.PartNumber, part);
                }
            }

            return dictionaryWithPartNumberKeys;
        }

        /// <summary>
        /// Creates the entity from fields.
        /// </summary>
        /// <param name="f">The f.</param>
        protected override Part CreateEntityFromFields(Fields f)
        {
            // JobID and PartID are cast directly, so they must hold non-null integers. The numeric
            // columns use "as float?", so only a stored float is taken; DBNull or any other type
            // falls back to the default shown: multiplier 1, stock length 288, weight 0, package
            // quantity 1.
            var part = new Part
                       {
                           JobID = (int)f[JobIdFieldName].Value,
                           PartID = (int)f[PartIdFieldName].Value,
                           PartNumber = f[PartNumberFieldName].Value as string,
                           Description = f[DescriptionFieldName].Value as string,
                           Multiplier = (float)(f[MultiplierFieldName].Value as float? ?? 1),
                           StockLength = (float)(f[StockLengthFieldName].Value as float? ?? 288),
                           Weight = (float)(f[WeightFieldName].Value as float? ?? 0), 
                           PartType = f[PartTypeFieldName].Value as string, 
                           PackageQuantity = (int)(f[PackageQuantityFieldName].Value as float? ?? 1), 
                           CatalogCode = f[CatalogCodeFieldName].Value as string,
                           CatalogPage = f[CatalogPageFieldName].Value as string, 
                           DetailName = f[DetailNameFieldName].Value as string,
                           Supplier =  f[SupplierFieldName].Value as string,
                           DoesNotNeedCleanupCuts = (bool)f[DoesNotNeedCleanupCutsFieldName].Value
                       };

            // Get the finishes by navigating the price fields
            part.Finishes = new List<PartFinish>();
            // The loop bound 10 matches the columns pPrice0 to pPrice9, and each slot index
            // becomes the finish Index.
            for (var i = 0; i < 10; i++)
            {
                SetFinishPriceIfHasValue(f, part, i);
            }

            return part;
        }

        /// <summary>
        /// Adds a finish only when the price column holds a decimal, so DBNull slots add nothing.
        /// For example, pPrice2 = 12.50 adds a finish with Index 2 and UnitPrice 12.50.
        /// </summary>
        private static void SetFinishPriceIfHasValue(Fields f, Part part, int i)
        {
            if (f["pPrice" + i].Value is decimal price)
            {
                part.Finishes.Add(new PartFinish { Index = i, UnitPrice = price });
            }
        }

        /// <summary>Updates the specified part.</summary>
        /// <param name="part">The part.</param>
        /// <exception cref="InvalidOperationException">Cannot update the Part; Connection is null or closed.</exception>
        /// <exception cref="Exception">Found the wrong number of records to update.</exception>
        public void Update(Part part, int jobId)
        {
            // Same open-connection guard as Insert, checked before any SQL is built.
            if (this.Connection == null || this.Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }
            // Only zero is rejected here; unlike Insert, the part's own JobID is neither checked
            // nor used, because the WHERE clause takes the jobId argument.
            if (jobId == 0)
            {
                throw new ArgumentException("JobID value cannot be 0.", "jobId");
            }

            // The time is captured before the statement runs, but it is copied to the part only
            // after the update has succeeded.
            var editDate = DateTime.Now;

            var sql = new StringBuilder();
            sql.Append("UPDATE ");
            sql.Append(TableName);
            sql.Append(" SET ");
	        sql.Append(PartNumberFieldName);
	        sql.Append(" = ");
            sql.Append(EscapedStringWithQuotes(part.PartNumber));
	        sql.AppendLine(", ");
	        sql.Append(DescriptionFieldName);
	        sql.Append(" = ");
            sql.Append(EscapedStringWithQuotes(part.Description));
            sql.AppendLine(", ");
	        sql.Append(MultiplierFieldName);
	        sql.Append(" = ");
            sql.Append(part.Multiplier.ToString(CultureInfo.InvariantCulture));
	        sql.AppendLine(", ");
	        // No " = " is appended after the price column names, so the text between each price
	        // column and its value must come from ValueOrNull with prefixWithOperatorForUpdate
	        // set.
	        sql.Append(Price0FieldName);	        
            sql.Append(ValueOrNull(part.GetPrice(0), prefixWithOperatorForUpdate: true));
            sql.AppendLine(", ");
	        sql.Append(Price1FieldName);
	        sql.Append(ValueOrNull(part.GetPrice(1), prefixWithOperatorForUpdate: true));
	        sql.AppendLine(", ");
	        sql.Append(Price2FieldName);	        
            sql.Append(ValueOrNull(part.GetPrice(2), prefixWithOperatorForUpdate: true));
            sql.AppendLine(", ");
	        sql.Append(Price3FieldName);	        
            sql.Append(ValueOrNull(part.GetPrice(3), prefixWithOperatorForUpdate: true));
	        sql.AppendLine(", ");
	        sql.Append(Price4FieldName);	        
            sql.Append(ValueOrNull(part.GetPrice(4), prefixWithOperatorForUpdate: true));
	        sql.AppendLine(", ");
	        sql.Append(Price5FieldName);	        
            sql.Append(ValueOrNull(part.GetPrice(5), prefixWithOperatorForUpdate: true));
	        sql.AppendLine(", ");
	        sql.Append(Price6FieldName);	        
            sql.Append(ValueOrNull(part.GetPrice(6), prefixWithOperatorForUpdate: true));
	        sql.AppendLine(", ");
	        sql.Append(Price7FieldName);	        
            sql.Append(ValueOrNull(part.GetPrice(7), prefixWithOperatorForUpdate: true));
	        sql.AppendLine(", ");
	        sql.Append(Price8FieldName);	        
            sql.Append(ValueOrNull(part.GetPrice(8), prefixWithOperatorForUpdate: true));
	        sql.AppendLine(", ");
	        sql.Append(Price9FieldName);	        
            sql.Append(ValueOrNull(part.GetPrice(9), prefixWithOperatorForUpdate: true));
	        sql.AppendLine(", ");
	        sql.Append(StockLengthFieldName);
	        sql.Append(" = ");
            sql.Append(part.StockLength.ToString(CultureInfo.InvariantCulture));
	        sql.AppendLine(", ");
	        sql.Append(WeightFieldName);
	        sql.Append(" = ");
            sql.Append(part.Weight.ToString(CultureInfo.InvariantCulture));
	        sql.AppendLine(", ");
	        sql.Append(PartTypeFieldName);
	        sql.Append(" = ");
            sql.Append(EscapedStringWithQuotes(part.PartType));
	        sql.AppendLine(", ");
	        sql.Append(PackageQuantityFieldName);
	        sql.Append(" = ");
            sql.Append(part.PackageQuantity);
	        sql.AppendLine(", ");
	        sql.Append(CatalogCodeFieldName);
	        sql.Append(" = ");
            sql.Append(EscapedStringWithQuotes(part.CatalogCode));
	        sql.AppendLine(", ");
	        sql.Append(CatalogPageFieldName);
	        sql.Append(" = ");
            sql.Append(EscapedStringWithQuotes(part.CatalogPage));
	        sql.AppendLine(", ");
	        sql.Append(DetailNameFieldName);
	        sql.Append(" = ");
            sql.Append(EscapedStringWithQuotes(part.DetailName));
	        sql.AppendLine(", ");
	        sql.Append(SupplierFieldName);
	        sql.Append(" = ");
            sql.Append(EscapedStringWithQuotes(part.Supplier));
	        sql.AppendLine(", ");
            // The last SET item has no trailing comma; any column added after it needs one placed
            // before it.
            sql.Append(DoesNotNeedCleanupCutsFieldName);
            sql.Append(" = ");
            sql.Append(part.DoesNotNeedCleanupCuts);
            sql.AppendLine(" ");
            sql.AppendLine("WHERE ");
            // The row is matched on PartID from the part and on the jobId argument, so a part can
            // be written into the row for a different job.
            sql.AppendLine(string.Format("{0} = {1} AND {2} = {3}", PartIdFieldName, part.PartID, JobIdFieldName, jobId));

            object recordsAffected;

            var commandText = sql.ToString();
            _logger.Debug(commandText);
            Connection.Execute(commandText, out recordsAffected);

            // Zero rows (no matching job part) and more than one row both throw, and the count is
            // included in the message.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating JobPart record. recordsAffected = {0}", recordsAffected));
            }

            // Only the in-memory object records the edit time; the statement above writes no
            // edit-date column.
            part.LastModified = editDate;
        }

        /// <summary>
        /// Updates the multiplier.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="partId">The part identifier.</param>
        /// <param name="multiplier">The multiplier.</param>
        /// <exception cref="Exception">Found the wrong number of records to update.</exception>
        public void UpdateMultiplier(int jobId, int partId, float multiplier)
        {
            // Invariant formatting keeps the multiplier's decimal point as '.' in the SQL text.
            var sql = $"UPDATE [{TableName}] SET [{MultiplierFieldName}] = {multiplier.ToString(CultureInfo.InvariantCulture)} " +
                      $"WHERE [{JobIdFieldName}] = {jobId} AND [{PartIdFieldName}] = {partId}";

            object recordsAffected;
            _logger.Debug(sql);
            Connection.Execute(sql, out recordsAffected);

            // Throws unless exactly one row of this job and part was changed.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating JobPart record. recordsAffected = {0}", recordsAffected));
            }

        }

        /// <summary>
        /// Ensures the part is saved to job parts.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="partId">The part identifier.</param>
        public void EnsurePartIsSavedToJob(int jobId, int partId)
        {
            // Checks first and inserts only when no row exists, so repeated calls add no duplicate
            // row for the same job and part.
            var partToJobPart = this.FindOne(partId, jobId);
            if (partToJobPart == null)
            {
                this.SavePartToJobParts(jobId, partId);
            }
        }
        
        /// <summary>
        /// Saves the part to job parts by copying it from the parts table.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="partId">The part identifier.</param>
	    public void SavePartToJobParts(int jobId, int partId)
	    {
            // INSERT ... SELECT copies the part's row from Parts and puts the jobId argument in as
            // a constant for the JobID column. Catalog code, catalog page, detail name and
            // NoCleanupCuts are not in the column list, so they get the table's defaults. If no
            // Parts row has that PartID, the SELECT returns nothing and no row is inserted.
            var sqlForPartsOnly = "INSERT INTO [JobParts] ([PartID], [JobID], sPartNumber, sDescription, pMultiplier, pPrice0, pPrice1, pPrice2, pPrice3, pPrice4, pPrice5, pPrice6, pPrice7, pPrice8, pPrice9, pStockLength, pWeight, sPartType, pPackageQty, Supplier) " +
            $"SELECT PartID, {jobId}, sPartNumber, sDescription, pMultiplier, pPrice0, " +
            "pPrice1, pPrice2, pPrice3, pPrice4, pPrice5, pPrice6, pPrice7, pPrice8, pPrice9, pStockLength, pWeight, " +
            $"sPartType, pPackageQty, Supplier FROM [Parts] WHERE [PartID] = {partId}";

            _logger.Debug(sqlForPartsOnly);
            Connection.Execute(sqlForPartsOnly, out object recordsAffected);
	    }

        /// <summary>Deletes the specified job identifier.</summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="partID">The part identifier.</param>
        public void Delete(int jobId, object partID)
        {
            // partID may be any value Convert.ToInt32 accepts: the string "42" becomes 42, and the
            // double 42.6 rounds to 43. A non-numeric string throws before any SQL runs.
            var sql = $"DELETE FROM [{TableName}] WHERE [{JobIdFieldName}] = {jobId} AND [{PartIdFieldName}] = {Convert.ToInt32(partID, CultureInfo.InvariantCulture)}";
            _logger.Debug(sql);
            Connection.Execute(sql, out object recordsAffected);
        }
    }
}
