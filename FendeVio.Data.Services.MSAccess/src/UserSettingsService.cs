/*
 * Reads and writes per-user settings kept as rows of the UserSettings table, one row per user and
 * action name, exposed to COM through IUserSettingsService. Integer and boolean values live in
 * iValue, while sizes and string values are stored as text in sSettingType.
 * FindUserDrawingSettings builds a DrawingSettings object from one query plus two FindIntSetting
 * lookups. The Find methods fall back to a caller default when no row exists, and SaveSetting
 * updates the first matching row or adds one. Every public method requires Connection to be set
 * and open, and otherwise throws InvalidOperationException.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using ADODB;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("fbb37467-bd3b-48f0-a186-d213a3438086")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IUserSettingsService))]
    public class UserSettingsService : AdoDbServiceBase, IUserSettingsService
    {
        private const string UserSettingsTableName = "UserSettings";

        /// <summary>
        /// These are the UserSettings column names; several queries below also spell them out
        /// literally, so a rename must change both places.
        /// </summary>
        private const string UserIdFieldName = "UserID";
        private const string FormNameFieldName = "sFormName";
        private const string ActionFieldName = "sAction";
        private const string SettingTypeFieldName = "sSettingType";
        private const string ValueFieldName = "iValue";

        #region Settings Names

        /// <summary>
        /// These are action names stored in sAction. The arrow type and face cover names are read
        /// by separate FindIntSetting calls, and the rest are matched in FindUserDrawingSettings'
        /// switch.
        /// </summary>
        private const string ARROW_TYPE_SETTING_NAME = "DimensionArrowType";
        private const string ONE_BUBBLE_PER_TYPE_SETTING_NAME = "optOneBubblePerType";
        private const string DIMENSION_COLOR_SETTING_NAME = "iDimColor";

        private const string START_HORIZONTAL_DIMS_AT_SUBSILL_SETTING_NAME = "chkSubHozDim";
        private const string DRAW_JAMB_SETTING_NAME = "chkJambDimension";
        private const string DRAW_ELEVATION_BUBBLES_SETTING_NAME = "chkElevBubbles";

        private const string USE_SIMPLE_BUBBLES_SETTING_NAME = "optSimpleBubble";
        private const string BUBBLE_SIZE_SETTING_NAME = "tnBubbleSize";
        private const string BUBBLE_LABEL_SIZE_SETTING_NAME = "tnBubbleLabelSize";
        private const string DETAIL_SCALE_SETTING_NAME = "tnDetailScale";

        private const string DIMENSIONS_VISIBILITY_SETTING_NAME = "Dimensions";
        private const string SHOW_JOB_NAME_DESCRIPTION_SETTING_NAME = "chkShowJobName";
        private const string SHOW_SORT_NUMBER_DESCRIPTION_SETTING_NAME = "chkShowSortNumber";
        private const string SHOW_ELEVATION_NAME_DESCRIPTION_SETTING_NAME = "chkShowElevationName";
        private const string SHOW_ELEVATION_QUANTITY_DESCRIPTION_SETTING_NAME = "chkShowElevationQuantity";
        private const string SHOW_FRAME_DESCRIPTION_SETTING_NAME = "chkShowFramingSystem";
        private const string SHOW_FINISH_DESCRIPTION_SETTING_NAME = "chkShowFinish";
        private const string SHOW_CURRENT_DATE_DESCRIPTION_SETTING_NAME = "chkShowCurrentDate";

        private const string SHOW_FACE_COVER_LAYER_SETTING_NAME = "chkShowFaceCoverLayer";

        private const string BACKGROUND_COLOR_SETTING_NAME = "optBackgroundWhite";
        private const string HORIZONTAL_STOPS_RUN_THROUGH_SETTING_NAME = "optStopInterrupt";
        #endregion


        private const string COUNT_ACTUAL_CUTS_FOR_LABOR_SETTING_NAME = "chkActualCuts";


        /// <summary>
        /// This constructor does not assign Connection, so it must be set before any method is
        /// called, or the guard in each method throws.
        /// </summary>
        public UserSettingsService() : base(log4net.LogManager.GetLogger("UserSettingsService"))
        {
        }

        /// <summary>
        /// Uses the provider's connection instead of opening one.
        /// </summary>
        public UserSettingsService(IMasterConnectionProvider provider) : base(log4net.LogManager.GetLogger("UserSettingsService"))
        {
            Connection = provider.Connection;
        }

        #region User Drawing Settings

        /// <summary>
        /// Builds a user's drawing settings from rows saved under either the drawing-settings form
        /// or the main form. Properties with no matching row keep the value a new DrawingSettings
        /// gives them.
        /// </summary>
        public DrawingSettings FindUserDrawingSettings(int userId)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "FindUserDrawingSettings"));
            }

            var settings = new DrawingSettings();

            // There is no ORDER BY, so if one action exists under both forms, the later row in
            // recordset order overwrites the earlier. userId is numeric and is formatted straight
            // into the text.
            var query = "SELECT [sAction], [iValue], [sSettingType]" +
                        "FROM [UserSettings] " +
                        "WHERE (([sFormName] = 'frmDrawingSettings') Or ([sFormName] = 'frmMain')) AND " +
                        string.Format("[{0}] = {1}", UserIdFieldName, userId);

            _logger.Debug(query);

            var rs = new Recordset();
            rs.CursorLocation = CursorLocationEnum.adUseClient;
            rs.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, (int)ExecuteOptionEnum.adOptionUnspecified);

            while (!rs.EOF)
            {
                // Flags go through Convert.ToBoolean on iValue, so any nonzero number such as 1 or
                // -1 reads as true and 0 reads as false. Rows whose action matches no case are
                // skipped.
                var setting = (string)rs.Fields[ActionFieldName].Value;
                switch (setting)
                {
                    case DIMENSION_COLOR_SETTING_NAME:
                        settings.DimensionColor = Convert.ToInt32(rs.Fields[ValueFieldName].Value);
                        break;
                    case START_HORIZONTAL_DIMS_AT_SUBSILL_SETTING_NAME:
                        settings.DrawHorizontalPositionsFromTopOfSubSill = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case DRAW_JAMB_SETTING_NAME:
                        settings.DrawWallJambDimension = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case DRAW_ELEVATION_BUBBLES_SETTING_NAME:
                        settings.DrawElevationBubbles = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case USE_SIMPLE_BUBBLES_SETTING_NAME:
                        settings.UseSimpleBubbles = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case BUBBLE_SIZE_SETTING_NAME:
                        // Sizes and scale are kept as text in sSettingType and parsed with the
                        // invariant culture, so "0.25" reads as 0.25 whatever the machine's
                        // locale.
                        settings.BubbleSize = double.Parse((string)rs.Fields[SettingTypeFieldName].Value, CultureInfo.InvariantCulture);
                        break;
                    case BUBBLE_LABEL_SIZE_SETTING_NAME:
                        settings.BubbleLabelSize = double.Parse((string)rs.Fields[SettingTypeFieldName].Value, CultureInfo.InvariantCulture);
                        break;
                    case DETAIL_SCALE_SETTING_NAME:
                        settings.DetailScale = double.Parse((string)rs.Fields[SettingTypeFieldName].Value, CultureInfo.InvariantCulture);
                        break;
                    case ONE_BUBBLE_PER_TYPE_SETTING_NAME:
                        settings.OneBubblePerType = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    // One action name covers several layers: sSettingType names the layer and
                    // iValue holds its visibility. An unlisted layer name is ignored.
                    case DIMENSIONS_VISIBILITY_SETTING_NAME:
                        bool isVisible = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        switch ((string)rs.Fields[SettingTypeFieldName].Value)
                        {
                            case "Left":
                                settings.ShowLayerLeftDimensions = isVisible;
                                break;
                            case "Right":
                                settings.ShowLayerRightDimensions = isVisible;
                                break;
                            case "Top":
                                settings.ShowLayerTopDimensions = isVisible;
                                break;
                            case "GlassLabels":
                                settings.ShowLayerGlassLabels = isVisible;
                                break;
                            case "GlassSizes":
                                settings.ShowLayerGlassSizes = isVisible;
                                break;
                        }
                        break;
                    case SHOW_FRAME_DESCRIPTION_SETTING_NAME:
                        settings.ShowFramingSystem = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case SHOW_CURRENT_DATE_DESCRIPTION_SETTING_NAME:
                        settings.ShowCurrentDate = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case SHOW_JOB_NAME_DESCRIPTION_SETTING_NAME:
                        settings.ShowJobName = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case SHOW_SORT_NUMBER_DESCRIPTION_SETTING_NAME:
                        settings.ShowSortNumber = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case SHOW_ELEVATION_NAME_DESCRIPTION_SETTING_NAME:
                        settings.ShowElevationName = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case SHOW_ELEVATION_QUANTITY_DESCRIPTION_SETTING_NAME:
                        settings.ShowElevationQuantity = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case SHOW_FINISH_DESCRIPTION_SETTING_NAME:
                        settings.ShowFinish = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                    case BACKGROUND_COLOR_SETTING_NAME:
                        settings.BackgroundColor = Convert.ToInt32(rs.Fields[ValueFieldName].Value);
                        break;
                    case HORIZONTAL_STOPS_RUN_THROUGH_SETTING_NAME:
                        settings.HorizontalGlassStopsRunFullLength = Convert.ToBoolean(rs.Fields[ValueFieldName].Value);
                        break;
                }
                
                rs.MoveNext();
            }

            rs.Close();

            // These two are read after the recordset is closed, each by its own query with no form
            // filter. A missing row gives 0, which leaves face covers hidden.
            settings.DimensionArrowType = FindIntSetting(userId, UserSettingsService.ARROW_TYPE_SETTING_NAME, 0);

            settings.ShowLayerFaceCovers = Convert.ToBoolean(FindIntSetting(userId, SHOW_FACE_COVER_LAYER_SETTING_NAME, 0));

            return settings;
        }

        /// <summary>
        /// Returns iValue from the first row for this user and action, optionally limited to one
        /// form, and defaultValue when no row matches.
        /// </summary>
        public int FindIntSetting(int userId, string action, string formName, int defaultValue)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "FindIntSetting"));
            }

            int setting = 0;

            // A null formName drops the form clause so that rows from any form match. Example:
            // user 7, action chkActualCuts, no form gives WHERE [UserID] = 7 AND [sAction] =
            // 'chkActualCuts'.
            var formNameQueryStatement = formName != null ? ("AND [sFormName] = '" + EscapeQuotes(formName) + "' ") : "";

            var query = "SELECT * FROM [UserSettings] " +
                        "WHERE " + string.Format("[{0}] = {1} ", UserIdFieldName, userId) +
                        formNameQueryStatement + 
                        "AND [sAction] = '" + EscapeQuotes(action) + "'";

            _logger.Debug(query);

            var rs = new Recordset();
            rs.CursorLocation = CursorLocationEnum.adUseClient;
            rs.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, (int)ExecuteOptionEnum.adOptionUnspecified);

            if (rs.EOF)
            {
                setting = defaultValue;
            }
            else
            {
                setting = Convert.ToInt32(rs.Fields[ValueFieldName].Value);
            }

            rs.Close();

            return setting;
        }

        /// <summary>
        /// This overload ignores the form, the same as passing a null formName.
        /// </summary>
        public int FindIntSetting(int userId, string settingName, int defaultValue)
        {
            return FindIntSetting(userId, settingName, null, defaultValue);
        }

        /// <summary>
        /// Matches on user and action only, with no form filter, and returns the sSettingType text
        /// of the first row, or defaultValue when there is none.
        /// </summary>
        public string FindStringSetting(int userId, string action, string defaultValue)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "FindStringSetting"));
            }

            string setting = null;

            var query = "SELECT * FROM [UserSettings] " +
                        "WHERE " + string.Format("[{0}] = {1} ", UserIdFieldName, userId) +
                        "AND [sAction] = '" + EscapeQuotes(action) + "'";

            _logger.Debug(query);

            var rs = new Recordset();
            rs.CursorLocation = CursorLocationEnum.adUseClient;
            rs.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, (int)ExecuteOptionEnum.adOptionUnspecified);

            if (rs.EOF)
            {
                setting = defaultValue;
            }
            else
            {
                setting = Convert.ToString(rs.Fields[SettingTypeFieldName].Value);
            }

            rs.Close();

            return setting;
        }

        /// <summary>
        /// Upserts one setting: it opens an updatable client-side recordset on the user's rows for
        /// this action, appends a row when none exists, then writes both value columns and commits
        /// with Update.
        /// </summary>
        public void SaveSetting(int userId, string settingName, string sValue, int iValue)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "SaveSetting"));
            }

            // Reads accept any userId, but this write refuses zero or negative ids with
            // ArgumentException.
            if (userId <= 0)
            {
                throw new ArgumentException("Valid userId required.", "userId");
            }


            string query = null;
            query = "SELECT * FROM [UserSettings] " +
                        "WHERE " + string.Format("[{0}] = {1} ", UserIdFieldName, userId) +
                        "AND [sAction] = '" + EscapeQuotes(settingName) + "'";

            _logger.Debug(query);

            Recordset rs = null;
            rs = new Recordset();
            rs.CursorLocation = CursorLocationEnum.adUseClient;
            rs.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, (int)ExecuteOptionEnum.adOptionUnspecified);

            // On a new row only the user and action keys are set. An existing row keeps its keys
            // and only gets the new values below.
            if (rs.EOF) // Create a new record
            {
                rs.AddNew();
                rs.Fields["UserId"].Value = userId;
                rs.Fields[ActionFieldName].Value = settingName;
            }

            // Both value columns are always overwritten, so a call meant for one also replaces the
            // other. When several rows match, only the first is changed.
            rs.Fields[SettingTypeFieldName].Value = sValue;
            rs.Fields[ValueFieldName].Value = iValue;

            _logger.Debug("UsersSettings.Update");
            rs.Update();

            rs.Close();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, so a'b
        /// becomes a''b, and null stays null. Unlike DbMigration's helper, it neither trims nor
        /// adds the surrounding quotes.
        /// </summary>
        private static string EscapeQuotes(string s)
        {
            return s?.Replace("'", "''");
        }

        #endregion
    }
}
