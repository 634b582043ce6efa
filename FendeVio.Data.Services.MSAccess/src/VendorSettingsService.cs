/*
 * Persists one VendorSettings object as JSON text in the Data column of the Settings table. Find
 * reads the first row, and CreateEntityFromFields turns a row's Data text back into an object.
 * Save first tries to update in place; unless exactly one row changed, it clears the table and
 * inserts a single row, so afterwards the table holds one settings row.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using ADODB;
using Newtonsoft.Json;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("8EFCCC7A-D94B-4A53-BCDF-ABD2F731178E")]
    [ClassInterface(ClassInterfaceType.None)]
    public class VendorSettingsService : AdoEntityServiceBase<VendorSettings>, IVendorSettingsService
    {
        private const string TableName = "Settings";
        private const string DataFieldName = "Data";

        public VendorSettingsService(IVendorConnectionProvider provider) : base(log4net.LogManager.GetLogger("VendorSettingsService"))
        {
            Connection = provider.Connection;
        }

        public VendorSettings Find()
        {
            // A null result gives a fresh VendorSettings instead of null.
            var settings = FindOneWithQuery("SELECT TOP 1 [Data] FROM [Settings]");
            if (settings == null) { return new VendorSettings();}

            return settings;
        }

        public void Save(VendorSettings vendorSettings)
        {
            var sql = new StringBuilder();
            // Properties equal to their type's default are left out of the JSON, and the invariant
            // culture keeps number and date formatting independent of the machine's locale.
            sql.Append("UPDATE [Settings] SET Data = " + EscapedStringWithQuotes(JsonConvert.SerializeObject(vendorSettings, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Culture = CultureInfo.InvariantCulture
            })));

            var query = sql.ToString();
            _logger.Debug(query);
            object rowsAffected;
            Connection.Execute(query, out rowsAffected);

            // A count of 0 means no row existed and 2 or more means duplicates. In both cases
            // every row is replaced by one fresh row.
            if ((int) rowsAffected != 1)
            {
                DeleteRecords();
                InsertRecord(vendorSettings);
            }
        }

        /// <summary>
        /// Removes every row of Settings, which Save relies on before it inserts.
        /// </summary>
        public void DeleteRecords()
        {
            object rowsAffected;
            Connection.Execute("DELETE FROM [Settings]", out rowsAffected);
        }

        private void InsertRecord(VendorSettings vendorSettings)
        {
            var sql = new StringBuilder();
            sql.Append("INSERT INTO ");
            sql.Append(TableName + " (");

          
            sql.Append(DataFieldName);
            sql.Append(")");

            sql.Append(" VALUES ");
            sql.Append("(");


            sql.Append(EscapedStringWithQuotes(JsonConvert.SerializeObject(vendorSettings, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Culture = CultureInfo.InvariantCulture
            })));

            sql.Append(")");

            var query = sql.ToString();
            _logger.Debug(query);
            object rowsAffected;
            Connection.Execute(query, out rowsAffected);
        }


        protected override VendorSettings CreateEntityFromFields(Fields fields)
        {
            // A null or non-text Data value gives default settings. Members left out when saving
            // keep the values a new VendorSettings sets on construction.
            var data = fields[DataFieldName].Value as string;
            if (data == null) {return new VendorSettings();}

            return JsonConvert.DeserializeObject<VendorSettings>(data, new JsonSerializerSettings
            {
                Culture = CultureInfo.InvariantCulture
            });

        }
    }
}
