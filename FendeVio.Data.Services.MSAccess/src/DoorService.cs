/*
 * Reads and writes door records in the Access Doors table through an ADO connection, building each
 * SQL statement as text from the column-name constants below. The base class's query helpers turn
 * each row into a Door by calling CreateEntityFromFields. FindOneUsingQuery can then attach the
 * door's component parts, fetched through the injected part service and grouped by component ID.
 * Insert, Update and DeleteById require exactly one affected row and throw otherwise, while the
 * job and elevation deletes accept any count. Each delete path removes component parts before the
 * doors that own them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using ADODB;

using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// The fixed Guid and ComVisible make this class creatable from COM. ClassInterfaceType.None
    /// means COM clients reach it only through the interfaces it implements, such as IDoorService,
    /// and not through a generated class interface.
    /// </summary>
    [Guid("9e31e54f-294d-4d70-969b-719e5fcba994")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class DoorService : AdoEntityServiceBase<Door>, IDoorService
    {
        /// <summary>
        /// Insert, Update and the bulk deletes build the table name from this constant. FindOne,
        /// Find and DeleteById write [Doors] literally, so a rename has to change both places.
        /// </summary>
        private const string TableName = "Doors";

        // table fields
        private const string DoorIdFieldName = "DoorID";
        /// <summary>
        /// These constants are the Access column names, and every query and CreateEntityFromFields
        /// depend on them. A constant must match its database column exactly, or the query fails or
        /// the field lookup in CreateEntityFromFields throws.
        /// </summary>
        private const string JobIdFieldName = "JobID";
        private const string ElevationIdFieldName = "ElevID";
        private const string PanelNumberFieldName = "iPanelNum";
        private const string DescriptionFieldName = "sDescription";
        private const string PivotTypeFieldName = "sPivotType";
        private const string DoorStileFieldName = "sDoorStile";
        private const string HingeFieldName = "sHinged";
        private const string ClosureTypeFieldName = "sClosure";
        private const string SwingFieldName = "sSwing";
        private const string DoorHeightFieldName = "pDoorHeight";
        private const string DoorWidthFieldName = "pDoorWidth";
        private const string StileProfileFieldName = "pStileWidth";
        private const string TopRailProfileFieldName = "pTopRailWidth";
        private const string MidRailProfileFieldName = "pMidRailWidth";
        private const string BottomRailProfileFieldName = "pBottomRailWidth";
        private const string MidRailCenterLineFieldName = "pMidRailCenterLine";
        private const string VertAddtoDaylightFieldName = "pVertAddtoDaylight";
        private const string HorizAddtoDaylightFieldName = "pHorizAddtoDaylight";
        private const string GlassStopProfileFieldName = "pGlassStopProfile";
        private const string BottomDrGapFieldName = "pBottomDrGap";
        private const string WidthDeductFieldName = "pWidthDeduct";
        private const string HeightDeductFieldName = "pHeightDeduct";
        private const string NotesFieldName = "mNotes";
        private const string TopRailDetailFilePathFieldName = "sTopRailFilename";
        private const string TopRailDetailLabelFieldName = "sTopRailDetLbl";
        private const string BottomRailDetailFilePathFieldName = "sBottomRailFilename";
        private const string BottomRailDetailLabelFieldName = "sBottomRailDetLbl";
        private const string MidRailDetailFilePathFieldName = "sMidRailFilename";
        private const string MidRailDetailLabelFieldName = "sMidRailDetLbl";
        private const string StileDetailFilePathFieldName = "sStileFilename";
        private const string StileDetailLabelFieldName = "sStileDetLbl";
        private const string PairCenterDetailFilePathFieldName = "sPairCenterFilename";
        private const string PairCenterDetailLabelFieldName = "sPairCenterDetLbl";
        private const string WebAddressFieldName = "sWebAddress";
        /// <summary>
        /// No query in this class reads or writes UserID, so Insert leaves that column at its table
        /// default.
        /// </summary>
        private const string UserIdFieldName = "UserID";
        private const string EditDateFieldName = "dEditDate";
        private const string DefaultIdFieldName = "DefaultID";
        private const string FavoritesFieldName = "bFavorites";

        /// <summary>
        /// The same part service loads parts in LoadDoorComponents and removes them in DeleteById,
        /// keeping the DoorParts handling for single doors in one place.
        /// </summary>
        private readonly IDoorComponentPartService doorComponentPartService;

        /// <summary>
        /// The connection comes from the provider at construction and is kept for the whole life of
        /// the service. The logger is created under the fixed name "DoorService".
        /// </summary>
        public DoorService(IVendorConnectionProvider provider, IDoorComponentPartService doorComponentPartService)
            : base(log4net.LogManager.GetLogger("DoorService"))
        {
            Connection = provider.Connection;
            this.doorComponentPartService = doorComponentPartService;
            // VendorDirectory is taken from the folder that holds the database file, so it must
            // resolve here. CreateEntityFromFields builds every door's DetailsDirectory from it.
            this.VendorDirectory = Path.GetDirectoryName(this.Connection.GetDatabaseFilePath());
        }

        /// <summary>
        /// Set only in the constructor. It is the folder of the database file, for example X when
        /// the file is X\vendor.mdb.
        /// </summary>
        public string VendorDirectory { get; private set; }

        /// <summary>
        /// Writes a new row from the door and then copies the new identity value into door.Id, so
        /// the caller's object can be used afterwards with FindOne or Update.
        /// </summary>
        public void Insert(Door door)
        {
            // A null or closed connection is rejected before any SQL is built. The check reads the
            // ADO State value and compares it with adStateClosed.
            if (this.Connection == null || this.Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // NOTE: When creating a new record in Access, you DON'T have to specify values
            // for every column in the table, but the ones that you leave out will get the default
            // values specified for those columns when they were created.
            var queryBuilder = new StringBuilder();
            // DoorID is left out of the column list and UserID is not named either. The values
            // list further down must keep exactly the same order and count as these columns,
            // because Access pairs them by position.
            queryBuilder.Append($"INSERT INTO ");
            queryBuilder.Append($"{TableName} (");
            queryBuilder.Append($"{JobIdFieldName}, ");
            queryBuilder.Append($"{ElevationIdFieldName}, ");
            queryBuilder.Append($"{PanelNumberFieldName}, ");
            queryBuilder.Append($"{DescriptionFieldName}, ");
            queryBuilder.Append($"{PivotTypeFieldName}, ");
            queryBuilder.Append($"{DoorStileFieldName}, ");
            queryBuilder.Append($"{HingeFieldName}, ");
            queryBuilder.Append($"{ClosureTypeFieldName}, ");
            queryBuilder.Append($"{SwingFieldName}, ");
            queryBuilder.Append($"{DoorHeightFieldName}, ");
            queryBuilder.Append($"{DoorWidthFieldName}, ");
            queryBuilder.Append($"{StileProfileFieldName}, ");
            queryBuilder.Append($"{TopRailProfileFieldName}, ");
            queryBuilder.Append($"{MidRailProfileFieldName}, ");
            queryBuilder.Append($"{BottomRailProfileFieldName}, ");
            queryBuilder.Append($"{MidRailCenterLineFieldName}, ");
            queryBuilder.Append($"{VertAddtoDaylightFieldName}, ");
            queryBuilder.Append($"{HorizAddtoDaylightFieldName}, ");
            queryBuilder.Append($"{GlassStopProfileFieldName}, ");
            queryBuilder.Append($"{BottomDrGapFieldName}, ");
            queryBuilder.Append($"{WidthDeductFieldName}, ");
            queryBuilder.Append($"{HeightDeductFieldName}, ");
            queryBuilder.Append($"{NotesFieldName}, ");
            queryBuilder.Append($"{TopRailDetailFilePathFieldName}, ");
            queryBuilder.Append($"{TopRailDetailLabelFieldName}, ");
            queryBuilder.Append($"{BottomRailDetailFilePathFieldName}, ");
            queryBuilder.Append($"{BottomRailDetailLabelFieldName}, ");
            queryBuilder.Append($"{MidRailDetailFilePathFieldName}, ");
            queryBuilder.Append($"{MidRailDetailLabelFieldName}, ");
            queryBuilder.Append($"{StileDetailFilePathFieldName}, ");
            queryBuilder.Append($"{StileDetailLabelFieldName}, ");
            queryBuilder.Append($"{PairCenterDetailFilePathFieldName}, ");
            queryBuilder.Append($"{PairCenterDetailLabelFieldName}, ");
            queryBuilder.Append($"{WebAddressFieldName}, ");
            queryBuilder.Append($"{EditDateFieldName}, ");
            queryBuilder.Append($"{DefaultIdFieldName}, ");
            queryBuilder.Append($"{FavoritesFieldName}");
            queryBuilder.Append($") VALUES (");
            // Integer IDs and the panel number are written as bare numbers, while text fields go
            // through EscapedStringWithQuotes and are inserted without added delimiters.
            queryBuilder.Append($"{door.JobId}, ");
            queryBuilder.Append($"{door.ElevationId}, ");
            queryBuilder.Append($"{door.Panel}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.Description)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.PivotType)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.StileType)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.Hinge)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.ClosureType)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.Swing)}, ");
            // InvariantCulture always gives a period as the decimal separator, whatever the
            // machine's locale. For example, 84.5 stays "84.5" instead of becoming "84,5", which
            // would split into two values in the VALUES list.
            queryBuilder.Append($"{door.Height.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.Width.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.StileProfile.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.TopRailProfile.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.MidRailProfile.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.BottomRailProfile.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.MidRailCenterline.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.VerticalAddToDaylight.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.HorizontalAddToDaylight.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.GlassStopProfile.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.BottomDoorGap.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.WidthDeduct.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{door.HeightDeduct.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.Notes)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.TopRailDetailFilePath)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.TopRailDetailLabel)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.BottomRailDetailFilePath)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.BottomRailDetailLabel)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.MidRailDetailFilePath)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.MidRailDetailLabel)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.StileDetailFilePath)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.StileDetailLabel)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.PairCenterDetailFilePath)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.PairCenterDetailLabel)}, ");
            queryBuilder.Append($"{EscapedStringWithQuotes(door.Url)}, ");
            // Unlike Update, Insert stores the caller's LastModified value as it is and does not
            // stamp the current time.
            queryBuilder.Append($"{DateToDbString(door.LastModified)}, ");
            // OriginalDoorId is stored in the DefaultID column, and CreateEntityFromFields maps it
            // back the same way.
            queryBuilder.Append($"{door.OriginalDoorId}, ");
            // The boolean is written as its default text form through string interpolation.
            queryBuilder.Append($"{door.IsFavorite}");
            queryBuilder.Append($")");

            object recordsAffected;
            // adExecuteNoRecords tells ADO that the statement returns no rowset. The number of
            // changed rows comes back through recordsAffected as a boxed value.
            this.Connection.Execute(queryBuilder.ToString(), out recordsAffected, (int)ExecuteOptionEnum.adExecuteNoRecords);
            // Anything other than one inserted row throws before door.Id is touched, so a failed
            // insert leaves the door's Id as it was.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert door into the database.");
            }

            // The Id is read back only after the single-row insert is confirmed.
            door.Id = this.GetLastIdentity();
        }

        /// <summary>
        /// Looks a door up by primary key with no range check on doorId. An unknown ID yields null,
        /// and by default the door's components are loaded as well.
        /// </summary>
        public Door FindOne(int doorId, bool includeComponents = true)
        {
            return this.FindOneUsingQuery(
                "SELECT * FROM [Doors] " +
                $"WHERE [{DoorIdFieldName}] = {doorId}",
                includeComponents);
        }

        /// <summary>
        /// Finds the door in a given panel position of an elevation. Zero or negative arguments
        /// throw ArgumentException before any query runs, for example elevationId 5 with
        /// panelNumber 0.
        /// </summary>
        public Door FindOne(int elevationId, int panelNumber, bool includeComponents = true)
        {
            if (elevationId <= 0)
            {
                throw new ArgumentException("Invalid Elevation Id for query");
            }
            if (panelNumber <= 0)
            {
                throw new ArgumentException("Invalid Panel Number for query");
            }

            return this.FindOneUsingQuery(
                "SELECT * FROM [Doors] " +
                $"WHERE [{ElevationIdFieldName}] = {elevationId} AND [{PanelNumberFieldName}] = {panelNumber}",
                includeComponents);
        }

        /// <summary>
        /// Returns the doors whose JobID is zero, which the existing comment calls default doors.
        /// Components are not loaded for these.
        /// </summary>
        public IEnumerable<Door> Find()
        {
            return this.FindManyWithQuery("SELECT * FROM [Doors] WHERE [JobID] = 0"); // look for doors with JobID of zero (default doors)
        }

        /// <summary>
        /// Returns every door of the job without its components. A job with no doors gives an empty
        /// result from the base query helper.
        /// </summary>
        public IEnumerable<Door> FindByJobId(int jobId)
        {
            return this.FindManyWithQuery(
                "SELECT * FROM [Doors] " +
                $"WHERE [{JobIdFieldName}] = {jobId}");
        }

        /// <summary>
        /// Same query shape as FindByJobId but filtered on ElevID. The results are wrapped in a
        /// Doors collection rather than returned as a plain sequence, and components are not
        /// loaded.
        /// </summary>
        public Doors FindByElevationId(int elevationId)
        {
            return new Doors(this.FindManyWithQuery(
                "SELECT * FROM [Doors] " +
                $"WHERE [{ElevationIdFieldName}] = {elevationId}"));
        }

        /// <summary>
        /// Called by the base query helpers once per row to build a Door. DoorID is cast directly,
        /// so a null or non-int value there throws. Every other numeric or boolean column uses an
        /// as-cast with a fallback, so null, or a value boxed as a different type such as double
        /// for a float field, silently becomes 0 or false. String columns stay null when the
        /// database value is null.
        /// </summary>
        protected override Door CreateEntityFromFields(Fields f)
        {
            // DetailsDirectory always ends with a backslash, for example X\Vendor Details\ for a
            // database in X. LastModified keeps null when the date column is empty, and Panel is
            // read as a short.
            return new Door
            {
                DetailsDirectory = Path.Combine(this.VendorDirectory, "Vendor Details") + @"\",
                Id = (int)f[DoorIdFieldName].Value,
                JobId = f[JobIdFieldName].Value as int? ?? 0,
                ElevationId = f[ElevationIdFieldName].Value as int? ?? 0,
                Panel = f[PanelNumberFieldName].Value as short? ?? 0,
                Description = f[DescriptionFieldName].Value as string,
                PivotType = f[PivotTypeFieldName].Value as string,
                StileType = f[DoorStileFieldName].Value as string,
                Hinge = f[HingeFieldName].Value as string,
                ClosureType = f[ClosureTypeFieldName].Value as string,
                Swing = f[SwingFieldName].Value as string,
                Height = f[DoorHeightFieldName].Value as float? ?? 0,
                Width = f[DoorWidthFieldName].Value as float? ?? 0,
                StileProfile = f[StileProfileFieldName].Value as float? ?? 0,
                TopRailProfile = f[TopRailProfileFieldName].Value as float? ?? 0,
                MidRailProfile = f[MidRailProfileFieldName].Value as float? ?? 0,
                BottomRailProfile = f[BottomRailProfileFieldName].Value as float? ?? 0,
                MidRailCenterline = f[MidRailCenterLineFieldName].Value as float? ?? 0,
                VerticalAddToDaylight = f[VertAddtoDaylightFieldName].Value as float? ?? 0,
                HorizontalAddToDaylight = f[HorizAddtoDaylightFieldName].Value as float? ?? 0,
                GlassStopProfile = f[GlassStopProfileFieldName].Value as float? ?? 0,
                BottomDoorGap = f[BottomDrGapFieldName].Value as float? ?? 0,
                WidthDeduct = f[WidthDeductFieldName].Value as float? ?? 0,
                HeightDeduct = f[HeightDeductFieldName].Value as float? ?? 0,
                Notes = f[NotesFieldName].Value as string,
                TopRailDetailFilePath = f[TopRailDetailFilePathFieldName].Value as string,
                TopRailDetailLabel = f[TopRailDetailLabelFieldName].Value as string,
                BottomRailDetailFilePath = f[BottomRailDetailFilePathFieldName].Value as string,
                BottomRailDetailLabel = f[BottomRailDetailLabelFieldName].Value as string,
                MidRailDetailFilePath = f[MidRailDetailFilePathFieldName].Value as string,
                MidRailDetailLabel = f[MidRailDetailLabelFieldName].Value as string,
                StileDetailFilePath = f[StileDetailFilePathFieldName].Value as string,
                StileDetailLabel = f[StileDetailLabelFieldName].Value as string,
                PairCenterDetailFilePath = f[PairCenterDetailFilePathFieldName].Value as string,
                PairCenterDetailLabel = f[PairCenterDetailLabelFieldName].Value as string,
                Url = f[WebAddressFieldName].Value as string,
                LastModified = f[EditDateFieldName].Value as DateTime?,
                OriginalDoorId = f[DefaultIdFieldName].Value as int? ?? 0,
                IsFavorite = f[FavoritesFieldName].Value as bool? ?? false
            };
        }

        /// <summary>
        /// Shared by both FindOne overloads. A missing row returns null before any component
        /// lookup, so the part service is called only for doors that exist.
        /// </summary>
        private Door FindOneUsingQuery(string query, bool includeComponents)
        {
            Door door = this.FindOneWithQuery(query);
            if (door == null)
            {
                return null;
            }

            // Leaving components out saves a second query against the part service when the caller
            // needs only the door's own columns.
            if (includeComponents)
            {
                this.LoadDoorComponents(door);
            }

            return door;
        }

        /// <summary>
        /// Fills door.Components with the door's parts grouped by ComponentId, one
        /// ComponentPartList per distinct ID. For example, parts with ComponentIds 3, 5, 3 produce
        /// two entries: 3 holding the first and third parts, and 5 holding the second. Parts keep
        /// the order the service returned them in. The door's Id is passed as the system ID, so the
        /// door must already have its database Id.
        /// </summary>
        private void LoadDoorComponents(Door door)
        {
            // Load up the door components like jambs and head
            ComponentDictionary doorComps = door.Components;
            ComponentPartList doorCompParts = this.doorComponentPartService.FindBySystemId(door.Id);

            // The first part seen for each component ID creates and registers a new list, and
            // later parts with that ID reuse it. Because the list is registered before anything is
            // added to it, the dictionary and the local variable refer to the same list.
            ComponentPartList compParts = null;
            foreach (var part in doorCompParts)
            {
                if (!doorComps.ContainsKey(part.ComponentId))
                {
                    compParts = new ComponentPartList();
                    doorComps.Add(part.ComponentId, compParts);
                }
                else
                {
                    compParts = doorComps[part.ComponentId];
                }
                compParts.Add(part);
            }
        }

        /// <summary>
        /// Overwrites every mapped column of the row whose DoorID equals door.Id with the door's
        /// current values, as the existing comment says. UserID is the only column left untouched.
        /// The edit date is always set to the current local time, and any LastModified value the
        /// door carries is ignored.
        /// </summary>
        public void Update(Door door)
        {
            if (this.Connection == null || this.Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }
            // The timestamp is taken once so that the value written to dEditDate and the value
            // later copied into door.LastModified are identical.
            var timestamp = DateTime.Now;

            // We want to set all of the values here because the model values
            // should be trusted to be the truth for this entity
            var queryBuilder = new StringBuilder();
            // Each assignment ends with a comma and a line break, except the last one
            // (bFavorites). The SET list therefore closes cleanly before WHERE. Any column added
            // at the end has to move the comma accordingly.
            queryBuilder.Append($"UPDATE {TableName} SET ");
            queryBuilder.Append($"{JobIdFieldName} = {door.JobId}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{ElevationIdFieldName} = {door.ElevationId}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{PanelNumberFieldName} = {door.Panel}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{DescriptionFieldName} = {EscapedStringWithQuotes(door.Description)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{PivotTypeFieldName} = {EscapedStringWithQuotes(door.PivotType)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{DoorStileFieldName} = {EscapedStringWithQuotes(door.StileType)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{HingeFieldName} = {EscapedStringWithQuotes(door.Hinge)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{ClosureTypeFieldName} = {EscapedStringWithQuotes(door.ClosureType)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{SwingFieldName} = {EscapedStringWithQuotes(door.Swing)}, ");
            queryBuilder.AppendLine();
            // Floating values are formatted with InvariantCulture for the same reason as in
            // Insert: a comma separator would break the SET list.
            queryBuilder.Append($"{DoorHeightFieldName} = {door.Height.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{DoorWidthFieldName} = {door.Width.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{StileProfileFieldName} = {door.StileProfile.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{TopRailProfileFieldName} = {door.TopRailProfile.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{MidRailProfileFieldName} = {door.MidRailProfile.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{BottomRailProfileFieldName} = {door.BottomRailProfile.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{MidRailCenterLineFieldName} = {door.MidRailCenterline.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{VertAddtoDaylightFieldName} = {door.VerticalAddToDaylight.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{HorizAddtoDaylightFieldName} = {door.HorizontalAddToDaylight.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{GlassStopProfileFieldName} = {door.GlassStopProfile.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{BottomDrGapFieldName} = {door.BottomDoorGap.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{WidthDeductFieldName} = {door.WidthDeduct.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{HeightDeductFieldName} = {door.HeightDeduct.ToString(CultureInfo.InvariantCulture)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{NotesFieldName} = {EscapedStringWithQuotes(door.Notes)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{TopRailDetailFilePathFieldName} = {EscapedStringWithQuotes(door.TopRailDetailFilePath)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{TopRailDetailLabelFieldName} = {EscapedStringWithQuotes(door.TopRailDetailLabel)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{BottomRailDetailFilePathFieldName} = {EscapedStringWithQuotes(door.BottomRailDetailFilePath)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{BottomRailDetailLabelFieldName} = {EscapedStringWithQuotes(door.BottomRailDetailLabel)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{MidRailDetailFilePathFieldName} = {EscapedStringWithQuotes(door.MidRailDetailFilePath)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{MidRailDetailLabelFieldName} = {EscapedStringWithQuotes(door.MidRailDetailLabel)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{StileDetailFilePathFieldName} = {EscapedStringWithQuotes(door.StileDetailFilePath)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{StileDetailLabelFieldName} = {EscapedStringWithQuotes(door.StileDetailLabel)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{PairCenterDetailFilePathFieldName} = {EscapedStringWithQuotes(door.PairCenterDetailFilePath)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{PairCenterDetailLabelFieldName} = {EscapedStringWithQuotes(door.PairCenterDetailLabel)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{WebAddressFieldName} = {EscapedStringWithQuotes(door.Url)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{EditDateFieldName} = {DateToDbString(timestamp)}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{DefaultIdFieldName} = {door.OriginalDoorId}, ");
            queryBuilder.AppendLine();
            queryBuilder.Append($"{FavoritesFieldName} = {door.IsFavorite} ");
            queryBuilder.AppendLine();
            // The WHERE clause targets only door.Id. A door whose Id is 0 or refers to a deleted
            // row matches nothing, so the count check below throws.
            queryBuilder.AppendLine("WHERE ");
            queryBuilder.AppendLine($"{DoorIdFieldName} = {door.Id}");

            object recordsAffected = null;
            this.Connection.Execute(queryBuilder.ToString(), out recordsAffected, (int)ExecuteOptionEnum.adExecuteNoRecords);
            // Exactly one row must change. For an unmatched Id the message reports recordsAffected
            // = 0.
            if ((int)recordsAffected != 1)
            {
                throw new Exception($"Issue updating {"Door"} record. recordsAffected = {recordsAffected}");
            }

            // set the last modified date from the timestamp we used in the query
            door.LastModified = timestamp;
        }

        /// <summary>
        /// Removes one door and its component parts. An id of zero or less throws ArgumentException
        /// before any database call. Unlike the other write methods, it does not check the
        /// connection state first.
        /// </summary>
        public void DeleteById(int id)
        {
            if (id <= 0)
            {
                throw new ArgumentException("Invalid Door Id for delete statement");
            }

            // Delete any components that belong to the door first.
            // We ignore any counting of affected records for these
            // because they aren't required to remove the root door record.
            this.doorComponentPartService.DeleteBySystemId(id);

            // DELETE * is accepted by Access SQL. The statement is logged at debug level before it
            // runs.
            string queryString =
                "DELETE * FROM [Doors] " +
                $"WHERE [{DoorIdFieldName}] = {id}";
            this._logger.Debug(queryString);

            object recordsAffected;
            this.Connection.Execute(queryString, out recordsAffected, (int)ExecuteOptionEnum.adExecuteNoRecords);
            // Zero matched rows throws. By the time this check runs, the part deletion for the
            // same id has already been issued.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(
                    $"Attempted to remove the door with ID '{id}' but no record was found in the database.");
            }
        }

        /// <summary>
        /// Deletes all doors of a job together with their parts. No count is checked, so a job
        /// without doors completes quietly. The connection is checked before either statement runs.
        /// </summary>
        public void DeleteByJobId(int jobId)
        {
            if (this.Connection == null || this.Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    string.Format(InvalidConnectionErrorMessage, "DeleteByJobId"));
            }

            // Delete from related tables first
            string queryString = string.Format(
                "DELETE [{0}].[JobID], [DoorParts].* FROM [DoorParts] " +
                "INNER JOIN [{1}] ON [{2}].[{3}] = [DoorParts].[DoorID] "+
                "WHERE [{4}].[JobID] = {5}",
                TableName, TableName, TableName, DoorIdFieldName, TableName, jobId);

            this._logger.Debug(queryString);
            object recordsAffected;
            this.Connection.Execute(queryString, out recordsAffected, (int)ExecuteOptionEnum.adExecuteNoRecords);

            // Now attempt to delete the door record
            queryString = $"DELETE FROM [{TableName}] WHERE [JobID] = {jobId}";
            this._logger.Debug(queryString);
            this.Connection.Execute(queryString, out recordsAffected, (int)ExecuteOptionEnum.adExecuteNoRecords);
        }

        /// <summary>
        /// Same two-step delete as DeleteByJobId, filtered on ElevID instead of JobID. Parts are
        /// removed first through a join to Doors, then the doors themselves. Affected counts are
        /// ignored, so an elevation without doors is not an error.
        /// </summary>
        public void DeleteByElevationId(int elevationId)
        {
            if (this.Connection == null || this.Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    string.Format(InvalidConnectionErrorMessage, "DeleteByElevationId"));
            }

            // Delete from related tables first
            string queryString = string.Format(
                "DELETE [{0}].[ElevID], [DoorParts].* FROM [DoorParts] "+
                "INNER JOIN [{1}] ON [{2}].[{3}] = [DoorParts].[DoorID] "+
                "WHERE [{4}].[ElevID] = {5}",
                TableName, TableName, TableName, DoorIdFieldName, TableName, elevationId);

            this._logger.Debug(queryString);
            object recordsAffected;
            this.Connection.Execute(queryString, out recordsAffected, (int)ExecuteOptionEnum.adExecuteNoRecords);

            // Now attempt to delete the door record
            queryString = $"DELETE FROM [{TableName}] WHERE [ElevID] = {elevationId}";
            this._logger.Debug(queryString);
            this.Connection.Execute(queryString, out recordsAffected, (int)ExecuteOptionEnum.adExecuteNoRecords);
        }
    }
}
