/*
 * Helpers over ADODB connections: one reads the database file path a connection points at, and the
 * other finds a foreign key constraint name through the provider's schema rowset.
 */
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    public static class AdodbExtensions
    {
        /// <summary>
        /// Retrieves the connection Data Source from the opened or closed connection.
        /// </summary>
        public static string GetDatabaseFilePath(this Connection connection)
        {
            if (connection == null)
                return null;

            // A null connection gives null. A closed connection is read through its Data Source
            // property and an open one through Data Source Name, so a path comes back in either
            // state.
            return connection.State == (int) ObjectStateEnum.adStateClosed 
                ? (string)connection.Properties["Data Source"].Value
                : (string)connection.Properties["Data Source Name"].Value;
        }

        internal static string GetForeignKeyName(this Connection connection, ILogger logger, string sTableName, string sColumn, string sReferencedTable, string sReferencedColumn)
        {
            logger.Debug($"Query Schema - Foreign Keys ({sTableName}, {sReferencedTable})");
            // In the foreign key schema restrictions, position 2 is the referenced table and
            // position 5 the referencing table. The loop then matches both column names and
            // returns the first constraint name, or null when none matches.
            var rs = connection.OpenSchema(SchemaEnum.adSchemaForeignKeys, new object[] { null, null, sReferencedTable, null, null, sTableName });
            while (!rs.EOF)
            {
                if ((string) rs.Fields["FK_COLUMN_NAME"].Value == sColumn && (string) rs.Fields["PK_COLUMN_NAME"].Value == sReferencedColumn)
                {
                    return rs.Fields["FK_NAME"].Value as string;
                }

                rs.MoveNext();
            }
            return null;
        }
    }
}
