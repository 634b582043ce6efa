/*
 * Base for schema migrations run over an ADO connection: a subclass supplies a fixed Key and a
 * RunMigration body, then uses the protected helpers to probe the schema, run statements and read
 * rows. Connection must be assigned before RunMigration or any helper runs, because every helper
 * dereferences it. Statements and probes are logged at debug level under the concrete subclass's
 * type name.
 */
using System;
using ADODB;

namespace FendeVio.Data.Services.MSAccess.Migration
{
    public abstract class DbMigration
    {
        protected readonly log4net.ILog logger;

        internal Connection Connection;

        public DbMigration()
        {
            logger = log4net.LogManager.GetLogger(GetType().Name);
        }

        public abstract Guid Key { get; }

        internal abstract void RunMigration();

        protected void LogQuery(log4net.ILog oLogger, string query)
        {
            oLogger.Debug(query);
        }

        protected virtual void Execute(string statement)
        {
            object rowsAffected = null;

            logger.Debug(statement);
            // Only a positive affected-row count is logged.
            Connection.Execute(statement, out rowsAffected);

            if ((int)rowsAffected > 0)
            {
                logger.Debug(string.Format("Affected records = {0}", rowsAffected));
            }
        }

        protected virtual bool TableExists(string tableName)
        {
            LogQuery(logger, "Schema - Check table exists: [" + tableName + "]");
            // The restrictions are catalog, schema and table name, so only a table with exactly
            // this name matches, and any returned row means it exists.
            var recordset = Connection.OpenSchema(SchemaEnum.adSchemaTables, new object[] { null, null, tableName });

            var exists = !recordset.EOF && !recordset.BOF;

            recordset.Close();

            return exists;
        }

        protected virtual bool FieldExistsInTable(string tableName, string columnName)
        {
            LogQuery(logger, "Schema - Check column exists: [" + tableName + "].[" + columnName + "]");
            // This is the same probe for columns, with catalog, schema, table and column as
            // restrictions.
            var recordset = Connection.OpenSchema(SchemaEnum.adSchemaColumns, new object[] { null, null, tableName, columnName });

            var exists = !recordset.EOF && !recordset.BOF;

            recordset.Close();

            return exists;
        }

        protected string EscapedStringWithQuotes(string s)
        {
            if (s == null) { return "NULL";}
            // Example: " it's " becomes 'it''s', being trimmed, with inner quotes doubled, then
            // wrapped. A null gives the unquoted SQL keyword NULL.
            return "'" + s.Trim().Replace("'", "''") + "'";
        }

        protected Recordset OpenReadOnlyRecordset(string query)
        {
            // This uses a client-side, static, read-only cursor, and the caller owns the returned
            // recordset and must Close it.
            var rs = new Recordset();
            rs.CursorLocation = CursorLocationEnum.adUseClient;

            logger.Debug(query);
            rs.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, (int)ExecuteOptionEnum.adOptionUnspecified);

            return rs;
        }

    }
}
