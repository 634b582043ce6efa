/*
 * Reads and writes part records in an Access Parts table through an ADODB connection held by the
 * service. Insert rejects a part number that already exists, runs a literal INSERT and copies the
 * new identity onto the part. Update rewrites every mapped column of one row by PartID and stamps
 * the edit date. Each part has ten price columns, pPrice0 to pPrice9: CreateEntityFromFields turns
 * them into Finishes entries, and the write paths fill them through GetPrice and ValueOrNull. Bulk
 * helpers count or clear one price column across all rows.
 */
namespace FendeVio.Data.Services.MSAccess
{
    using ADODB;
    using Entities;
    using Entities.Lists;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;
    using Utilities;

    /// <summary>
    /// A <see cref="IPartService"/>
    /// used to interact with a IxbeFen MS Access database.
    /// </summary>
    [ComVisible(true)]
    [Guid("655bb7fb-8569-46cb-847d-f23613b2aae9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IPartService))]
    public class PartService : AdoEntityServiceBase<Part>, IPartService
    {
        /// <summary>
        /// Column names of the Parts table. HasPricesInColumn, ClearAllPricesForFinish and
        /// SetFinishPriceIfHasValue also build price column names as 'pPrice' plus an index, so
        /// those columns must keep that pattern.
        /// </summary>
        private const string PartTableName = "Parts";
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
        private const string SupplierFieldName = "Supplier";
        private const string DoesNotNeedCleandupCutsFieldName = "NoCleanupCuts";
        private const string DetailNameFieldName = "sDetailName";
        private const string UserIdFieldName = "UserID";
        private const string EditDateFieldName = "dEditDate";

        /// <summary>
        /// Initializes a new instance of the <see cref="PartService"/> class.
        /// </summary>
        public PartService(IVendorConnectionProvider connectionProvider)
            : base(LogManager.GetLogger("PartService"))
        {
            // The connection is stored once, and all later queries and state checks use this
            // object.
            Connection = connectionProvider.Connection;
        }

        public void Insert(Part part)
        {
            // A null or closed connection is rejected before the duplicate lookup, so no query
            // runs on it.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    String.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // part.PartNumber must not be null, because Trim is called on it. The duplicate check
            // runs its own SELECT with the trimmed number, and any match throws before anything is
            // written.
            string partNumber = part.PartNumber.Trim();
            if (FindOne(partNumber) != null)
            {
                throw new Exception("Part '" + partNumber + "' already exists");
            }

            // Perform insert.
            StringBuilder sb = new StringBuilder();

            // The column list and the VALUES list are built in the same order. A new column must
            // be added at the same position in both.
            sb.Append("INSERT INTO ");
            sb.Append(PartTableName);
            sb.Append(" (");
            sb.Append(PartNumberFieldName);
            sb.Append(", ");
            sb.Append(DescriptionFieldName);
            sb.Append(", ");
            sb.Append(MultiplierFieldName);
            sb.Append(", ");
            sb.Append(Price0FieldName);
            sb.Append(", ");
            sb.Append(Price1FieldName);
            sb.Append(", ");
            sb.Append(Price2FieldName);
            sb.Append(", ");
            sb.Append(Price3FieldName);
            sb.Append(", ");
            sb.Append(Price4FieldName);
            sb.Append(", ");
            sb.Append(Price5FieldName);
            sb.Append(", ");
            sb.Append(Price6FieldName);
            sb.Append(", ");
            sb.Append(Price7FieldName);
            sb.Append(", ");
            sb.Append(Price8FieldName);
            sb.Append(", ");
            sb.Append(Price9FieldName);
            sb.Append(", ");
            sb.Append(StockLengthFieldName);
            sb.Append(", ");
            sb.Append(WeightFieldName);
            sb.Append(", ");
            sb.Append(PartTypeFieldName);
            sb.Append(", ");
            sb.Append(PackageQuantityFieldName);
            sb.Append(", ");
            sb.Append(CatalogCodeFieldName);
            sb.Append(", ");
            sb.Append(CatalogPageFieldName);
            sb.Append(", ");
            sb.Append(SupplierFieldName);
            sb.Append(", ");
            sb.Append(DoesNotNeedCleandupCutsFieldName);
            sb.Append(", ");
            sb.Append(EditDateFieldName);
            sb.Append(") VALUES (");
            sb.Append(EscapedStringWithQuotes(part.PartNumber));
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(part.Description));
            sb.Append(", ");
            sb.Append(part.Multiplier.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            // Price slots 0 to 9 are written through ValueOrNull with false, the form used inside
            // this VALUES list; Update passes true instead.
            sb.Append(ValueOrNull(part.GetPrice(0), false));
            sb.Append(", ");
            sb.Append(ValueOrNull(part.GetPrice(1), false));
            sb.Append(", ");
            sb.Append(ValueOrNull(part.GetPrice(2), false));
            sb.Append(", ");
            sb.Append(ValueOrNull(part.GetPrice(3), false));
            sb.Append(", ");
            sb.Append(ValueOrNull(part.GetPrice(4), false));
            sb.Append(", ");
            sb.Append(ValueOrNull(part.GetPrice(5), false));
            sb.Append(", ");
            sb.Append(ValueOrNull(part.GetPrice(6), false));
            sb.Append(", ");
            sb.Append(ValueOrNull(part.GetPrice(7), false));
            sb.Append(", ");
            sb.Append(ValueOrNull(part.GetPrice(8), false));
            sb.Append(", ");
            sb.Append(ValueOrNull(part.GetPrice(9), false));
            sb.Append(", ");
            // InvariantCulture keeps '.' as the decimal separator, so a value such as 288.5 is not
            // written as 288,5, which would break the VALUES list under a comma-decimal culture.
            sb.Append(part.StockLength.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(part.Weight.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(part.PartType));
            sb.Append(", ");
            sb.Append(part.PackageQuantity);
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(part.CatalogCode));
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(part.CatalogPage));
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(part.Supplier));
            sb.Append(", ");
            // Appending a bool writes True or False, which Access reads as boolean literals.
            sb.Append(part.DoesNotNeedCleanupCuts);
            sb.Append(", ");
            // The edit date comes from the part as given, whereas Update stamps the current time.
            sb.Append(DateToDbString(part.LastModified));
            sb.Append(")");

            object recordsAffected;
            // Exactly one affected row is required. The value from GetLastIdentity is then written
            // back to part.PartID.
            Connection.Execute(sb.ToString(), out recordsAffected);

            // Ensure only one record was inserted.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert part into the database.");
            }

            part.PartID = GetLastIdentity();
        }

        public Part FindOne(int partId)
        {
            // Unlike the misc part finders, this lookup has no save-flag filter; only the PartID
            // must match.
            return FindOneWithQuery("SELECT * FROM [Parts] " +
                String.Format("WHERE [{0}] = {1}", PartIdFieldName, partId));
        }

        public Part FindOne(string partNumber)
        {
            // Matches the part number exactly as passed; Insert calls this with the trimmed
            // number.
            return FindOneWithQuery("SELECT * FROM [Parts] " +
                "WHERE [sPartNumber] = " + EscapedStringWithQuotes(partNumber));
        }

        public bool HasPricesInColumn(int index)
        {
            // Counts the rows whose pPrice{index} column is positive. For example, index 3 builds
            // [pPrice3] > 0, and rows with zero or null there do not count. A static read-only
            // cursor is opened on the service's connection just to read this one aggregate.
            var rs = new Recordset();
            rs.Open(
                String.Format(
                @"SELECT COUNT(*) as [Count] FROM [{0}] WHERE [pPrice{1}] > 0",
                    PartTableName, // 0
                    index),        // 1
                    ActiveConnection: Connection,
                    CursorType: CursorTypeEnum.adOpenStatic,
                    LockType: LockTypeEnum.adLockReadOnly);

            // COUNT(*) returns a single row, so the first field of that row holds the count.
            int count = (int)rs.Fields[0].Value;

            // Only the recordset is closed here; the shared connection stays open.
            rs.Close();

            return count > 0;
        }

        /// <summary>
        /// Returns every row with this exact part number, where FindOne(string) yields one part.
        /// </summary>
        public IEnumerable<Part> FindByPartNumber(string partNumber)
        {
            return FindManyWithQuery("SELECT * FROM [Parts] " +
                "WHERE [sPartNumber] = " + EscapedStringWithQuotes(partNumber));
        }

        public IEnumerable<Part> FindAll()
        {
            return FindManyWithQuery("SELECT * FROM Parts");
        }

        public PartList Find()
        {
            // Wraps the full result of FindAll in a PartList.
            return new PartList(FindAll());
        }

        public PartList FindPartListByFramingSystem(int framingSystemId)
        {
            return new PartList(FindPartsByFramingSystem(framingSystemId));
        }

        public IEnumerable<Part> FindPartsByFramingSystem(int framingSystemId)
        {
            // The inner join keeps only parts linked to the framing system through FrameParts
            // rows, so a part with no such row is never returned.
            return FindManyWithQuery(
                " SELECT [Parts].* FROM [FrameParts] INNER JOIN [Parts] " +
                "ON [FrameParts].[PartID] = [Parts].[PartID]" +
                String.Format("WHERE [FrameParts].[FrameID] = {0}", framingSystemId));
        }

        /// <summary>
        /// Any failure reading a column, such as a null in PartID or NoCleanupCuts (both unboxed
        /// directly), is rethrown. The new message names the problem and keeps the original
        /// exception as the inner exception.
        /// </summary>
        protected override Part CreateEntityFromFields(ADODB.Fields f)
        {
            Part part = new Part();

            try
            {
                part.PartID = (int)f[PartIdFieldName].Value;
                // A null part number becomes empty, and every number is trimmed; 'AB-1 ' reads as
                // 'AB-1'.
                part.PartNumber = (f[PartNumberFieldName].Value as String ?? string.Empty).Trim();
                part.Description = f[DescriptionFieldName].Value as String;
                // Defaults for null or differently boxed values: multiplier 1, stock length 288,
                // weight 0, package quantity 1.
                part.Multiplier = (f[MultiplierFieldName].Value as float?) ?? 1f;
                part.StockLength = (f[StockLengthFieldName].Value as float?) ?? 288f;
                part.Weight = (f[WeightFieldName].Value as float?).GetValueOrDefault();
                part.PartType = f[PartTypeFieldName].Value as String;
                // Casting the float to int truncates toward zero, so a stored 2.9 gives 2.
                part.PackageQuantity = (int)(f[PackageQuantityFieldName].Value as float?).GetValueOrDefault(1f);
                part.CatalogCode = f[CatalogCodeFieldName].Value as String;
                part.CatalogPage = f[CatalogPageFieldName].Value as String;
                part.DetailName = f[DetailNameFieldName].Value as string;
                part.Supplier = f[SupplierFieldName].Value as string;
                // Only the exact, case-sensitive detail name OBSOLETE marks a part obsolete;
                // 'obsolete' does not.
                part.IsObsolete = (part.DetailName != null && part.DetailName == "OBSOLETE");
                part.DoesNotNeedCleanupCuts = (bool)f[DoesNotNeedCleandupCutsFieldName].Value;
                part.LastModified = f[EditDateFieldName].Value as DateTime?;

                part.Finishes = new List<PartFinish>();

                // Finishes starts empty and receives one entry for each non-null price among the
                // ten columns.
                for (int i = 0; i < 10; i++ )
                {
                    SetFinishPriceIfHasValue(f, part, i);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Problem reading one or more Part fields: " + e.Message, e);
            }

            return part;
        }

        private static void SetFinishPriceIfHasValue(ADODB.Fields f, Part part, int i)
        {
            // Reads column pPrice{i}, and a null price or one not boxed as decimal adds nothing.
            // For example, pPrice0 = 12.50 and pPrice3 = 4.00 with the rest null gives two
            // finishes with Index 0 and 3. Index keeps the column slot, not the list position.
            decimal? price = f["pPrice" + i] .Value as decimal?;

            if (price.HasValue)
            {
                part.Finishes.Add(new PartFinish()
                {
                    Index = i,
                    UnitPrice = price
                });
            }
        }

        /// <summary>
        /// Overwrites every mapped column of the row with this PartID, including DetailName, which
        /// Insert does not write.
        /// </summary>
        public void Update(Part part)
        { 
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    String.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // The id must be positive and the part number non-blank before any SQL is built.
            if (part.PartID <= 0)
            {
                   throw new ArgumentException(
                       String.Format(
                        "Cannot update part. Its ID is invalid ({0}).", 
                        part.PartID));
            }

            if (String.IsNullOrWhiteSpace(part.PartNumber))
            {
                throw new ArgumentException(
                    String.Format(
                      "Cannot update part. The part number '{0}' is invalid.",  
                    part.PartID));
            }

            // Update the LastModified date on the object.
            DateTime now = DateTime.Now;

            // Create query.
            StringBuilder sb = new StringBuilder();

            // Each assignment ends with a comma and a line break. The last one, the edit date,
            // ends with a space so the WHERE clause follows it.
            sb.Append("UPDATE ");
            sb.Append(PartTableName);
            sb.Append(" SET ");

            sb.Append(PartNumberFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(part.PartNumber));
            sb.AppendLine(", ");

            sb.Append(DescriptionFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(part.Description));
            sb.AppendLine(", ");

            sb.Append(MultiplierFieldName);
            sb.Append(" = ");
            sb.Append(part.Multiplier.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(", ");

            // Unlike the other columns, no ' = ' is appended here: the text after the column name
            // comes from ValueOrNull, called with true.
            sb.Append(Price0FieldName);
            sb.Append(ValueOrNull(part.GetPrice(0), true));
            sb.AppendLine(", ");
            
            sb.Append(Price1FieldName);
            sb.Append(ValueOrNull(part.GetPrice(1), true));
            sb.AppendLine(", ");
            
            sb.Append(Price2FieldName);
            sb.Append(ValueOrNull(part.GetPrice(2), true));
            sb.AppendLine(", ");
            
            sb.Append(Price3FieldName);
            sb.Append(ValueOrNull(part.GetPrice(3), true));
            sb.AppendLine(", ");
            
            sb.Append(Price4FieldName);
            sb.Append(ValueOrNull(part.GetPrice(4), true));
            sb.AppendLine(", ");
            
            sb.Append(Price5FieldName);
            sb.Append(ValueOrNull(part.GetPrice(5), true));
            sb.AppendLine(", ");
            
            sb.Append(Price6FieldName);
            sb.Append(ValueOrNull(part.GetPrice(6), true));
            sb.AppendLine(", ");

            sb.Append(Price7FieldName);
            sb.Append(ValueOrNull(part.GetPrice(7), true));
            sb.AppendLine(", ");

            sb.Append(Price8FieldName);
            sb.Append(ValueOrNull(part.GetPrice(8), true));
            sb.AppendLine(", ");

            sb.Append(Price9FieldName);
            sb.Append(ValueOrNull(part.GetPrice(9), true));
            sb.AppendLine(", ");

            sb.Append(StockLengthFieldName);
            sb.Append(" = ");
            sb.Append(part.StockLength.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(", ");

            sb.Append(WeightFieldName);
            sb.Append(" = ");
            sb.Append(part.Weight.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(", ");

            sb.Append(PartTypeFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(part.PartType));
            sb.AppendLine(", ");

            sb.Append(PackageQuantityFieldName);
            sb.Append(" = ");
            sb.Append(part.PackageQuantity);
            sb.AppendLine(", ");

            sb.Append(CatalogCodeFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(part.CatalogCode));
            sb.AppendLine(", ");

            sb.Append(CatalogPageFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(part.CatalogPage));
            sb.AppendLine(", ");

            sb.Append(DetailNameFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(part.DetailName));
            sb.AppendLine(", ");

            sb.Append(SupplierFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(part.Supplier));
            sb.AppendLine(", ");

            sb.Append(DoesNotNeedCleandupCutsFieldName);
            sb.Append(" = ");
            sb.Append(part.DoesNotNeedCleanupCuts);
            sb.AppendLine(", ");

            sb.Append(EditDateFieldName);
            sb.Append(" = ");
            // The stamped date is the time captured before the query was built, not
            // part.LastModified.
            sb.Append(DateToDbString(now));
            sb.AppendLine(" ");

            sb.AppendLine("WHERE ");
            // The WHERE clause limits the update to one PartID. A missing row gives zero affected
            // rows, which throws below.
            sb.AppendLine(String.Format("{0} = {1}", 
                PartIdFieldName, part.PartID));

            // Execute update.
            object recordsAffected;
            Connection.Execute(sb.ToString(), out recordsAffected);

            // Ensure only one record was updated.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(
                    String.Format(
                    "Issue updating {0} record. recordsAffected = {1}", 
                    "Part",  // 0
                    recordsAffected)); // 1
            }

            // LastModified is set only after the row-count check passes, so a failed update leaves
            // the object's date unchanged.
            part.LastModified = now;
        }

        public void DeleteOne(int partId)
        {
            // Only 0 is rejected up front. Any other id that matches no row runs the delete and
            // then throws on the zero row count.
            if (partId == 0)
            {
                throw new ArgumentException("Cannot delete a part with ID 0");
            }

            string query =
                String.Format(
                    "DELETE FROM [{0}] WHERE [{1}] = {2}", PartTableName, PartIdFieldName, partId);

            _logger.Debug(query);

            object recordsAffected;
            Connection.Execute(query, out recordsAffected);

            // Exactly one removed row is required; zero or several rows throw.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(
                    String.Format("Attempted to remove the part with ID '{0}' but no record was found " +
                    "in the database.", partId));
            }
        }

        public void ClearAllPricesForFinish(int index)
        {
            // The accepted range 0 to 9 matches the ten price columns pPrice0 to pPrice9.
            if (index < 0 || index > 9)
            {
                throw new ArgumentException(
                    "index must be a value from 0 to 9");
            }

            // With no WHERE clause, this sets the chosen price column to NULL in every row of
            // Parts. Afterwards HasPricesInColumn returns false for that index, and no part read
            // back has a finish in that slot.
            string query = String.Format("UPDATE [{0}] SET [pPrice{1}] = NULL", PartTableName, index);
       
            _logger.Debug(query);

            object recordsAffected;
            // The affected-row count is not checked, so an empty table or zero changed rows is
            // accepted.
            Connection.Execute(query, out recordsAffected);
        }
    }
}
