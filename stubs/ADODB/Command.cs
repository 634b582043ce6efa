// Stand-in for the ADODB interop assembly (ADO Command with "?" parameters): only what this tree's
// parameterised SQL needs, over SQLite.
using System;
using System.Collections.Generic;
using System.Text;

namespace ADODB
{
    public enum ParameterDirectionEnum { adParamUnknown = 0, adParamInput = 1, adParamOutput = 2, adParamInputOutput = 3, adParamReturnValue = 4 }

    public class Command
    {
        public Connection ActiveConnection { get; set; }
        public string CommandText { get; set; }
        public Parameters Parameters { get; } = new Parameters();

        public Parameter CreateParameter(string Name = "", DataTypeEnum Type = DataTypeEnum.adEmpty,
            ParameterDirectionEnum Direction = ParameterDirectionEnum.adParamInput, int Size = 0, object Value = null)
            => new Parameter { Name = Name, Type = Type, Direction = Direction, Size = Size, Value = Value };

        /// <summary>Runs the command; each "?" outside a literal takes the next parameter's value.</summary>
        public Recordset Execute(out object RecordsAffected)
        {
            if (ActiveConnection == null) throw new InvalidOperationException("The connection cannot be used to perform this operation.");
            var sql = NumberPlaceholders(JetSql.ToSqlite(CommandText));
            if (sql.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
            {
                var rs = new Recordset();
                rs.OpenRewritten(CommandText, sql, ActiveConnection, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, Bind);
                RecordsAffected = -1;
                return rs;
            }
            using (var command = ActiveConnection.CreateCommand(sql))
            {
                Bind(command);
                RecordsAffected = command.ExecuteNonQuery();
            }
            return new Recordset();
        }

        void Bind(Microsoft.Data.Sqlite.SqliteCommand command)
        {
            for (int i = 0; i < Parameters.Count; i++)
                command.Parameters.AddWithValue("@p" + i, JetTypes.ToStorage(Parameters[i].Value));
        }

        static string NumberPlaceholders(string sql)
        {
            var sb = new StringBuilder();
            int n = 0;
            char quote = '\0';
            foreach (var c in sql)
            {
                if (quote != '\0') { if (c == quote) quote = '\0'; sb.Append(c); continue; }
                if (c == '\'' || c == '"') { quote = c; sb.Append(c); continue; }
                if (c == '[') { quote = ']'; sb.Append(c); continue; }
                if (c == '?') { sb.Append("@p").Append(n++); continue; }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public class Parameters
    {
        readonly List<Parameter> items = new List<Parameter>();
        public void Append(object Object) => items.Add((Parameter)Object);
        public int Count => items.Count;
        /// <summary>
        /// A name that matches no parameter gives null here, whereas ADO raises an error for an
        /// item that cannot be found.
        /// </summary>
        public Parameter this[object Index] => Index is string name ? items.Find(p => p.Name == name) : items[Convert.ToInt32(Index)];
    }

    public class Parameter
    {
        public string Name { get; set; }
        public DataTypeEnum Type { get; set; }
        public ParameterDirectionEnum Direction { get; set; }
        public int Size { get; set; }
        public object Value { get; set; }
    }
}
