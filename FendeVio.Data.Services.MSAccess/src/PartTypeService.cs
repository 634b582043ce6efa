/*
 * Maintains the PartType lookup table in Access through ADODB, where each part type is only its
 * name string. Reads go through the base class query helpers, and CreateEntityFromFields turns
 * each row into its sPartType value. Insert and Update trim the name and reject duplicates and
 * empty names before writing. Update renames the PartType row and then calls UpdateAllReferences,
 * which carries the new name into Parts, JobParts and MiscJobParts inside one transaction. If that
 * step fails, the PartType row is renamed back and the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ADODB;
using log4net;
using FendeVio.Entities.Lists;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("D296F9EA-EC58-47F0-A13F-01E9E2279EB0")]
    public class PartTypeService : AdoEntityServiceBase<string>, IPartTypeService
    {
        private const string TableName = "PartType";
        private const string IdFieldName = "PartTypeID";
        /// <summary>
        /// Used both to read each row's value and to name the column in the parameterized revert
        /// command in Update.
        /// </summary>
        private const string NameFieldName = "sPartType";

        public PartTypeService(IVendorConnectionProvider vendorConnectionProvider): base(LogManager.GetLogger("PartTypeService"))
        {
            Connection = vendorConnectionProvider.Connection;
        }

        public IEnumerable<string> FindAll()
        {
            // Sorting by name gives callers the list in alphabetical order.
            return FindManyWithQuery("SELECT * FROM [PartType] ORDER BY [sPartType]");
        }

        public bool Exists(string partType)
        {
            // The comparison is done by Access. Any matching row makes the name count as existing.
            return FindOneWithQuery("SELECT * FROM [PartType] WHERE [sPartType] = " + EscapedStringWithQuotes(partType)) != null;
        }

        public ObjectList Find()
        {
            return new ObjectList(FindAll());
        }

        public void Update(string fromPartType, string toPartType)
        {
            // Trimming first makes "  Door " and "Door" the same name. A null toPartType throws
            // here, before either check runs.
            toPartType = toPartType.Trim();
            // The duplicate check runs before the empty check, so an empty name still costs one
            // lookup. In either case nothing is written.
            if (Exists(toPartType))
            {
                throw new ArgumentException("The Part Type '" + toPartType + "' already exists.");
            }

            if (string.IsNullOrEmpty(toPartType))
            {
                throw new ArgumentException("Cannot insert the PartType record because '" + toPartType + "' is an invalid value.");
            }

            var sql = "UPDATE [PartType] SET sPartType = " + EscapedStringWithQuotes(toPartType) + " WHERE sPartType = " + EscapedStringWithQuotes(fromPartType);
            _logger.Debug(sql);
            object recordsAffected;
            Connection.Execute(sql, out recordsAffected);
            // Exactly one row must be renamed. If fromPartType matches no row, this throws, and
            // the reference tables are left untouched.
            if ((int)recordsAffected != 1)
                throw new Exception("Failed to update PartType into the database.");

            // The rename of the PartType row runs outside this transaction, so if the reference
            // updates fail and roll back, the PartType row is renamed back to the old name.
            try
            {
                UpdateAllReferences(fromPartType, toPartType);
            }
            catch
            {
                // The ? placeholders are filled in the order the parameters are appended. The
                // first sets the old name, and the second matches the new one. Example: a failed
                // rename of "Door" to "Gate" sets "Gate" back to "Door".
                var revert = new Command { ActiveConnection = Connection, CommandText = $"UPDATE [{TableName}] SET [{NameFieldName}] = ? WHERE [{NameFieldName}] = ?" };
                revert.Parameters.Append(revert.CreateParameter(NameFieldName, DataTypeEnum.adVarWChar, ParameterDirectionEnum.adParamInput, 255, fromPartType.Trim()));
                revert.Parameters.Append(revert.CreateParameter(NameFieldName, DataTypeEnum.adVarWChar, ParameterDirectionEnum.adParamInput, 255, toPartType));
                _logger.Debug(revert.CommandText);
                // The row count of the revert is not checked. The rethrow then passes on the
                // exception from UpdateAllReferences unchanged.
                revert.Execute(out recordsAffected);
                throw;
            }
        }

        /// <summary>
        /// None of the three updates checks its row count, so a part type with no references still
        /// commits.
        /// </summary>
        public void UpdateAllReferences(string fromPartType, string toPartType)
        {
            Connection.BeginTrans();
            try
            {
                var sql = "UPDATE [Parts] SET [sPartType] = " + EscapedStringWithQuotes(toPartType) + " WHERE [sPartType] = " + EscapedStringWithQuotes(fromPartType);
                object recordsAffected;
                Connection.Execute(sql, out recordsAffected);

                sql = "UPDATE [JobParts] SET [sPartType] = " + EscapedStringWithQuotes(toPartType) + " WHERE [sPartType] = " + EscapedStringWithQuotes(fromPartType);
                Connection.Execute(sql, out recordsAffected);

                sql = "UPDATE [MiscJobParts] SET [sPartType] = " + EscapedStringWithQuotes(toPartType) + " WHERE [sPartType] = " + EscapedStringWithQuotes(fromPartType);
                Connection.Execute(sql, out recordsAffected);

                Connection.CommitTrans();
            }
            catch (Exception e)
            {
                Connection.RollbackTrans();
                // After the rollback, only the inner exception's message is kept. Its type and
                // stack trace are not carried into the new exception.
                throw new Exception("Failed to update part type '" + fromPartType + "' to '" + toPartType + "': " + e.Message);
            }
        }

        protected override string CreateEntityFromFields(ADODB.Fields fields)
        {
            // A Null sPartType value fails this cast with an InvalidCastException.
            return (string) fields[NameFieldName].Value;
        }

        public void Insert(string partType)
        {
            // As in Update, the name is trimmed before the duplicate and empty checks, and a null
            // argument throws here.
            partType = partType.Trim();
            if (Exists(partType))
            {
                throw new ArgumentException("The Part Type '" + partType + "' already exists and cannot be inserted again.");
            }

            if (string.IsNullOrEmpty(partType))
            {
                throw new ArgumentException("Cannot insert the PartType record because '" + partType + "' is an invalid value.");
            }

            var sql = "INSERT INTO [PartType] (sPartType) VALUES (" + EscapedStringWithQuotes(partType) + ")";
            _logger.Debug(sql);
            object recordsAffected;
            Connection.Execute(sql, out recordsAffected);
            if ((int)recordsAffected != 1)
                throw new Exception("Failed to insert PartType into the database.");
        }

        public void Delete(string partType)
        {
            // The name is not trimmed here, so it must match the stored value exactly.
            var sql = "DELETE FROM [PartType] WHERE [sPartType] = " + EscapedStringWithQuotes(partType);
            _logger.Debug(sql);
            object recordsAffected;
            Connection.Execute(sql, out recordsAffected);
            // The delete has already run when this check fails. If more than one row matched,
            // those rows are gone even though an exception is raised.
            if ((int)recordsAffected != 1)
                throw new Exception("Failed to delete the PartType '" + partType + "' from the database.");
        }
    }
}
