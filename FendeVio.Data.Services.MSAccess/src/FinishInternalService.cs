/*
 * Maintains the Finishes table. It can read every finish, insert one, update one found by its
 * current name, delete one by name, or replace the whole set. Each command is built as SQL text,
 * with string values passed through EscapedStringWithQuotes and Index appended as a number. The
 * command is logged at debug level and run directly on the connection. Every write except the bulk
 * delete checks that exactly one row was affected and throws otherwise.
 */
using System.Collections.Generic;
using System.Text;
using ADODB;
using log4net;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess {
    internal class FinishInternalService : AdoEntityServiceBase<Finish> {
        private const string TableName = "Finishes";

        private const string FinishNameFieldName = "Name";
        private const string IndexFieldName = "Index";
        private const string PartSuffixFieldName = "PartSuffix";

        public FinishInternalService(IVendorConnectionProvider HardwareConnectionProvider) : base(LogManager.GetLogger("FinishService")) {
            Connection = HardwareConnectionProvider.Connection;
        }

        public void Insert(Finish finish) {
            // Refuses to run on a missing or closed connection, and names the calling method in
            // the message.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed) {
                throw new System.InvalidOperationException(string.Format(InvalidConnectionErrorMessage, nameof(Insert)));
            }
            var sb = new StringBuilder();

            sb.Append("INSERT INTO ");
            sb.Append("[Finishes] (");
            sb.Append("[Name],");
            sb.Append("[Index],");
            sb.Append("[PartSuffix]");
            sb.Append(") VALUES (");
            sb.Append(EscapedStringWithQuotes(finish.Name));
            sb.Append(", ");
            // Index is an int, so it is written into the statement unquoted.
            sb.Append(finish.Index);
            sb.Append(", ");
            sb.Append(EscapedStringWithQuotes(finish.PartSuffix));
            sb.Append(")");
            var cmdText = sb.ToString();
            _logger.Debug(cmdText);
            object recordAffected;
            Connection.Execute(cmdText, out recordAffected);
            // Any count other than exactly one affected row is treated as a failed insert.
            if ((int)recordAffected != 1) {
                throw new System.Exception("Failed to insert finish into the database.");
            }
        }

        public Finishes Find() {
            var manyFinishes = new Finishes(FindManyWithQuery("SELECT * FROM [Finishes]"));
            return manyFinishes;
        }

        protected override Finish CreateEntityFromFields(Fields f) {
            return new Finish {
                Name = (string)f[FinishNameFieldName].Value,
                Index = (int)f[IndexFieldName].Value,
                PartSuffix = f[PartSuffixFieldName].Value as string
            };
        }

        /// <summary>
        /// Deletes every row and then inserts the given finishes one at a time, so an empty
        /// sequence leaves the table empty. Nothing in this method rolls back: if an insert throws,
        /// the table keeps only the finishes inserted before it.
        /// </summary>
        internal void ReplaceAll(IEnumerable<Finish> finishes) {
            object recordsAffected;
            Connection.Execute("DELETE FROM [Finishes]", out recordsAffected);
            foreach (var finish in finishes) {
                Insert(finish);
            }
        }

        /// <summary>
        /// Finds the row by oldName and sets its Name and PartSuffix, leaving Index as it is. For
        /// example, oldName "Bronze" with a finish named "Dark Bronze" renames that row. Zero
        /// matches, or more than one, throws after the statement has already run.
        /// </summary>
        public void UpdateByName(string oldName, Finish finish) {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed) {
                throw new System.InvalidOperationException(string.Format(InvalidConnectionErrorMessage, nameof(UpdateByName)));
            }
            var updateStatements = new List<string>();

            updateStatements.Add($"[Name] = {EscapedStringWithQuotes(finish.Name)}");
            updateStatements.Add($"[PartSuffix] = {EscapedStringWithQuotes(finish.PartSuffix)}");

            var sb = new StringBuilder();
            sb.Append("UPDATE ");
            sb.Append(TableName);
            sb.Append(" SET ");
            sb.Append(string.Join(",", updateStatements));
            sb.AppendLine(" WHERE ");
            sb.AppendLine($"[Name] = {EscapedStringWithQuotes(oldName)}");
            var query = sb.ToString();
            _logger.Debug(query);
            object recordsAffected;
            Connection.Execute(query, out recordsAffected);
            if ((int)recordsAffected != 1) {
                throw new System.Exception($"Issue updating {TableName} record. recordsAffected = {recordsAffected}");
            }
        }

        /// <summary>
        /// Throws unless exactly one row was removed. This covers both a name that matches nothing
        /// and one that matches several rows.
        /// </summary>
        internal void Delete(string name) {
            var query = $"DELETE FROM [Finishes] WHERE [Name] = {EscapedStringWithQuotes(name)}";
            _logger.Debug(query);
            object recordsAffected;
            Connection.Execute(query, out recordsAffected);
            if ((int)recordsAffected != 1) {
                throw new System.Exception($"Attempted to remove the finish '{name}' but no record was found in the database.");
            }
        }
    }
}
