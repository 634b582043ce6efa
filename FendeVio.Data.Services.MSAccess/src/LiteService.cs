/*
 * Reads and writes lite records in the JobGlass table of an Access database over a COM ADODB
 * connection, and is itself exposed to COM through ILiteService. Each public method first checks
 * that the Connection taken from the provider at construction is open. It then builds a SQL
 * string, logs it at debug level, and either runs it with Connection.Execute or opens a
 * client-side, static, read-only Recordset over it. CreateEntityFromFields turns every row read
 * into a Lite, mapping the column constants to properties and replacing null or differently typed
 * values with defaults. Most writes compare the affected-row count with what the method requires
 * and throw on a mismatch, and Insert and both update methods stamp the entity's EditDate and
 * EditTime.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using log4net;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// COM clients see this class only through ILiteService, because no class interface is
    /// generated. The fixed Guid is its COM class identifier, so changing it changes the identity
    /// that registered COM clients look up.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(ILiteService))]
    [Guid("8746c388-3931-4f94-844f-87fd9d1435ca")]
    public class LiteService : AdoEntityServiceBase<Lite>, ILiteService
    {
        #region Constructors

        /// <summary>
        /// The connection reference is copied from the provider once, here, and every method below
        /// uses that stored reference. The logger is named "LiteService", which is the name its
        /// debug SQL output appears under.
        /// </summary>
        public LiteService(IVendorConnectionProvider provider)
            : base(LogManager.GetLogger("LiteService"))
        {
            Connection = provider.Connection;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Only the two delete methods build their SQL from this table constant; the insert, select
        /// and update statements spell [JobGlass] literally.
        /// </summary>
        private const string JobLitesTableName = "JobGlass";
        /// <summary>
        /// Column names used when reading fields in CreateEntityFromFields and in some WHERE and
        /// SET clauses. Insert and parts of Update spell the same columns as literals, so renaming
        /// a column means changing both places.
        /// </summary>
        private const string IdFieldName = "ID";
        private const string ElevationIdFieldName = "ElevID";
        private const string JobIdFieldName = "JobID";
        private const string GlassIdFieldName = "GlassID";
        private const string LaborCodeFieldName = "iLaborCode";
        private const string LabelFieldName = "sLabel";
        private const string DescriptionFieldName = "sDescription";
        private const string PartTypeFieldName = "sPartType";
        private const string GlassTypeFieldName = "sGlassType";
        private const string ThicknessFieldName = "pThickness";
        private const string InsulatedFieldName = "bInsulated";
        private const string LeftXFieldName = "pLeftX";
        private const string TopLeftYFieldName = "pTopLeftY";
        private const string SlopeFieldName = "pAngle";
        private const string WidthFieldName = "pLengthX";
        private const string HeightFieldName = "pLengthY";
        private const string FaceHeightFieldName = "pFaceHt";
        private const string PanelNumberFieldName = "iPanelNum";
        private const string RowNumberFieldName = "iRowNum";
        private const string PriceFieldName = "pPrice";
        private const string MinBlockAreaFieldName = "pMinBlockArea";
        private const string DiscountQtyFieldName = "pDiscountQty";
        private const string SupplierFieldName = "sSupplier";
        private const string ElevationQuantityFieldName = "iElevQty";
        private const string SaveFieldName = "bSave";
        private const string EditDateFieldName = "dEditDate";
        private const string EditTimeFieldName = "dEditTime";
        private const string AddedQtyFieldName = "iAddedQty";
        private const string UserDefinedTypeFieldName = "sTypeLabel";
        private const string BlockHeightFieldName = "iBlockHeight";
        private const string BlockWidthFieldName = "iBlockWidth";
        private const string HatchPatternFieldName = "HatchPattern";
        private const string FillColorFieldName = "FillColor";

        #endregion

        #region ILiteService

        /// <summary>
        /// Adds one JobGlass row built from the entity and then writes the new row's identity back
        /// to lite.Id. The row's edit date and edit time both come from the same timestamp.
        /// </summary>
        public void Insert(Lite lite)
        {
            // Every method repeats this guard: a null or closed Connection raises
            // InvalidOperationException before any SQL is built, with the method name formatted
            // into the base class message.
            if (Connection == null || Connection.State == (int)AdoObjectState.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));

            // Captured once so the inserted dEditDate, dEditTime and the entity's EditDate and
            // EditTime all carry the same instant.
            var now = DateTime.Now;

            // The VALUES list must follow the column list position by position; note that pLengthY
            // precedes pLengthX, so Height is written before Width. Doubles go through
            // InvariantCulture so the decimal mark is always a dot: under a culture such as de-DE,
            // 0.25 would otherwise print as "0,25" and be read as two values. Booleans go in
            // through their default text, True or False, the same literal form FindAllByJobId uses
            // for bSave.
            var commandText =
                "INSERT INTO [JobGlass] (ElevID, JobID, GlassID, sLabel, iLaborCode, sPartType, sGlassType, pThickness,"
                + "bInsulated, sDescription, pLeftX,pTopLeftY, pAngle, pLengthY,pLengthX, pFaceHt, iPanelNum, iRowNum, "
                + "pPrice, pMinBlockArea, pDiscountQty, iElevQty, sSupplier, bSave, dEditDate,dEditTime, iAddedQty, "
                + $"sTypeLabel, iBlockHeight, iBlockWidth, HatchPattern) VALUES ({string.Format("{0},", lite.ElevationId)}"
                + $"{string.Format("{0}, ", lite.JobId)}"
                + $"{string.Format("{0}, ", lite.GlassId)}"
                + $"{EscapedStringWithQuotes(lite.Label)}, "
                + $"{string.Format("{0}, ", lite.LaborCode)}"
                + $"{EscapedStringWithQuotes(lite.PartType)}, "
                + $"{EscapedStringWithQuotes(lite.GlassType)}, "
                + $"{lite.Thickness.ToString(CultureInfo.InvariantCulture)}, "
                + $"{string.Format("{0}, ", lite.Insulated)}"
                + $"{EscapedStringWithQuotes(lite.Description)}, "
                + $"{lite.LeftX.ToString(CultureInfo.InvariantCulture)}, "
                + $"{lite.TopLeftY.ToString(CultureInfo.InvariantCulture)}, "
                + $"{lite.Slope.ToString(CultureInfo.InvariantCulture)}, "
                + $"{lite.Height.ToString(CultureInfo.InvariantCulture)}, "
                + $"{lite.Width.ToString(CultureInfo.InvariantCulture)}, "
                + $"{lite.FaceHeight.ToString(CultureInfo.InvariantCulture)}, "
                + $"{string.Format("{0}, ", lite.PanelNumber)}"
                + $"{string.Format("{0}, ", lite.RowNumber)}"
                + $"{lite.PricePerSquareFoot.ToString(CultureInfo.InvariantCulture)}, "
                + $"{string.Format("{0}, ", lite.MinBlockArea)}"
                + $"{string.Format("{0}, ", lite.DiscountQty)}"
                + $"{string.Format("{0}, ", lite.ElevationQuantity)}"
                + $"{EscapedStringWithQuotes(lite.Supplier)}, "
                + $"{string.Format("{0}, ", lite.Save)}"
                + $"{DateToDbString(now)}, {DateToDbString(now)}, "
                + $"{string.Format("{0}, ", lite.AddedQty)}"
                + $"{EscapedStringWithQuotes(lite.UserDefinedType)}, "
                + $"{string.Format("{0}, ", lite.BlockHeight)}"
                + $"{string.Format("{0}, ", lite.BlockWidth)}"
                + $"{ValueOrNull(lite.HatchPattern)})";

            // Logs the full statement text, values included, at debug level.
            _logger.Debug(commandText);

            object recordsAffected;
            // recordsAffected is returned as a boxed object and is unboxed to int for the check
            // below.
            Connection.Execute(commandText, out recordsAffected);

            // set necessary properties
            lite.EditDate = now;
            // These stamps are set before the affected-count check, so they change on the entity
            // even when the exception below is thrown.
            lite.EditTime = now;

            // Exactly one row must be reported, since a single VALUES row is inserted.
            if ((int)recordsAffected != 1)
                throw new Exception("Unexpected issue inserting lite into database.");

            // Id is assigned only after the one-row check passes, from the base class's
            // GetLastIdentity.
            lite.Id = GetLastIdentity();
        }

        /// <summary>
        /// Returns the lite whose ID equals id, or null when no row matches.
        /// </summary>
        public Lite FindOne(int id)
        {
            if (Connection == null || Connection.State == (int)AdoObjectState.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "FindOne"));

            var query =
               "SELECT * FROM [JobGlass] " +
               $"WHERE [{IdFieldName}] = {id}";
            // Stays null unless the recordset holds a row, which is how the method signals a
            // missing record.
            Lite lite = null;

            // The client-side cursor with a static, read-only open gives a detached snapshot of
            // the result.
            ADODB.Recordset rs = new ADODB.Recordset { CursorLocation = ADODB.CursorLocationEnum.adUseClient };

            _logger.Debug(query);
            rs.Open(query, Connection, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly);

            // Only the first row is read; ID is compared for equality, so at most one match is
            // used.
            if (!rs.EOF)
            {
                lite = CreateEntityFromFields(rs.Fields);
            }

            rs.Close();

            return lite;
        }

        /// <summary>
        /// Returns every lite of a job; when manuallyAddedOnly is true, only rows whose bSave
        /// column is True are kept. No matching rows gives an empty list, not null.
        /// </summary>
        public LiteList FindAllByJobId(int jobId, bool manuallyAddedOnly = false)
        {
            if (Connection == null || Connection.State == (int)AdoObjectState.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "FindAllByJobId"));

            // The optional filter is appended directly after the job condition, so the leading
            // space in " AND" is needed to keep the SQL valid.
            var query =
                $"SELECT * FROM [JobGlass] " +
                $"WHERE [{JobIdFieldName}] = {jobId}" +
                (manuallyAddedOnly ? " AND [bSave] = True" : string.Empty);

            ADODB.Recordset rs = new ADODB.Recordset { CursorLocation = ADODB.CursorLocationEnum.adUseClient };

            _logger.Debug(query);
            rs.Open(query, Connection, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly);

            LiteList list = new LiteList();
            // Walks the snapshot in the order the provider returns it; no ORDER BY is given, so
            // callers get no guaranteed ordering.
            while (!rs.EOF)
            {
                list.Add(CreateEntityFromFields(rs.Fields));
                rs.MoveNext();
            }

            rs.Close();

            return list;
        }

        /// <summary>
        /// Returns all lites belonging to one elevation, or an empty list when none match.
        /// </summary>
        public LiteList FindByElevationId(int elevationId)
        {
            if (Connection == null || Connection.State == (int)AdoObjectState.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "FindByElevationId"));

            var query =
                "SELECT * FROM [JobGlass] " +
                $"WHERE [{ElevationIdFieldName}] = {elevationId}";

            ADODB.Recordset rs = new ADODB.Recordset { CursorLocation = ADODB.CursorLocationEnum.adUseClient };

            _logger.Debug(query);
            rs.Open(query, Connection, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly);

            LiteList list = new LiteList();
            while (!rs.EOF)
            {
                list.Add(CreateEntityFromFields(rs.Fields));
                rs.MoveNext();
            }

            return list;
        }

        /// <summary>
        /// Returns the GlassID of the job's most recently edited row, or 0 when the job has no
        /// rows.
        /// </summary>
        public int FindGlassIdOfLastInsertedJobLite(int jobId)
        {
            if (Connection == null || Connection.State == (int)AdoObjectState.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "FindByElevationId"));

            // Ordering by date then time descending picks the newest row. Insert writes both
            // columns from one timestamp, so a just-inserted row sorts first unless a later edit
            // stamp exists. Ties are broken arbitrarily by the provider.
            var query =
                "SELECT TOP 1 [GlassID] FROM [JobGlass] " +
                $"WHERE [{JobIdFieldName}] = {jobId} " +
                "ORDER BY [dEditDate] DESC, [dEditTime] DESC";

            int glassId = 0;
            ADODB.Recordset rs = new ADODB.Recordset { CursorLocation = ADODB.CursorLocationEnum.adUseClient };

            _logger.Debug(query);
            rs.Open(query, Connection, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly);

            if (!rs.EOF)
            {
                // The direct int cast expects a non-null integer GlassID on the selected row; a
                // null would make this cast throw.
                glassId = (int)rs.Fields[GlassIdFieldName].Value;
            }

            rs.Close();

            return glassId;
        }

        /// <summary>
        /// Rewrites the editable columns of one existing row, matched on both ElevationId and Id,
        /// and throws unless exactly one row is affected.
        /// </summary>
        public void Update(Lite lite)
        {
            if (Connection == null || Connection.State == (int)AdoObjectState.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));

            // set necessary properties
            lite.EditDate = DateTime.Now;
            lite.EditTime = DateTime.Now;

            // The row is located by elevation and id together, so a lite whose ElevationId no
            // longer matches the stored row finds nothing and fails the check below. JobID, ElevID
            // and GlassID are not in the SET list and cannot be changed here.
            var commandText =
                $"UPDATE [JobGlass] SET [sLabel] = {EscapedStringWithQuotes(lite.Label)}, " +
                $"[{LaborCodeFieldName}] = '{lite.LaborCode}', " +
                $"[sPartType] = {EscapedStringWithQuotes(lite.PartType)}, [sGlassType] = {EscapedStringWithQuotes(lite.GlassType)}, " +
                $"[pThickness] = {lite.Thickness.ToString(CultureInfo.InvariantCulture)}, " +
                $"[{InsulatedFieldName}] = {lite.Insulated}, " +
                $"[sDescription] = {EscapedStringWithQuotes(lite.Description)}, " +
                $"[pLeftX] = {lite.LeftX.ToString(CultureInfo.InvariantCulture)}, " +
                $"[pTopLeftY] = {lite.TopLeftY.ToString(CultureInfo.InvariantCulture)}, " +
                $"[pAngle] = {lite.Slope.ToString(CultureInfo.InvariantCulture)}, " +
                $"[pLengthY] = {lite.Height.ToString(CultureInfo.InvariantCulture)}, " +
                $"[pLengthX] = {lite.Width.ToString(CultureInfo.InvariantCulture)}, " +
                $"[{PanelNumberFieldName}] = {lite.PanelNumber}, " +
                $"[{RowNumberFieldName}] = {lite.RowNumber}, " +
                $"[pPrice] = {lite.PricePerSquareFoot.ToString(CultureInfo.InvariantCulture)}, " +
                $"[{MinBlockAreaFieldName}] = {lite.MinBlockArea}, " +
                $"[{DiscountQtyFieldName}] = {lite.DiscountQty}, " +
                $"[{ElevationQuantityFieldName}] = {lite.ElevationQuantity}, " +
                $"[sSupplier] = {EscapedStringWithQuotes(lite.Supplier)}, " +
                $"[{SaveFieldName}] = {lite.Save}, " +
                $"[sTypeLabel] = {EscapedStringWithQuotes(lite.UserDefinedType)}, " +
                $"[{BlockHeightFieldName}] = {lite.BlockHeight}, " +
                $"[{BlockWidthFieldName}] = {lite.BlockWidth}, " +
                $"[{AddedQtyFieldName}] = {lite.AddedQty}, " +
                $"[HatchPattern] = {ValueOrNull(lite.HatchPattern)} " +
                $"WHERE [{ElevationIdFieldName}] = {lite.ElevationId} " +
                $"AND [{IdFieldName}] = {lite.Id}";

            _logger.Debug(commandText);

            object recordsAffected;
            Connection.Execute(commandText, out recordsAffected);

            // Zero affected rows means no row matched the elevation and id pair.
            if ((int)recordsAffected != 1)
                throw new Exception("Attempted to update the lite '" + lite.Label +
                                    "' but no record was found in the database.");
        }

        /// <summary>
        /// Copies the new product information in lite onto every row of the same job that has the
        /// same size and still carries oldLite's product identity. For example, if two lites in job
        /// 7 are 24 by 36 with oldLite's description, thickness, glass type, type label and
        /// GlassId, both rows get the new description, type label, glass type, thickness, minimum
        /// block area, supplier and price.
        /// </summary>
        public void UpdateProductInfoForMatchingLites(Lite oldLite, Lite lite)
        {
            if (Connection == null || Connection.State == (int)AdoObjectState.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));

            // set necessary properties
            lite.EditDate = DateTime.Now;
            lite.EditTime = DateTime.Now;

            // The size comes from lite but the product match comes from oldLite, because the
            // product columns being matched are the same ones being overwritten. Width and Height
            // are compared by exact equality on their invariant-culture text.
            var commandText =
                $"UPDATE [JobGlass] SET [sDescription] = {EscapedStringWithQuotes(lite.Description)}, " +
                $"[sTypeLabel] = {EscapedStringWithQuotes(lite.UserDefinedType)}, " +
                $"[sGlassType] = {EscapedStringWithQuotes(lite.GlassType)}, " +
                $"[pThickness] = {lite.Thickness.ToString(CultureInfo.InvariantCulture)}, " +
                $"[{MinBlockAreaFieldName}] = {lite.MinBlockArea}, " +
                $"[sSupplier] = {EscapedStringWithQuotes(lite.Supplier)}, " +
                $"[pPrice] = {lite.PricePerSquareFoot.ToString(CultureInfo.InvariantCulture)} " +
                $"WHERE [pLengthX] = {lite.Width.ToString(CultureInfo.InvariantCulture)} " +
                $"AND [pLengthY] = {lite.Height.ToString(CultureInfo.InvariantCulture)} " +
                $"AND [sDescription] = {EscapedStringWithQuotes(oldLite.Description)} " +
                $"AND [pThickness] = {oldLite.Thickness.ToString(CultureInfo.InvariantCulture)} " +
                $"AND [sGlassType] = {EscapedStringWithQuotes(oldLite.GlassType)} " +
                $"AND [sTypeLabel] = {EscapedStringWithQuotes(oldLite.UserDefinedType)} " +
                $"AND [{GlassIdFieldName}] = {oldLite.GlassId} " +
                $"AND [{JobIdFieldName}] = {lite.JobId} ";

            _logger.Debug(commandText);

            object recordsAffected;
            Connection.Execute(commandText, out recordsAffected);

            // Any number of matched rows above zero is accepted, because several lites can share
            // the same product.
            if ((int)recordsAffected == 0)
                throw new Exception("Update did not match any records.");
        }

        /// <summary>
        /// Removes every lite of an elevation. The affected count is not checked, so an elevation
        /// with no lites completes without error.
        /// </summary>
        public void DeleteElevationLites(int elevationId)
        {
            if (Connection == null || Connection.State == (int)AdoObjectState.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "DeleteElevationLites"));

            string query =
                $"DELETE FROM [{JobLitesTableName}] " +
                $"WHERE [{ElevationIdFieldName}] = {elevationId}";

            _logger.Debug(query);

            object recordsAffected;
            Connection.Execute(query, out recordsAffected);
        }

        /// <summary>
        /// Removes one lite by ID and throws when the row count is not exactly one, which in
        /// practice means the id was not found.
        /// </summary>
        public void Delete(int id)
        {
            if (Connection == null || Connection.State == (int)AdoObjectState.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "DeleteElevationLites"));

            string query =
                $"DELETE FROM [{JobLitesTableName}] " +
                $"WHERE [{IdFieldName}] = {id}";

            _logger.Debug(query);

            object recordsAffected;
            Connection.Execute(query, out recordsAffected);

            if ((int)recordsAffected != 1)
                throw new Exception($"Attempted to remove the lite record with the id '{id}' but no record was found in the database.");
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Builds a Lite from the current recordset row. Each value is converted with an as-cast,
        /// so a null field or a field stored under a different type than expected quietly becomes
        /// the fallback. For example, if pThickness held a Double instead of a Single, "as float?"
        /// would yield null and Thickness would read as 0.
        /// </summary>
        protected override Lite CreateEntityFromFields(ADODB.Fields fields)
        {
            if (Connection == null || Connection.State == (int)AdoObjectState.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "CreateEntityFromFields"));

            // ID, JobID and ElevID are cast directly and must be non-null integers; every other
            // column has a fallback.
            var record = new Lite
            {
                Id = (int)fields[IdFieldName].Value,
                JobId = (int)fields[JobIdFieldName].Value,
                ElevationId = (int)fields[ElevationIdFieldName].Value,
                GlassId = (fields[GlassIdFieldName].Value as int?) ?? 0,
                LaborCode = (fields[LaborCodeFieldName].Value as short?) ?? 0,
                Label = fields[LabelFieldName].Value as string ?? string.Empty,
                Description = fields[DescriptionFieldName].Value as string ?? string.Empty,
                PartType = fields[PartTypeFieldName].Value as string ?? string.Empty,
                GlassType = fields[GlassTypeFieldName].Value as string ?? string.Empty,
                Thickness = (double)((fields[ThicknessFieldName].Value as float?) ?? 0),
                Insulated = (fields[InsulatedFieldName].Value as bool?) ?? false,
                LeftX = (fields[LeftXFieldName].Value as double?) ?? 0,
                TopLeftY = (fields[TopLeftYFieldName].Value as double?) ?? 0,
                Slope = (fields[SlopeFieldName].Value as double?) ?? 0,
                Width = (double)((fields[WidthFieldName].Value as float?) ?? 0),
                Height = (fields[HeightFieldName].Value as double?) ?? 0,
                FaceHeight = (fields[FaceHeightFieldName].Value as double?) ?? 0,
                PanelNumber = (fields[PanelNumberFieldName].Value as short?) ?? 0,
                RowNumber = (fields[RowNumberFieldName].Value as short?) ?? 0,
                PricePerSquareFoot = (fields[PriceFieldName].Value as decimal?) ?? 0,
                MinBlockArea = Convert.ToInt32((fields[MinBlockAreaFieldName].Value as float?) ?? 0),
                DiscountQty = Convert.ToInt32((fields[DiscountQtyFieldName].Value as float?) ?? 0),
                Supplier = fields[SupplierFieldName].Value as string ?? string.Empty,
                ElevationQuantity = (fields[ElevationQuantityFieldName].Value as short?) ?? 0,
                Save = (fields[SaveFieldName].Value as bool?) ?? false,
                EditDate = fields[EditDateFieldName].Value as DateTime? ?? DateTime.Now,
                AddedQty = (fields[AddedQtyFieldName].Value as int?) ?? 0,
                HatchPattern = (fields[HatchPatternFieldName].Value as int?) ?? null,
                UserDefinedType = fields[UserDefinedTypeFieldName].Value as string ?? string.Empty
            };

            return record;
        }

        #endregion
    }
}
