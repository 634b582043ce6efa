/*
 * Stores and loads FrameLabor records in an Access table through an ADO connection that the
 * service takes from an IVendorConnectionProvider when it is built. Insert and Update each check
 * that connection first. They then build one SQL statement by joining the column-name constants
 * below with the entity's values, run it with Connection.Execute and require exactly one affected
 * row. Insert then reads back the new identity. The three Find methods each build a SELECT * with
 * a numeric WHERE clause and pass it to a base-class query helper; CreateEntityFromFields is the
 * override that turns one record's Fields into a FrameLabor. The column names, and the type each
 * column is read as, must stay in step across the constants, Insert, Update and
 * CreateEntityFromFields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using ADODB;
using log4net;
using FendeVio.Data;
using FendeVio.Data.Services;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// The service class for <see cref="FrameLabor"/> objects.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFrameLaborService))]
    [ComVisible(true)]
    [Guid("FB9DA68E-0D92-4046-86FD-7FB36EE1597E")]
    public class FrameLaborService : 
        AdoEntityServiceBase<FrameLabor>,
        IFrameLaborService
    {
        #region --Constants--

        /// <summary>
        /// Every statement in this service targets this table. Insert and Update write the name
        /// without brackets, while the Find methods wrap it in square brackets. Renaming it to a
        /// name that needs brackets, such as one with a space, would therefore also mean changing
        /// Insert and Update.
        /// </summary>
        private const string FrameLaborTableName = "JobMainLabor";

        #region --Field Name Constants--

        /// <summary>
        /// The key column. It is left out of both the INSERT column list and the UPDATE SET list;
        /// its value comes from GetLastIdentity after an insert and is used only in WHERE clauses.
        /// CreateEntityFromFields casts it straight to int, so a null here throws instead of
        /// defaulting.
        /// </summary>
        private const string IdFieldName = "ID";
        /// <summary>
        /// FindByJobId filters on this column. It is read as int, and a null value reads back as 0.
        /// </summary>
        private const string JobIdFieldName = "JobID";
        /// <summary>
        /// FindOneByElevationId filters on this column. It is read as int, and a null value reads
        /// back as 0.
        /// </summary>
        private const string ElevationIdFieldName = "ElevID";
        /// <summary>
        /// The only text column. Insert and Update both write it through EscapedStringWithQuotes,
        /// and it is read back with `as string`, so a null column gives a null FrameType rather
        /// than an empty string.
        /// </summary>
        private const string FrameTypeFieldName = "sFrameType";
        /// <summary>
        /// This column and the other i-prefixed ones (joint, row and the four door quantities) are
        /// read with `as short?`. ADO must therefore return them boxed as Int16; a value boxed as
        /// Int32 fails the test and reads as 0.
        /// </summary>
        private const string CutQuantityFieldName = "iCutQty";
        /// <summary>
        /// The p-prefixed columns are read with `as float?` and written with the invariant culture.
        /// ADO must return them boxed as Single; a Double value fails the test and silently reads
        /// as 0.
        /// </summary>
        private const string TimePerCutFieldName = "pTimePerCut";
        private const string JointQuantityFieldName = "iJointQty";
        private const string FabTimePerJointFieldName = "pFabTimePerJoint";
        private const string FabTimePerElevFieldName = "pFabTimePerElev";
        private const string InstallPerJointFieldName = "pInstallPerJoint";
        private const string InstallPerElevFieldName = "pInstallPerElev";
        private const string FacePressPlateTimeFieldName = "pFacePressPlateTime";
        private const string RowCountFieldName = "iRowCount";
        private const string SwTDoorQuantityFieldName = "iSwTDoorQty";
        private const string SnTDoorQuantityFieldName = "iSnTDoorQty";
        private const string SingleDrnTFabFieldName = "pSingleDrnTFab";
        private const string SingleDrnTInstallFieldName = "pSingleDrnTInstall";
        private const string SingleDrwTFabFieldName = "pSingleDrwTFab";
        private const string SingleDrwTInstallFieldName = "pSingleDrwTInstall";
        private const string PwTDoorQuantityFieldName = "iPwTDoorQty";
        private const string PnTDoorQuantityFieldName = "iPnTDoorQty";
        private const string PairDrnTFabFieldName = "pPairDrnTFab";
        private const string PairDrnTInstallFieldName = "pPairDrnTInstall";
        private const string PairDrwTFabFieldName = "pPairDrwTFab";
        private const string PairDrwTInstallFieldName = "pPairDrwTInstall";
        private const string DoorAdjustFieldName = "pDoorAdjust";
        private const string DrHrdwrFabFieldName = "pDrHrdwrFab";
        private const string DrHrdwrInstallFieldName = "pDrHrdwrInstall";
        private const string AddedVinylInstallFieldName = "pAddedVinylInstall";
        private const string GlassCuttingFieldName = "pGlassCutting";
        private const string PerimeterCaulkFieldName = "pPerimeterCaulk";
        private const string AddedCaulkingFieldName = "pAddedCaulking";
        private const string StructuralSealantFieldName = "pStructuralSealant";
        private const string MiscClipsPuttyFieldName = "pMiscClipsPutty";
        private const string BreakMetalInstallFieldName = "pBreakMetalInstall";
        private const string MiscElevLaborFieldName = "pMiscElevLabor";
        /// <summary>
        /// The four c-prefixed rate columns are read with `as decimal?`. Any other boxed type,
        /// including Double, reads back as 0.
        /// </summary>
        private const string FabRateFieldName = "cFabRate";
        private const string InstallRateFieldName = "cInstallRate";
        private const string GlazingRateFieldName = "cGlazingRate";
        private const string MiscRateFieldName = "cMiscRate";

        [Obsolete]
        private const string UserIdFieldName = "UserID";
        [Obsolete]
        private const string EditDateFieldName = "dEditDate";

        /// <summary>
        /// The two panel columns come last in both the INSERT column list and its VALUES list,
        /// after the rates. Keep their position matched in both halves when editing.
        /// </summary>
        private const string FabTimePerPanelFieldName = "pFabTimePerPanel";
        private const string InstallPerPanelFieldName = "pInstallPerPanel";
        #endregion

        #endregion

        /// <summary>
        /// The logger name is fixed and handed to the base. The provider must not be null, because
        /// its Connection is read right away.
        /// </summary>
        public FrameLaborService(IVendorConnectionProvider provider) : base(LogManager.GetLogger("FrameLaborService"))
        {
            // The connection is captured once, and the service keeps this one ADO connection
            // object. Insert and Update test its State on each call but never open it.
            Connection = provider.Connection;
        }

        /// <inheritdoc />
        public void Insert(FrameLabor frameLabor)
        {
            // Insert and Update share this guard: a null connection, or one whose State equals
            // adStateClosed, stops the call before any SQL is built. Any State other than
            // adStateClosed passes.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                // The base's message template is formatted with the calling method's name, here
                // "Insert".
                throw new InvalidOperationException(
                    string.Format(
                        InvalidConnectionErrorMessage,
                        nameof(Insert)));
            }

            // The column list and the VALUES list are matched by position: the nth name pairs with
            // the nth value. Adding, removing or moving a field means editing both halves at the
            // same position. ID is left out; its value is read back after the row is added.
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("INSERT INTO ");
            queryBuilder.Append(FrameLaborTableName);
            queryBuilder.Append(" (");
            queryBuilder.Append(JobIdFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(ElevationIdFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(FrameTypeFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(CutQuantityFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(TimePerCutFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(JointQuantityFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(FabTimePerJointFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(FabTimePerElevFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(InstallPerJointFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(InstallPerElevFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(FacePressPlateTimeFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(RowCountFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(SwTDoorQuantityFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(SnTDoorQuantityFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(SingleDrnTFabFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(SingleDrnTInstallFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(SingleDrwTFabFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(SingleDrwTInstallFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(PwTDoorQuantityFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(PnTDoorQuantityFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(PairDrnTFabFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(PairDrnTInstallFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(PairDrwTFabFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(PairDrwTInstallFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(DoorAdjustFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(DrHrdwrFabFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(DrHrdwrInstallFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(AddedVinylInstallFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(GlassCuttingFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(PerimeterCaulkFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(AddedCaulkingFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(StructuralSealantFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(MiscClipsPuttyFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(BreakMetalInstallFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(MiscElevLaborFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(FabRateFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(InstallRateFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(GlazingRateFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(MiscRateFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(FabTimePerPanelFieldName);
            queryBuilder.Append(", ");
            queryBuilder.Append(InstallPerPanelFieldName);
            // This closes the 41-name column list and opens the value list. The values below must
            // follow exactly the same order.
            queryBuilder.Append(") VALUES (");

            // Ints and shorts are appended unquoted as plain numbers; they have no decimal
            // separator, unlike the float and decimal values further down.
            queryBuilder.Append(frameLabor.JobId);
            queryBuilder.Append(", ");
            queryBuilder.Append(frameLabor.ElevationId);
            queryBuilder.Append(", ");
            // The helper's result is inserted as it is, with no quotes added here. It must
            // therefore already be a complete SQL text literal, and it is the only quoted value in
            // the list.
            queryBuilder.Append(EscapedStringWithQuotes(frameLabor.FrameType));
            queryBuilder.Append(", ");
            queryBuilder.Append(frameLabor.CutQuantity);
            queryBuilder.Append(", ");
            // Floats are formatted with the invariant culture so the decimal point is a dot. Under
            // a culture such as de-DE, 0.25f would print as "0,25", and that comma would split one
            // value into two, leaving more values than the 41 columns.
            queryBuilder.Append(
                frameLabor.TimePerCut.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(frameLabor.JointQuantity);
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.FabTimePerJoint.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.FabTimePerElev.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.InstallPerJoint.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.InstallPerElev.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.FacePressPlateTime.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            // RowCount and the two door quantities after it are shorts, appended unquoted like the
            // ids.
            queryBuilder.Append(frameLabor.RowCount);
            queryBuilder.Append(", ");
            queryBuilder.Append(frameLabor.SwTDoorQuantity);
            queryBuilder.Append(", ");
            queryBuilder.Append(frameLabor.SnTDoorQuantity);
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.SingleDrnTFab.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.SingleDrnTInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.SingleDrwTFab.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.SingleDrwTInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            // The pair door quantities are shorts, so they take no culture setting.
            queryBuilder.Append(frameLabor.PwTDoorQuantity);
            queryBuilder.Append(", ");
            queryBuilder.Append(frameLabor.PnTDoorQuantity);
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.PairDrnTFab.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.PairDrnTInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.PairDrwTFab.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.PairDrwTInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.DoorAdjust.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.DrHrdwrFab.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.DrHrdwrInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.AddedVinylInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.GlassCutting.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.PerimeterCaulk.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.AddedCaulking.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.StructuralSealant.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.MiscClipsPutty.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.BreakMetalInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.MiscElevLabor.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            // Decimal rates follow the same rule as the floats: 12.5m is written as "12.5"
            // whatever the thread culture is.
            queryBuilder.Append(
                frameLabor.FabRate.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.InstallRate.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.GlazingRate.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.MiscRate.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            // The panel values close the list, matching the last two names in the column list.
            queryBuilder.Append(
                frameLabor.FabTimePerPanel.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Append(", ");
            queryBuilder.Append(
                frameLabor.InstallPerPanel.ToString(CultureInfo.InvariantCulture));
            // The finished statement is a single INSERT with no parameters; every value is already
            // embedded in it as text.
            queryBuilder.Append(")");

            // ADO reports the affected-row count through this out object. It arrives boxed and is
            // unboxed with the int cast below.
            object recordsAffected;
            // adCmdUnspecified leaves ADO to work out how to run the text. The statement runs on
            // the connection captured in the constructor.
            Connection.Execute(
                queryBuilder.ToString(),
                out recordsAffected,
                (int)CommandTypeEnum.adCmdUnspecified);
            // Exactly one row must be added. Any other count throws before Id is assigned, so a
            // failed insert leaves frameLabor.Id as it was.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert frameLabor into the database.");
            }

            // The new row's ID is not part of the statement, so it is fetched here, only after the
            // row-count check passes, and written back into the same object. A caller can then
            // hand that object to Update.
            frameLabor.Id = GetLastIdentity();
        }

        /// <inheritdoc />
        public FrameLabor FindOne(int id)
        {
            // The id is an int, so interpolating it adds no quotes: id 42 gives WHERE [ID] = 42.
            // Here the table and column names are bracketed.
            return FindOneWithQuery(
                "SELECT * FROM " +
                $"[{FrameLaborTableName}] " +
                $"WHERE [{IdFieldName}] = {id}");
        }

        /// <inheritdoc />
        public FrameLabor FindOneByElevationId(int elevationId)
        {
            // Same shape as FindOne, filtered on ElevID instead of ID; elevationId 7 gives WHERE
            // [ElevID] = 7.
            return FindOneWithQuery(
                "SELECT * FROM " +
                $"[{FrameLaborTableName}] " +
                $"WHERE [{ElevationIdFieldName}] = {elevationId}");
        }

        /// <inheritdoc />
        public IEnumerable<FrameLabor> FindByJobId(int jobId)
        {
            // Builds a query matching the rows with this JobID and hands it to FindManyWithQuery;
            // jobId 3 gives WHERE [JobID] = 3.
            return FindManyWithQuery(
                "SELECT * FROM " +
                $"[{FrameLaborTableName}] " +
                $"WHERE [{JobIdFieldName}] = {jobId}");
        }

        /// <inheritdoc />
        protected override FrameLabor CreateEntityFromFields(Fields f)
        {
            // Fields are looked up by column name, so the column order of SELECT * does not
            // matter. Each column except ID uses `as T?` with ??, so both a database null and a
            // value of an unexpected boxed type fall back to 0, or to null for FrameType. For
            // example, a null iCutQty gives CutQuantity 0. ID alone is cast directly and throws
            // InvalidCastException if it is null or not an Int32.
            return new FrameLabor
            {
                Id = (int)f[IdFieldName].Value,
                JobId = (f[JobIdFieldName].Value as int?) ?? 0,
                ElevationId = (f[ElevationIdFieldName].Value as int?) ?? 0,
                FrameType = f[FrameTypeFieldName].Value as string,
                CutQuantity = (f[CutQuantityFieldName].Value as short?) ?? 0,
                TimePerCut = (f[TimePerCutFieldName].Value as float?) ?? 0.0f,
                JointQuantity = (f[JointQuantityFieldName].Value as short?) ?? 0,
                FabTimePerJoint = (f[FabTimePerJointFieldName].Value as float?) ?? 0.0f,
                FabTimePerElev = (f[FabTimePerElevFieldName].Value as float?) ?? 0.0f,
                InstallPerJoint = (f[InstallPerJointFieldName].Value as float?) ?? 0.0f,
                InstallPerElev = (f[InstallPerElevFieldName].Value as float?) ?? 0.0f,
                FacePressPlateTime = (f[FacePressPlateTimeFieldName].Value as float?) ?? 0.0f,
                RowCount = (f[RowCountFieldName].Value as short?) ?? 0,
                SwTDoorQuantity = (f[SwTDoorQuantityFieldName].Value as short?) ?? 0,
                SnTDoorQuantity = (f[SnTDoorQuantityFieldName].Value as short?) ?? 0,
                SingleDrnTFab = (f[SingleDrnTFabFieldName].Value as float?) ?? 0.0f,
                SingleDrnTInstall = (f[SingleDrnTInstallFieldName].Value as float?) ?? 0.0f,
                SingleDrwTFab = (f[SingleDrwTFabFieldName].Value as float?) ?? 0.0f,
                SingleDrwTInstall = (f[SingleDrwTInstallFieldName].Value as float?) ?? 0.0f,
                PwTDoorQuantity = (f[PwTDoorQuantityFieldName].Value as short?) ?? 0,
                PnTDoorQuantity = (f[PnTDoorQuantityFieldName].Value as short?) ?? 0,
                PairDrnTFab = (f[PairDrnTFabFieldName].Value as float?) ?? 0.0f,
                PairDrnTInstall = (f[PairDrnTInstallFieldName].Value as float?) ?? 0.0f,
                PairDrwTFab = (f[PairDrwTFabFieldName].Value as float?) ?? 0.0f,
                PairDrwTInstall = (f[PairDrwTInstallFieldName].Value as float?) ?? 0.0f,
                DoorAdjust = (f[DoorAdjustFieldName].Value as float?) ?? 0.0f,
                DrHrdwrFab = (f[DrHrdwrFabFieldName].Value as float?) ?? 0.0f,
                DrHrdwrInstall = (f[DrHrdwrInstallFieldName].Value as float?) ?? 0.0f,
                AddedVinylInstall = (f[AddedVinylInstallFieldName].Value as float?) ?? 0.0f,
                GlassCutting = (f[GlassCuttingFieldName].Value as float?) ?? 0.0f,
                PerimeterCaulk = (f[PerimeterCaulkFieldName].Value as float?) ?? 0.0f,
                AddedCaulking = (f[AddedCaulkingFieldName].Value as float?) ?? 0.0f,
                StructuralSealant = (f[StructuralSealantFieldName].Value as float?) ?? 0.0f,
                MiscClipsPutty = (f[MiscClipsPuttyFieldName].Value as float?) ?? 0.0f,
                BreakMetalInstall = (f[BreakMetalInstallFieldName].Value as float?) ?? 0.0f,
                MiscElevLabor = (f[MiscElevLaborFieldName].Value as float?) ?? 0.0f,
                FabRate = (f[FabRateFieldName].Value as decimal?) ?? 0.0m,
                InstallRate = (f[InstallRateFieldName].Value as decimal?) ?? 0.0m,
                GlazingRate = (f[GlazingRateFieldName].Value as decimal?) ?? 0.0m,
                MiscRate = (f[MiscRateFieldName].Value as decimal?) ?? 0.0m,
                FabTimePerPanel = (f[FabTimePerPanelFieldName].Value as float?) ?? 0.0f,
                InstallPerPanel = (f[InstallPerPanelFieldName].Value as float?) ?? 0.0f
            };
        }

        /// <inheritdoc />
        public void Update(FrameLabor frameLabor)
        {
            // The same connection guard as in Insert, with "Update" formatted into the message.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    string.Format(
                        InvalidConnectionErrorMessage,
                        nameof(Update)));
            }

            // Builds one UPDATE that rewrites every column in the INSERT list from the entity.
            // Fields that did not change are written back too, so a partly filled FrameLabor
            // overwrites stored values with its own. Each assignment ends with AppendLine, giving
            // one "column = value" per line; the line breaks are only whitespace to the SQL.
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("UPDATE ");
            queryBuilder.Append(FrameLaborTableName);
            queryBuilder.Append(" SET ");
            queryBuilder.Append(JobIdFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.JobId);
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(ElevationIdFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.ElevationId);
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(FrameTypeFieldName);
            queryBuilder.Append(" = ");
            // FrameType goes through the same helper as in Insert; every other value in the SET
            // list is unquoted.
            queryBuilder.Append(EscapedStringWithQuotes(frameLabor.FrameType));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(CutQuantityFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.CutQuantity);
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(TimePerCutFieldName);
            queryBuilder.Append(" = ");
            // The invariant culture is used for the same reason as in Insert: a comma decimal
            // separator would end this assignment early and break the SET list.
            queryBuilder.Append(frameLabor.TimePerCut.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(JointQuantityFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.JointQuantity);
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(FabTimePerJointFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.FabTimePerJoint.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(FabTimePerElevFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.FabTimePerElev.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(InstallPerJointFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.InstallPerJoint.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(InstallPerElevFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.InstallPerElev.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(FacePressPlateTimeFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.FacePressPlateTime.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(RowCountFieldName);
            queryBuilder.Append(" = ");
            // Shorts and ints are appended unquoted here too, with no culture argument.
            queryBuilder.Append(frameLabor.RowCount);
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(SwTDoorQuantityFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.SwTDoorQuantity);
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(SnTDoorQuantityFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.SnTDoorQuantity);
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(SingleDrnTFabFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.SingleDrnTFab.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(SingleDrnTInstallFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.SingleDrnTInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(SingleDrwTFabFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.SingleDrwTFab.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(SingleDrwTInstallFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.SingleDrwTInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(PwTDoorQuantityFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.PwTDoorQuantity);
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(PnTDoorQuantityFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.PnTDoorQuantity);
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(PairDrnTFabFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.PairDrnTFab.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(PairDrnTInstallFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.PairDrnTInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(PairDrwTFabFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.PairDrwTFab.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(PairDrwTInstallFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.PairDrwTInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(DoorAdjustFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.DoorAdjust.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(DrHrdwrFabFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.DrHrdwrFab.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(DrHrdwrInstallFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.DrHrdwrInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(AddedVinylInstallFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.AddedVinylInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(GlassCuttingFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.GlassCutting.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(PerimeterCaulkFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.PerimeterCaulk.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(AddedCaulkingFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.AddedCaulking.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(StructuralSealantFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.StructuralSealant.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(MiscClipsPuttyFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.MiscClipsPutty.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(BreakMetalInstallFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.BreakMetalInstall.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(MiscElevLaborFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.MiscElevLabor.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(FabRateFieldName);
            queryBuilder.Append(" = ");
            // Rates use invariant formatting as well, so 45.75m is written as 45.75.
            queryBuilder.Append(frameLabor.FabRate.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(InstallRateFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.InstallRate.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(GlazingRateFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.GlazingRate.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(MiscRateFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.MiscRate.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(FabTimePerPanelFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.FabTimePerPanel.ToString(CultureInfo.InvariantCulture));
            queryBuilder.AppendLine(", ");
            queryBuilder.Append(InstallPerPanelFieldName);
            queryBuilder.Append(" = ");
            queryBuilder.Append(frameLabor.InstallPerPanel.ToString(CultureInfo.InvariantCulture));
            // The final assignment ends with a space, not a comma. A column added after
            // InstallPerPanel needs this changed to a comma and must come before the WHERE.
            queryBuilder.AppendLine(" ");
            queryBuilder.AppendLine("WHERE ");
            // The row is found by the entity's Id. If Id is 0, as it may be for an object never
            // passed through Insert, only a row whose ID is 0 would match.
            queryBuilder.AppendLine($"{IdFieldName} = {frameLabor.Id}");

            // The row count comes back the same way as in Insert: a boxed object, unboxed with an
            // int cast.
            object recordsAffected;
            Connection.Execute(
                queryBuilder.ToString(),
                out recordsAffected,
                (int)CommandTypeEnum.adCmdUnspecified);
            // No matching row, for example an Id that was deleted, throws with "recordsAffected =
            // 0" in the message. A count above one also throws, but only after the statement has
            // run.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(
                    $"Issue updating {nameof(FrameLabor)} record. " +
                    $"{nameof(recordsAffected)} = {recordsAffected}");
            }
        }
    }
}
