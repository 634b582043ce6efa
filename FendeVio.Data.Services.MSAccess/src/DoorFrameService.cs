/*
 * Reads and writes door frame rows in a vendor database over an ADO connection, building each SQL
 * statement as text from the column-name constants. The constructor fixes the shared connection
 * and vendor directory that every later call relies on. Inserts and updates send every mapped
 * column and require exactly one affected row. Reads go through the base class query helpers, with
 * CreateEntityFromFields mapping each row onto a DoorFrame. The single-frame finders can also
 * attach component parts, grouped by component ID, from the part service. Deletes remove the
 * frames' part rows before the frame rows themselves.
 */
namespace FendeVio.Data.Services.MSAccess
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using FendeVio.Entities;

    /// <summary>
    /// Service for accessing DoorFrame data in vendors
    /// </summary>
    [ComVisible(true)]
    [Guid("fe84e643-8747-487c-b22c-80bbafa1dfcc")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DoorFrameService : AdoEntityServiceBase<DoorFrame>, IDoorFrameService
    {
        /// <summary>
        /// Table used by every statement in this class; some statements bracket it as [DoorFrames]
        /// and some use it bare.
        /// </summary>
        private const string TableName = "DoorFrames";
        /// <summary>
        /// Column names of the table. Insert, Update and CreateEntityFromFields each list the
        /// columns themselves, so adding a column means editing all three. In Insert, the column
        /// order must match the order of the VALUES list.
        /// </summary>
        private const string DoorFrameIdFieldName = "DoorFrameID";
        private const string JobIdFieldName = "JobID";
        private const string ElevationIdFieldName = "ElevID";
        private const string PanelNumFieldName = "iPanelNum";
        private const string DescriptionFieldName = "sDescription";
        private const string EntranceTypeFieldName = "sEntranceType";
        private const string FrameStyleFieldName = "sFrameStyle";
        private const string PivotTypeFieldName = "sPivotType";
        private const string HingedFieldName = "sHinged";
        private const string ClosureFieldName = "sClosure";
        private const string SwingFieldName = "sSwing";
        private const string HeadProfileFieldName = "pHeadProfile";
        private const string ProfileFieldName = "pProfile";
        private const string FrameHeightFieldName = "pFrameHeight";
        private const string FrameWidthFieldName = "pFrameWidth";
        private const string SubFrameFieldName = "bSubFrame";
        private const string WhereStopFieldName = "iWhereStop";
        private const string TranStopProfileFieldName = "pTranStopProfile";
        private const string TranGlAddFieldName = "pTranGlAdd";
        private const string DoorLeftJambDetailFilePathFieldName = "sDoorLeftJambFilename";
        private const string DoorLeftJambDetailLabelFieldName = "sDoorLeftJambDetLbl";
        private const string DoorRightJambDetailFilePathFieldName = "sDoorRightJambFilename";
        private const string DoorRightJambDetailLabelFieldName = "sDoorRightJambDetLbl";
        private const string DoorHeadDetailFilePathFieldName = "sDoorHeadFilename";
        private const string DoorHeadDetailLabelFieldName = "sDoorHeadDetLbl";
        private const string DoorThresholdDetailFilePathFieldName = "sDoorThresholdFilename";
        private const string DoorThresholdDetailLabelFieldName = "sDoorThresholdDetLbl";
        private const string UrlFieldName = "sWebAddress";
        private const string NotesFieldName = "mNotes";
        private const string UserIdFieldName = "UserID";
        private const string LastModifiedFieldName = "dEditDate";
        private const string OriginalIdFieldName = "DefaultID";
        private const string IsFavoriteFieldName = "bFavorites";
        private const string TransomVerticalProfileFieldName = "pVertStopProfile";
        private const string TransomHorizontalATDFieldName = "pHozGlAdd";
        private const string FillerForSidelitesOnlyFieldName = "bFillerForSidelitesOnly";
        private const string SideliteFillerHandlingFieldName = "SideliteFillerHandling";

        /// <summary>
        /// Part service used both to load a frame's component parts and to delete them by frame ID.
        /// </summary>
        private readonly IDoorFrameComponentPartService doorFrameComponentPartService;

        /// <summary>Initializes a new instance of the <see cref="DoorFrameService"/> class.</summary>
        /// <param name="provider">Vendor database connection provider.</param>
        /// <param name="doorFrameComponentPartService">Service for querying the parts containing information about a door frame.</param>
        public DoorFrameService(
            IVendorConnectionProvider provider,
            IDoorFrameComponentPartService doorFrameComponentPartService)
            : base(log4net.LogManager.GetLogger("DoorFrameService"))
        {
            // The connection is read once here and kept; later methods check its state before most
            // writes rather than fetching a new one.
            this.Connection = provider.Connection;
            this.doorFrameComponentPartService = doorFrameComponentPartService;
            // Holds the directory part of the database file path, e.g. D:\Data\vendor.mdb gives
            // D:\Data. CreateEntityFromFields builds each entity's DetailsDirectory from it as
            // D:\Data\Vendor Details\ with a trailing separator.
            this.VendorDirectory = Path.GetDirectoryName((this.Connection).GetDatabaseFilePath());
        }

        /// <summary>Gets the vendor working directory.</summary>
        public string VendorDirectory { get; private set; }

        /// <summary>Inserts the given entity into the repository</summary>
        /// <param name="doorFrame">DoorFrame including fields to be stored</param>
        public void Insert(DoorFrame doorFrame)
        {
            // A State of 0 is the ADO closed state, so a missing or closed connection fails fast
            // before any SQL is built.
            if (this.Connection == null || this.Connection.State == 0)
            {
                throw new InvalidOperationException(string.Format(
                    InvalidConnectionErrorMessage,
                    "Insert"));
            }

            // The column list here and the VALUES list below are positional pairs. Inserting or
            // removing an entry in one without the same change in the other shifts every later
            // value into the wrong column.
            StringBuilder query = new StringBuilder();
            query.Append("INSERT INTO ");
            query.Append(TableName);
            query.Append(" (");
            query.Append(JobIdFieldName);
            query.Append(", ");
            query.Append(ElevationIdFieldName);
            query.Append(", ");
            query.Append(PanelNumFieldName);
            query.Append(", ");
            query.Append(DescriptionFieldName);
            query.Append(", ");
            query.Append(EntranceTypeFieldName);
            query.Append(", ");
            query.Append(FrameStyleFieldName);
            query.Append(", ");
            query.Append(PivotTypeFieldName);
            query.Append(", ");
            query.Append(HingedFieldName);
            query.Append(", ");
            query.Append(ClosureFieldName);
            query.Append(", ");
            query.Append(SwingFieldName);
            query.Append(", ");
            query.Append(HeadProfileFieldName);
            query.Append(", ");
            query.Append(ProfileFieldName);
            query.Append(", ");
            query.Append(FrameHeightFieldName);
            query.Append(", ");
            query.Append(FrameWidthFieldName);
            query.Append(", ");
            query.Append(SubFrameFieldName);
            query.Append(", ");
            query.Append(WhereStopFieldName);
            query.Append(", ");
            query.Append(TranStopProfileFieldName);
            query.Append(", ");
            query.Append(TranGlAddFieldName);
            query.Append(", ");
            query.Append(DoorLeftJambDetailFilePathFieldName);
            query.Append(", ");
            query.Append(DoorLeftJambDetailLabelFieldName);
            query.Append(", ");
            query.Append(DoorRightJambDetailFilePathFieldName);
            query.Append(", ");
            query.Append(DoorRightJambDetailLabelFieldName);
            query.Append(", ");
            query.Append(DoorHeadDetailFilePathFieldName);
            query.Append(", ");
            query.Append(DoorHeadDetailLabelFieldName);
            query.Append(", ");
            query.Append(DoorThresholdDetailFilePathFieldName);
            query.Append(", ");
            query.Append(DoorThresholdDetailLabelFieldName);
            query.Append(", ");
            query.Append(UrlFieldName);
            query.Append(", ");
            query.Append(NotesFieldName);
            query.Append(", ");
            query.Append(LastModifiedFieldName);
            query.Append(", ");
            query.Append(OriginalIdFieldName);
            query.Append(", ");
            query.Append(IsFavoriteFieldName);
            query.Append(", ");
            query.Append(TransomVerticalProfileFieldName);
            query.Append(", ");
            query.Append(TransomHorizontalATDFieldName);
            query.Append(", ");
            query.Append(SideliteFillerHandlingFieldName);
            // DoorFrameID is left out of both lists, so the database assigns the key; it is read
            // back after the insert succeeds.
            query.Append(") VALUES (");
            // Integer values are appended bare, without quotes, as numeric SQL literals.
            query.Append(doorFrame.JobId);
            query.Append(", ");
            query.Append(doorFrame.ElevationId);
            query.Append(", ");
            query.Append(doorFrame.Panel);
            query.Append(", ");
            // Text values pass through the base class EscapedStringWithQuotes helper rather than
            // being appended raw.
            query.Append(EscapedStringWithQuotes(doorFrame.Description));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.EntranceType));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.Style));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.PivotType));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.Hinge));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.Closure));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.Swing));
            query.Append(", ");
            // Floats are formatted with the invariant culture so 1.5 is written as 1.5. Under a
            // culture that uses a decimal comma it would become 1,5, which the comma-separated
            // VALUES list would read as two values.
            query.Append(doorFrame.HeadProfile.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(doorFrame.Profile.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(doorFrame.Height.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(doorFrame.Width.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            // StringBuilder.Append(bool) writes the words True or False into the SQL text.
            query.Append(doorFrame.IsSubFrame);
            query.Append(", ");
            query.Append(doorFrame.StopPositions);
            query.Append(", ");
            query.Append(doorFrame.TransomHorizontalStopProfile.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(doorFrame.TransomAddToVerticalDaylight.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.LeftJambDetailFilePath));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.LeftJambDetailLabel));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.RightJambDetailFilePath));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.RightJambDetailLabel));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.HeadDetailFilePath));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.HeadDetailLabel));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.ThresholdDetailFilePath));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.ThresholdDetailLabel));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.Url));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(doorFrame.Notes));
            query.Append(", ");
            // Insert stores the entity's own LastModified value, whereas Update replaces it with
            // the current time.
            query.Append(DateToDbString(doorFrame.LastModified));
            query.Append(", ");
            query.Append(doorFrame.OriginalId);
            query.Append(", ");
            query.Append(doorFrame.IsFavorite);
            query.Append(", ");
            query.Append(doorFrame.TransomVerticalStopProfile.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(doorFrame.TransomAddToHorizontalDaylight.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            // The enum is written as its integer value, matching the integer cast
            // CreateEntityFromFields applies when reading it back.
            query.Append((int)doorFrame.SideliteFillerHandling);
            query.Append(")");

            object rowsAffected;
            // The affected-row count comes back through the out parameter as an object, and the
            // next line unboxes it to int.
            this.Connection.Execute(query.ToString(), out rowsAffected, -1);
            // Exactly one row must be inserted; any other count raises an exception before the
            // entity is given an ID.
            if ((int)rowsAffected != 1)
            {
                throw new Exception("Failed to insert doorFrame into the database.");
            }

            // The new key is only assigned once the insert is confirmed, so a failed insert leaves
            // doorFrame.Id unchanged.
            doorFrame.Id = this.GetLastIdentity();
        }

        /// <summary>Finds a DoorFrame with the given system ID</summary>
        /// <param name="doorFrameId">System ID of the desired DoorFrame</param>
        /// <param name="includeComponents">Optional boolean to include the components of the DoorFrame</param>
        /// <returns>The DoorFrame associated with the ID or null if not found</returns>
        public DoorFrame FindOne(int doorFrameId, bool includeComponents = true)
        {
            // The ID is not range-checked here, unlike the elevation/panel overload; a
            // non-matching ID yields null.
            return this.FindOneUsingQuery(
                $"SELECT * FROM [{TableName}] " +
                $"WHERE [{DoorFrameIdFieldName}] = {doorFrameId}",
                includeComponents);
        }

        /// <summary>Finds a DoorFrame with the given elevation ID and panel number</summary>
        /// <param name="elevationId">Unique ID of the parent elevation of the desired DoorFrame</param>
        /// <param name="panelNumber">Panel number of the desired DoorFrame</param>
        /// <param name="includeComponents">Optional boolean to include the components of the DoorFrame</param>
        /// <returns>The DoorFrame associated with the panel number in the elevation ID</returns>
        public DoorFrame FindOne(int elevationId, int panelNumber, bool includeComponents = true)
        {
            // Both keys must be positive. Zero or negative values throw before any query runs.
            if (elevationId <= 0)
            {
                throw new ArgumentException("Invalid Elevation Id for query");
            }
            
            if (panelNumber <= 0)
            {
                throw new ArgumentException("Invalid Panel Number for query");
            }
            
            // The elevation and panel number together select the frame, and the components flag is
            // passed through unchanged.
            return this.FindOneUsingQuery(
                $"SELECT * FROM [{TableName}] " +
                $"WHERE [{ElevationIdFieldName}] = {elevationId} AND [{PanelNumFieldName}] = {panelNumber}",
                includeComponents);
        }

        /// <summary>Finds all of the DoorFrames not assigned to a job in the database</summary>
        /// <returns>Enumeration of DoorFrame entities</returns>
        public IEnumerable<DoorFrame> Find()
        {
            // The JobID column is written literally here, but it names the same column as
            // JobIdFieldName. The result therefore matches FindByJobId(0).
            return this.FindManyWithQuery($"SELECT * FROM [{TableName}] WHERE [JobID] = 0");
        }

        /// <summary>Deletes a DoorFrame</summary>
        /// <param name="id">System ID of the DoorFrame to be removed</param>
        public void DeleteById(int id)
        {
            // Non-positive IDs are rejected before anything is deleted.
            if (id <= 0)
            {
                throw new ArgumentException("Invalid Door Id for delete statement");
            }

            // Part rows are removed first, through the part service, and the frame row is deleted
            // afterwards.
            this.doorFrameComponentPartService.DeleteBySystemId(id);

            // DELETE * FROM is the Access form of a single-table delete; the ID is embedded as a
            // numeric literal.
            string query = $"DELETE * FROM [{TableName}] WHERE [{DoorFrameIdFieldName}] = {id}";
            this._logger.Debug(query);

            object rowsAffected;
            this.Connection.Execute(query, out rowsAffected, -1);
            // A count other than one, including zero when no frame had this ID, is reported as a
            // missing record. By this point the part deletion has already been executed.
            if ((int)rowsAffected != 1)
            {
                throw new Exception($"Attempted to remove the door frame with ID '{id}' but no record was found in the database.");
            }
        }

        /// <summary>Finds all of the DoorFrames for a job in the database</summary>
        /// <param name="jobId">The JobID</param>
        /// <returns>Enumeration of DoorFrame entities</returns>
        public IEnumerable<DoorFrame> FindByJobId(int jobId)
        {
            // An empty enumeration, not null, is the natural result when the job has no frames; no
            // argument check is made on jobId.
            return this.FindManyWithQuery(
                $"SELECT * FROM [{TableName}] " +
                $"WHERE [{JobIdFieldName}] = {jobId}");
        }

        /// <summary>Finds all of the DoorFrames for an elevation in the database</summary>
        /// <param name="elevationId">The ElevID</param>
        /// <returns>Enumeration of DoorFrame entities</returns>
        public DoorFrames FindByElevationId(int elevationId)
        {
            // The rows are wrapped in a DoorFrames collection instead of being returned as a bare
            // enumeration. Components are not loaded on this path.
            return new DoorFrames(this.FindManyWithQuery(
                $"SELECT * FROM [{TableName}] " +
                $"WHERE [{ElevationIdFieldName}] = {elevationId}"));
        }

        /// <summary>
        /// Creates an instance of Entity.
        /// </summary>
        /// <param name="f">The fields from recordset.</param>
        /// <returns>An instance of Entity.</returns>
        protected override DoorFrame CreateEntityFromFields(ADODB.Fields f)
        {
            // Nullable columns use the "as T? ?? default" pattern, so a Null value or a value
            // boxed as a different type becomes 0, false or DateTime.MinValue. For example, a Null
            // iPanelNum gives Panel 0. DoorFrameID and SideliteFillerHandling are cast directly
            // instead, so a Null or mismatched value in either column throws rather than
            // defaulting.
            var entity = new DoorFrame
            {
                DetailsDirectory = Path.Combine(this.VendorDirectory, "Vendor Details") + "\\",
                Id = (int)f[DoorFrameIdFieldName].Value,
                JobId = f[JobIdFieldName].Value as int? ?? default(int),
                ElevationId = f[ElevationIdFieldName].Value as int? ?? default(int),
                Panel = f[PanelNumFieldName].Value as short? ?? default(short),
                Description = f[DescriptionFieldName].Value as string,
                EntranceType = f[EntranceTypeFieldName].Value as string,
                Style = f[FrameStyleFieldName].Value as string,
                PivotType = f[PivotTypeFieldName].Value as string,
                Hinge = f[HingedFieldName].Value as string,
                Closure = f[ClosureFieldName].Value as string,
                Swing = f[SwingFieldName].Value as string,
                HeadProfile = f[HeadProfileFieldName].Value as float? ?? default(float),
                Profile = f[ProfileFieldName].Value as float? ?? default(float),
                Height = f[FrameHeightFieldName].Value as float? ?? default(float),
                Width = f[FrameWidthFieldName].Value as float? ?? default(float),
                IsSubFrame = f[SubFrameFieldName].Value as bool? ?? default(bool),
                StopPositions = f[WhereStopFieldName].Value as short? ?? default(short),
                TransomHorizontalStopProfile = f[TranStopProfileFieldName].Value as float? ?? default(float),
                TransomAddToVerticalDaylight = f[TranGlAddFieldName].Value as float? ?? default(float),
                LeftJambDetailFilePath = f[DoorLeftJambDetailFilePathFieldName].Value as string,
                LeftJambDetailLabel = f[DoorLeftJambDetailLabelFieldName].Value as string,
                RightJambDetailFilePath = f[DoorRightJambDetailFilePathFieldName].Value as string,
                RightJambDetailLabel = f[DoorRightJambDetailLabelFieldName].Value as string,
                HeadDetailFilePath = f[DoorHeadDetailFilePathFieldName].Value as string,
                HeadDetailLabel = f[DoorHeadDetailLabelFieldName].Value as string,
                ThresholdDetailFilePath = f[DoorThresholdDetailFilePathFieldName].Value as string,
                ThresholdDetailLabel = f[DoorThresholdDetailLabelFieldName].Value as string,
                Url = f[UrlFieldName].Value as string,
                Notes = f[NotesFieldName].Value as string,
                LastModified = f[LastModifiedFieldName].Value as DateTime? ?? default(DateTime),
                OriginalId = f[OriginalIdFieldName].Value as int? ?? default(int),
                IsFavorite = f[IsFavoriteFieldName].Value as bool? ?? default(bool),
                TransomVerticalStopProfile = f[TransomVerticalProfileFieldName].Value as float? ?? default(float),
                TransomAddToHorizontalDaylight = f[TransomHorizontalATDFieldName].Value as float? ?? default(float),
                SideliteFillerHandling = (SideliteFillerHandling)f[SideliteFillerHandlingFieldName].Value
            };
            // The table has a single pProfile column, so both jamb profiles are copied from
            // Profile. Values set separately on the entity are not persisted as such.
            entity.LeftJambProfile = entity.RightJambProfile = entity.Profile;

            return entity;
        }

        /// <summary>
        /// Shared by both FindOne overloads so the optional component loading is applied in one
        /// place.
        /// </summary>
        private DoorFrame FindOneUsingQuery(
            string query,
            bool includeComponents)
        {
            // The base helper runs the query and maps the row through CreateEntityFromFields.
            var doorFrame = this.FindOneWithQuery(query);

            // A miss from FindOneWithQuery returns null without loading components.
            if (includeComponents is true && doorFrame != null)
            {
                this.LoadDoorFrameComponents(doorFrame);
            }

            return doorFrame;
        }

        /// <summary>
        /// Fills doorFrame.Components by grouping the frame's parts under their component ID.
        /// </summary>
        private void LoadDoorFrameComponents(DoorFrame doorFrame)
        {
            // A fresh dictionary replaces any existing Components, so calling this twice does not
            // duplicate parts.
            var components = doorFrame.Components = new ComponentDictionary();

            // Parts are fetched by the frame's database ID, which must already be set, as it is
            // after FindOneWithQuery.
            var componentParts = this.doorFrameComponentPartService.FindBySystemId(doorFrame.Id);
            ComponentPartList componentPartList = null;
            foreach (var component in componentParts)
            {
                // The first part seen for a component ID creates that component's list, and later
                // parts with the same ID join it in the order returned. For example, parts with
                // component IDs 3, 5, 3 give two keys: 3 maps to the first and third parts, and 5
                // maps to the second.
                if (!components.ContainsKey(component.ComponentId))
                {
                    componentPartList = new ComponentPartList();
                    components.Add(component.ComponentId, componentPartList);
                }
                else
                {
                    componentPartList = components[component.ComponentId];
                }

                componentPartList.Add(component);
            }
        }

        /// <summary>Updates the given entity into the repository</summary>
        /// <param name="doorFrame">DoorFrame including fields to be stored</param>
        public void Update(DoorFrame doorFrame)
        {
            // Same closed-connection guard as Insert, raised before any SQL is built.
            if (this.Connection == null || this.Connection.State == 0)
            {
                throw new InvalidOperationException(string.Format(
                    InvalidConnectionErrorMessage,
                    "Update"));
            }

            // The time is taken once before the statement is built, so the value written to the
            // database and the value later set on the entity are identical.
            DateTime lastModified = DateTime.Now;

            var query = new StringBuilder();
            query.Append("UPDATE ");
            query.Append(TableName);
            query.Append(" SET ");
            query.Append(JobIdFieldName);
            query.Append(" = ");
            query.Append(doorFrame.JobId);
            // AppendLine puts each assignment on its own line; SQL treats the line breaks as
            // whitespace, and the text is easier to read when logged.
            query.AppendLine(", ");
            query.Append(ElevationIdFieldName);
            query.Append(" = ");
            query.Append(doorFrame.ElevationId);
            query.AppendLine(", ");
            query.Append(PanelNumFieldName);
            query.Append(" = ");
            query.Append(doorFrame.Panel);
            query.AppendLine(", ");
            query.Append(DescriptionFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.Description));
            query.AppendLine(", ");
            query.Append(EntranceTypeFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.EntranceType));
            query.AppendLine(", ");
            query.Append(FrameStyleFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.Style));
            query.AppendLine(", ");
            query.Append(PivotTypeFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.PivotType));
            query.AppendLine(", ");
            query.Append(HingedFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.Hinge));
            query.AppendLine(", ");
            query.Append(ClosureFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.Closure));
            query.AppendLine(", ");
            query.Append(SwingFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.Swing));
            query.AppendLine(", ");
            query.Append(HeadProfileFieldName);
            query.Append(" = ");
            query.Append(doorFrame.HeadProfile.ToString(CultureInfo.InvariantCulture));
            query.AppendLine(", ");
            query.Append(ProfileFieldName);
            query.Append(" = ");
            query.Append(doorFrame.Profile.ToString(CultureInfo.InvariantCulture));
            query.AppendLine(", ");
            query.Append(FrameHeightFieldName);
            query.Append(" = ");
            query.Append(doorFrame.Height.ToString(CultureInfo.InvariantCulture));
            query.AppendLine(", ");
            query.Append(FrameWidthFieldName);
            query.Append(" = ");
            query.Append(doorFrame.Width.ToString(CultureInfo.InvariantCulture));
            query.AppendLine(", ");
            query.Append(SubFrameFieldName);
            query.Append(" = ");
            query.Append(doorFrame.IsSubFrame);
            query.AppendLine(", ");
            query.Append(WhereStopFieldName);
            query.Append(" = ");
            query.Append(doorFrame.StopPositions);
            query.AppendLine(", ");
            query.Append(TranStopProfileFieldName);
            query.Append(" = ");
            query.Append(doorFrame.TransomHorizontalStopProfile.ToString(CultureInfo.InvariantCulture));
            query.AppendLine(", ");
            query.Append(TranGlAddFieldName);
            query.Append(" = ");
            query.Append(doorFrame.TransomAddToVerticalDaylight.ToString(CultureInfo.InvariantCulture));
            query.AppendLine(", ");
            query.Append(DoorLeftJambDetailFilePathFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.LeftJambDetailFilePath));
            query.AppendLine(", ");
            query.Append(DoorLeftJambDetailLabelFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.LeftJambDetailLabel));
            query.AppendLine(", ");
            query.Append(DoorRightJambDetailFilePathFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.RightJambDetailFilePath));
            query.AppendLine(", ");
            query.Append(DoorRightJambDetailLabelFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.RightJambDetailLabel));
            query.AppendLine(", ");
            query.Append(DoorHeadDetailFilePathFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.HeadDetailFilePath));
            query.AppendLine(", ");
            query.Append(DoorHeadDetailLabelFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.HeadDetailLabel));
            query.AppendLine(", ");
            query.Append(DoorThresholdDetailFilePathFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.ThresholdDetailFilePath));
            query.AppendLine(", ");
            query.Append(DoorThresholdDetailLabelFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.ThresholdDetailLabel));
            query.AppendLine(", ");
            query.Append(UrlFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.Url));
            query.AppendLine(", ");
            query.Append(NotesFieldName);
            query.Append(" = ");
            query.Append(EscapedStringWithQuotes(doorFrame.Notes));
            query.AppendLine(", ");
            query.Append(LastModifiedFieldName);
            query.Append(" = ");
            // The freshly taken time is written, not doorFrame.LastModified, so every successful
            // update stamps the record.
            query.Append(DateToDbString(lastModified));
            query.AppendLine(", ");
            query.Append(OriginalIdFieldName);
            query.Append(" = ");
            query.Append(doorFrame.OriginalId);
            query.AppendLine(", ");
            query.Append(IsFavoriteFieldName);
            query.Append(" = ");
            query.Append(doorFrame.IsFavorite);
            query.AppendLine(", ");
            query.Append(TransomVerticalProfileFieldName);
            query.Append(" = ");
            query.Append(doorFrame.TransomVerticalStopProfile.ToString(CultureInfo.InvariantCulture));
            query.AppendLine(", ");
            query.Append(TransomHorizontalATDFieldName);
            query.Append(" = ");
            query.Append(doorFrame.TransomAddToHorizontalDaylight.ToString(CultureInfo.InvariantCulture));
            query.AppendLine(", ");
            query.Append(SideliteFillerHandlingFieldName);
            query.Append(" = ");
            query.Append((int)doorFrame.SideliteFillerHandling);
            query.AppendLine(" ");
            // The WHERE clause matches only the frame's own ID, so an entity whose Id was never
            // set will not match a row, and the count check below will throw.
            query.AppendLine("WHERE ");
            query.AppendLine(
                $"{DoorFrameIdFieldName} = {doorFrame.Id}");

            object rowsAffected;
            this.Connection.Execute(query.ToString(), out rowsAffected, -1);
            // Anything other than one updated row throws, and the exception message includes the
            // actual count.
            if ((int)rowsAffected != 1)
            {
                throw new Exception($"Issue updating {nameof(DoorFrame)} record. recordsAffected = {rowsAffected}");
            }

            // The entity's timestamp only changes after the row count is confirmed, so a failed
            // update leaves it as it was.
            doorFrame.LastModified = lastModified;
        }

        /// <summary>Deletes all the DoorFrames from a job in the database.</summary>
        /// <param name="jobId">The JobID</param>
        public void DeleteByJobId(int jobId)
        {
            // Guard against a missing or closed connection, matching the one used by Insert and
            // Update.
            if (this.Connection == null || this.Connection.State == 0)
            {
                throw new InvalidOperationException(string.Format(
                    InvalidConnectionErrorMessage,
                    "DeleteByJobId"));
            }
            // This joined DELETE removes the DoorFrameParts rows ([DoorFrameParts].*) belonging to
            // this job's frames. The frames themselves are removed by the second statement.
            var query = $"DELETE [{TableName}].[JobID], [DoorFrameParts].* FROM [DoorFrameParts] INNER JOIN [{TableName}] ON [{TableName}].[{DoorFrameIdFieldName}] = [DoorFrameParts].[DoorFrameID] WHERE [{TableName}].[JobID] = {jobId}";
            this._logger.Debug(query);

            object partsAffected;
            // Neither affected count in this method is checked, so a job with no frames or no
            // parts completes without error.
            this.Connection.Execute(query, out partsAffected, -1);

            // Once their parts are gone, every frame row for the job is deleted.
            query = $"DELETE FROM [{TableName}] WHERE [JobID] = {jobId}";
            this._logger.Debug(query);

            object rowsAffected;
            this.Connection.Execute(query, out rowsAffected, -1);
        }

        /// <summary>Deletes all the DoorFrames from an elevation in the database.</summary>
        /// <param name="elevationId">The ElevID</param>
        public void DeleteByElevationId(int elevationId)
        {
            // Same connection guard as DeleteByJobId, raised before any SQL runs.
            if (this.Connection == null || this.Connection.State == 0)
            {
                throw new InvalidOperationException(string.Format(
                    InvalidConnectionErrorMessage,
                    "DeleteByElevationId"));
            }
            // Works like DeleteByJobId, but the filter is on the elevation: the parts of frames in
            // this elevation go first.
            var query = $"DELETE [{TableName}].[ElevID], [DoorFrameParts].* FROM [DoorFrameParts] INNER JOIN [{TableName}] ON [{TableName}].[{DoorFrameIdFieldName}] = [DoorFrameParts].[DoorFrameID] WHERE [{TableName}].[ElevID] = {elevationId}";
            this._logger.Debug(query);

            object partsAffected;
            this.Connection.Execute(query, out partsAffected, -1);

            // The frame rows for the elevation are removed afterwards, and the affected count is
            // ignored here as well.
            query = $"DELETE FROM [{TableName}] WHERE [ElevID] = {elevationId}";
            this._logger.Debug(query);

            object rowsAffected;
            this.Connection.Execute(query, out rowsAffected, -1);
        }
    }
}
