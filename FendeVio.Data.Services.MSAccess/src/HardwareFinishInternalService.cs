/*
 * Reads and writes the [Finishes] table, which holds one row per finish with a Name and an Index
 * column. Each write checks the affected record count and throws unless it is exactly one, so
 * HardwareFinishService can roll back its transaction when a name is missing or matches several
 * rows. Find returns every row as a Finishes collection.
 */
using ADODB;
using log4net;
using System;
using System.Text;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    internal class HardwareFinishInternalService : AdoEntityServiceBase<Finish>
    {
        /// <summary>
        /// UpdateName and CreateEntityFromFields use these names; Insert, Find and Delete spell
        /// them inline.
        /// </summary>
        private const string TableName = "Finishes";
        private const string FinishNameFieldName = "Name";
        private const string IndexFieldName = "Index";

        public HardwareFinishInternalService(IHardwareConnectionProvider HardwareConnectionProvider) : base(LogManager.GetLogger("FinishService"))
        {
            // The provider's connection is read once here and kept for the life of the service.
            Connection = HardwareConnectionProvider.Connection;
        }

        public void Insert(Finish finish)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            var queryText = new StringBuilder();
            queryText.Append("INSERT INTO ");
            queryText.Append("[Finishes] (");
            queryText.Append("[Name],");
            queryText.Append("[Index]");
            queryText.Append(") VALUES (");
            queryText.Append(EscapedStringWithQuotes(finish.Name));
            queryText.Append(", ");
            // Index is appended as a bare number. For a finish placed by
            // HardwareFinishLegacyService.Insert, this is the slot number that method assigned.
            queryText.Append(finish.Index);
            queryText.Append(")");

            this._logger.Debug(queryText.ToString());
            object recordsAffected;
            Connection.Execute(queryText.ToString(), out recordsAffected);

            // Any count other than one throws, which makes the caller's transaction roll back.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert finish into the database.");
            }
        }

        public Finishes Find()
        {
            return new Finishes(FindManyWithQuery("SELECT * FROM [Finishes]"));
        }

        /// <summary>
        /// Direct casts require a text Name and an integer Index. A NULL in either column comes
        /// back from ADODB as DBNull, and the cast throws InvalidCastException.
        /// </summary>
        protected override Finish CreateEntityFromFields(Fields f)
        {
            return new Finish
            {
                Name = (string)f[FinishNameFieldName].Value,
                Index = (int)f[IndexFieldName].Value
            };
        }

        public void UpdateName(string oldName, string newName)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "UpdateName"));
            }

            // EscapedStringWithQuotes also trims, so both names are matched and stored without
            // surrounding spaces.
            newName = newName.Trim();

            var queryText = new StringBuilder();
            queryText.Append("UPDATE ");
            queryText.Append(TableName);
            queryText.Append(" SET ");
            queryText.Append("[");
            queryText.Append(FinishNameFieldName);
            queryText.Append("] = ");
            queryText.Append(EscapedStringWithQuotes(newName));
            queryText.AppendLine(" ");
            queryText.AppendLine("WHERE ");
            queryText.AppendLine("[Name] = " + EscapedStringWithQuotes(oldName));

            object recordsAffected;
            Connection.Execute(queryText.ToString(), out recordsAffected);

            // An oldName that is not in the table gives 0 affected records and throws, as do
            // duplicate names that give 2 or more.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating {0} record. recordsAffected = {1}"
                    , TableName
                    , recordsAffected));
            }
        }

        /// <summary>
        /// Throws unless exactly one row was removed.
        /// </summary>
        internal void Delete(string name)
        {
            var queryText = "DELETE FROM [Finishes] WHERE [Name] = " + EscapedStringWithQuotes(name);

            this._logger.Debug(queryText);
            object recordsAffected;
            Connection.Execute(queryText, out recordsAffected);

            if ((int)recordsAffected != 1)
            {
                throw new Exception("Attempted to remove the finish '" + name + "' but no record was found in the database.");
            }

        }
    }
}
