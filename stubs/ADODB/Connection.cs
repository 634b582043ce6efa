// Stand-in for the ADODB interop assembly (ADO Connection over the Jet provider): only the members this
// tree calls, handing on to Microsoft.Data.Sqlite. The connection string's "Data Source" names the
// database file; the Jet SQL given to Execute and Recordset.Open is rewritten to SQLite (JetSql).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace ADODB
{
    public interface _Connection
    {
        string ConnectionString { get; set; }
        int State { get; }
        Properties Properties { get; }
        void Open(string ConnectionString = "", string UserID = "", string Password = "", int Options = -1);
        void Close();
        Recordset Execute(string CommandText, out object RecordsAffected, int Options = -1);
        int BeginTrans();
        void CommitTrans();
        void RollbackTrans();
        Recordset OpenSchema(SchemaEnum Schema, object Restrictions = null, object SchemaID = null);
    }

    public class Connection : _Connection
    {
        SqliteConnection sqlite;
        readonly Stack<SqliteTransaction> transactions = new Stack<SqliteTransaction>();
        readonly Stack<string> savepoints = new Stack<string>();
        string connectionString = "";

        public string ConnectionString
        {
            get => connectionString;
            set => connectionString = value ?? "";
        }

        public int State => sqlite != null && sqlite.State == System.Data.ConnectionState.Open ? (int)ObjectStateEnum.adStateOpen : (int)ObjectStateEnum.adStateClosed;

        /// <summary>"Data Source" (and, open, "Data Source Name") give the database file.</summary>
        public Properties Properties => new Properties(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["Data Source"] = DataSource,
            ["Data Source Name"] = DataSource,
        });

        internal string DataSource => ParseDataSource(connectionString);

        /// <summary>
        /// UserID, Password and Options are ignored here, whereas ADO passes them on to the
        /// provider.
        /// </summary>
        public void Open(string ConnectionString = "", string UserID = "", string Password = "", int Options = -1)
        {
            if (!string.IsNullOrEmpty(ConnectionString)) connectionString = ConnectionString;
            if (State == (int)ObjectStateEnum.adStateOpen) throw new InvalidOperationException("Operation is not allowed when the object is open.");
            var path = DataSource;
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("The connection string names no Data Source.");
            if (!File.Exists(path)) throw new FileNotFoundException($"Could not find file '{path}'.", path);
            sqlite = OpenSqlite(path, false);
        }

        static Connection()
        {
            NativeSqlite.LoadForMono();
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
        }

        internal static SqliteConnection OpenSqlite(string path, bool create)
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Mode = create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false,
            };
            var connection = new SqliteConnection(builder.ToString());
            connection.Open();
            connection.CreateFunction("CAST_TEXT", (object v) => v == null || v is DBNull ? null : Convert.ToString(v, CultureInfo.InvariantCulture));
            connection.CreateFunction("JET_ISNULL", (object v) => v == null || v is DBNull ? -1L : 0L);
            return connection;
        }

        /// <summary>Creates a new, empty database file and runs the given SQL script in it (one statement after another).</summary>
        public static void CreateDatabase(string path, string script)
        {
            using (var connection = OpenSqlite(path, true))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = script;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Open transactions are disposed, which rolls them back, and recordsets opened on this
        /// connection stay open with their rows; ADO raises an error on Close while a transaction
        /// is in progress and closes the connection's open recordsets.
        /// </summary>
        public void Close()
        {
            if (sqlite == null) throw new InvalidOperationException("Operation is not allowed when the object is closed.");
            while (transactions.Count > 0) transactions.Pop().Dispose();
            savepoints.Clear();
            sqlite.Dispose();
            sqlite = null;
        }

        /// <summary>
        /// Options is ignored, so adExecuteNoRecords or a command type makes no difference here,
        /// unlike ADO, where they change how the command runs.
        /// </summary>
        public Recordset Execute(string CommandText, out object RecordsAffected, int Options = -1)
        {
            var sql = JetSql.ToSqlite(CommandText);
            if (IsQuery(sql))
            {
                var rs = new Recordset();
                rs.OpenRewritten(CommandText, sql, this, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly);
                RecordsAffected = -1;
                return rs;
            }
            using (var command = CreateCommand(sql))
            {
                RecordsAffected = command.ExecuteNonQuery();
            }
            return new Recordset();
        }

        static bool IsQuery(string sql)
        {
            var s = sql.TrimStart();
            return s.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase) || s.StartsWith("PRAGMA", StringComparison.OrdinalIgnoreCase);
        }

        internal SqliteCommand CreateCommand(string sqliteSql)
        {
            if (sqlite == null) throw new InvalidOperationException("Operation is not allowed when the object is closed.");
            var command = sqlite.CreateCommand();
            command.CommandText = sqliteSql;
            if (transactions.Count > 0) command.Transaction = transactions.Peek();
            return command;
        }

        /// <summary>Starts a transaction; a nested one is a savepoint. Returns the nesting level, as ADO does.</summary>
        public int BeginTrans()
        {
            if (sqlite == null) throw new InvalidOperationException("Operation is not allowed when the object is closed.");
            if (transactions.Count == 0)
            {
                transactions.Push(sqlite.BeginTransaction());
            }
            else
            {
                var name = "level" + (savepoints.Count + 2).ToString(CultureInfo.InvariantCulture);
                RunRaw("SAVEPOINT " + name);
                savepoints.Push(name);
                transactions.Push(transactions.Peek());
            }
            return transactions.Count;
        }

        public void CommitTrans()
        {
            if (transactions.Count == 0) throw new InvalidOperationException("No transaction is active.");
            var tx = transactions.Pop();
            if (transactions.Count == 0) { tx.Commit(); tx.Dispose(); }
            else RunRaw("RELEASE SAVEPOINT " + savepoints.Pop());
        }

        public void RollbackTrans()
        {
            if (transactions.Count == 0) throw new InvalidOperationException("No transaction is active.");
            var tx = transactions.Pop();
            if (transactions.Count == 0) { tx.Rollback(); tx.Dispose(); }
            else
            {
                var name = savepoints.Pop();
                RunRaw("ROLLBACK TO SAVEPOINT " + name);
                RunRaw("RELEASE SAVEPOINT " + name);
            }
        }

        void RunRaw(string sql)
        {
            using (var command = CreateCommand(sql)) command.ExecuteNonQuery();
        }

        /// <summary>Tables, columns, indexes and foreign keys, with the restriction columns the ADO schema rowsets have.</summary>
        public Recordset OpenSchema(SchemaEnum Schema, object Restrictions = null, object SchemaID = null)
        {
            // SchemaID is ignored, and only four schemas are answered, every other one throwing
            // NotSupportedException, whereas ADO's provider answers many more schemas.
            var r = Restrictions as object[] ?? new object[0];
            string Restriction(int i) => i < r.Length ? r[i] as string : null;
            var tables = new List<string>();
            using (var command = CreateCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name"))
            using (var reader = command.ExecuteReader())
                while (reader.Read()) tables.Add(reader.GetString(0));

            bool Match(string value, string restriction) => restriction == null || string.Equals(value, restriction, StringComparison.OrdinalIgnoreCase);

            switch (Schema)
            {
                case SchemaEnum.adSchemaTables:
                {
                    var rs = Recordset.InMemory(new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" });
                    foreach (var t in tables)
                        if (Match(t, Restriction(2)) && Match("TABLE", Restriction(3)))
                            rs.AddRow(null, null, t, "TABLE");
                    return rs.Ready();
                }
                case SchemaEnum.adSchemaColumns:
                {
                    var rs = Recordset.InMemory(new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "ORDINAL_POSITION", "IS_NULLABLE", "DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH", "COLUMN_DEFAULT" });
                    foreach (var t in tables)
                    {
                        if (!Match(t, Restriction(2))) continue;
                        foreach (var row in Pragma($"PRAGMA table_info([{t}])"))
                        {
                            var name = (string)row["name"];
                            if (!Match(name, Restriction(3))) continue;
                            var declared = row["type"] as string;
                            var type = JetTypes.FromDeclared(declared) ?? DataTypeEnum.adVarWChar;
                            rs.AddRow(null, null, t, name, (int)(long)row["cid"] + 1, (long)row["notnull"] == 0, (int)type,
                                type == DataTypeEnum.adVarWChar ? JetTypes.DefinedSize(declared, type) : DBNull.Value, row["dflt_value"]);
                        }
                    }
                    return rs.Ready();
                }
                case SchemaEnum.adSchemaIndexes:
                {
                    var rs = Recordset.InMemory(new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "INDEX_NAME", "PRIMARY_KEY", "UNIQUE", "COLUMN_NAME", "ORDINAL_POSITION" });
                    foreach (var t in tables)
                    {
                        if (!Match(t, Restriction(4))) continue;
                        foreach (var index in Pragma($"PRAGMA index_list([{t}])"))
                        {
                            var indexName = (string)index["name"];
                            if (!Match(indexName, Restriction(2))) continue;
                            foreach (var col in Pragma($"PRAGMA index_info([{indexName}])"))
                                rs.AddRow(null, null, t, indexName, (string)index["origin"] == "pk", (long)index["unique"] != 0, col["name"], (int)(long)col["seqno"] + 1);
                        }
                        foreach (var col in Pragma($"PRAGMA table_info([{t}])"))
                            if ((long)col["pk"] > 0 && ((string)col["type"]).Equals("INTEGER", StringComparison.OrdinalIgnoreCase))
                                rs.AddRow(null, null, t, "PrimaryKey", true, true, col["name"], 1);
                    }
                    return rs.Ready();
                }
                case SchemaEnum.adSchemaForeignKeys:
                {
                    var rs = Recordset.InMemory(new[] { "PK_TABLE_NAME", "PK_COLUMN_NAME", "FK_TABLE_NAME", "FK_COLUMN_NAME", "FK_NAME", "DELETE_RULE" });
                    foreach (var t in tables)
                    {
                        if (!Match(t, Restriction(5))) continue;
                        foreach (var fk in Pragma($"PRAGMA foreign_key_list([{t}])"))
                        {
                            var pkTable = (string)fk["table"];
                            if (!Match(pkTable, Restriction(2))) continue;
                            rs.AddRow(pkTable, fk["to"], t, fk["from"], pkTable + t, fk["on_delete"]);
                        }
                    }
                    return rs.Ready();
                }
                default:
                    throw new NotSupportedException("Schema " + Schema + " is not supported.");
            }
        }

        List<Dictionary<string, object>> Pragma(string sql)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var command = CreateCommand(sql))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.GetValue(i);
                    rows.Add(row);
                }
            return rows;
        }

        static string ParseDataSource(string connectionString)
        {
            foreach (var part in (connectionString ?? "").Split(';'))
            {
                var eq = part.IndexOf('=');
                if (eq < 0) continue;
                var key = part.Substring(0, eq).Trim();
                if (key.Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    return part.Substring(eq + 1).Trim().Trim('"');
            }
            return null;
        }
    }

    public class ConnectionClass : Connection
    {
    }

    /// <summary>The provider properties of a connection, by name.</summary>
    public class Properties
    {
        readonly Dictionary<string, object> values;
        internal Properties(Dictionary<string, object> values) { this.values = values; }
        /// <summary>
        /// Only the two names the connection supplies exist here, and each read of
        /// Connection.Properties builds a fresh collection, so setting a Property's Value changes
        /// nothing; ADO's collection holds the provider's full property set.
        /// </summary>
        public Property this[object Index] => Index is string name && values.TryGetValue(name, out var v)
            ? new Property(name, v)
            : throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal.");
        public int Count => values.Count;
    }

    public class Property
    {
        internal Property(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; set; }
    }
}
