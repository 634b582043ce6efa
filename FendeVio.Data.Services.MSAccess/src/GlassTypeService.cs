/*
 * Maintains the GlassTypes lookup table on the connection taken from the master connection
 * provider at construction. Insert and Update check the id and name before running their SQL and
 * throw on any row count other than one. Find returns every row through CreateEntityFromFields,
 * and two DeleteOne overloads remove rows by id or by type name.
 */
using FendeVio.Entities;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using Field = ADODB.Field;
using Fields = ADODB.Fields;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("83C51828-5295-4813-A86D-40537D1730DA")]
    [ClassInterface(ClassInterfaceType.None)]
    public class GlassTypeService : AdoEntityServiceBase<GlassType>, IGlassTypeService
    {
        private const string TableName = "GlassTypes";
        private const string IdFieldName = "Id";
        private const string TypeNameFieldName = "sType";

        public GlassTypeService(IMasterConnectionProvider provider) : base(log4net.LogManager.GetLogger("GlassTypeService"))
        {
            Connection = provider.Connection;
        }

        public void Insert(GlassType glassType)
        {
            // A positive Id means the record is already stored, so inserting it again is refused;
            // an Id of 0 or below is accepted.
            if (glassType.Id > 0)
            {
                throw new ArgumentException("Cannot insert the GlassType record because it already has a valid ID.");
            }

            // Null, empty or whitespace-only names are refused before any SQL is built.
            if (string.IsNullOrWhiteSpace(glassType.TypeName))
            {
                throw new ArgumentException("Cannot insert the GlassType record because the property 'TypeName' is invalid.");
            }

            string queryString = "INSERT INTO [GlassTypes] (sType) " +
                "VALUES (" + EscapedStringWithQuotes(glassType.TypeName) + ")";

            _logger.Debug(queryString);

            // The new row's key is not read back here, so glassType.Id keeps the value it had
            // before the call.
            Connection.Execute(queryString, out var recordsAffected);

            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert GlassType into the database.");
            }
        }

        public IEnumerable<GlassType> Find()
        {
            return FindManyWithQuery("SELECT * FROM GlassTypes");
        }

        /// <summary>
        /// Both columns are cast directly, so a DBNull in Id or sType throws InvalidCastException
        /// instead of yielding a default.
        /// </summary>
        protected override GlassType CreateEntityFromFields(Fields fields)
        {
            return new GlassType
            {
                Id = (int)fields[IdFieldName].Value,
                TypeName = (string)fields[TypeNameFieldName].Value,
            };
        }

        public void Update(GlassType glassType)
        {
            // Update requires a positive Id, the reverse of Insert's check.
            if (glassType.Id <= 0)
            {
                throw new ArgumentException("Cannot update the GlassType record because it does not have a valid ID.");
            }

            if (string.IsNullOrWhiteSpace(glassType.TypeName))
            {
                throw new ArgumentException("Cannot update the GlassType record because the property 'TypeName' is invalid.");
            }

            string queryString = "UPDATE [GlassTypes] SET [sType] = " + EscapedStringWithQuotes(glassType.TypeName) +
                string.Format("WHERE [{0}] = {1}", IdFieldName, glassType.Id);

            Connection.Execute(queryString, out var recordsAffected);

            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Attempted to update the {0} record with the id '{1}' but {2} were modified.", nameof(GlassType), glassType.Id, recordsAffected));
            }
        }

        /// <summary>
        /// Removes a GlassType from the database by ID.
        /// </summary>
        public void DeleteOne(int id)
        {
            string queryString = string.Format("DELETE FROM [{0}] WHERE [{1}] = {2}", TableName, IdFieldName, id);
            _logger.Debug(queryString);

            Connection.Execute(queryString, out var recordsAffected);

            // Zero rows means no record had that id, which the message reports. More than one
            // affected row would also throw.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(
                    string.Format("Attempted to remove the {0} record with the id '{1}' but no record was found in the database.",
                        nameof(GlassType), id)
                );
            }
        }

        /// <summary>
        /// Removes every GlassType with the given name.
        /// </summary>
        public void DeleteOne(string typeName)
        {
            // The name is bound to the ? placeholder as a wide-character string parameter of up to
            // 255 characters, instead of being written into the SQL text.
            var command = new ADODB.Command { ActiveConnection = Connection, CommandText = $"DELETE FROM [{TableName}] WHERE [{TypeNameFieldName}] = ?" };
            command.Parameters.Append(command.CreateParameter(TypeNameFieldName, ADODB.DataTypeEnum.adVarWChar, ADODB.ParameterDirectionEnum.adParamInput, 255, typeName));
            _logger.Debug(command.CommandText);
            // The affected row count is discarded, so a name that matches no row, or several rows,
            // completes without error.
            command.Execute(out _);
        }
    }
}
