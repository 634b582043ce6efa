/*
 * Stores each user's drawing settings as JSON in a Settings table, one row per user with group
 * 'drawing', with the settings object wrapped in a dictionary under the key 'default'.
 * FindByUserId reads that row. When no row exists, it pulls settings from the older store through
 * UserSettingsService and inserts them, so later reads find the stored row. Update and Insert
 * write the whole JSON text, and CreateTable builds the table. FindByUserId, Update and Insert
 * first check that a connection is set and open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using ADODB;
using log4net;
using Newtonsoft.Json;
using FendeVio.Data.Services.MSAccess;

namespace FendeVio.Services.Data
{
    [ComVisible(true)]
    [Guid("f9065da6-d405-4799-83c9-c56ae813804f")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IDrawingSettingsService))]
    public class DrawingSettingsService : AdoDbServiceBase, IDrawingSettingsService
    {
        private const string SettingsTableName = "Settings";
        private const string UserIdFieldName = "userId";
        private const string DataFieldName = "data";
        private const string GroupFieldName = "group";

        /// <summary>
        /// Leaves Connection unset, so it must be assigned before use; the data methods throw
        /// InvalidOperationException on a missing or closed connection.
        /// </summary>
        public DrawingSettingsService()
            : base(LogManager.GetLogger(nameof(DrawingSettingsService)))
        {
        }

        public DrawingSettingsService(IMasterConnectionProvider provider)
            : base(LogManager.GetLogger(nameof(DrawingSettingsService)))
        {
            Connection = provider.Connection;
        }

        public DrawingSettings FindByUserId(int userId)
        {
            if (Connection == null || Connection.State == (int) ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, nameof(FindByUserId)));
            }

            DrawingSettings settings = null;

            var rs = new Recordset();
            rs.CursorLocation = CursorLocationEnum.adUseClient;
            
            var queryString = $"SELECT [{DataFieldName}] FROM [{SettingsTableName}] WHERE [{UserIdFieldName}] = {userId}";
            _logger.Debug(queryString);
            rs.Open(queryString, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
            if (!rs.EOF)
            {
                var serializedSettingsData = rs.Fields[DataFieldName].Value as string;
                // A row with blank data returns null without inserting anything, unlike the no-row
                // case below.
                if (string.IsNullOrWhiteSpace(serializedSettingsData))
                {
                    return null;
                }

                // InvariantCulture keeps number and date parsing independent of the machine's
                // regional settings. A missing 'default' key leaves settings null.
                var serializedDictionary = JsonConvert.DeserializeObject<Dictionary<string, DrawingSettings>>(serializedSettingsData,
                            new JsonSerializerSettings
                            {
                                Culture = CultureInfo.InvariantCulture
                            });
                // Note: the keys may not match the editMode from the drawing model in all cases.
                serializedDictionary.TryGetValue("default", out settings);
            }
            else
            {
                // With no row yet, settings are taken from the older table and written back, so
                // later reads take the branch above.
                settings = FindDrawingSettingsInDeprecatedTableOrGetDefault(userId);
                Insert(userId, settings);
            }
            rs.Close();

            return settings;
        }

        private DrawingSettings FindDrawingSettingsInDeprecatedTableOrGetDefault(int userId)
        {
            var userDeprecatedSettingsService = new UserSettingsService() { Connection = Connection };
            return userDeprecatedSettingsService.FindUserDrawingSettings(userId);
        }
        
        public void Update(int userId, DrawingSettings settings)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, nameof(Update)));
            }

            var serializedSettings = JsonConvert.SerializeObject(new Dictionary<string, DrawingSettings> { { "default", settings } });
            // The JSON is replaced whole. The row must match both userId and the 'drawing' group,
            // and anything but one updated row throws.
            var queryString = $"UPDATE [{SettingsTableName}] SET [{DataFieldName}] = {EscapedStringWithQuotes(serializedSettings)} "
                + $"WHERE [{UserIdFieldName}] = {userId} AND [{GroupFieldName}] = 'drawing'";
            _logger.Debug(queryString);

            object recordsAffected;
            Connection.Execute(queryString, out recordsAffected);
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Attempted to update drawing settings but no record was found in the database to update.");
            }
        }

        public void Insert(int userId, DrawingSettings settings)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, nameof(Insert)));
            }

            var rs = new Recordset();
            rs.CursorLocation = CursorLocationEnum.adUseClient;

            var serializedSettings = JsonConvert.SerializeObject(new Dictionary<string, DrawingSettings> { { "default", settings } });
            // The table built by CreateTable has no key, so a second insert for the same user adds
            // another row.
            var queryString = $"INSERT INTO [{SettingsTableName}] ([{UserIdFieldName}],[{GroupFieldName}],[{DataFieldName}])"
                + $"VALUES ({userId},'drawing',{EscapedStringWithQuotes(serializedSettings)})";
            _logger.Debug(queryString);
            object recordsAffected;

            Connection.Execute(queryString, out recordsAffected);
        }

        public void CreateTable()
        {
            // userId LONG holds the int user id, group allows 20 characters, and data is LONGTEXT
            // so it can hold JSON longer than a short text column.
            const string query = @"CREATE TABLE [Settings] (
    [userId] LONG NOT NULL,
    [group] VARCHAR(20) NOT NULL,
    [data] LONGTEXT NOT NULL
);";
            object recordsAffected;
            Connection.Execute(query, out recordsAffected);
        }
    }
}
