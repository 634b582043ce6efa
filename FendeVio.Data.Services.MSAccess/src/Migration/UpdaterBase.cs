/*
 * Base for schema updaters, exposed to COM with no generated class interface, holding a logger and
 * an ADODB connection. Execute logs each statement at debug level, runs it on m_connection, and
 * logs the affected-record count when it is positive. The two schema checks query the provider's
 * table and column schema rowsets filtered by name, and return true when any row comes back.
 */
using ADODB;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess.Migration
{
    [ComVisible(true)]
    [Guid("266F2D11-FD33-4F6E-94D7-4D13D0E38A57")]
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class UpdaterBase
    {
        public UpdaterBase(ILogger logger)
        {
            this.oLogger = logger;
        }

        protected void LogQuery(ILogger oLogger, string query)
        {
            oLogger.Debug(query);
        }

        /// <summary>
        /// The constructor leaves m_connection unset, so a subclass must assign it before Execute
        /// runs. Any affectedRecords value passed in is replaced by the count that Execute reports.
        /// </summary>
        protected virtual void Execute(string statement, object affectedRecords = null)
        {
            oLogger.Debug(statement);
            m_connection.Execute(statement, out affectedRecords);
            if ((int)affectedRecords > 0)
            {
                oLogger.Debug($"Affected records = {affectedRecords}");
            }
        }
        protected virtual bool TableExists(ADODB.Connection connection, string tableName)
        {
            LogQuery(oLogger, "Schema - Check table exists: [" + tableName + "]");
            // The restriction order is catalog, schema, table; the two nulls leave catalog and
            // schema unfiltered.
            ADODB.Recordset tables = connection.OpenSchema(SchemaEnum.adSchemaTables, new object[] { null, null, tableName });
            bool exists = (tables.EOF) == false && (tables.BOF) == false;
            tables.Close();
            return exists;
        }

        protected virtual bool FieldExistsInTable(ADODB.Connection connection, string tableName, string columnName)
        {
            LogQuery(oLogger, "Schema - Check column exists: [" + tableName + "].[" + columnName + "]");
            // A fourth restriction narrows the result to one column name within the table.
            ADODB.Recordset columns = connection.OpenSchema(SchemaEnum.adSchemaColumns, new object[] { null, null, tableName, columnName });
            bool exists = (columns.EOF) == false && (columns.BOF) == false;
            columns.Close();
            return exists;
        }

        protected ADODB.Connection m_connection;
        protected readonly ILogger oLogger;
    }
}
