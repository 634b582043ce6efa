/*
 * Stores and loads framing systems in the Access table Frames over an ADODB connection, building
 * each INSERT, UPDATE, SELECT and DELETE as SQL text from entity properties and method arguments.
 * CreateEntityFromFields maps a row's Fields to an entity, turns stored detail filenames into full
 * paths under the Vendor Details subfolder of the database folder, and hands the entity to
 * FramingSystemUpdater. FindOne and FindOneByElevationId then clear receptor settings that
 * contradict their flags and, if asked, fill Components from the framing component part service;
 * Find, FindByJobId and FindMasterFramesReferencedByJob skip both steps. On write, full detail
 * paths inside Vendor Details are cut back to the relative form that the read side resolves again.
 * Each of the three delete methods removes matching FrameParts rows before the Frames rows.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ADODB;
using FendeVio.Entities;
using FendeVio.Utilities;
using Fields = ADODB.Fields;
using Path = System.IO.Path;

namespace FendeVio.Data.Services.MSAccess
{
    /// <inheritdoc />
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("9ab2ddef-24e7-451e-9a7c-ccc45c80fb88")]
    [ComDefaultInterface(typeof(IFramingSystemService))]
    public class FramingSystemService : AdoEntityServiceBase<FramingSystem>, IFramingSystemService
    {
        #region ConstantsForFieldNames

        // Table name
        private const string FramingSystemTableName = "Frames";

        // NOTE: FrameID for jobs framing systems does not correspond to elevation id - Default FrameID does.
        private const string FrameIdFieldName = "FrameID";
        /// <summary>
        /// DefaultFrameID is written from OriginalFrameId and read back into it;
        /// FindMasterFramesReferencedByJob follows this column from a job's rows to the master rows
        /// whose FrameID it holds.
        /// </summary>
        private const string DefaultFrameIdFieldName = "DefaultFrameID";
        /// <summary>
        /// JobID 0 selects master systems in Find, while FindByJobId, DeleteByJobId and the
        /// subquery of FindMasterFramesReferencedByJob filter on the job number they are given.
        /// </summary>
        private const string JobIdFieldName = "JobID";
        /// <summary>
        /// The same column name is used in two tables: FindOneByElevationId reads ElevID from
        /// Elevations, while DeleteByElevationId and its parts join match ElevID in Frames.
        /// </summary>
        private const string ElevationIdFieldName = "ElevID";
        /// <summary>
        /// Description, FrameType, GlassPosition and GlazingMethod are read with as string, so a
        /// Null column becomes a null property rather than an empty string.
        /// </summary>
        private const string DescriptionFieldName = "sDescription";
        private const string FrameTypeFieldName = "sFrameType";
        /// <summary>
        /// GlassThickness and the profile values that follow are unboxed as float on read and
        /// written with the invariant culture, so 0.25 is emitted as 0.25 even where the user's
        /// locale writes 0,25.
        /// </summary>
        private const string GlassThicknessFieldName = "pGlassThickness";
        private const string GlassPositionFieldName = "sGlassPosition";
        private const string GlazingMethodFieldName = "sGlazingMethod";
        private const string ProfileFieldName = "pProfile";
        private const string HeadProfileFieldName = "pHeadProfile";
        private const string SillProfileFieldName = "pSillProfile";
        private const string LeftJambProfileFieldName = "pLeftJambProfile";
        private const string RightJambProfileFieldName = "pRightJambProfile";
        private const string VerticalProfileFieldName = "pVerticalProfile";
        private const string HorizontalProfileFieldName = "pHorizontalProfile";
        private const string Horiz2ProfileFieldName = "pHoriz2Profile";
        private const string Horiz3ProfileFieldName = "pHoriz3Profile";
        private const string Horiz4ProfileFieldName = "pHoriz4Profile";
        /// <summary>
        /// Each receptor flag pairs with the receptor profile column after it; a false flag makes
        /// CleanupFramingSystemData set that profile to 0 on single-row reads.
        /// </summary>
        private const string HasHeadReceptFieldName = "bHasHeadRecept";
        private const string HeadReceptProfileFieldName = "pHeadReceptProfile";
        private const string HasSillReceptFieldName = "bHasSillRecept";
        private const string SillReceptProfileFieldName = "pSillReceptProfile";
        /// <summary>
        /// Constants marked Obsolete are used only in the Insert column list;
        /// CreateEntityFromFields does not read their columns, so the properties Insert writes into
        /// them, such as VerticalsInterruptHead, TrimByProfile and WJambTrim, are not filled from
        /// the row on read.
        /// </summary>
        [Obsolete]
        private const string VerticalsCutHeadFieldName = "bVerticalsCutHead";
        [Obsolete]
        private const string VerticalsCutSillFieldName = "bVerticalsCutSill";
        /// <summary>
        /// DJambsCutHdCan maps to DoorJambsInterruptHeadReceptor and, unlike the wall jamb receptor
        /// flags, is not reset by CleanupFramingSystemData.
        /// </summary>
        private const string DJambsCutHdCanFieldName = "bDJambsCutHdCan";
        /// <summary>
        /// DJambsCutSillCan is read and updated like any current column, but Insert lists it inside
        /// the block of obsolete columns at the end of its column list.
        /// </summary>
        private const string DJambsCutSillCanFieldName = "bDJambsCutSillCan";
        /// <summary>
        /// The wall jamb head and sill flags gate the two receptor flags below them:
        /// CleanupFramingSystemData clears a receptor flag whose matching head or sill flag is
        /// false.
        /// </summary>
        private const string WJambsCutHeadFieldName = "bWJambsCutHead";
        private const string WJambsCutSillFieldName = "bWJambsCutSill";
        private const string WJambsCutHdCanFieldName = "bWJambsCutHdCan";
        private const string WJambsCutSillCanFieldName = "bWJambsCutSillCan";
        /// <summary>
        /// TrimVerticals and TrimWJambs map to AdjustVerticals and AdjustWallJambs, and
        /// pVerticalTrim maps to VerticalAdjustment; the column names differ from the property
        /// names throughout, so pair them by the constant, not by wording.
        /// </summary>
        private const string TrimVerticalsFieldName = "bTrimVerticals";
        private const string TrimWJambsFieldName = "bTrimWJambs";
        [Obsolete]
        private const string TrimByProfileFieldName = "bTrimByProfile";
        [Obsolete]
        private const string WJambTrimFieldName = "pWJambTrim";
        private const string VerticalTrimFieldName = "pVerticalTrim";
        private const string AddVertDaylightFieldName = "pAddVertDaylight";
        private const string AddHozDaylightFieldName = "pAddHozDaylight";
        [Obsolete]
        private const string AddHdDaylightFieldName = "pAddHdDaylight";
        [Obsolete]
        private const string AddSillDaylightFieldName = "pAddSillDaylight";
        [Obsolete]
        private const string AddJambDaylightFieldName = "pAddJambDaylight";
        private const string LeftCaulkJointFieldName = "pLeftCaulkJoint";
        private const string RightCaulkJointFieldName = "pRightCaulkJoint";
        private const string TopCaulkJointFieldName = "pTopCaulkJoint";
        private const string BottomCaulkJointFieldName = "pBottomCaulkJoint";
        /// <summary>
        /// The four stop columns map to LeftStopProfile through BottomStopProfile and are plain
        /// floats that no cleanup step touches.
        /// </summary>
        private const string LeftStopFieldName = "pLeftStop";
        private const string RightStopFieldName = "pRightStop";
        private const string TopStopFieldName = "pTopStop";
        private const string BottomStopFieldName = "pBottomStop";
        /// <summary>
        /// mNotes is read with a string.Empty fallback, so a Null note arrives on the entity as an
        /// empty string.
        /// </summary>
        private const string NotesFieldName = "mNotes";

        /// <summary>
        /// Each Filename column holds a detail path relative to the Vendor Details folder and is
        /// paired with a DetLbl label column; filenames pass through ResolveDetailFilePath on read
        /// and EscapeAndMakeRelativeDetailPath on write, labels only through a null-to-empty
        /// fallback on read and escaping on write.
        /// </summary>
        private const string HeadFilenameFieldName = "sHeadFilename";
        private const string HeadDetLblFieldName = "sHeadDetLbl";
        private const string SillFilenameFieldName = "sSillFilename";
        private const string SillDetLblFieldName = "sSillDetLbl";
        private const string Horz1FilenameFieldName = "sHorz1Filename";
        private const string Horz1DetLblFieldName = "sHorz1DetLbl";
        private const string VertFilenameFieldName = "sVertFilename";
        private const string VertDetLblFieldName = "sVertDetLbl";
        private const string LJambFilenameFieldName = "sLJambFilename";
        private const string LJambDetLblFieldName = "sLJambDetLbl";
        private const string RJambFilenameFieldName = "sRJambFilename";
        private const string RJambDetLblFieldName = "sRJambDetLbl";
        private const string Horz2FilenameFieldName = "sHorz2Filename";
        private const string Horz2DetLblFieldName = "sHorz2DetLbl";
        private const string SystemFilenameFieldName = "sSystemFilename";
        private const string SystemDetLblFieldName = "sSystemDetLbl";

        /// <summary>
        /// sWebAddress has no fallback on read, so a Null stays null on the entity, unlike the
        /// label columns.
        /// </summary>
        private const string WebAddressFieldName = "sWebAddress";
        /// <summary>
        /// UserID is read as int? with a fallback of 0, so both a Null and a value of another type
        /// load as 0.
        /// </summary>
        private const string UserIdFieldName = "UserID";
        private const string EditDateFieldName = "dEditDate";
        /// <summary>
        /// pDepth and bFavorites are read as nullable with fallbacks of 0 and false, while
        /// bAllStops is cast directly and throws on Null.
        /// </summary>
        private const string DepthFieldName = "pDepth";
        private const string FavoritesFieldName = "bFavorites";
        private const string AllStopsFieldName = "bAllStops";
        /// <summary>
        /// This column is written through ValueOrNull and read as float? with no fallback, so the
        /// entity can hold no value for it.
        /// </summary>
        private const string VerticalTrimAtSillReceptorFieldName = "VerticalTrimAtSillReceptor";

        #endregion

        /// <summary>
        /// This constant is not read anywhere in this class.
        /// </summary>
        private const double MINIMUM_SILL_RECEPTOR_THICKNESS_IN_OLDER_VERSIONS = 0.125;
        /// <summary>
        /// Used only by LoadFramingSystemComponents, which runs when a single-row lookup is asked
        /// to include components.
        /// </summary>
        private readonly IFramingComponentPartService _framingComponentPartService;
        /// <summary>
        /// Applied to each entity built in CreateEntityFromFields, after all of its columns have
        /// been mapped.
        /// </summary>
        private readonly FramingSystemUpdater _framingSystemUpdater;

        /// <summary>
        /// Initializes a new instance of the <see cref="FramingSystemService" /> class.
        /// </summary>
        /// <param name="vendorConnectionProvider">The vendor connection provider.</param>
        /// <param name="framingComponentPartService">The framing component service.</param>
        /// <param name="framingSystemUpdater">The framing system updater.</param>
        public FramingSystemService(IVendorConnectionProvider vendorConnectionProvider,
            IFramingComponentPartService framingComponentPartService,
            FramingSystemUpdater framingSystemUpdater) : 
            base(LogManager.GetLogger("FramingSystemService"))
        {
            // The provider's Connection is read once here; later methods use this stored reference
            // and check its state before each write.
            Connection = vendorConnectionProvider.Connection;
            _framingComponentPartService = framingComponentPartService;
            _framingSystemUpdater = framingSystemUpdater;

            // The vendor database folder is taken from the "Data Source Name" connection property.
            // Every detail path is read from and written under its "Vendor Details" subfolder, so
            // the connection has to be open with that property set before this constructor runs.
            VendorDirectory = Path.GetDirectoryName((string)Connection.Properties["Data Source Name"].Value);
        }

        /// <summary>
        /// Public setter: assigning it later changes where ResolveDetailFilePath and
        /// DetailsDirectory point for rows read afterwards, but EscapeAndMakeRelativeDetailPath
        /// does not use it when writing, so stored paths are shortened the same way regardless.
        /// </summary>
        public string VendorDirectory { get; set; }

        /// <inheritdoc />
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="Exception"></exception>
        public void Insert(FramingSystem framingSystem)
        {
            // Insert, Update and the delete methods all refuse to run on a missing or closed
            // connection before any SQL is built.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // A non-zero Id means the entity already has a row. Inserting it again would create a
            // duplicate with a new identity and then overwrite Id.
            if (framingSystem.Id != 0)
            {
                // Only Id is checked; other properties are not validated, and a null string
                // property reaches EscapedStringWithQuotes as it is.
                throw new ArgumentException(
                    "framingSystem ID must be 0 to insert into the database.");
            }

            // The column list and the VALUES list must stay in the same order and have the same
            // count; Access pairs them by position, not by name.
            var query = new StringBuilder();

            query.Append("INSERT INTO ");
            query.Append(
                $"{FramingSystemTableName} (");
            // FrameID is left out of the column list so the database assigns it; the new value is
            // read back once the insert has succeeded.
            query.Append($"{DefaultFrameIdFieldName}, ");
            query.Append($"{JobIdFieldName}, ");
            query.Append($"{ElevationIdFieldName}, ");
            query.Append($"{DescriptionFieldName}, ");
            query.Append($"{FrameTypeFieldName}, ");
            query.Append($"{GlassThicknessFieldName}, ");
            query.Append($"{GlassPositionFieldName}, ");
            query.Append($"{GlazingMethodFieldName}, ");
            query.Append($"{ProfileFieldName}, ");
            query.Append($"{HeadProfileFieldName}, ");
            query.Append($"{SillProfileFieldName}, ");
            query.Append($"{LeftJambProfileFieldName}, ");
            query.Append($"{RightJambProfileFieldName}, ");
            query.Append($"{VerticalProfileFieldName}, ");
            query.Append($"{HorizontalProfileFieldName}, ");
            query.Append($"{Horiz2ProfileFieldName}, ");
            query.Append($"{Horiz3ProfileFieldName}, ");
            query.Append($"{Horiz4ProfileFieldName}, ");
            query.Append($"{HasHeadReceptFieldName}, ");
            query.Append($"{HeadReceptProfileFieldName}, ");
            query.Append($"{HasSillReceptFieldName}, ");
            query.Append($"{SillReceptProfileFieldName}, ");
            query.Append($"{DJambsCutHdCanFieldName}, ");
            query.Append($"{WJambsCutHeadFieldName}, ");
            query.Append($"{WJambsCutSillFieldName}, ");
            query.Append($"{WJambsCutHdCanFieldName}, ");
            query.Append($"{WJambsCutSillCanFieldName}, ");
            query.Append($"{TrimVerticalsFieldName}, ");
            query.Append($"{TrimWJambsFieldName}, ");
            query.Append($"{VerticalTrimFieldName}, ");
            query.Append($"{AddVertDaylightFieldName}, ");
            query.Append($"{AddHozDaylightFieldName}, ");
            query.Append($"{LeftCaulkJointFieldName}, ");
            query.Append($"{RightCaulkJointFieldName}, ");
            query.Append($"{TopCaulkJointFieldName}, ");
            query.Append($"{BottomCaulkJointFieldName}, ");
            query.Append($"{LeftStopFieldName}, ");
            query.Append($"{RightStopFieldName}, ");
            query.Append($"{TopStopFieldName}, ");
            query.Append($"{BottomStopFieldName}, ");
            query.Append($"{NotesFieldName}, ");
            query.Append($"{HeadFilenameFieldName}, ");
            query.Append($"{HeadDetLblFieldName}, ");
            query.Append($"{SillFilenameFieldName}, ");
            query.Append($"{SillDetLblFieldName}, ");
            query.Append($"{Horz1FilenameFieldName}, ");
            query.Append($"{Horz1DetLblFieldName}, ");
            query.Append($"{VertFilenameFieldName}, ");
            query.Append($"{VertDetLblFieldName}, ");
            query.Append($"{LJambFilenameFieldName}, ");
            query.Append($"{LJambDetLblFieldName}, ");
            query.Append($"{RJambFilenameFieldName}, ");
            query.Append($"{RJambDetLblFieldName}, ");
            query.Append($"{Horz2FilenameFieldName}, ");
            query.Append($"{Horz2DetLblFieldName}, ");
            query.Append($"{SystemFilenameFieldName}, ");
            query.Append($"{SystemDetLblFieldName}, ");
            query.Append($"{WebAddressFieldName}, ");
            query.Append($"{EditDateFieldName}, ");
            query.Append($"{DepthFieldName}, ");
            query.Append($"{FavoritesFieldName}, ");
            // The obsolete columns are still written on insert so that older readers of the table
            // get values. Update does not write them, so they keep their inserted values
            // afterwards.
            query.Append($"{VerticalsCutHeadFieldName}, ");
            query.Append($"{VerticalsCutSillFieldName}, ");
            // DJambsCutSillCan sits in this block, and its value below,
            // DoorJambsInterruptSillReceptor, is at the matching position after the two
            // VerticalsInterrupt values.
            query.Append($"{DJambsCutSillCanFieldName}, ");
            query.Append($"{TrimByProfileFieldName}, ");
            query.Append($"{WJambTrimFieldName}, ");
            query.Append($"{AddHdDaylightFieldName}, ");
            query.Append($"{AddSillDaylightFieldName}, ");
            query.Append($"{AddJambDaylightFieldName}, ");
            // VerticalTrimAtSillReceptor and bAllStops close the column list; their values are the
            // last two entries of the VALUES list.
            query.Append($"{VerticalTrimAtSillReceptorFieldName}, ");
            query.Append($"{AllStopsFieldName}) ");

            query.Append("VALUES (");
            // The three ids are interpolated as bare integers with no quoting, and they must stay
            // first to match DefaultFrameID, JobID and ElevID above.
            query.Append($"{framingSystem.OriginalFrameId}, ");
            query.Append($"{framingSystem.JobId}, ");
            query.Append($"{framingSystem.ElevationId}, ");
            // No quotes are added around text values here, so the value returned by
            // EscapedStringWithQuotes is used as the complete SQL literal.
            query.Append($"{EscapedStringWithQuotes(framingSystem.Description)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.FrameType)}, ");
            // Floats use the invariant culture so that a decimal comma from the user's locale
            // cannot split one value into two SQL values.
            query.Append($"{framingSystem.GlassThickness.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.GlassPosition)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.GlazingMethod)}, ");
            query.Append($"{framingSystem.Profile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.HeadProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.SillProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.LeftWallJambProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.RightWallJambProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.VerticalProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.HorizontalProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.HorizontalProfile2.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.HorizontalProfile3.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.HorizontalProfile4.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            // Bools are interpolated through their default ToString, which emits True and False.
            // Access SQL accepts these as boolean literals.
            query.Append($"{framingSystem.HasHeadReceptor}, ");
            // Receptor profiles are written as they stand on the entity; the zeroing done by
            // CleanupFramingSystemData for an absent receptor applies only to entities from
            // FindOne or FindOneByElevationId.
            query.Append($"{framingSystem.HeadReceptorProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.HasSillReceptor}, ");
            query.Append($"{framingSystem.SillReceptorProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.DoorJambsInterruptHeadReceptor}, ");
            query.Append($"{framingSystem.WallJambsInterruptHead}, ");
            query.Append($"{framingSystem.WallJambsInterruptSill}, ");
            query.Append($"{framingSystem.WallJambsInterruptHeadReceptor}, ");
            query.Append($"{framingSystem.WallJambsInterruptSillReceptor}, ");
            query.Append($"{framingSystem.AdjustVerticals}, ");
            query.Append($"{framingSystem.AdjustWallJambs}, ");
            // VerticalAdjustment is written to pVerticalTrim, the column that
            // CreateEntityFromFields reads back into VerticalAdjustment.
            query.Append($"{framingSystem.VerticalAdjustment.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.VerticalAddToDaylight.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.HorizontalAddToDaylight.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.LeftCaulkJoint.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.RightCaulkJoint.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.TopCaulkJoint.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.BottomCaulkJoint.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.LeftStopProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.RightStopProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.TopStopProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.BottomStopProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.Notes)}, ");
            // Each detail path is shortened by EscapeAndMakeRelativeDetailPath, while the label
            // beside it is only escaped.
            query.Append($"{EscapeAndMakeRelativeDetailPath(framingSystem.HeadDetailFilePath)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.HeadDetailLabel)}, ");
            query.Append($"{EscapeAndMakeRelativeDetailPath(framingSystem.SillDetailFilePath)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.SillDetailLabel)}, ");
            query.Append($"{EscapeAndMakeRelativeDetailPath(framingSystem.HorizontalDetailFilePath)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.HorizontalDetailLabel)}, ");
            query.Append($"{EscapeAndMakeRelativeDetailPath(framingSystem.VerticalDetailFilePath)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.VerticalDetailLabel)}, ");
            query.Append($"{EscapeAndMakeRelativeDetailPath(framingSystem.LeftWallJambDetailFilePath)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.LeftWallJambDetailLabel)}, ");
            query.Append($"{EscapeAndMakeRelativeDetailPath(framingSystem.RightWallJambDetailFilePath)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.RightWallJambDetailLabel)}, ");
            query.Append($"{EscapeAndMakeRelativeDetailPath(framingSystem.Horizontal2DetailFilePath)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.Horizontal2DetailLabel)}, ");
            query.Append($"{EscapeAndMakeRelativeDetailPath(framingSystem.SystemDetailFilePath)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.SystemDetailLabel)}, ");
            query.Append($"{EscapedStringWithQuotes(framingSystem.WebAddress)}, ");
            // The entity's LastModified is stored as it is and the entity is left unchanged;
            // Update instead stamps both the row and the entity with the current time.
            query.Append($"{DateToDbString(framingSystem.LastModified)}, ");
            query.Append($"{framingSystem.Depth.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.Favorites}, ");
            // From here on the values belong to the second column block: the obsolete columns plus
            // DJambsCutSillCan, VerticalTrimAtSillReceptor and bAllStops, in that block's order.
            query.Append($"{framingSystem.VerticalsInterruptHead}, ");
            query.Append($"{framingSystem.VerticalsInterruptSill}, ");
            query.Append($"{framingSystem.DoorJambsInterruptSillReceptor}, ");
            // TrimByProfile, WJambTrim and the three AddDaylight values are read from the entity
            // only here; nothing in this class sets them from a row.
            query.Append($"{framingSystem.TrimByProfile}, ");
            query.Append($"{framingSystem.WJambTrim.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.AddHdDaylight.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.AddSillDaylight.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            query.Append($"{framingSystem.AddJambDaylight.ToString(System.Globalization.CultureInfo.InvariantCulture)}, ");
            // The nullable VerticalTrimAtSillReceptor is formatted by ValueOrNull, the same helper
            // Update uses for this column.
            query.Append($"{ValueOrNull(framingSystem.VerticalTrimAtSillReceptor)}, ");
            // The last value has no trailing comma; adding a column means adding a separator here
            // as well as a name in the column list.
            query.Append($"{framingSystem.UseStopsOnAllLites}");
            query.Append(")");

            // The statement runs directly on the connection with no transaction, and
            // recordsAffected receives the provider's count boxed as an object.
            Connection.Execute(query.ToString(), out object recordsAffected);

            // Example: a successful insert reports 1 and execution goes on to read the new Id; any
            // other count throws, leaving Id at 0.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert framingSystem into the database.");
            }

            // The identity is read right after the insert on the same connection. Running another
            // insert on this connection in between would return the wrong Id.
            framingSystem.Id = GetLastIdentity();
        }

        /// <summary>
        /// A row whose JobID is Null does not compare equal to 0 in SQL and is left out of the
        /// result.
        /// </summary>
        public IEnumerable<FramingSystem> Find()
        {
            // JobID 0 marks master systems that are not tied to a job. Job copies have a positive
            // JobID.
            var query =
                $"SELECT * FROM [{FramingSystemTableName}]WHERE [{JobIdFieldName}] = 0";

            return FindManyWithQuery(query);
        }

        /// <summary>
        /// Looks a row up by its own FrameID, which for a job copy differs from its master's id.
        /// Returns null when no row matches; with includeComponents false, Components is not filled
        /// from FrameParts.
        /// </summary>
        public FramingSystem FindOne(int frameId, bool includeComponents = true)
        {
            return FindOneUsingQuery($"SELECT * FROM [{FramingSystemTableName}] "
                + $"WHERE [{FrameIdFieldName}] = {frameId}", includeComponents);
        }

        /// <summary>
        /// Example: if job 7 has rows with DefaultFrameID 12, 12 and 15, the IN subquery yields 12
        /// and 15, and the result holds those two rows once each, provided they exist and pass the
        /// JobId filter below.
        /// </summary>
        public IEnumerable<FramingSystem> FindMasterFramesReferencedByJob(int jobId)
        {
            // This selects the master rows that the job's copies point at through DefaultFrameID.
            var query = $"SELECT * FROM [{FramingSystemTableName}]"
                + $"WHERE [{FrameIdFieldName}] IN "
                + $"(SELECT DISTINCT [{DefaultFrameIdFieldName}] FROM [{FramingSystemTableName}] " 
                + $"WHERE [{JobIdFieldName}] = {jobId})";

            // The sequence is turned into a list so RemoveAll can filter it in place.
            var masterFrames = FindManyWithQuery(query).ToList();

            // Keep only masters (JobId <= 0).
            masterFrames.RemoveAll(s => s.JobId > 0);

            // A row reached through DefaultFrameID that belongs to some job has been dropped; for
            // example, a DefaultFrameID pointing at another job's copy with JobID 4 removes that
            // copy from the result.
            return masterFrames;
        }

        /// <summary>
        /// Changes the passed entity in place and reads no database state; nothing is written back
        /// unless the caller later saves the entity.
        /// </summary>
        private static void CleanupFramingSystemData(FramingSystem framingSystem)
        {
            // An interrupt flag for a receptor is meaningful only when the wall jambs also
            // interrupt that head or sill. It is cleared here so the loaded entity never carries
            // an inconsistent combination.
            if (!framingSystem.WallJambsInterruptSill)
            {
                // Example: WallJambsInterruptSill false with WallJambsInterruptSillReceptor true
                // loads with both false, and if the entity is saved, Update stores the cleared
                // receptor flag.
                framingSystem.WallJambsInterruptSillReceptor = false;
            }

            if (!framingSystem.WallJambsInterruptHead)
            {
                framingSystem.WallJambsInterruptHeadReceptor = false;
            }

            // NOTE: IxbeFen sometimes stores receptor info when Has Receptor is false.
            if (!framingSystem.HasHeadReceptor)
            {
                // Example: HasHeadReceptor false with a stored head receptor profile of 0.5 loads
                // as HeadReceptorProfile 0, so code reading the profile gets 0 whenever the flag
                // is off.
                framingSystem.HeadReceptorProfile = 0;
            }

            if (!framingSystem.HasSillReceptor)
            {
                framingSystem.SillReceptorProfile = 0;
            }
        }

        /// <summary>
        /// Parts are grouped by ComponentId into the existing Components dictionary. Repeated
        /// ComponentIds append to one list, and lists that already exist are extended rather than
        /// replaced.
        /// </summary>
        private void LoadFramingSystemComponents(FramingSystem framingSystem)
        {
            // Components must already be a non-null dictionary on the entity; this method adds to
            // it and does not create it.
            var components = framingSystem.Components;
            // Parts are requested by the entity's Id, the FrameID of its own row, not by
            // OriginalFrameId.
            var framingSystemParts = 
                _framingComponentPartService.FindBySystemId(framingSystem.Id);

            // Declared outside the loop but assigned on every iteration before use, so no list
            // carries over from one ComponentId to the next.
            ComponentPartList componentPartList = null;
            foreach (var framingSystemPart in framingSystemParts)
            {
                // Example: parts with ComponentIds 3, 5, 3 give two keys, and key 3 gets a list
                // with the first and third part in the order FindBySystemId returned them.
                if (!components.ContainsKey(framingSystemPart.ComponentId))
                {
                    componentPartList = new ComponentPartList();
                    components.Add(framingSystemPart.ComponentId, componentPartList);
                }
                else
                {
                    componentPartList = components[framingSystemPart.ComponentId];
                }

                // Nothing checks for duplicates, so a part that appears twice in the result is
                // added twice.
                componentPartList.Add(framingSystemPart);
            }
        }

        /// <summary>
        /// The frame is found through the FrameID stored on the Elevations row, not through
        /// Frames.ElevID, so the row returned is the one the elevation names.
        /// </summary>
        public FramingSystem FindOneByElevationId(int elevationId, bool includeComponents = true)
        {
            // The elevation's FrameID is looked up first. If the elevation does not exist, the
            // subquery returns nothing and the result is null.
            var query = $"SELECT * FROM [{FramingSystemTableName}] "
                + $"WHERE [{FrameIdFieldName}] = "
                + $"(SELECT [{FrameIdFieldName}] FROM [Elevations] " 
                + $"WHERE [{ElevationIdFieldName}] = {elevationId})";

            return FindOneUsingQuery(query, includeComponents);
        }

        /// <summary>
        /// Passing 0 returns the same rows as Find, since both compare JobID to 0.
        /// </summary>
        public IEnumerable<FramingSystem> FindByJobId(int jobId)
        {
            var query = $"SELECT * FROM [{FramingSystemTableName}] "
                + $"WHERE [{JobIdFieldName}] = {jobId}";

            return FindManyWithQuery(query);
        }

        /// <summary>
        /// Cleanup runs before component loading, and neither step runs when the query finds no
        /// row.
        /// </summary>
        private FramingSystem FindOneUsingQuery(string query, bool includeComponents)
        {
            // Only FindOne and FindOneByElevationId run cleanup and load components.
            // FindManyWithQuery results get neither.
            var framingSystem = FindOneWithQuery(query);

            if (framingSystem == null)
            {
                return null;
            }

            // Cleanup changes only the returned entity; the stored row keeps its original receptor
            // values until the entity is saved.
            CleanupFramingSystemData(framingSystem);

            if (includeComponents)
            {
                // Cleanup does not touch Id, the only value used to find parts, so running it
                // first does not change which parts are loaded.
                LoadFramingSystemComponents(framingSystem);
            }

            return framingSystem;
        }

        /// <summary>
        /// Columns read with a direct cast such as (float), (int) or (bool) must hold a non-null
        /// value of exactly that type, or the unboxing throws InvalidCastException; columns read
        /// with as, or as a nullable with ??, accept Null and take the fallback shown. LastModified
        /// falls back to DateTime.Now at read time, so a row with no edit date looks freshly edited
        /// and shows a different time on each read.
        /// </summary>
        protected override FramingSystem CreateEntityFromFields(Fields f)
        {
            // DetailsDirectory is the Vendor Details folder with a trailing backslash; for
            // example, a VendorDirectory of C:\Data gives C:\Data\Vendor Details\.
            var framingSystem = new FramingSystem
            {
                DetailsDirectory = Path.Combine(VendorDirectory, "Vendor Details") + "\\",
                Id = (int)f[FrameIdFieldName].Value,
                OriginalFrameId = (int)f[DefaultFrameIdFieldName].Value,
                JobId = (int)f[JobIdFieldName].Value,
                ElevationId = (int)f[ElevationIdFieldName].Value,
                Description = f[DescriptionFieldName].Value as string,
                FrameType = f[FrameTypeFieldName].Value as string,
                GlassThickness = (float)f[GlassThicknessFieldName].Value,
                GlassPosition = f[GlassPositionFieldName].Value as string,
                GlazingMethod = f[GlazingMethodFieldName].Value as string,
                Profile = (float)f[ProfileFieldName].Value,
                HeadProfile = (float)f[HeadProfileFieldName].Value,
                SillProfile = (float)f[SillProfileFieldName].Value,
                LeftWallJambProfile = (float)f[LeftJambProfileFieldName].Value,
                RightWallJambProfile = (float)f[RightJambProfileFieldName].Value,
                VerticalProfile = (float)f[VerticalProfileFieldName].Value,
                HorizontalProfile = (float)f[HorizontalProfileFieldName].Value,
                HorizontalProfile2 = (float)f[Horiz2ProfileFieldName].Value,
                HorizontalProfile3 = (float)f[Horiz3ProfileFieldName].Value,
                HorizontalProfile4 = (float)f[Horiz4ProfileFieldName].Value,
                HasHeadReceptor = (bool)f[HasHeadReceptFieldName].Value,
                HeadReceptorProfile = (float)f[HeadReceptProfileFieldName].Value,
                HasSillReceptor = (bool)f[HasSillReceptFieldName].Value,
                SillReceptorProfile = (float)f[SillReceptProfileFieldName].Value,
                DoorJambsInterruptHeadReceptor = (bool)f[DJambsCutHdCanFieldName].Value,
                DoorJambsInterruptSillReceptor = (bool)f[DJambsCutSillCanFieldName].Value,
                WallJambsInterruptHead = (bool)f[WJambsCutHeadFieldName].Value,
                WallJambsInterruptSill = (bool)f[WJambsCutSillFieldName].Value,
                WallJambsInterruptHeadReceptor = (bool)f[WJambsCutHdCanFieldName].Value,
                WallJambsInterruptSillReceptor = (bool)f[WJambsCutSillCanFieldName].Value,
                AdjustVerticals = (bool)f[TrimVerticalsFieldName].Value,
                AdjustWallJambs = (bool)f[TrimWJambsFieldName].Value,
                VerticalAdjustment = (float)f[VerticalTrimFieldName].Value,
                VerticalTrimAtSillReceptor = f[VerticalTrimAtSillReceptorFieldName].Value as float?,
                VerticalAddToDaylight = (float)f[AddVertDaylightFieldName].Value,
                HorizontalAddToDaylight = (float)f[AddHozDaylightFieldName].Value,
                LeftCaulkJoint = (float)f[LeftCaulkJointFieldName].Value,
                RightCaulkJoint = (float)f[RightCaulkJointFieldName].Value,
                TopCaulkJoint = (float)f[TopCaulkJointFieldName].Value,
                BottomCaulkJoint = (float)f[BottomCaulkJointFieldName].Value,
                LeftStopProfile = (float)f[LeftStopFieldName].Value,
                RightStopProfile = (float)f[RightStopFieldName].Value,
                TopStopProfile = (float)f[TopStopFieldName].Value,
                BottomStopProfile = (float)f[BottomStopFieldName].Value,
                Notes = f[NotesFieldName].Value as string ?? string.Empty,
                HeadDetailFilePath = ResolveDetailFilePath(f[HeadFilenameFieldName].Value as string),
                SillDetailFilePath = ResolveDetailFilePath(f[SillFilenameFieldName].Value as string),
                HorizontalDetailFilePath = 
                    ResolveDetailFilePath(f[Horz1FilenameFieldName].Value as string),
                VerticalDetailFilePath = 
                    ResolveDetailFilePath(f[VertFilenameFieldName].Value as string),
                LeftWallJambDetailFilePath = 
                    ResolveDetailFilePath(f[LJambFilenameFieldName].Value as string),
                RightWallJambDetailFilePath = 
                    ResolveDetailFilePath(f[RJambFilenameFieldName].Value as string),
                Horizontal2DetailFilePath = 
                    ResolveDetailFilePath(f[Horz2FilenameFieldName].Value as string),
                SystemDetailFilePath = ResolveDetailFilePath(f[SystemFilenameFieldName].Value as string),
                HeadDetailLabel = f[HeadDetLblFieldName].Value as string ?? string.Empty,
                SillDetailLabel = f[SillDetLblFieldName].Value as string ?? string.Empty,
                HorizontalDetailLabel = f[Horz1DetLblFieldName].Value as string ?? string.Empty,
                VerticalDetailLabel = f[VertDetLblFieldName].Value as string ?? string.Empty,
                LeftWallJambDetailLabel = f[LJambDetLblFieldName].Value as string ?? string.Empty,
                RightWallJambDetailLabel = f[RJambDetLblFieldName].Value as string ?? string.Empty,
                Horizontal2DetailLabel = f[Horz2DetLblFieldName].Value as string ?? string.Empty,
                SystemDetailLabel = f[SystemDetLblFieldName].Value as string ?? string.Empty,
                WebAddress = f[WebAddressFieldName].Value as string,
                UserId = (f[UserIdFieldName].Value as int?) ?? 0,
                LastModified = (f[EditDateFieldName].Value != DBNull.Value)
                    ? Convert.ToDateTime(f[EditDateFieldName].Value)
                    : DateTime.Now,
                Depth = (f[DepthFieldName].Value as float?) ?? 0d,
                Favorites = (f[FavoritesFieldName].Value as bool?) ?? false,
                UseStopsOnAllLites = (bool)f[AllStopsFieldName].Value
            };

            // The upgrade runs on every entity built from a row. That includes rows returned by
            // FindManyWithQuery and GetEntityFromFields, so callers always receive the updated
            // form, never the raw stored values.
            _framingSystemUpdater.UpgradeIfNecessary(framingSystem);

            return framingSystem;
        }

        /// <summary>
        /// Public entry for mapping a Fields collection the caller already holds; it goes through
        /// CreateEntityFromFields and the updater but not through receptor cleanup or component
        /// loading.
        /// </summary>
        public FramingSystem GetEntityFromFields(Fields fields)
        {
            // The returned entity has passed through UpgradeIfNecessary like the others built by
            // CreateEntityFromFields.
            return CreateEntityFromFields(fields);
        }

        /// <inheritdoc />
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        public void Update(FramingSystem framingSystem)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // One timestamp is used for both the stored dEditDate and the entity's LastModified,
            // so the two match exactly. The entity's own LastModified is ignored on update.
            var now = DateTime.Now;
            var query = new StringBuilder();

            // Columns are assigned by name here, so unlike Insert their order carries no meaning;
            // each separator is followed by a line break, which SQL treats as whitespace.
            query.Append("UPDATE ");
            query.Append($"{FramingSystemTableName}");
            query.Append(" SET ");
            // OriginalFrameId, JobId and ElevationId are written too, so an update can move a row
            // to another job or elevation.
            query.Append($"{DefaultFrameIdFieldName} = {framingSystem.OriginalFrameId}");
            query.AppendLine(", ");
            query.Append($"{JobIdFieldName} = {framingSystem.JobId}");
            query.AppendLine(", ");
            query.Append($"{ElevationIdFieldName} = {framingSystem.ElevationId}");
            query.AppendLine(", ");
            query.Append($"{DescriptionFieldName} = {EscapedStringWithQuotes(framingSystem.Description)}");
            query.AppendLine(", ");
            query.Append($"{FrameTypeFieldName} = {EscapedStringWithQuotes(framingSystem.FrameType)}");
            query.AppendLine(", ");
            // Float columns are split over two Append calls, name and then value, and the value
            // uses the invariant culture for the same reason as in Insert.
            query.Append($"{GlassThicknessFieldName} = ");
            query.Append($"{framingSystem.GlassThickness.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{GlassPositionFieldName} = {EscapedStringWithQuotes(framingSystem.GlassPosition)}");
            query.AppendLine(", ");
            query.Append($"{GlazingMethodFieldName} = {EscapedStringWithQuotes(framingSystem.GlazingMethod)}");
            query.AppendLine(", ");
            query.Append($"{ProfileFieldName} = ");
            query.Append($"{framingSystem.Profile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{HeadProfileFieldName} = ");
            query.Append($"{framingSystem.HeadProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{SillProfileFieldName} = ");
            query.Append($"{framingSystem.SillProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{LeftJambProfileFieldName} = ");
            query.Append($"{framingSystem.LeftWallJambProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{RightJambProfileFieldName} = ");
            query.Append($"{framingSystem.RightWallJambProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{VerticalProfileFieldName} = ");
            query.Append($"{framingSystem.VerticalProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{HorizontalProfileFieldName} = ");
            query.Append($"{framingSystem.HorizontalProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{Horiz2ProfileFieldName} = ");
            query.Append($"{framingSystem.HorizontalProfile2.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{Horiz3ProfileFieldName} = ");
            query.Append($"{framingSystem.HorizontalProfile3.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{Horiz4ProfileFieldName} = ");
            query.Append($"{framingSystem.HorizontalProfile4.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{HasHeadReceptFieldName} = {framingSystem.HasHeadReceptor}");
            query.AppendLine(", ");
            query.Append($"{HeadReceptProfileFieldName} = ");
            query.Append($"{framingSystem.HeadReceptorProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{HasSillReceptFieldName} = {framingSystem.HasSillReceptor}");
            query.AppendLine(", ");
            query.Append($"{SillReceptProfileFieldName} = ");
            query.Append($"{framingSystem.SillReceptorProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{DJambsCutHdCanFieldName} = {framingSystem.DoorJambsInterruptHeadReceptor}");
            query.AppendLine(", ");
            query.Append($"{DJambsCutSillCanFieldName} = {framingSystem.DoorJambsInterruptSillReceptor}");
            query.AppendLine(", ");
            query.Append($"{WJambsCutHeadFieldName} = {framingSystem.WallJambsInterruptHead}");
            query.AppendLine(", ");
            query.Append($"{WJambsCutSillFieldName} = {framingSystem.WallJambsInterruptSill}");
            query.AppendLine(", ");
            query.Append($"{WJambsCutHdCanFieldName} = {framingSystem.WallJambsInterruptHeadReceptor}");
            query.AppendLine(", ");
            query.Append($"{WJambsCutSillCanFieldName} = {framingSystem.WallJambsInterruptSillReceptor}");
            query.AppendLine(", ");
            query.Append($"{TrimVerticalsFieldName} = {framingSystem.AdjustVerticals}");
            query.AppendLine(", ");
            query.Append($"{TrimWJambsFieldName} = {framingSystem.AdjustWallJambs}");
            query.AppendLine(", ");
            query.Append($"{VerticalTrimFieldName} = ");
            query.Append($"{framingSystem.VerticalAdjustment.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            // VerticalTrimAtSillReceptor follows VerticalTrim here but sits near the end in
            // Insert; only the name pairing matters in an UPDATE.
            query.Append($"{VerticalTrimAtSillReceptorFieldName} = ");
            query.Append($"{ValueOrNull(framingSystem.VerticalTrimAtSillReceptor)}");
            query.AppendLine(", ");
            query.Append($"{AddVertDaylightFieldName} = ");
            query.Append($"{framingSystem.VerticalAddToDaylight.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{AddHozDaylightFieldName} = ");
            query.Append($"{framingSystem.HorizontalAddToDaylight.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{LeftCaulkJointFieldName} = ");
            query.Append($"{framingSystem.LeftCaulkJoint.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{RightCaulkJointFieldName} = ");
            query.Append($"{framingSystem.RightCaulkJoint.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{TopCaulkJointFieldName} = ");
            query.Append($"{framingSystem.TopCaulkJoint.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{BottomCaulkJointFieldName} = ");
            query.Append($"{framingSystem.BottomCaulkJoint.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{LeftStopFieldName} = ");
            query.Append($"{framingSystem.LeftStopProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{RightStopFieldName} = ");
            query.Append($"{framingSystem.RightStopProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{TopStopFieldName} = ");
            query.Append($"{framingSystem.TopStopProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{BottomStopFieldName} = ");
            query.Append($"{framingSystem.BottomStopProfile.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{NotesFieldName} = {EscapedStringWithQuotes(framingSystem.Notes)}");
            query.AppendLine(", ");
            // For example, a stored Acme\head.dwg reads as VendorDirectory\Vendor
            // Details\Acme\head.dwg, and saving that unchanged path stores Acme\head.dwg again.
            query.Append($"{HeadFilenameFieldName} = {EscapeAndMakeRelativeDetailPath(framingSystem.HeadDetailFilePath)}");
            query.AppendLine(", ");
            query.Append($"{HeadDetLblFieldName} = {EscapedStringWithQuotes(framingSystem.HeadDetailLabel)}");
            query.AppendLine(", ");
            query.Append($"{SillFilenameFieldName} = {EscapeAndMakeRelativeDetailPath(framingSystem.SillDetailFilePath)}");
            query.AppendLine(", ");
            query.Append($"{SillDetLblFieldName} = {EscapedStringWithQuotes(framingSystem.SillDetailLabel)}");
            query.AppendLine(", ");
            query.Append($"{Horz1FilenameFieldName} = {EscapeAndMakeRelativeDetailPath(framingSystem.HorizontalDetailFilePath)}");
            query.AppendLine(", ");
            query.Append($"{Horz1DetLblFieldName} = {EscapedStringWithQuotes(framingSystem.HorizontalDetailLabel)}");
            query.AppendLine(", ");
            query.Append($"{VertFilenameFieldName} = {EscapeAndMakeRelativeDetailPath(framingSystem.VerticalDetailFilePath)}");
            query.AppendLine(", ");
            query.Append($"{VertDetLblFieldName} = {EscapedStringWithQuotes(framingSystem.VerticalDetailLabel)}");
            query.AppendLine(", ");
            query.Append($"{LJambFilenameFieldName} = {EscapeAndMakeRelativeDetailPath(framingSystem.LeftWallJambDetailFilePath)}");
            query.AppendLine(", ");
            query.Append($"{LJambDetLblFieldName} = {EscapedStringWithQuotes(framingSystem.LeftWallJambDetailLabel)}");
            query.AppendLine(", ");
            query.Append($"{RJambFilenameFieldName} = {EscapeAndMakeRelativeDetailPath(framingSystem.RightWallJambDetailFilePath)}");
            query.AppendLine(", ");
            query.Append($"{RJambDetLblFieldName} = {EscapedStringWithQuotes(framingSystem.RightWallJambDetailLabel)}");
            query.AppendLine(", ");
            query.Append($"{Horz2FilenameFieldName} = {EscapeAndMakeRelativeDetailPath(framingSystem.Horizontal2DetailFilePath)}");
            query.AppendLine(", ");
            query.Append($"{Horz2DetLblFieldName} = {EscapedStringWithQuotes(framingSystem.Horizontal2DetailLabel)}");
            query.AppendLine(", ");
            query.Append($"{SystemFilenameFieldName} = {EscapeAndMakeRelativeDetailPath(framingSystem.SystemDetailFilePath)}");
            query.AppendLine(", ");
            query.Append($"{SystemDetLblFieldName} = {EscapedStringWithQuotes(framingSystem.SystemDetailLabel)}");
            query.AppendLine(", ");
            query.Append($"{WebAddressFieldName} = {EscapedStringWithQuotes(framingSystem.WebAddress)}");
            query.AppendLine(", ");
            // UserID is written on update but is absent from the insert column list, so a new row
            // keeps the column's default.
            query.Append($"{UserIdFieldName} = {framingSystem.UserId}");
            query.AppendLine(", ");
            query.Append($"{EditDateFieldName} = {DateToDbString(now)}");
            query.AppendLine(", ");
            query.Append($"{DepthFieldName} = ");
            query.Append($"{framingSystem.Depth.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            query.AppendLine(", ");
            query.Append($"{FavoritesFieldName} = {framingSystem.Favorites}");
            query.AppendLine(", ");
            query.Append($"{AllStopsFieldName} = {framingSystem.UseStopsOnAllLites}");
            // The last assignment ends with a space and line break instead of a comma, so WHERE
            // follows a complete SET list.
            query.AppendLine(" ");

            // Only the Id selects the row, and every other column of that row is overwritten from
            // the entity, so an entity loaded through FindOne stores its cleared receptor flags
            // and zeroed profiles, while one from Find stores its values as mapped.
            query.AppendLine("WHERE ");
            query.AppendLine($"{FrameIdFieldName} = {framingSystem.Id}");

            // Only the table and Id are logged, not the full statement with its values.
            _logger.Debug($"UPDATE {FramingSystemTableName} ..." +
                          $" WHERE {FrameIdFieldName} = {framingSystem.Id}");

            // The UPDATE runs without a transaction; an exception from Execute propagates and
            // LastModified is left as it was.
            Connection.Execute(query.ToString(), out object recordsAffected);

            // If no row matches the Id, the update affects 0 rows and this throws after the SQL
            // has run. Nothing has been changed in that case.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Issue updating FramingSystem record." +
                                    $" recordsAffected = {recordsAffected}");
            }

            // LastModified changes only after the count check passes, so a failed update leaves
            // the entity's old timestamp.
            framingSystem.LastModified = now;
        }

        /// <inheritdoc />
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        public void Delete(int frameId)
        {
            // The connection check comes before any statement, so a closed connection leaves both
            // tables untouched.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    string.Format(InvalidConnectionErrorMessage, "Delete"));
            }

            // Parts are deleted before the frame so that no FrameParts rows are left pointing at a
            // missing FrameID. The parts count is not checked, so a system with no parts can still
            // be deleted.
            var query = $"DELETE FROM [FrameParts] WHERE [{FrameIdFieldName}] = {frameId}";
            // Each statement is logged before it runs, so the log shows it even when Execute
            // throws.
            _logger.Debug(query);
            Connection.Execute(query, out object partsAffected);

            // The frame row is matched on its own FrameID, so deleting a master does not touch the
            // job copies whose DefaultFrameID points at it.
            query = $"DELETE FROM [{FramingSystemTableName}] WHERE [{FrameIdFieldName}] = {frameId}";
            _logger.Debug(query);
            Connection.Execute(query, out object recordsAffected);

            // The parts have already been deleted by the time a missing frame is reported, and
            // there is no transaction to undo that.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(
                    $"Attempted to remove the framing system with ID '{frameId}'"
                    + " but no record was found in the database.");
            }
        }

        /// <inheritdoc />
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        public void DeleteByElevationId(int elevationId)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    string.Format(InvalidConnectionErrorMessage, "DeleteByElevationId"));
            }

            // Delete components first.
            var query = "DELETE [Frames].[ElevID], [FrameParts].* FROM [FrameParts] "
                + "INNER JOIN [Frames] ON [Frames].[FrameID] = [FrameParts].[FrameID] "
                + $"WHERE [Frames].[ElevID] = {elevationId}";
            // The join needs the Frames rows to find which parts belong to the elevation, which is
            // why the parts go first; once the frames were gone, this statement would match
            // nothing.
            _logger.Debug(query);
            Connection.Execute(query, out object partsAffected);

            // Every row in Frames with this ElevID is removed, not just the first.
            query = $"DELETE FROM Frames WHERE ElevID = {elevationId}";
            _logger.Debug(query);
            Connection.Execute(query, out object recordsAffected);

            // More than one frame per elevation is accepted here. Only zero rows is treated as an
            // error.
            if ((int)recordsAffected == 0)
            {
                // Example: an elevation with two frame rows has both deleted and the method
                // returns normally; an elevation with none throws after the parts statement has
                // run, which matched nothing in that case.
                throw new Exception(
                    $"Attempted to remove the framing system for elevation with ID '{elevationId}'" +
                    " but no record was found in the database.");
            }
        }

        /// <inheritdoc />
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        public void DeleteByJobId(int jobId)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(
                    string.Format(InvalidConnectionErrorMessage, "DeleteByJobId"));
            }

            // Delete the components first.
            var query = "DELETE [Frames].[JobID], [FrameParts].* FROM [FrameParts] "
                + "INNER JOIN [Frames] ON [Frames].[FrameID] = [FrameParts].[FrameID] "
                + $"WHERE [Frames].[JobID] = {jobId}";
            // As in DeleteByElevationId, the join relies on the Frames rows still being present,
            // and the matched parts are those of every frame with this JobID.
            _logger.Debug(query);
            Connection.Execute(query, out object partsAffected);

            // DeleteByJobId does not check the row count, so an unknown jobId or a job with no
            // frames completes silently.
            query = $"DELETE FROM [{FramingSystemTableName}] WHERE [{JobIdFieldName}] = {jobId}";
            // With jobId 0 this deletes every master row, and the statement before it has already
            // deleted their parts.
            _logger.Debug(query);
            Connection.Execute(query, out object recordsAffected);
        }

        /// <summary>
        /// Turns a stored detail filename into a full path under VendorDirectory\Vendor Details; it
        /// is the read-side counterpart of EscapeAndMakeRelativeDetailPath and is applied to all
        /// eight filename columns in CreateEntityFromFields.
        /// </summary>
        private string ResolveDetailFilePath(string relativePath)
        {
            // Null, empty and whitespace-only names all become string.Empty. On write,
            // EscapeAndMakeRelativeDetailPath receives that empty string and stores an empty
            // value, not the original null.
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                // An empty result is not combined with the folder, so an unset detail stays empty
                // instead of pointing at the Vendor Details folder itself.
                return string.Empty;
            }

            // This matches a single leading backslash followed by a letter or digit, as in
            // "\Acme\head.dwg". A UNC path starting with "\\" does not match, because its second
            // character is a backslash.
            var uncPathRegex = new Regex(@"^\\[a-zA-Z0-9]");

            // Round trip: a stored \Acme\head.dwg reads as VendorDirectory\Vendor
            // Details\Acme\head.dwg, and saving that rooted path stores Acme\head.dwg, so the
            // leading backslash is gone after one save.
            if (uncPathRegex.IsMatch(relativePath))
            {
                // The leading backslash is removed before combining. Path.Combine discards every
                // earlier segment when a later one is rooted, so "\Acme\head.dwg" would otherwise
                // resolve to the drive root instead of the vendor folder.
                relativePath = relativePath.Substring(1);
            }

            // A relative value such as "Acme\head.dwg" becomes VendorDirectory\Vendor
            // Details\Acme\head.dwg. A value that is already rooted, such as "C:\x.dwg" or a "\\"
            // UNC path, replaces the prefix and is returned as it stands.
            return Path.Combine(VendorDirectory, "Vendor Details", relativePath);
        }

        /// <summary>
        /// A null path is not rooted, so it goes to EscapedStringWithQuotes unchanged. The split
        /// does not use VendorDirectory, so C:\Other\Vendor Details\Acme\x.dwg is also stored as
        /// Acme\x.dwg and on the next read resolves under this service's VendorDirectory.
        /// </summary>
        private string EscapeAndMakeRelativeDetailPath(string detailPath)
        {
            // Only a rooted path that contains "Vendor Details\" exactly once is cut down to the
            // part after that folder; the result is the relative form that ResolveDetailFilePath
            // expects on read. For example, "C:\Data\Vendor Details\Acme\head.dwg" is stored as
            // "Acme\head.dwg". Relative paths, rooted paths outside the folder, and paths where
            // the marker appears twice are stored unchanged.
            if (Path.IsPathRooted(detailPath))
            {
                // The split is ordinal and case-sensitive, so a rooted path spelled "vendor
                // details\" is not shortened and is stored as an absolute path.
                var split = detailPath.Split(new[] { @"Vendor Details\" }, StringSplitOptions.None);
                // Example: D:\Vendor Details\Old\Vendor Details\x.dwg splits into three pieces and
                // is kept whole, while D:\Vendor Details\ splits into D:\ and an empty piece and
                // is stored as an empty string.
                if (split.Length == 2)
                {
                    detailPath = split[1];
                }
            }

            // The result is the SQL literal from EscapedStringWithQuotes, not the bare path, so
            // callers append it directly into the statement.
            return EscapedStringWithQuotes(detailPath);
        }
    }
}
