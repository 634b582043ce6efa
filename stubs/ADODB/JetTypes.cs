// Stand-in for the ADODB interop assembly over SQLite: maps a column's declared (Access) type to the
// ADO data type and to the CLR type Jet hands back through Field.Value.
using System;
using System.Globalization;

namespace ADODB
{
    internal static class JetTypes
    {
        /// <summary>The ADO type of a declared column type; null when the column has none (an expression).</summary>
        public static DataTypeEnum? FromDeclared(string declared)
        {
            if (string.IsNullOrWhiteSpace(declared)) return null;
            var t = declared.Trim().ToUpperInvariant();
            var paren = t.IndexOf('(');
            if (paren >= 0) t = t.Substring(0, paren).Trim();
            switch (t)
            {
                case "BIT": case "YESNO": case "LOGICAL": case "LOGICAL1": case "BOOLEAN": return DataTypeEnum.adBoolean;
                case "BYTE": case "TINYINT": case "INTEGER1": return DataTypeEnum.adUnsignedTinyInt;
                case "SMALLINT": case "SHORT": case "INTEGER2": return DataTypeEnum.adSmallInt;
                case "INTEGER": case "INT": case "LONG": case "INTEGER4": case "COUNTER": case "AUTOINCREMENT": return DataTypeEnum.adInteger;
                case "SINGLE": case "FLOAT4": case "IEEESINGLE": return DataTypeEnum.adSingle;
                case "DOUBLE": case "FLOAT": case "FLOAT8": case "IEEEDOUBLE": case "NUMBER": case "REAL": return DataTypeEnum.adDouble;
                case "CURRENCY": case "MONEY": return DataTypeEnum.adCurrency;
                case "DECIMAL": case "NUMERIC": case "DEC": return DataTypeEnum.adNumeric;
                case "DATETIME": case "DATE": case "TIME": case "TIMESTAMP": return DataTypeEnum.adDate;
                case "LONGTEXT": case "MEMO": case "NOTE": case "LONGCHAR": case "NTEXT": return DataTypeEnum.adLongVarWChar;
                case "GUID": case "UNIQUEIDENTIFIER": return DataTypeEnum.adGUID;
                case "BLOB": case "LONGBINARY": case "OLEOBJECT": case "IMAGE": case "GENERAL": case "BINARY": case "VARBINARY": return DataTypeEnum.adLongVarBinary;
                default: return DataTypeEnum.adVarWChar; // TEXT, VARCHAR, CHAR, NVARCHAR, STRING, ...
            }
        }

        /// <summary>The declared size (characters for text), as Jet reports DefinedSize.</summary>
        public static int DefinedSize(string declared, DataTypeEnum type)
        {
            if (!string.IsNullOrEmpty(declared))
            {
                var open = declared.IndexOf('(');
                var close = declared.IndexOf(')');
                if (open >= 0 && close > open && int.TryParse(declared.Substring(open + 1, close - open - 1).Split(',')[0].Trim(), out var n))
                    return n;
            }
            switch (type)
            {
                case DataTypeEnum.adBoolean: return 2;
                case DataTypeEnum.adUnsignedTinyInt: return 1;
                case DataTypeEnum.adSmallInt: return 2;
                case DataTypeEnum.adInteger: case DataTypeEnum.adSingle: return 4;
                case DataTypeEnum.adDouble: case DataTypeEnum.adCurrency: case DataTypeEnum.adDate: return 8;
                case DataTypeEnum.adVarWChar: return 255;
                default: return 0x7fffffff;
            }
        }

        /// <summary>The type of an expression column, from the value SQLite gave.</summary>
        public static DataTypeEnum FromValue(object raw)
        {
            switch (raw)
            {
                case long _: return DataTypeEnum.adInteger;
                case double _: return DataTypeEnum.adDouble;
                case byte[] _: return DataTypeEnum.adLongVarBinary;
                default: return DataTypeEnum.adVarWChar;
            }
        }

        /// <summary>A value read from SQLite, as the CLR type Jet gives for the column's type.</summary>
        public static object ToClr(object raw, DataTypeEnum type)
        {
            // A Yes/No field is never Null in Jet: an unset one reads as No.
            if (raw == null || raw is DBNull) return type == DataTypeEnum.adBoolean ? false : DBNull.Value;
            var inv = CultureInfo.InvariantCulture;
            try
            {
                switch (type)
                {
                    case DataTypeEnum.adBoolean:
                        if (raw is string s) return s == "-1" || s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
                        return Convert.ToDouble(raw, inv) != 0;
                    case DataTypeEnum.adUnsignedTinyInt: return Convert.ToByte(raw, inv);
                    case DataTypeEnum.adSmallInt: return Convert.ToInt16(raw, inv);
                    case DataTypeEnum.adInteger:
                        if (raw is long l && (l > int.MaxValue || l < int.MinValue)) return (double)l;
                        return Convert.ToInt32(raw, inv);
                    case DataTypeEnum.adSingle: return Convert.ToSingle(raw, inv);
                    case DataTypeEnum.adDouble: return Convert.ToDouble(raw, inv);
                    case DataTypeEnum.adCurrency: return Math.Round(Convert.ToDecimal(raw, inv), 4);
                    case DataTypeEnum.adNumeric: return Convert.ToDecimal(raw, inv);
                    case DataTypeEnum.adDate:
                        if (raw is string ds) return ParseDate(ds);
                        return DateTime.FromOADate(Convert.ToDouble(raw, inv));
                    case DataTypeEnum.adLongVarBinary: return raw;
                    default:
                        if (raw is double d) return d.ToString("R", inv);
                        return Convert.ToString(raw, inv);
                }
            }
            catch (FormatException) { return raw is long lg ? (int)lg : raw; }
            catch (InvalidCastException) { return raw; }
            catch (OverflowException) { return raw; }
        }

        internal static DateTime ParseDate(string s)
        {
            // A time alone is a time on Jet's day zero, as Access keeps it.
            if (TimeSpan.TryParseExact(s, @"hh\:mm\:ss", CultureInfo.InvariantCulture, out var time)) return new DateTime(1899, 12, 30).Add(time);
            var formats = new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF" };
            if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return d;
            return DateTime.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>A CLR value as it is stored: dates as ISO text, Yes/No as -1/0 like Jet.</summary>
        public static object ToStorage(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case DBNull _: return DBNull.Value;
                case bool b: return b ? -1L : 0L;
                case DateTime dt: return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case decimal m: return (double)m;
                case float f: return (double)f;
                case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case Guid g: return g.ToString("B");
                default: return value;
            }
        }
    }
}
