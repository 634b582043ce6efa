// Stand-in for the ADODB interop assembly (ADO Recordset with a client-side cursor): only the members
// this tree calls. The rows are read into memory when it opens; AddNew/Update write back to the one table
// the SELECT reads, over SQLite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace ADODB
{
    public class Recordset
    {
        const string RowIdColumn = "__adodb_rowid";

        internal readonly List<string> Names = new List<string>();
        internal readonly List<DataTypeEnum> Types = new List<DataTypeEnum>();
        internal readonly List<int> Sizes = new List<int>();
        internal readonly List<Row> Rows = new List<Row>();
        int position;
        bool open;
        Connection connection;
        string table;
        string keyColumn;
        LockTypeEnum lockType = LockTypeEnum.adLockReadOnly;
        Fields fields;
        Action<SqliteCommand> bind;

        internal sealed class Row
        {
            public object[] Values;
            public object RowId;
            public bool IsNew;
            public HashSet<int> Changed = new HashSet<int>();
        }

        /// <summary>
        /// Stored but never read: rows are always read into memory when the recordset opens,
        /// whatever location is set, whereas in ADO this setting decides where the cursor lives.
        /// </summary>
        public CursorLocationEnum CursorLocation { get; set; } = CursorLocationEnum.adUseServer;

        /// <summary>The connection the recordset writes through; set to null to disconnect it.</summary>
        public object ActiveConnection
        {
            get => connection;
            // A connection string assigned here becomes null, since only a Connection object is
            // kept; ADO also accepts a connection string and opens a connection from it.
            set => connection = value as Connection;
        }

        public int State => open ? (int)ObjectStateEnum.adStateOpen : (int)ObjectStateEnum.adStateClosed;

        public bool EOF { get { CheckOpen(); return position >= Rows.Count; } }
        public bool BOF { get { CheckOpen(); return position < 0 || Rows.Count == 0; } }
        /// <summary>
        /// Always the number of rows read, even for a forward-only cursor, where ADO gives -1 when
        /// the provider cannot tell the count.
        /// </summary>
        public int RecordCount { get { CheckOpen(); return Rows.Count; } }

        public Fields Fields { get { CheckOpen(); return fields; } }

        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified,
            LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            var conn = ActiveConnection as Connection ?? connection;
            if (conn == null) throw new InvalidOperationException("The connection cannot be used to perform this operation. It is either closed or invalid in this context.");
            // Source must be a string and is taken as SQL, and Options is ignored; ADO also
            // accepts a Command object or a table name and reads Options to tell what Source is.
            var jet = (string)Source;
            OpenRewritten(jet, JetSql.ToSqlite(jet), conn, CursorType, LockType);
        }

        internal void OpenRewritten(string jet, string sql, Connection conn, CursorTypeEnum cursorType, LockTypeEnum lockTypeGiven, Action<SqliteCommand> bind = null)
        {
            this.bind = bind;
            if (open) throw new InvalidOperationException("Operation is not allowed when the object is open.");
            connection = conn;
            if (lockTypeGiven != LockTypeEnum.adLockUnspecified) lockType = lockTypeGiven;
            Names.Clear(); Types.Clear(); Sizes.Clear(); Rows.Clear();

            table = lockType == LockTypeEnum.adLockReadOnly ? null : SingleTable(jet);
            var withRowId = table != null && Regex.IsMatch(sql, @"^\s*SELECT\s", RegexOptions.IgnoreCase)
                && !Regex.IsMatch(sql, @"^\s*SELECT\s+DISTINCT\b|\bGROUP\s+BY\b|\bUNION\b", RegexOptions.IgnoreCase)
                ? Regex.Replace(sql, @"^\s*SELECT\s", "SELECT [" + table + "].rowid AS " + RowIdColumn + ", ", RegexOptions.IgnoreCase)
                : null;
            if (table != null) keyColumn = KeyColumn(table);

            try { Read(withRowId ?? sql, withRowId != null); }
            catch (SqliteException) when (withRowId != null) { Names.Clear(); Types.Clear(); Sizes.Clear(); Rows.Clear(); Read(sql, false); }

            position = 0;
            open = true;
            fields = new Fields(this);
        }

        void Read(string sql, bool firstIsRowId)
        {
            using (var command = connection.CreateCommand(sql))
            {
                bind?.Invoke(command);
            using (var reader = command.ExecuteReader())
            {
                int first = firstIsRowId ? 1 : 0;
                var declared = new DataTypeEnum?[reader.FieldCount];
                var schema = reader.GetSchemaTable();
                var declaredByTable = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                for (int i = first; i < reader.FieldCount; i++)
                {
                    Names.Add(reader.GetName(i));
                    string decl = null;
                    try { decl = ColumnDeclType(reader, i, schema, declaredByTable); } catch (Exception) { }
                    declared[i] = JetTypes.FromDeclared(decl);
                    Types.Add(declared[i] ?? DataTypeEnum.adVarWChar);
                    Sizes.Add(JetTypes.DefinedSize(decl, declared[i] ?? DataTypeEnum.adVarWChar));
                }
                bool firstRow = true;
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount - first];
                    for (int i = first; i < reader.FieldCount; i++)
                    {
                        var raw = reader.GetValue(i);
                        if (declared[i] == null && firstRow && !(raw is DBNull))
                        {
                            Types[i - first] = JetTypes.FromValue(raw);
                        }
                        values[i - first] = JetTypes.ToClr(raw, declared[i] ?? (raw is DBNull ? Types[i - first] : JetTypes.FromValue(raw)));
                    }
                    Rows.Add(new Row { Values = values, RowId = firstIsRowId ? reader.GetValue(0) : null });
                    firstRow = false;
                }
            }
            }
        }

        /// <summary>The declared type of a result column that is a table column; null for an expression.</summary>
        string ColumnDeclType(SqliteDataReader reader, int i, System.Data.DataTable schema, Dictionary<string, Dictionary<string, string>> declaredByTable)
        {
            var row = schema.Rows[i];
            if (row["BaseColumnName"] is DBNull || row["BaseTableName"] is DBNull) return null;
            var tableName = (string)row["BaseTableName"];
            if (!declaredByTable.TryGetValue(tableName, out var declared))
            {
                declared = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (var command = connection.CreateCommand($"PRAGMA table_info([{tableName}])"))
                using (var info = command.ExecuteReader())
                    while (info.Read()) declared[info.GetString(1)] = info.GetString(2);
                declaredByTable[tableName] = declared;
            }
            return declared.TryGetValue((string)row["BaseColumnName"], out var type) ? type : reader.GetDataTypeName(i);
        }

        string KeyColumn(string tableName)
        {
            using (var command = connection.CreateCommand($"PRAGMA table_info([{tableName}])"))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    if (reader.GetInt64(5) == 1 && reader.GetString(2).Equals("INTEGER", StringComparison.OrdinalIgnoreCase))
                        return reader.GetString(1);
            return null;
        }

        static string SingleTable(string jet)
        {
            var m = Regex.Match(jet, @"\bFROM\s+\[?([A-Za-z0-9_ ]+?)\]?(\s|$|;)", RegexOptions.IgnoreCase);
            if (!m.Success || Regex.IsMatch(jet, @"\bJOIN\b|\bFROM\s+\[?[A-Za-z0-9_ ]+\]?\s*,", RegexOptions.IgnoreCase)) return null;
            return m.Groups[1].Value;
        }

        internal static Recordset InMemory(string[] names)
        {
            var rs = new Recordset();
            foreach (var n in names) { rs.Names.Add(n); rs.Types.Add(DataTypeEnum.adVarWChar); rs.Sizes.Add(255); }
            return rs;
        }

        internal void AddRow(params object[] values)
        {
            Rows.Add(new Row { Values = values.Select(v => v ?? DBNull.Value).ToArray() });
        }

        internal Recordset Ready()
        {
            for (int i = 0; i < Names.Count; i++)
            {
                var sample = Rows.Select(r => r.Values[i]).FirstOrDefault(v => !(v is DBNull));
                Types[i] = sample is int ? DataTypeEnum.adInteger : sample is bool ? DataTypeEnum.adBoolean : DataTypeEnum.adVarWChar;
            }
            position = 0;
            open = true;
            fields = new Fields(this);
            return this;
        }

        void CheckOpen()
        {
            if (!open) throw new InvalidOperationException("Operation is not allowed when the object is closed.");
        }

        internal Row Current
        {
            get
            {
                CheckOpen();
                if (position < 0 || position >= Rows.Count)
                    throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted. Requested operation requires a current record.");
                return Rows[position];
            }
        }

        public void MoveNext() { CheckOpen(); if (position >= Rows.Count) throw new InvalidOperationException("Either BOF or EOF is True."); Flush(false); position++; }
        public void MoveFirst() { CheckOpen(); Flush(false); position = 0; }

        /// <summary>Adds a row at the end and makes it current; it is written by Update (or the next move).</summary>
        public void AddNew(object FieldList = null, object Values = null)
        {
            // FieldList and Values are ignored, so the new row starts with every field Null; ADO
            // sets the listed fields from Values.
            CheckOpen();
            if (lockType == LockTypeEnum.adLockReadOnly) throw new InvalidOperationException("Current Recordset does not support updating. This may be a limitation of the provider, or of the selected locktype.");
            Flush(false);
            Rows.Add(new Row { Values = Enumerable.Repeat((object)DBNull.Value, Names.Count).ToArray(), IsNew = true });
            position = Rows.Count - 1;
        }

        public void Update(object Fields = null, object Values = null)
        {
            // Fields and Values are ignored here, whereas ADO assigns them to the current row
            // before saving it.
            CheckOpen();
            Flush(false);
        }

        public void UpdateBatch(AffectEnum AffectRecords = AffectEnum.adAffectAll)
        {
            CheckOpen();
            Flush(true);
        }

        /// <summary>Writes pending rows: the current one at once, or all of them with UpdateBatch (or on a batch recordset).</summary>
        void Flush(bool all)
        {
            if (connection == null || connection.State == 0 || lockType == LockTypeEnum.adLockReadOnly) return;
            if (lockType == LockTypeEnum.adLockBatchOptimistic && !all) return;
            IEnumerable<Row> pending = all ? Rows : (position >= 0 && position < Rows.Count ? new[] { Rows[position] } : new Row[0]);
            foreach (var row in pending.ToList())
                WriteRow(row);
        }

        void WriteRow(Row row)
        {
            if (!row.IsNew && row.Changed.Count == 0) return;
            if (table == null) throw new InvalidOperationException("Insufficient base table information for updating or refreshing.");
            var columns = row.IsNew
                ? Enumerable.Range(0, Names.Count).Where(i => !(row.Values[i] is DBNull) || row.Changed.Contains(i)).ToList()
                : row.Changed.OrderBy(i => i).ToList();
            using (var command = connection.CreateCommand(""))
            {
                for (int k = 0; k < columns.Count; k++)
                    command.Parameters.AddWithValue("@p" + k, JetTypes.ToStorage(row.Values[columns[k]]));
                if (row.IsNew)
                {
                    command.CommandText = columns.Count == 0
                        ? $"INSERT INTO [{table}] DEFAULT VALUES"
                        : $"INSERT INTO [{table}] ({string.Join(", ", columns.Select(i => "[" + Names[i] + "]"))}) VALUES ({string.Join(", ", columns.Select((i, k) => "@p" + k))})";
                    command.ExecuteNonQuery();
                    using (var id = connection.CreateCommand("SELECT last_insert_rowid()"))
                        row.RowId = id.ExecuteScalar();
                    var keyIndex = keyColumn == null ? -1 : Names.FindIndex(n => n.Equals(keyColumn, StringComparison.OrdinalIgnoreCase));
                    if (keyIndex >= 0) row.Values[keyIndex] = Convert.ToInt32(row.RowId, CultureInfo.InvariantCulture);
                }
                else
                {
                    if (row.RowId == null) throw new InvalidOperationException("Insufficient key column information for updating or refreshing.");
                    command.Parameters.AddWithValue("@rowid", row.RowId);
                    command.CommandText = $"UPDATE [{table}] SET {string.Join(", ", columns.Select((i, k) => "[" + Names[i] + "] = @p" + k))} WHERE rowid = @rowid";
                    command.ExecuteNonQuery();
                }
            }
            row.IsNew = false;
            row.Changed.Clear();
        }

        /// <summary>Moves to the next row meeting a criterion such as "sFrameType='Storefront'" (or EOF).</summary>
        public void Find(string Criteria, int SkipRecords = 0, SearchDirectionEnum SearchDirection = SearchDirectionEnum.adSearchForward, object Start = null)
        {
            // Start is ignored, so the search always begins at the current row (moved by
            // SkipRecords); ADO begins at the bookmark that Start gives.
            CheckOpen();
            var m = Regex.Match(Criteria ?? "", @"^\s*\[?(\w+)\]?\s*(=|<>|<|>|<=|>=|LIKE)\s*(.+?)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new ArgumentException("Arguments are of the wrong type, are out of acceptable range, or are in conflict with one another.");
            var column = Names.FindIndex(n => n.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
            if (column < 0) throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal.");
            var op = m.Groups[2].Value.ToUpperInvariant();
            var literal = m.Groups[3].Value;
            // A #date# literal becomes plain text and is compared as a string, while ADO compares
            // it as a date.
            object wanted = literal.StartsWith("'") || literal.StartsWith("#")
                ? literal.Trim('\'', '#').Replace("''", "'")
                : double.Parse(literal, CultureInfo.InvariantCulture);
            int step = SearchDirection == SearchDirectionEnum.adSearchBackward ? -1 : 1;
            for (int p = position + SkipRecords * step; p >= 0 && p < Rows.Count; p += step)
            {
                if (Compare(Rows[p].Values[column], op, wanted)) { position = p; return; }
            }
            position = step > 0 ? Rows.Count : -1;
        }

        static bool Compare(object value, string op, object wanted)
        {
            if (value is DBNull) return false;
            int c;
            if (wanted is string s)
            {
                if (op == "LIKE") return Regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture), "^" + Regex.Escape(s).Replace("%", ".*").Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
                c = string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), s, StringComparison.OrdinalIgnoreCase);
            }
            else c = Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo((double)wanted);
            switch (op)
            {
                case "=": return c == 0;
                case "<>": return c != 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                default: return c >= 0;
            }
        }

        public void Close()
        {
            // Pending edits are dropped without being written; ADO raises an error on Close while
            // an edit is in progress in immediate update mode.
            CheckOpen();
            open = false;
            Rows.Clear();
        }
    }

    public class RecordsetClass : Recordset
    {
    }

    /// <summary>The fields of the current row, by ordinal or (case-insensitive) name.</summary>
    public class Fields : IEnumerable
    {
        readonly Recordset owner;
        internal Fields(Recordset owner) { this.owner = owner; }

        public int Count => owner.Names.Count;

        public Field this[object Index]
        {
            get
            {
                int i;
                if (Index is string name) i = owner.Names.FindIndex(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
                else i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                if (i < 0 || i >= owner.Names.Count)
                    throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal.");
                return new Field(owner, i);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < owner.Names.Count; i++) yield return new Field(owner, i);
        }
    }

    /// <summary>One column of the current row; Value is typed as Jet types it (Single, Int16, Decimal, Boolean, DateTime, ...).</summary>
    public class Field
    {
        readonly Recordset owner;
        readonly int index;
        internal Field(Recordset owner, int index) { this.owner = owner; this.index = index; }

        public string Name => owner.Names[index];
        public DataTypeEnum Type => owner.Types[index];
        public int DefinedSize => owner.Sizes[index];

        public object Value
        {
            get => owner.Current.Values[index];
            set
            {
                // A value can be set on a read-only recordset too; it is kept in the row but never
                // written, whereas ADO raises an error on such an assignment.
                var row = owner.Current;
                row.Values[index] = value == null || value is DBNull ? DBNull.Value : JetTypes.ToClr(JetTypes.ToStorage(value), owner.Types[index]);
                row.Changed.Add(index);
            }
        }
    }
}
