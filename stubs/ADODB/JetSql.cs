// Stand-in for the ADODB interop assembly over SQLite: rewrites the Jet (Access) SQL this tree builds
// into SQLite SQL where the two differ. String literals and [bracketed] names are left as they are.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ADODB
{
    internal static class JetSql
    {
        const char Mark = '\u0001';

        public static string ToSqlite(string jet)
        {
            if (string.IsNullOrEmpty(jet)) return jet;
            var literals = new List<string>();
            var text = Protect(jet, literals);

            text = Regex.Replace(text, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bTrue\b", "-1", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bFalse\b", "0", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bCStr\s*\(", "CAST_TEXT(", RegexOptions.IgnoreCase);
            // IsNull(x) is a function in Jet; in SQLite ISNULL is an operator.
            text = Regex.Replace(text, @"\bISNULL\s*\(", "JET_ISNULL(", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s&\s", " || ");
            text = RewriteTop(text);
            text = RewriteDelete(text);
            text = RewriteDdl(text);

            return Restore(text, literals);
        }

        /// <summary>Swaps each literal ('text', "text", #date#, [name]) for a mark so the rules see SQL only.</summary>
        static string Protect(string sql, List<string> literals)
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'' || c == '"')
                {
                    int j = i + 1;
                    var content = new StringBuilder();
                    while (j < sql.Length)
                    {
                        if (sql[j] == c)
                        {
                            if (j + 1 < sql.Length && sql[j + 1] == c) { content.Append(c); j += 2; continue; }
                            break;
                        }
                        content.Append(sql[j]);
                        j++;
                    }
                    // Jet takes "text" as a string literal as well; SQLite wants single quotes.
                    literals.Add("'" + content.ToString().Replace("'", "''") + "'");
                    sb.Append(Mark).Append(literals.Count - 1).Append(Mark);
                    i = j + 1;
                }
                else if (c == '#' && TryDate(sql, i, out var end, out var iso))
                {
                    literals.Add("'" + iso + "'");
                    sb.Append(Mark).Append(literals.Count - 1).Append(Mark);
                    i = end + 1;
                }
                else if (c == '[')
                {
                    int j = sql.IndexOf(']', i);
                    if (j < 0) j = sql.Length - 1;
                    literals.Add(sql.Substring(i, j - i + 1));
                    sb.Append(Mark).Append(literals.Count - 1).Append(Mark);
                    i = j + 1;
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }
            return sb.ToString();
        }

        static bool TryDate(string sql, int start, out int end, out string iso)
        {
            iso = null;
            end = sql.IndexOf('#', start + 1);
            if (end < 0) return false;
            var body = sql.Substring(start + 1, end - start - 1);
            var formats = new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "yyyy-MM-dd H:mm:ss", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss" };
            if (!DateTime.TryParseExact(body.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return false;
            iso = d.TimeOfDay == TimeSpan.Zero && body.Trim().Length <= 10
                ? d.ToString("yyyy-MM-dd 00:00:00", CultureInfo.InvariantCulture)
                : d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return true;
        }

        static string Restore(string text, List<string> literals)
        {
            return Regex.Replace(text, Mark + "([0-9]+)" + Mark, m => literals[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)]);
        }

        /// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n at the end of its own query.</summary>
        static string RewriteTop(string text)
        {
            var top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s+([0-9]+)\s", RegexOptions.IgnoreCase);
            Match m;
            while ((m = top.Match(text)).Success)
            {
                int depth = 0, end = text.Length;
                for (int k = m.Index + m.Length; k < text.Length; k++)
                {
                    if (text[k] == '(') depth++;
                    else if (text[k] == ')') { if (depth == 0) { end = k; break; } depth--; }
                }
                var body = text.Substring(m.Index + m.Length, end - (m.Index + m.Length));
                var trimmed = body.TrimEnd();
                var semicolon = trimmed.EndsWith(";");
                if (semicolon) trimmed = trimmed.Substring(0, trimmed.Length - 1);
                var replacement = "SELECT" + m.Groups[1].Value + " " + trimmed + " LIMIT " + m.Groups[2].Value + (semicolon ? ";" : "") + body.Substring(body.TrimEnd().Length);
                text = text.Substring(0, m.Index) + replacement + text.Substring(end);
            }
            return text;
        }

        /// <summary>
        /// DELETE * FROM t ... becomes DELETE FROM t ...; DELETE [t].* FROM t JOIN u ... WHERE ... (Jet deletes the
        /// rows of the table named with .*) becomes a delete by rowid of the joined rows.
        /// </summary>
        static string RewriteDelete(string text)
        {
            var m = Regex.Match(text, @"^\s*DELETE\s+(?!FROM\b)(.+?)\s+FROM\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) return text;
            var targets = m.Groups[1].Value.Trim();
            var rest = m.Groups[2].Value;
            if (!Regex.IsMatch(rest, @"\bJOIN\b", RegexOptions.IgnoreCase))
                return "DELETE FROM " + rest;
            var star = Regex.Match(targets, @"(" + Mark + "[0-9]+" + Mark + @"|\w+)\.\*");
            if (!star.Success) return text;
            var table = star.Groups[1].Value;
            return "DELETE FROM " + table + " WHERE rowid IN (SELECT " + table + ".rowid FROM " + rest + ")";
        }

        /// <summary>Access DDL: an AutoNumber column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT.</summary>
        static string RewriteDdl(string text)
        {
            if (!Regex.IsMatch(text, @"^\s*(CREATE|ALTER)\s+TABLE\b", RegexOptions.IgnoreCase)) return text;
            // SQLite adds no key column to a table that exists: there it is a plain INTEGER.
            var autoNumber = Regex.IsMatch(text, @"^\s*CREATE\b", RegexOptions.IgnoreCase) ? "INTEGER PRIMARY KEY AUTOINCREMENT" : "INTEGER";
            text = Regex.Replace(text, @"\b(COUNTER|AUTOINCREMENT)(\s*\(\s*[0-9]+\s*,\s*[0-9]+\s*\))?(\s*CONSTRAINT\s+\w+)?(\s+(NOT\s+NULL\s+)?PRIMARY\s+KEY)?", autoNumber, RegexOptions.IgnoreCase);
            // A Memo column keeps text as text (SQLite would take "1.50" in a MEMO column for a number).
            text = Regex.Replace(text, @"\bMEMO\b", "LONGTEXT", RegexOptions.IgnoreCase);
            // Jet's REAL is a 4-byte Single.
            text = Regex.Replace(text, @"\bREAL\b", "SINGLE", RegexOptions.IgnoreCase);
            return text;
        }
    }
}
