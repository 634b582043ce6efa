/*
 * Reads and writes hardware parts in the Parts table over an ADO connection taken from the
 * provider at construction. Insert and Update build literal SQL text field by field, escaping
 * strings through base class helpers and formatting numbers with the invariant culture, then
 * require exactly one affected row. The finders hand SELECT text to the base class, which passes
 * each row's Fields to CreateEntityFromFields; that method fills defaults for null columns and
 * turns the ten price columns into Finishes entries. Insert and Update reject a null or closed
 * connection before any SQL is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
	/// <summary>
	/// ClassInterfaceType.None exposes no generated class interface, so COM clients reach the
	/// object through IHardwarePartService; the Guid is its fixed CLSID, and changing it would
	/// break existing COM registrations.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("46D6C289-59C7-4F5A-B9DF-6ECFAF468C27")]
	[ComDefaultInterface(typeof(IHardwarePartService))]
	public class HardwarePartService : AdoEntityServiceBase<HardwarePart>, IHardwarePartService
	{
		private const string PartTableName = "Parts";

		private const string PartIdFieldName = "PartID";

		private const string SupplierIdFieldName = "SupplierID";

		private const string PartNumberFieldName = "sPartNumber";

		private const string DescriptionFieldName = "sDescription";

		private const string MultiplierFieldName = "pMultiplier";

		/// <summary>
		/// The ten price columns must keep the pPrice0 to pPrice9 form, because
		/// AddFinishPriceIfHasValue builds the column name as "pPrice" plus the index rather than
		/// using these constants.
		/// </summary>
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

		/// <summary>
		/// The connection is read from the provider once, here. Nothing in this class opens it, and
		/// Insert and Update throw if it is null or closed when they run.
		/// </summary>
		public HardwarePartService(IHardwareConnectionProvider connectionProvider)
		: base(LogManager.GetLogger("PartService"))
		{
			Connection = connectionProvider.Connection;
		}

		/// <summary>
		/// The column list and the VALUES list are paired by position, so both must keep the same
		/// order. PartID is not in the column list; it is read back after the insert.
		/// </summary>
		public void Insert(HardwarePart part)
		{
			if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
			{
				throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
			}

			var sqlBuilder = new StringBuilder();
			sqlBuilder.Append("INSERT INTO ");
			sqlBuilder.Append(PartTableName);
			sqlBuilder.Append(" (");
			sqlBuilder.Append(PartNumberFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(DescriptionFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(MultiplierFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(SupplierIdFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Price0FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Price1FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Price2FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Price3FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Price4FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Price5FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Price6FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Price7FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Price8FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Price9FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(StockLengthFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(WeightFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(PartTypeFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(PackageQuantityFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(CatalogCodeFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(CatalogPageFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EditDateFieldName);
			sqlBuilder.Append(") VALUES (");
			sqlBuilder.Append(EscapedStringWithQuotes(part.PartNumber));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(part.Description));
			sqlBuilder.Append(", ");
			// Invariant formatting keeps '.' as the decimal separator. A multiplier of 1.5 is
			// written as 1.5, whereas a comma-decimal culture would emit 1,5 and split it into two
			// SQL values.
			sqlBuilder.Append(part.Multiplier.ToString(CultureInfo.InvariantCulture));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(part.SupplierId);
			sqlBuilder.Append(", ");
			// Each of the ten slots is rendered through ValueOrNull. What lands in pPriceN
			// decides, on the next read, whether AddFinishPriceIfHasValue creates a finish with
			// Index N.
			sqlBuilder.Append(ValueOrNull(part.GetPrice(0)));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ValueOrNull(part.GetPrice(1)));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ValueOrNull(part.GetPrice(2)));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ValueOrNull(part.GetPrice(3)));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ValueOrNull(part.GetPrice(4)));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ValueOrNull(part.GetPrice(5)));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ValueOrNull(part.GetPrice(6)));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ValueOrNull(part.GetPrice(7)));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ValueOrNull(part.GetPrice(8)));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ValueOrNull(part.GetPrice(9)));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(part.StockLength.ToString(CultureInfo.InvariantCulture));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(part.Weight.ToString(CultureInfo.InvariantCulture));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(part.PartType));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(part.PackageQuantity);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(part.CatalogCode));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(part.CatalogPage));
			sqlBuilder.Append(", ");
			// The edit date comes from the entity as given, unlike Update, which stamps the
			// current time.
			sqlBuilder.Append(DateToDbString(part.LastModified));
			sqlBuilder.Append(")");

			object recordsAffected;
			// ADO returns recordsAffected as an object. It is cast to int for the single-row
			// check, and any other count throws before the identity is read.
			Connection.Execute(sqlBuilder.ToString(), out recordsAffected);
			if ((int)recordsAffected != 1)
			{
				throw new Exception("Failed to insert part into the database.");
			}
			// The generated id is fetched only after the one-row check passes, so a failed insert
			// leaves PartID unchanged.
			part.PartID = GetLastIdentity();
		}

		/// <summary>
		/// Looks a part up by its primary key. The id is an int, so it goes into the WHERE clause
		/// unquoted.
		/// </summary>
		public HardwarePart FindOne(int partId)
		{
			var sqlBuilder = string.Empty;
			sqlBuilder += @"SELECT * FROM [Parts] ";
			sqlBuilder += string.Format(@"WHERE [{0}] = {1}", PartIdFieldName, partId);

			return FindOneWithQuery(sqlBuilder);
		}

		/// <summary>
		/// Looks a part up by part number, quoted and escaped by the base class helper. If several
		/// rows share the number, which one comes back depends on FindOneWithQuery.
		/// </summary>
		public HardwarePart FindOne(string partNumber)
		{
			var sqlBuilder = string.Empty;
			sqlBuilder += @"SELECT * FROM [Parts] ";
			sqlBuilder += @"WHERE [sPartNumber] = " + EscapedStringWithQuotes(partNumber);

			return FindOneWithQuery(sqlBuilder);
		}

		/// <summary>
		/// Returns every row in Parts with no filter or ordering, each mapped through
		/// CreateEntityFromFields.
		/// </summary>
		public IEnumerable<HardwarePart> FindAll()
		{
			var sqlBuilder = string.Empty;
			sqlBuilder += @"SELECT * FROM [Parts]";

			return FindManyWithQuery(sqlBuilder);
		}

		/// <summary>
		/// PartID and SupplierID are unboxed with a direct cast, so a null in either column throws.
		/// The other columns use as-casts, which yield null, and so the default, for DBNull or for
		/// any value not boxed as exactly the target type.
		/// </summary>
		protected override HardwarePart CreateEntityFromFields(ADODB.Fields fields)
		{
			var part = new HardwarePart();
			part.PartID = (int)fields[PartIdFieldName].Value;
			part.SupplierId = (int)fields[SupplierIdFieldName].Value;
			// Part numbers are trimmed on read because deletes match on sPartNumber; a null column
			// becomes an empty string.
			part.PartNumber = (fields[PartNumberFieldName].Value as string ?? string.Empty).Trim();
			part.Description = fields[DescriptionFieldName].Value as string;
			// Defaults for null columns are: multiplier 1, stock length 288, weight 0 and package
			// quantity 1.
			part.Multiplier = fields[MultiplierFieldName].Value as float? ?? 1;
			part.StockLength = fields[StockLengthFieldName].Value as float? ?? 288;
			part.Weight = fields[WeightFieldName].Value as float? ?? 0f;
			part.PartType = fields[PartTypeFieldName].Value as string;
			// The package quantity is read as a float and truncated toward zero. For example, 2.7
			// becomes 2, and 0.4 becomes 0, which the check below then raises to 1.
			part.PackageQuantity = (int)(fields[PackageQuantityFieldName].Value as float? ?? 1);
			part.CatalogCode = fields[CatalogCodeFieldName].Value as string;
			part.CatalogPage = fields[CatalogPageFieldName].Value as string;
			part.LastModified = fields[EditDateFieldName].Value as DateTime?;

			// A zero quantity, whether stored or produced by truncation, is replaced by 1.
			// Negative values pass through unchanged.
			if (part.PackageQuantity == 0)
			{
				part.PackageQuantity = 1;
			}

			// Finishes is rebuilt from scratch for each row, with one entry per price column that
			// holds a value.
			part.Finishes = new List<HardwarePartFinish>();
			for (var i = 0; i < 10; i++)
			{
				AddFinishPriceIfHasValue(fields, part, i);
			}

			return part;
		}

		/// <summary>
		/// Reads pPrice{i} as a nullable decimal and adds a finish only when it has a value, so
		/// Index records the column slot, not the list position. If only pPrice3 and pPrice7 are
		/// set, Finishes holds two entries with Index 3 and 7.
		/// </summary>
		private static void AddFinishPriceIfHasValue(ADODB.Fields f, HardwarePart part, int i)
		{
			var maybeUnitPrice = f["pPrice" + i].Value as decimal?;
			if (maybeUnitPrice.HasValue)
			{
                part.Finishes.Add(new HardwarePartFinish { Index = i, UnitPrice = maybeUnitPrice });
			}
		}

		/// <summary>
		/// Rewrites every mapped column of the row whose PartID matches and stamps dEditDate with
		/// the current local time.
		/// </summary>
		public void Update(HardwarePart part)
		{
			if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
			{
				throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
			}

			// A PartID of zero or below means Insert has not assigned one, so the part is rejected
			// before any SQL is built.
			if (part.PartID <= 0)
			{
				throw new InvalidOperationException("The given hardware part does not have a valid Id. Did you mean to insert?");
			}

			// The timestamp is captured once, so the value written to the database and the one
			// copied to LastModified after success are identical.
			var editDate = DateTime.Now;

			var sqlBuilder = new StringBuilder();
			sqlBuilder.Append("UPDATE ");
			sqlBuilder.Append(PartTableName);
			sqlBuilder.Append(" SET ");
			sqlBuilder.Append(PartNumberFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(part.PartNumber));
			// AppendLine only adds line breaks between assignments, and SQL treats them as
			// whitespace.
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(SupplierIdFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(part.SupplierId);
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(DescriptionFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(part.Description));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(MultiplierFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(part.Multiplier.ToString(CultureInfo.InvariantCulture));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Price0FieldName);
			// Unlike the other columns, no " = " is appended here; the prefixWithOperatorForUpdate
			// flag has ValueOrNull produce the operator together with the value.
			sqlBuilder.Append(ValueOrNull(part.GetPrice(0), prefixWithOperatorForUpdate: true));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Price1FieldName);
			sqlBuilder.Append(ValueOrNull(part.GetPrice(1), prefixWithOperatorForUpdate: true));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Price2FieldName);
			sqlBuilder.Append(ValueOrNull(part.GetPrice(2), prefixWithOperatorForUpdate: true));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Price3FieldName);
			sqlBuilder.Append(ValueOrNull(part.GetPrice(3), prefixWithOperatorForUpdate: true));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Price4FieldName);
			sqlBuilder.Append(ValueOrNull(part.GetPrice(4), prefixWithOperatorForUpdate: true));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Price5FieldName);
			sqlBuilder.Append(ValueOrNull(part.GetPrice(5), prefixWithOperatorForUpdate: true));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Price6FieldName);
			sqlBuilder.Append(ValueOrNull(part.GetPrice(6), prefixWithOperatorForUpdate: true));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Price7FieldName);
			sqlBuilder.Append(ValueOrNull(part.GetPrice(7), prefixWithOperatorForUpdate: true));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Price8FieldName);
			sqlBuilder.Append(ValueOrNull(part.GetPrice(8), prefixWithOperatorForUpdate: true));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Price9FieldName);
			sqlBuilder.Append(ValueOrNull(part.GetPrice(9), prefixWithOperatorForUpdate: true));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(StockLengthFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(part.StockLength.ToString(CultureInfo.InvariantCulture));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(WeightFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(part.Weight.ToString(CultureInfo.InvariantCulture));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(PartTypeFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(part.PartType));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(PackageQuantityFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(part.PackageQuantity);
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(CatalogCodeFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(part.CatalogCode));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(CatalogPageFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(part.CatalogPage));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(EditDateFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(DateToDbString(editDate));
			sqlBuilder.AppendLine(" ");
			sqlBuilder.AppendLine("WHERE ");
			// Rows are matched by PartID, not part number, so changing PartNumber on the entity
			// renames the stored part.
			sqlBuilder.AppendLine(PartIdFieldName + " = " + part.PartID);

			object recordsAffected;
			Connection.Execute(sqlBuilder.ToString(), out recordsAffected);

			// A count of zero means no part has this PartID.
			if ((int)recordsAffected != 1)
			{
				throw new Exception(string.Format("Issue updating {0} record. recordsAffected = {1}", "Part", recordsAffected));
			}

			// LastModified is set only after the row count checks out, so a failed update leaves
			// the entity's timestamp as it was.
			part.LastModified = editDate;
		}

		/// <summary>
		/// Deletes by part number, not by PartID, and checks no connection state first. If two rows
		/// share the number, both are deleted, and the count of 2 still raises the exception.
		/// </summary>
		public void DeleteOne(string partNumber)
		{
			var sql = "DELETE FROM [Parts] WHERE [sPartNumber] = " + EscapedStringWithQuotes(partNumber);
			_logger.Debug(sql);

			object recordsAffected;
			Connection.Execute(sql, out recordsAffected);

			if ((int)recordsAffected != 1)
			{
				throw new Exception("Attempted to remove the part '" + partNumber + "' but no record was found in the database.");
			}
		}
	}
}
