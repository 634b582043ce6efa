/*
 * Tracks which database migrations have been applied, using a MigrationHistory table that holds
 * each migration's Guid key and completion date, over a connection from the base class.
 * EnsureMigrationHistoryTableExists creates the table when the schema lookup finds none, and it
 * needs to run before the history is first read. EnsureMigration checks a migration's key against
 * a history list that is loaded on first use and then reused. If the key is not recorded, it runs
 * the migration and inserts the key in one transaction, rolling back and rethrowing on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ADODB;
using Fields = ADODB.Fields;
using log4net;
using FendeVio.Data.Services.MSAccess.Migration;

namespace FendeVio.Data.Services.MSAccess.Migration
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MigrationService : AdoEntityServiceBase<Migration>, IMigrationService
    {
        #region Constants

        private const string TableName              = "MigrationHistory";
        private const string IdFieldName            = "Id";
        private const string DateCompletedFieldName = "DateCompleted";

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Filled from FindAll by the first call to HasMigrated or EnsureMigration; later calls
        /// reuse it.
        /// </summary>
        private IEnumerable<Migration> migrationHistory;

        #endregion // Fields

        #region Constructor

        public MigrationService() : base("MigrationService") { }

        #endregion // Constructor

        #region Public methods

        public IEnumerable<Migration> FindAll()
        {
            return FindManyWithQuery($"SELECT * FROM [{TableName}]");
        }

        public void Insert(string id)
        {
            // A null or closed connection raises InvalidOperationException, with "Insert"
            // formatted into the base class message.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));

            if (id == null)
                throw new ArgumentNullException("id");

            // Attempt to convert to a Guid (this will throw an exception if the format is incorrect)
            new Guid(id);

            // The id goes into the statement as the caller's text, not in the parsed Guid's own
            // format.
            string insertMigrationHistoryStatement =
                $"INSERT INTO [{TableName}] ({IdFieldName}, {DateCompletedFieldName}) VALUES ('{id}', {DateToDbString(DateTime.Now)})";

            _logger.Debug(insertMigrationHistoryStatement);
            Connection.Execute(insertMigrationHistoryStatement, out _);
        }

        #endregion // Public methods

        #region Protected methods

        protected override Migration CreateEntityFromFields(Fields fields)
        {
            // The Id column holds text, so it is parsed back into a Guid; a value that does not
            // parse makes the Guid constructor throw.
            return new Migration
            {
                Id           = new Guid((string)fields[IdFieldName].Value),
                DateCompleted = (DateTime)fields[DateCompletedFieldName].Value
            };
        }

        #endregion // Protected methods

        #region Internal methods

        internal void EnsureMigration(DbMigration migration)
        {
            // An empty key is rejected before the connection is touched.
            if (migration.Key == Guid.Empty)
                throw new InvalidOperationException(
                    $"Migration Key not set for type {migration.GetType().FullName}.");

            // The migration runs on this service's connection, so its work falls inside the
            // transaction begun below.
            migration.Connection = Connection;

            if (migrationHistory == null)
                migrationHistory = FindAll();

            if(HasMigrated(migration) == false)
            {
                // The migration and its history row are committed together, or neither is.
                Connection.BeginTrans();

                try
                {
                    migration.RunMigration();

                    Insert(migration.Key.ToString());

                    Connection.CommitTrans();
                }
                catch(Exception)
                {
                    // Errors from the rollback are swallowed, so the exception that propagates is
                    // the original one from the migration or insert.
                    try
                    {
                        Connection.RollbackTrans();
                    }
                    catch {}

                    throw;
                }
            }
        }

        internal bool HasMigrated(DbMigration migration)
        {
            var migrationId = migration.Key;

            if (migrationHistory == null)
                migrationHistory = FindAll();

            // Keys are compared as Guid values, so differences in the stored text form do not
            // matter once parsed.
            return migrationHistory.Any(m => m.Id == migrationId);
        }

        internal void EnsureMigrationHistoryTableExists()
        {
            try
            {
                if(TableExists(TableName) == false)
                {
                    object recordsAffected;
                    // Id is a 36-character text primary key, which fits a hyphenated Guid string
                    // and lets each key be recorded only once.
                    Connection.Execute(
                        $"CREATE TABLE [{TableName}] ([{IdFieldName}] VARCHAR(36) CONSTRAINT PrimaryKey PRIMARY KEY, [{DateCompletedFieldName}] DATE NOT NULL)",
                        out recordsAffected);
                }
            }
            catch(Exception ex)
            {
                // A failure in either the schema check or the CREATE is wrapped with the table
                // name.
                throw new Exception(
                    $"Error while trying to create the {TableName} table.",
                    ex);
            }
        }

        private bool TableExists(string tableName)
        {
            _logger.Debug($"Schema - Check table exists: [{tableName}]");
            // The restrictions array filters by catalog, schema and table name; the two nulls
            // leave catalog and schema open.
            var recordSet = Connection.OpenSchema(SchemaEnum.adSchemaTables, new object[] {null, null, tableName});

            // An empty recordset is at both BOF and EOF, so the table counts as existing only when
            // neither flag is set.
            var exists = !recordSet.EOF && !recordSet.BOF;
            recordSet.Close();

            return exists;
        }

        #endregion // Internal methods
    }
}
