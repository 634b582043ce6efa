/*
 * Stores and loads ElevationModel objects in the Elevations table of an Access database through an
 * ADO connection, and exposes that work to COM clients through IElevationService. Each write
 * builds a literal SQL string from the column-name constants, logs it at debug level, runs it with
 * Connection.Execute and checks the affected-row count. Reads pass a SELECT to the base class, and
 * CreateEntityFromFields turns a row's fields into a model. Splice commands are stored in ten
 * fixed columns, pVertCut0 to pVertCut9, one per splice index. Insert, Update, UpdateFinishByJobId
 * and CreateEntityFromFields throw unless a connection has been set and is open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// The Guid attribute fixes the class's COM identity. ClassInterfaceType.None with
    /// ComDefaultInterface means COM callers reach it only through IElevationService, so a method
    /// meant for COM must also be declared on that interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("f70c82d7-963f-4d8f-927e-d3a49d2410df")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IElevationService))]
    public class ElevationService : AdoEntityServiceBase<ElevationModel>, IElevationService
    {
        /// <summary>
        /// These are the column names of the Elevations table, and every query here is built from
        /// them. The exception is the pVertCut columns, whose names the loops build as "pVertCut"
        /// plus an index.
        /// </summary>
        private const string ElevationTableName = "Elevations";
        private const string JobIdFieldName = "JobID";
        private const string ElevationIdFieldName = "ElevID";
        private const string FrameIdFieldName = "FrameID";
        private const string NameFieldName = "sElevName";
        private const string SortIndexFieldName = "iElevSort";
        private const string QuantityFieldName = "iQuantity";
        private const string FinishIdFieldName = "FinishID";
        private const string FinishColorFieldName = "sFinishColor";
        private const string FinishColumnFieldName = "iFinishCol";
        private const string UnitAccuracyFieldName = "lUnitAccuracy";
        private const string ElevHeightFieldName = "pElevHeight";
        private const string ElevWidthFieldName = "pElevWidth";
        private const string ElevHeightStringFieldName = "sElevHeight";
        private const string ElevWidthStringFieldName = "sElevWidth";
        private const string OriginalWidthFieldName = "pOriginalWidth";
        private const string NumPanelsFieldName = "iNumPanels";
        private const string FrameAreaFieldName = "pFrameArea";
        private const string FramePerimeterFieldName = "pFramePerimeter";
        private const string GlassCountFieldName = "lGlassCount";
        private const string GlassAreaFieldName = "pGlassArea";
        private const string GlassPerimeterFieldName = "pGlassPerimeter";
        private const string DoorAreaFieldName = "pDoorArea";
        private const string DoorPerimeterFieldName = "pDoorPerimeter";
        /// <summary>
        /// Update writes these four door counts. Insert does not include them, and
        /// CreateEntityFromFields does not read them back.
        /// </summary>
        private const string SDoorwTCountFieldName = "iSDoorwTCount";
        private const string SDoornTCountFieldName = "iSDoornTCount";
        private const string PDoorwTCountFieldName = "iPDoorwTCount";
        private const string PDoornTCountFieldName = "iPDoornTCount";
        private const string CutsFieldName = "lCuts";
        private const string JointsFieldName = "lJoints";
        private const string RowsFieldName = "iRows";
        private const string FabManUnitsFieldName = "pFabManUnits";
        private const string InstallManUnitsFieldName = "pInstallManUnits";
        /// <summary>
        /// These are the ten splice-position columns. The read and write loops build the same names
        /// from an index of 0 to 9 instead of using these constants.
        /// </summary>
        private const string VertCut0FieldName = "pVertCut0";
        private const string VertCut1FieldName = "pVertCut1";
        private const string VertCut2FieldName = "pVertCut2";
        private const string VertCut3FieldName = "pVertCut3";
        private const string VertCut4FieldName = "pVertCut4";
        private const string VertCut5FieldName = "pVertCut5";
        private const string VertCut6FieldName = "pVertCut6";
        private const string VertCut7FieldName = "pVertCut7";
        private const string VertCut8FieldName = "pVertCut8";
        private const string VertCut9FieldName = "pVertCut9";
        private const string UserIdFieldName = "UserID";
        private const string LastModifiedFieldName = "dEditDate";
        private const string LinealTotalFieldName = "pLinealTotal";
        private const string CodeFieldName = "Code";
        private const string TypeFieldName = "Type";
        
        
        // Initialize instance of the data access service with provided database connection provider
        public ElevationService(IVendorConnectionProvider connectionProvider)
            : base(log4net.LogManager.GetLogger("ElevationService"))
        {
            // Keeps the provider's connection object, and every method then uses it through the
            // base Connection property.
            Connection = connectionProvider.Connection;
        }

        /// <summary>
        /// COM activation needs a parameterless constructor. This one leaves Connection unset, so
        /// an open connection must be assigned before calling the guarded members, or they throw
        /// InvalidOperationException.
        /// </summary>
        public ElevationService()
            : base (log4net.LogManager.GetLogger("ElevationService"))
        {
        }

        /// <exception cref="InvalidOperationException">If the internal ADO connection has not been initialized.</exception>
        /// <exception cref="Exception">Failed to insert elevation into the database.</exception>
        public void Insert(ElevationModel elevation)
        {
            // A missing or closed connection fails at once, with the operation name in the
            // message, before any SQL is built.
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }
            // A Standard elevation must reference a framing system, while other types may be
            // stored with FrameId 0. The check runs before any SQL is built, so nothing is written
            // when it fails.
            if (elevation.FrameId == 0 && elevation.Type == ElevationType.Standard)
            {
                throw new InvalidOperationException("Validation Error: Attempted to insert a 'Standard' Type Elevation but no Framing System ID was set.");
            }
            // The column list and the VALUES list are built in the same order. Adding or moving a
            // column means changing both halves at the same position, or values land in the wrong
            // columns.
            var query = new System.Text.StringBuilder();
            query.Append("INSERT INTO ");
            query.Append("[" + ElevationTableName + "] (");
            query.Append(JobIdFieldName + ", ");
            query.Append(FrameIdFieldName + ", ");
            query.Append(NameFieldName + ", ");
            query.Append(CodeFieldName + ", ");
            query.Append(TypeFieldName + ", ");
            query.Append(SortIndexFieldName + ", ");
            query.Append(QuantityFieldName + ", ");
            query.Append(FinishColorFieldName + ", ");
            query.Append(FinishColumnFieldName + ", ");
            query.Append(ElevHeightFieldName + ", ");
            query.Append(ElevWidthFieldName + ", ");
            query.Append(ElevHeightStringFieldName + ", ");
            query.Append(ElevWidthStringFieldName + ", ");
            query.Append(OriginalWidthFieldName + ", ");
            query.Append(NumPanelsFieldName + ", ");
            query.Append(FrameAreaFieldName + ", ");
            query.Append(FramePerimeterFieldName + ", ");
            query.Append(GlassCountFieldName + ", ");
            query.Append(GlassAreaFieldName + ", ");
            query.Append(GlassPerimeterFieldName + ", ");
            query.Append(DoorAreaFieldName + ", ");
            query.Append(DoorPerimeterFieldName + ", ");
            // Adds pVertCut0 through pVertCut9, matching the ten values the splice loop appends
            // further down.
            for (int i = 0; i <= 9; i++) query.Append("pVertCut" + i + ", ");
            query.Append(LastModifiedFieldName + ", ");
            query.Append(LinealTotalFieldName);
            query.Append(") VALUES (");
            query.Append(elevation.JobId);
            query.Append(", ");
            query.Append(elevation.FrameId);
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(elevation.Name));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(elevation.Code));
            query.Append(", ");
            query.Append((int)elevation.Type);
            query.Append(", ");
            query.Append(elevation.SortIndex);
            query.Append(", ");
            query.Append(elevation.Quantity);
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(elevation.FinishColor));
            query.Append(", ");
            query.Append(elevation.FinishColumn);
            query.Append(", ");
            // Numbers use the invariant culture so the decimal separator is always a point. Under
            // a culture such as German, 84.5 would print as 84,5, and the comma would split it
            // into two SQL values.
            query.Append(elevation.OriginalHeight.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(elevation.ActualWidth.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            // Height and width are stored twice, as numbers and as quoted text with the same
            // invariant formatting. An OriginalHeight of 84.5 writes 84.5 to pElevHeight and
            // '84.5' to sElevHeight.
            query.Append(EscapedStringWithQuotes(elevation.OriginalHeight.ToString(CultureInfo.InvariantCulture)));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(elevation.ActualWidth.ToString(CultureInfo.InvariantCulture)));
            query.Append(", ");
            query.Append(elevation.OriginalWidth.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(elevation.NumberOfPanels);
            query.Append(", ");
            query.Append(elevation.FrameArea.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(elevation.FramePerimeter.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(elevation.GlassCount);
            query.Append(", ");
            query.Append(elevation.GlassArea.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(elevation.GlassPerimeter.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(elevation.DoorArea.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(elevation.DoorPerimeter.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            // Appends one value per splice index from 0 to 9: the first splice with that Index
            // supplies its Position, and a missing index writes 0. With one splice at Index 2 and
            // Position 36.5, the values are 0, 0, 36.5, then seven more 0s. Splices with indexes
            // outside 0 to 9 are not stored, and a later splice that repeats an Index is ignored.
            for (int i = 0; i <= 9; i++)
            {
                SpliceCommand sc = elevation.Splices.FirstOrDefault(x => x.Index == i);
                if (sc != null)
                {
                    query.Append(sc.Position.ToString(CultureInfo.InvariantCulture));
                    query.Append(", ");
                }
                else
                {
                    query.Append("0");
                    query.Append(", ");
                }
            }
            // Insert keeps the model's own LastModified, whereas Update stamps the current time.
            query.Append(DateToDbString(elevation.LastModified));
            query.Append(", ");
            query.Append(elevation.LinealTotal.ToString(CultureInfo.InvariantCulture));
            query.Append(")");

            string sql = query.ToString();
            _logger.Debug(sql);

            object countRecordsAffected;
            // Execute returns the affected-row count through the out parameter as a boxed object,
            // which is unboxed to int below.
            Connection.Execute(sql, out countRecordsAffected);
            // Exactly one row must be added. Any other count throws, and the model's Id is then
            // left unchanged.
            if ((int)countRecordsAffected != 1)
            {
                throw new Exception("Failed to insert elevation into the database.");
            }
            // The new key is fetched only after the insert is confirmed, and is stored on the
            // model so the caller can use elevation.Id as soon as Insert returns.
            elevation.Id = GetLastIdentity();
        }

        /// <exception cref="InvalidOperationException">If the internal ADO connection has not been initialized.</exception>
        /// <exception cref="Exception">If one elevations were not found for the specified <see cref="ElevationModel.Id"/>.</exception>
        public ElevationModel FindOne(int elevationId)
        {
            // Selects by primary key. The base class's FindOneWithQuery decides what happens when
            // no row matches.
            return FindOneWithQuery("SELECT * FROM [" + ElevationTableName + "] " +
                          "WHERE [" + ElevationIdFieldName + "] = " + elevationId);
        }

        /// <exception cref="InvalidOperationException">If the internal ADO connection has not been initialized.</exception>
        /// <exception cref="Exception">If elevations were not found.</exception>
        public IEnumerable<ElevationModel> FindByJobId(int jobId)
        {
            // Returns the job's elevations in whatever order the database yields them. No ORDER BY
            // is applied, so a caller that needs SortIndex order must sort the result itself.
            return FindManyWithQuery(string.Format("SELECT * FROM [{0}] WHERE [{1}] = {2}", ElevationTableName, JobIdFieldName, jobId));
        }

        /// <exception cref="InvalidOperationException">If the internal ADO connection has not been initialized.</exception>
        [Obsolete("For Interop Only")]
        public ElevationModelList GetByJobId(int jobId)
        {
            // Copies the job's elevations into an ElevationModelList for interop callers, who are
            // the intended users according to the Obsolete attribute.
            return new ElevationModelList(FindByJobId(jobId));
        }

        /// <exception cref="InvalidOperationException">If the internal ADO connection has not been initialized.</exception>
        /// <exception cref="NullReferenceException">Fields param is null</exception>
        /// <exception cref="ArgumentException">Fields is either empty or doesn't contain the expected field names</exception>
        /// <exception cref="FormatException">Unable to cast an ADO field value to the desired type.</exception>
        /// <exception cref="InvalidCastException">Unable to cast an ADO field value to the desired type.</exception>
        /// <exception cref="OverflowException">Numeric conversion result is too large.</exception>
        protected override ElevationModel CreateEntityFromFields(ADODB.Fields f)
        {
            // Applies the same open-connection check as the public members, once for each row
            // mapped.
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "CreateEntityFromFields"));
            }
            // JobID and ElevID are unboxed directly, so a null or non-int value throws. Every
            // other column uses "as T? ?? default", so a null, or a value whose boxed type differs
            // from T (for example a short read as int?), becomes the default. Quantity and
            // NumberOfPanels default to 1, Type to Standard and FinishColor to an empty string,
            // while Name and Code may stay null.
            var item = new ElevationModel
            {
                JobId = (int)f[JobIdFieldName].Value,
                Id = (int)f[ElevationIdFieldName].Value,
                FrameId = f[FrameIdFieldName].Value as int? ?? 0,
                Name = f[NameFieldName].Value as string,
                Code = f[CodeFieldName].Value as string,
                Type = (ElevationType)(f[TypeFieldName].Value as int? ?? (int)ElevationType.Standard),
                SortIndex = f[SortIndexFieldName].Value as short? ?? 0,
                Quantity = f[QuantityFieldName].Value as int? ?? 1,
                FinishColor = (f[FinishColorFieldName].Value as string) ?? string.Empty,
                FinishColumn = f[FinishColumnFieldName].Value as short? ?? 0,
                OriginalHeight = f[ElevHeightFieldName].Value as double? ?? 0.0,
                ActualWidth = f[ElevWidthFieldName].Value as double? ?? 0.0,
                OriginalWidth = f[OriginalWidthFieldName].Value as float? ?? 0,
                NumberOfPanels = f[NumPanelsFieldName].Value as short? ?? 1,
                FrameArea = f[FrameAreaFieldName].Value as float? ?? 0,
                FramePerimeter = f[FramePerimeterFieldName].Value as float? ?? 0,
                GlassCount = f[GlassCountFieldName].Value as int? ?? 0,
                GlassArea = f[GlassAreaFieldName].Value as double? ?? 0.0,
                GlassPerimeter = f[GlassPerimeterFieldName].Value as double? ?? 0.0,
                DoorArea = f[DoorAreaFieldName].Value as double? ?? 0.0,
                DoorPerimeter = f[DoorPerimeterFieldName].Value as double? ?? 0.0,
                LinealTotal = f[LinealTotalFieldName].Value as double? ?? 0.0,
                LastModified = Convert.ToDateTime(f[LastModifiedFieldName].Value),
                NumberOfCuts = f[CutsFieldName].Value as int? ?? 0,
                NumberOfJoints = f[JointsFieldName].Value as int? ?? 0,
                Splices = new SpliceCommandList()
            };
            // Rebuilds splices from the ten columns, and only positive values become SpliceCommand
            // entries. For example, pVertCut3 = 12.25 gives a splice with Index 3 and Position
            // 12.25. A 0, such as the one written for a missing index, produces no splice, so a
            // splice saved with a zero or negative Position is not restored on reload.
            for (int i = 0; i <= 9; i++)
            {
                // The column is read as float. A value stored as another numeric type fails the
                // as-cast and counts as 0, so it produces no splice.
                float cut = f["pVertCut" + i].Value as float? ?? 0f;
                if (cut > 0)
                {
                    var splice = new SpliceCommand {Index = i, Position = cut};
                    item.Splices.Add(splice);
                }
            }
            return item;
        }

        /// <exception cref="InvalidOperationException">If the internal ADO connection has not been initialized.</exception>
        /// <exception cref="Exception">Issue updating Elevation record. recordsAffected = {recordsAffected}"</exception>
        /// <exception cref="NullReferenceException">Either elevation param or it's splices are null</exception>
        public void Update(ElevationModel elevation)
        {
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // One timestamp is taken and used both in the SQL and, after success, on the model, so
            // the stored row and the model get the same instant.
            DateTime now = DateTime.Now;
            var query = new System.Text.StringBuilder();
            query.Append("UPDATE ");
            query.Append(ElevationTableName);
            query.Append(" SET ");

            // Rewrites every mapped column from the model, including the door counts, cuts, joints
            // and row count that Insert does not write. A property left at its default overwrites
            // whatever the row held.
            query.Append(JobIdFieldName); query.Append(" = "); query.Append(elevation.JobId); query.AppendLine(", ");
            query.Append(FrameIdFieldName); query.Append(" = "); query.Append(elevation.FrameId); query.AppendLine(", ");
            query.Append(NameFieldName); query.Append(" = "); query.Append(EscapedStringWithQuotes(elevation.Name)); query.AppendLine(", ");
            query.Append(CodeFieldName); query.Append(" = "); query.Append(EscapedStringWithQuotes(elevation.Code)); query.AppendLine(", ");
            query.Append(TypeFieldName); query.Append(" = "); query.Append((int)elevation.Type); query.AppendLine(", ");
            query.Append(SortIndexFieldName); query.Append(" = "); query.Append(elevation.SortIndex); query.AppendLine(", ");
            query.Append(QuantityFieldName); query.Append(" = "); query.Append(elevation.Quantity); query.AppendLine(", ");
            query.Append(FinishColorFieldName); query.Append(" = "); query.Append(EscapedStringWithQuotes(elevation.FinishColor)); query.AppendLine(", ");
            query.Append(FinishColumnFieldName); query.Append(" = "); query.Append(elevation.FinishColumn); query.AppendLine(", ");
            query.Append(ElevHeightFieldName); query.Append(" = "); query.Append(elevation.OriginalHeight.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(ElevWidthFieldName); query.Append(" = "); query.Append(elevation.ActualWidth.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(ElevHeightStringFieldName); query.Append(" = "); query.Append(EscapedStringWithQuotes(elevation.OriginalHeight.ToString(CultureInfo.InvariantCulture))); query.AppendLine(", ");
            query.Append(ElevWidthStringFieldName); query.Append(" = "); query.Append(EscapedStringWithQuotes(elevation.ActualWidth.ToString(CultureInfo.InvariantCulture))); query.AppendLine(", ");
            query.Append(OriginalWidthFieldName); query.Append(" = "); query.Append(elevation.OriginalWidth.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(NumPanelsFieldName); query.Append(" = "); query.Append(elevation.NumberOfPanels); query.AppendLine(", ");
            query.Append(FrameAreaFieldName); query.Append(" = "); query.Append(elevation.FrameArea.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(FramePerimeterFieldName); query.Append(" = "); query.Append(elevation.FramePerimeter.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(GlassCountFieldName); query.Append(" = "); query.Append(elevation.GlassCount); query.AppendLine(", ");
            query.Append(GlassAreaFieldName); query.Append(" = "); query.Append(elevation.GlassArea.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(GlassPerimeterFieldName); query.Append(" = "); query.Append(elevation.GlassPerimeter.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(DoorAreaFieldName); query.Append(" = "); query.Append(elevation.DoorArea.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(DoorPerimeterFieldName); query.Append(" = "); query.Append(elevation.DoorPerimeter.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(SDoorwTCountFieldName); query.Append(" = "); query.Append(elevation.SingleDoorCount); query.AppendLine(", ");
            query.Append(SDoornTCountFieldName); query.Append(" = "); query.Append(elevation.SingleNonTransomDoorCount); query.AppendLine(", ");
            query.Append(PDoorwTCountFieldName); query.Append(" = "); query.Append(elevation.PairedDoorsCount); query.AppendLine(", ");
            query.Append(PDoornTCountFieldName); query.Append(" = "); query.Append(elevation.PairedNonTransomDoorsCount); query.AppendLine(", ");
            query.Append(CutsFieldName); query.Append(" = "); query.Append(elevation.CutCount); query.AppendLine(", ");
            query.Append(JointsFieldName); query.Append(" = "); query.Append(elevation.JointCount); query.AppendLine(", ");
            query.Append(RowsFieldName); query.Append(" = "); query.Append(elevation.RowCount); query.AppendLine(", ");
            // Uses the same splice mapping as Insert: each index from 0 to 9 takes the first
            // matching splice's Position or 0. A splice removed from the model is therefore
            // cleared in the row.
            for (int i = 0; i <= 9; i++)
            {
                SpliceCommand sc = elevation.Splices.FirstOrDefault(x => x.Index == i);
                if (sc != null)
                {
                    query.Append("pVertCut" + i);
                    query.Append(" = ");
                    query.Append(sc.Position.ToString(CultureInfo.InvariantCulture));
                    query.AppendLine(", ");
                }
                else
                {
                    query.Append("pVertCut" + i);
                    query.Append(" = ");
                    query.Append("0");
                    query.AppendLine(", ");
                }
            }
            query.Append(LastModifiedFieldName); query.Append(" = "); query.Append(DateToDbString(now)); query.AppendLine(", ");
            // The last assignment ends with a space instead of a comma, because a trailing comma
            // before WHERE would be invalid SQL.
            query.Append(LinealTotalFieldName); query.Append(" = "); query.Append(elevation.LinealTotal.ToString(CultureInfo.InvariantCulture)); query.AppendLine(" ");

            query.AppendLine("WHERE ");
            // Matches on the model's Id. An Id that does not exist affects no rows and triggers
            // the exception below.
            query.AppendLine(ElevationIdFieldName + " = " + elevation.Id);

            string sql = query.ToString();
            _logger.Debug(sql);
            object recordsAffected;
            Connection.Execute(sql, out recordsAffected);
            // Any count other than one throws. The model's LastModified is assigned only after
            // this check passes, so a failed update leaves the model's timestamp unchanged.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating Elevation record. recordsAffected = {0}", recordsAffected));
            }
            elevation.LastModified = now;
        }

        /// <exception cref="InvalidOperationException">If the internal ADO connection has not been initialized.</exception>
        public void UpdateFinishByJobId(int jobId, string finishName, int finishIndex)
        {
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // Sets the finish colour and column on every elevation of the job in one statement and
            // stamps each row with the same time. No model objects are touched, so elevations
            // already loaded keep their old finish until they are read again.
            DateTime now = DateTime.Now;
            var query = new System.Text.StringBuilder();
            query.Append("UPDATE ");
            query.Append(ElevationTableName);
            query.Append(" SET ");

            query.Append(FinishColorFieldName); query.Append(" = "); query.Append(EscapedStringWithQuotes(finishName)); query.AppendLine(", ");
            query.Append(FinishColumnFieldName); query.Append(" = "); query.Append(finishIndex); query.AppendLine(", ");
            query.Append(LastModifiedFieldName); query.Append(" = "); query.Append(DateToDbString(now)); query.AppendLine(" ");

            query.AppendLine("WHERE ");
            query.AppendLine(JobIdFieldName + " = " + jobId);

            string sql = query.ToString();
            _logger.Debug(sql);
            object recordsAffected;
            // The affected-row count is not checked, so a job with no elevations or with several
            // elevations completes without error.
            Connection.Execute(sql, out recordsAffected);
        }

        /// <exception cref="Exception">If no record was found for the specified <see cref="ElevationModel.Id"/>, or failed to remove the entity from the database.</exception>
        public void Delete(int elevationId)
        {
            // Deletes by primary key, building the statement from the same constants as the
            // queries above.
            string sql = string.Format("DELETE FROM [{0}] WHERE [{1}] = {2}", ElevationTableName, ElevationIdFieldName, elevationId);
            _logger.Debug(sql);
            object recordsAffected;
            Connection.Execute(sql, out recordsAffected);
            // Exactly one row must be removed. Deleting an Id that is already gone throws, so
            // calling Delete twice for the same elevation fails on the second call.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Attempted to remove the elevation with ID '{0}' but no record was found in the database.", elevationId));
            }
        }
    }
}
