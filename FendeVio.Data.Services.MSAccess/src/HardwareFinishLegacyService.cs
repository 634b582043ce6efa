/*
 * Maps the single-row [Finish] table, which keeps ten finish names in sFinish0 to sFinish9 under a
 * FinishID key, to and from a Finishes collection of ten Finish entries indexed 0 to 9. An empty
 * column is read as the name "NoFinish", which marks a free slot: Insert claims the first free
 * slot, Delete frees a slot by renaming it, and UpdateName renames a slot in place. Each change
 * reads the row with Find, edits the collection and writes all ten columns back with Update.
 */
using ADODB;
using log4net;
using System;
using System.Runtime.InteropServices;
using System.Text;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(false)]
    public class HardwareFinishLegacyService : AdoEntityServiceBase<Finishes>
    {

        /// <summary>
        /// Update uses this name; Insert and Find spell the table name inline.
        /// </summary>
        private const string FinishTableName = "Finish";
        private const string FinishIdFieldName = "FinishID";
        private const string Finish0FieldName = "sFinish0";
        private const string Finish1FieldName = "sFinish1";
        private const string Finish2FieldName = "sFinish2";
        private const string Finish3FieldName = "sFinish3";
        private const string Finish4FieldName = "sFinish4";
        private const string Finish5FieldName = "sFinish5";
        private const string Finish6FieldName = "sFinish6";
        private const string Finish7FieldName = "sFinish7";
        private const string Finish8FieldName = "sFinish8";
        private const string Finish9FieldName = "sFinish9";

        public HardwareFinishLegacyService(IHardwareConnectionProvider HardwareConnectionProvider) : base(LogManager.GetLogger("FinishService"))
        {
            Connection = HardwareConnectionProvider.Connection;
        }

        /// <summary>
        /// Expects an unsaved finish, marked by an Index of -1 or lower; an index of 0 or more
        /// throws. It scans slots 0 to 9 for the first "NoFinish", sets both finish.Index and that
        /// slot's name, then writes the row. Example: with slots A, B, NoFinish, the new finish
        /// lands in slot 2 and finish.Index becomes 2. When no slot is free it returns without
        /// writing, and finish.Index keeps its value.
        /// </summary>
        internal void Insert(Finish finish)
        {
            if (finish.Index > -1)
            {
                throw new InvalidOperationException(string.Format("The finish already has an index of '{0}' assigned and cannot be inserted.", finish.Index));
            }

            // The loop below indexes 0 to 9 directly, so it relies on Find having built all ten
            // entries, which happens when the [Finish] row exists.
            var finishes = Find();

            for (int i = 0; i < 10; i++)
            {
                if (finishes[i].Name == "NoFinish")
                {
                    finish.Index = i;
                    finishes[i].Name = finish.Name;
                    Update(finishes);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes no row or column; it returns the slot to "NoFinish" so that a later Insert can
        /// reuse it. An unknown name changes nothing.
        /// </summary>
        internal void Delete(string name)
        {
            UpdateName(name, "NoFinish");
        }

        /// <summary>
        /// Writes FinishID and all ten name columns in one INSERT. Null names are stored as NULL,
        /// which CreateEntityFromFields reads back as "NoFinish".
        /// </summary>
        public void Insert(Finishes finish)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            var queryText = new StringBuilder();
            queryText.Append("INSERT INTO ");
            queryText.Append("Finish (");
            queryText.Append(FinishIdFieldName);
            queryText.Append(", ");
            queryText.Append(Finish0FieldName);
            queryText.Append(", ");
            queryText.Append(Finish1FieldName);
            queryText.Append(", ");
            queryText.Append(Finish2FieldName);
            queryText.Append(", ");
            queryText.Append(Finish3FieldName);
            queryText.Append(", ");
            queryText.Append(Finish4FieldName);
            queryText.Append(", ");
            queryText.Append(Finish5FieldName);
            queryText.Append(", ");
            queryText.Append(Finish6FieldName);
            queryText.Append(", ");
            queryText.Append(Finish7FieldName);
            queryText.Append(", ");
            queryText.Append(Finish8FieldName);
            queryText.Append(", ");
            queryText.Append(Finish9FieldName);
            queryText.Append(") VALUES (");
            queryText.Append(finish.Id);
            queryText.Append(", ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish0));
            queryText.Append(", ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish1));
            queryText.Append(", ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish2));
            queryText.Append(", ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish3));
            queryText.Append(", ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish4));
            queryText.Append(", ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish5));
            queryText.Append(", ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish6));
            queryText.Append(", ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish7));
            queryText.Append(", ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish8));
            queryText.Append(", ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish9));
            queryText.Append(")");

            object recordsAffected;
            Connection.Execute(queryText.ToString(), out recordsAffected);

            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert finish into the database.");
            }
        }

        /// <summary>
        /// Reads only the first row. When the table is empty, FindOneWithQuery returns null and an
        /// empty Finishes is returned in its place, so callers never receive null.
        /// </summary>
        public Finishes Find()
        {
            var result = FindOneWithQuery("SELECT TOP 1 * FROM [Finish]");

            if (result == null)
            {
                return new Finishes();
            }

            return result;
        }

        protected override Finishes CreateEntityFromFields(Fields f)
        {
            var finishes = new Finishes();
            // The direct cast to short requires FinishID to come back as a 16-bit integer; any
            // other type throws InvalidCastException.
            finishes.Id = (short)f[FinishIdFieldName].Value;

            for (int i = 0; i < 10; i++)
            {
                // `as string` turns DBNull into null and ?? replaces it with "NoFinish", so a NULL
                // column and a stored "NoFinish" read the same.
                finishes.Add(new Finish
                {
                    Index = i,
                    Name = f[string.Format("sFinish{0}", i)].Value as string ?? "NoFinish"
                });
            }

            return finishes;
        }

        /// <summary>
        /// Writes all ten name columns of the row whose FinishID equals finish.Id, even when only
        /// one name changed. Throws unless exactly one row matched.
        /// </summary>
        public void Update(Finishes finish)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            var queryText = new StringBuilder();
            queryText.Append("UPDATE ");
            queryText.Append(FinishTableName);
            queryText.Append(" SET ");
            queryText.Append(Finish0FieldName);
            queryText.Append(" = ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish0));
            queryText.AppendLine(", ");
            queryText.Append(Finish1FieldName);
            queryText.Append(" = ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish1));
            queryText.AppendLine(", ");
            queryText.Append(Finish2FieldName);
            queryText.Append(" = ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish2));
            queryText.AppendLine(", ");
            queryText.Append(Finish3FieldName);
            queryText.Append(" = ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish3));
            queryText.AppendLine(", ");
            queryText.Append(Finish4FieldName);
            queryText.Append(" = ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish4));
            queryText.AppendLine(", ");
            queryText.Append(Finish5FieldName);
            queryText.Append(" = ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish5));
            queryText.AppendLine(", ");
            queryText.Append(Finish6FieldName);
            queryText.Append(" = ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish6));
            queryText.AppendLine(", ");
            queryText.Append(Finish7FieldName);
            queryText.Append(" = ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish7));
            queryText.AppendLine(", ");
            queryText.Append(Finish8FieldName);
            queryText.Append(" = ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish8));
            queryText.AppendLine(", ");
            queryText.Append(Finish9FieldName);
            queryText.Append(" = ");
            queryText.Append(EscapedStringWithQuotes(finish.Finish9));
            queryText.AppendLine(" ");
            queryText.AppendLine("WHERE ");
            // The WHERE clause uses the FinishID that Find read, so it targets the same row.
            queryText.AppendLine(string.Format("{0} = {1}", FinishIdFieldName, finish.Id));

            object recordsAffected;
            Connection.Execute(queryText.ToString(), out recordsAffected);

            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating {0} record. recordsAffected = {1}"
                    , "Finishes"
                    , recordsAffected));
            }
        }

        /// <summary>
        /// Trims newName and returns without writing when it equals oldName. Otherwise it renames
        /// the first slot named oldName and rewrites the row. An oldName found in no slot leaves
        /// the table untouched and raises no error.
        /// </summary>
        internal void UpdateName(string oldName, string newName)
        {
            newName = newName.Trim();
            if (oldName == newName)
            {
                return;
            }

            var finishes = Find();
            var index = findIndexByName(finishes, oldName);
            if (index >= 0)
            {
                finishes[index].Name = newName;
                Update(finishes);
            }
        }

        /// <summary>
        /// Checks at most the first ten entries and returns the first match, so with duplicate
        /// names only the lowest slot is found. Returns -1 when nothing matches, including for an
        /// empty collection.
        /// </summary>
        private int findIndexByName(Finishes finishes, string oldName)
        {
            for (int i = 0; i < Math.Min(10, finishes.Count); i++)
            {
                if (finishes[i].Name == oldName)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
