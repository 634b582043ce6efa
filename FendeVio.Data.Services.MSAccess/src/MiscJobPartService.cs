/*
 * Stores and reads job-level misc parts in an Access table through an ADODB connection taken once
 * from the vendor connection provider. Writes go through InsertOrReplace. It validates the part,
 * deletes any row that already has its Id, builds and runs a literal INSERT, then copies the new
 * identity back onto the object. Reads return only rows whose save flag is True, selected by id,
 * job or elevation, and CreateEntityFromFields maps each row. Each write checks the affected-row
 * count and throws when it is not the expected one.
 */
namespace FendeVio.Data.Services.MSAccess
{
    using ADODB;
    using Entities;
    using Entities.Lists;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through its default
    /// interface, IMiscJobPartService. A member that is not on that interface cannot be called from
    /// COM.
    /// </summary>
    [ComVisible(true)]
    [Guid("b1ca4fc2-a975-477f-b917-065b85c51e0a")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IMiscJobPartService))]
    public class MiscJobPartService : AdoEntityServiceBase<MiscPart>, IMiscJobPartService
    {
        /// <summary>
        /// Column names of the MiscJobParts table. They are used both to build the SQL text and to
        /// read fields back by name, so changing one affects both.
        /// </summary>
        private const string TableName = "MiscJobParts";
        private const string IdFieldName = "ID";
        private const string JobIdFieldName = "JobID";
        private const string ElevationIdFieldName = "ElevID";
        private const string PartIdFieldName = "PartID";
        private const string SaveFieldName = "bSave";
        private const string PartNumberFieldName = "sPartNumber";
        private const string DescriptionFieldName = "sDescription";
        private const string PartTypeFieldName = "sPartType";
        private const string PackageQuantityFieldName = "pPackageQty";
        private const string QuantityFieldName = "iQuantity";
        private const string LengthFieldName = "pLength";
        private const string UnitPriceFieldName = "pUnitPrice";
        private const string MultiplierFieldName = "pMultiplier";
        private const string ComponentTypeFieldName = "sComponentType";
        private const string AddedByFieldName = "sAddedBy";
        private const string HardwareCatFieldName = "iHardwareCat";
        private const string SupplierFieldName = "Supplier";
        private const string FinishNameFieldName = "FinishName";
        private const string NoteFieldName = "Note";

        /// <summary>
        /// Initializes a new instance of the <see cref="MiscJobPartService"/> class. The
        /// <see cref="IVendorConnectionProvider"/> will provide an open connection for each query.
        /// </summary>
        /// <param name="provider">An <see cref="IVendorConnectionProvider"/> for the current <see cref="Job"/>.</param>
        public MiscJobPartService(IVendorConnectionProvider provider)
            : base(LogManager.GetLogger("MiscJobPartService"))
        {
            // The connection is read once here, and every later query and state check in this
            // class uses this stored object.
            Connection = provider.Connection;
        }
        public void InsertOrReplace(MiscPart miscPart) 
        {
            // A null or closed connection is rejected before validation or the delete, so no
            // existing row is removed when the insert could not run.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    String.Format(InvalidConnectionErrorMessage, "InsertOrReplace"));
            }

            // The part needs a non-blank part number, positive job and part ids, and Save set to
            // true. Every Find method here filters on bSave = True, so a part stored with false
            // could never be read back.
            if (String.IsNullOrWhiteSpace(miscPart.PartNumber))
            {
                throw new ArgumentException("Invalid PartNumber. Cannot insert the misc part.");
            }

            if (miscPart.JobId <= 0)
            {
                throw new ArgumentException("Invalid JobId. Cannot insert the misc part.");
            }

            if (miscPart.PartId <= 0)
            {
                throw new ArgumentException("Invalid PartId. Cannot insert the misc part.");
            }

            if (!miscPart.Save)
            {
                throw new ArgumentException("The 'Save' property of a misc part must be true to save to the database.");
            }

            // Delete misc part if it already exists.
            if (miscPart.Id > 0)
            {
                // Don't throw an exception if we delete 0 rows.
                Delete(miscPart.Id, true);
            }

            // Reset id since we're performing an insert.
            miscPart.Id = 0;

            // Values are spliced into the SQL text: numbers as literals and strings through
            // EscapedStringWithQuotes. The column list and the VALUES list must stay in exactly
            // the same order.
            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO ");
            sb.Append(TableName);
            sb.Append(" (");
            sb.Append(JobIdFieldName);
            sb.Append(", ");
            sb.Append(ElevationIdFieldName);
            sb.Append(", ");
            sb.Append(PartIdFieldName);
            sb.Append(", ");
            sb.Append(SaveFieldName);
            sb.Append(", ");
            sb.Append(PartNumberFieldName);
            sb.Append(", ");
            sb.Append(DescriptionFieldName);
            sb.Append(", ");
            sb.Append(PartTypeFieldName);
            sb.Append(", ");
            sb.Append(PackageQuantityFieldName);
            sb.Append(", ");
            sb.Append(QuantityFieldName);
            sb.Append(", ");
            sb.Append(LengthFieldName);
            sb.Append(", ");
            sb.Append(UnitPriceFieldName);
            sb.Append(", ");
            sb.Append(MultiplierFieldName);
            sb.Append(", ");
            sb.Append(ComponentTypeFieldName);
            sb.Append(", ");
            sb.Append(AddedByFieldName);
            sb.Append(", ");
            sb.Append(HardwareCatFieldName);
            sb.Append(", ");
            sb.Append(SupplierFieldName);
            sb.Append(", ");
            sb.Append(FinishNameFieldName);
            sb.Append(", ");
            sb.Append("[");
            sb.Append(NoteFieldName);
            sb.Append("]");
            sb.Append(") VALUES (");
            sb.Append(miscPart.JobId);
            sb.Append(", ");
            sb.Append(miscPart.ElevationId);
            sb.Append(", ");
            sb.Append(miscPart.PartId);
            sb.Append(", ");
            // Save was checked above, so this always appends True, which Access reads as a boolean
            // literal.
            sb.Append(miscPart.Save);
            sb.Append(", ");
            // Only the part number is trimmed before storing. For example, ' AB-1 ' is stored as
            // 'AB-1'.
            sb.Append(EscapedStringWithQuotes(miscPart.PartNumber.Trim()));
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(miscPart.Description));
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(miscPart.PartType));
            sb.Append(", ");
            sb.Append(miscPart.PackageQuantity);
            sb.Append(", ");
            sb.Append(miscPart.Quantity);
            sb.Append(", ");
            // InvariantCulture keeps '.' as the decimal separator, so 2.5 is written as 2.5. Under
            // a comma-decimal culture it would become 2,5 and split into two SQL values.
            sb.Append(miscPart.StockLength.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(miscPart.UnitPrice.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(miscPart.Multiplier.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(miscPart.ComponentType));
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(miscPart.AddedBy));
            sb.Append(", ");
            sb.Append(miscPart.HardwareCat);
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(miscPart.Supplier));
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(miscPart.FinishName));
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(miscPart.Note));
            sb.Append(")");

            _logger.Debug(
                String.Format("MiscJoPartService.Insert(JobId:{0},PartNumber:\"{1}\")", 
                    miscPart.JobId, miscPart.PartNumber));

            object recordsAffected;
            // The out parameter receives the row count reported by ADO, and any count other than 1
            // is treated as a failed insert.
            Connection.Execute(sb.ToString(), out recordsAffected);

            // Ensure only one record was inserted.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert miscPart into the database.");
            }

            // The value returned by GetLastIdentity replaces the 0 set before the insert, so the
            // caller's object refers to the new row.
            miscPart.Id = GetLastIdentity();
        }

        /// <summary>
        /// Find a misc part for the given id  (from MiscJobParts) where the save field
        /// is set to true.
        /// </summary>
        /// <param name="id">The id of the misc part.</param>
        public MiscPart FindOne(int id)
        {
            // A matching id alone is not enough: a row with bSave false is not returned.
            return FindOneWithQuery(
                String.Format("SELECT * FROM [{0}] WHERE [{1}] = {2} AND [{3}] = True",
                    TableName, IdFieldName, id, SaveFieldName));
        }

        /// <summary>
        /// Wraps the rows that FindByJobId returns in a MiscPartList.
        /// </summary>
        public MiscPartList FindListByJobId(int jobId)
        {
            return new MiscPartList(FindByJobId(jobId));
        }

        public IEnumerable<MiscPart> FindByJobId(int jobId) 
        {
            return FindManyWithQuery("SELECT * FROM [MiscJobParts] " +
                    String.Format("WHERE [{0}] = {1} AND [{2}] = True", 
                        JobIdFieldName, jobId, SaveFieldName));
        }

        public MiscPartList FindListByElevationId(int elevationId)
        {
            return new MiscPartList(FindByElevationId(elevationId));
        }

        /// <summary>
        /// Uses the same saved-only filter as FindByJobId, keyed on ElevID instead of JobID.
        /// </summary>
        public IEnumerable<MiscPart> FindByElevationId(int elevationId) 
        {
            return FindManyWithQuery("SELECT * FROM [MiscJobParts] " +
                    String.Format("WHERE [{0}] = {1} AND [{2}] = True", 
                        ElevationIdFieldName, elevationId, SaveFieldName));
        }

        /// <summary>
        /// Id, JobID, ElevID and PartID are unboxed directly, so a null in any of them throws
        /// InvalidCastException. The other columns fall back to defaults.
        /// </summary>
        protected override MiscPart CreateEntityFromFields(ADODB.Fields f)
        {
            // Save is set to true because every query here filters on it. Null or differently
            // boxed values become: package quantity 0 (a stored 2.7 is floored to 2), quantity and
            // multiplier 1, length, unit price and hardware category 0, and strings null.
            MiscPart miscPart = new MiscPart()
            {
                Id = (int)f[IdFieldName].Value,
                JobId = (int)f[JobIdFieldName].Value,
                ElevationId = (int)f[ElevationIdFieldName].Value,
                PartId = (int)f[PartIdFieldName].Value,
                Save = true,
                PartNumber = f[PartNumberFieldName].Value as String,
                Description = f[DescriptionFieldName].Value as String,
                PartType = f[PartTypeFieldName].Value as String,
                PackageQuantity = (int)Math.Floor((f[PackageQuantityFieldName].Value as float?).GetValueOrDefault()),
                Quantity = (f[QuantityFieldName].Value as int?) ?? 1f,
                StockLength = (f[LengthFieldName].Value as float?).GetValueOrDefault(),
                UnitPrice = (f[UnitPriceFieldName].Value as decimal?).GetValueOrDefault(),
                Multiplier = (f[MultiplierFieldName].Value as float?) ?? 1,
                ComponentType = f[ComponentTypeFieldName].Value as String,
                AddedBy = f[AddedByFieldName].Value as String,
                HardwareCat = (f[HardwareCatFieldName].Value as int?).GetValueOrDefault(),
                Supplier = f[SupplierFieldName].Value as String,
                FinishName = f[FinishNameFieldName].Value as String,
                Note = f[NoteFieldName].Value as String,
            };

            return miscPart;
        }

        /// <summary>
        /// The public delete requires exactly one removed row; zero or several rows throw.
        /// </summary>
        public void Delete(int id)
        {
            Delete(id, false);
        }

        /// <summary>
        /// With ignoreNoEffect true, deleting zero rows returns quietly, which InsertOrReplace
        /// relies on when the part's Id has no row. Removing more than one row still throws.
        /// </summary>
        private void Delete(int id, bool ignoreNoEffect)
        {
            string query = 
                String.Format(
                    "DELETE FROM [{0}] WHERE [{1}] = {2}", TableName, IdFieldName, id);

            // The full query text is logged at debug level before it runs.
            _logger.Debug(query);

            object recordsAffected;
            Connection.Execute(query, out recordsAffected);

            if (ignoreNoEffect && (int)recordsAffected == 0)
            {
                return;
            }

            if ((int)recordsAffected != 1)
            {
                throw new Exception(
                    String.Format("Issue deleting {0} record. recordsAffected = {1}", TableName, recordsAffected));
            }
        }
    }
}
