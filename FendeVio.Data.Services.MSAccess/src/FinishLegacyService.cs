/*
 * Keeps ten finish names in one row of the Access table Finish, reached through an ADO connection
 * taken at construction. Find reads that row and turns its ten sFinish columns into a Finishes
 * collection, with empty columns becoming "NoFinish" placeholders. Insert, Delete and UpdateName
 * each read the row with Find, change one entry's name in memory, then write the whole row back
 * with Update, matched on its FinishID. ReplaceAll instead removes every row and inserts a new one
 * from the given collection.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ADODB;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// ADO service for a table whose single row holds ten fixed finish slots rather than one row
    /// per finish.
    /// </summary>
    [ComVisible(false)]
    public class FinishLegacyService : AdoEntityServiceBase<Finishes>
    {   
        #region member variables and constants
        private const string FinishTableName = "Finish";
        private const string FinishIdFieldName = "FinishID";
        /// <summary>
        /// The ten slot columns, sFinish0 to sFinish9; CreateEntityFromFields builds the same names
        /// with a format string instead of these constants.
        /// </summary>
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
        #endregion

        #region constructors and destructors
        /// <summary>
        /// The connection is read from the provider once, here, and used by every later query.
        /// </summary>
        public FinishLegacyService(IVendorConnectionProvider vendorConnectionProvider) : base(log4net.LogManager.GetLogger("FinishLegacyService"))
        {
            Connection = vendorConnectionProvider.Connection;
        }
        #endregion
        
        #region methods
        internal void Insert(Finish finish)
        {
            // A finish counts as new only while its Index is -1 or lower; any value from 0 up
            // means it already has a slot.
            if (finish.Index > -1)
            {
                throw new InvalidOperationException(string.Format("The finish already has an index of '{0}' assigned and cannot be inserted.", finish.Index));
            }

            // Takes the first slot still named "NoFinish". For example, if slots 0 to 2 hold names
            // and slot 3 is "NoFinish", the finish gets Index 3 and the row is rewritten. With no
            // free slot, or no row at all, it returns without writing and leaves Index as it was.
            var allFinishes = Find();
            for (var i = 0; i < Math.Min(10, allFinishes.Count); i++)
            {
                if (allFinishes[i].Name == "NoFinish")
                {
                    finish.Index = i;
                    allFinishes[i].Name = finish.Name;
                    Update(allFinishes);
                    return;
                }
            }
        }

        /// <summary>
        /// Frees a slot by renaming it to the placeholder, so the slot stays and can be reused by
        /// Insert.
        /// </summary>
        internal void Delete(string name)
        {
            UpdateName(name, "NoFinish");
        }

        public void ReplaceAll(Finishes finish)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                // The error message names "Insert" because this method writes the row with an
                // INSERT.
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            object recordsAffected;
            // Every row is deleted before the insert, so if the insert then throws, the table is
            // left with no rows.
            Connection.Execute("DELETE FROM [Finish]", out recordsAffected);
            var sql = new StringBuilder();
            sql.Append("INSERT INTO ");
            sql.Append("Finish (");
                sql.Append(Finish0FieldName); sql.Append(", ");
                sql.Append(Finish1FieldName); sql.Append(", ");
                sql.Append(Finish2FieldName); sql.Append(", ");
                sql.Append(Finish3FieldName); sql.Append(", ");
                sql.Append(Finish4FieldName); sql.Append(", ");
                sql.Append(Finish5FieldName); sql.Append(", ");
                sql.Append(Finish6FieldName); sql.Append(", ");
                sql.Append(Finish7FieldName); sql.Append(", ");
                sql.Append(Finish8FieldName); sql.Append(", ");
                sql.Append(Finish9FieldName);
            sql.Append(") VALUES (");
                sql.Append(EscapedStringWithQuotes(finish.Finish0)); sql.Append(", ");
                sql.Append(EscapedStringWithQuotes(finish.Finish1)); sql.Append(", ");
                sql.Append(EscapedStringWithQuotes(finish.Finish2)); sql.Append(", ");
                sql.Append(EscapedStringWithQuotes(finish.Finish3)); sql.Append(", ");
                sql.Append(EscapedStringWithQuotes(finish.Finish4)); sql.Append(", ");
                sql.Append(EscapedStringWithQuotes(finish.Finish5)); sql.Append(", ");
                sql.Append(EscapedStringWithQuotes(finish.Finish6)); sql.Append(", ");
                sql.Append(EscapedStringWithQuotes(finish.Finish7)); sql.Append(", ");
                sql.Append(EscapedStringWithQuotes(finish.Finish8)); sql.Append(", ");
                sql.Append(EscapedStringWithQuotes(finish.Finish9));
            sql.Append(")");

            Connection.Execute(sql.ToString(), out recordsAffected);
            // Exactly one new row is expected; any other count throws.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert finish into the database.");
            }
        }

        public Finishes Find()
        {
            // Reads whichever row comes first; with no row the result is null and an empty
            // Finishes with no entries is returned.
            var findOneWithQuery = FindOneWithQuery("SELECT TOP 1 * FROM [Finish]");
            return findOneWithQuery ?? new Finishes();
        }

        protected override Finishes CreateEntityFromFields(Fields fields)
        {
            var finish = new Finishes();
            // The cast needs FinishID to hold a 16-bit integer, or it throws.
            finish.Id = (short)fields[FinishIdFieldName].Value;

            for (var i = 0; i < 10; i++)
            {
                // A null or non-string column value becomes "NoFinish", so each row always gives
                // exactly ten entries with Index 0 to 9.
                finish.Add(new Finish() { Index = i, Name = fields[string.Format("sFinish{0}", i)].Value as string ?? "NoFinish" });
            }
            return finish;
        }

        public void Update(Finishes finish)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            var sql = new StringBuilder();
            sql.Append("UPDATE ");
            sql.Append(FinishTableName);
            sql.Append(" SET ");
            sql.Append(Finish0FieldName); sql.Append(" = "); sql.Append(EscapedStringWithQuotes(finish.Finish0)); sql.AppendLine(", ");
            sql.Append(Finish1FieldName); sql.Append(" = "); sql.Append(EscapedStringWithQuotes(finish.Finish1)); sql.AppendLine(", ");
            sql.Append(Finish2FieldName); sql.Append(" = "); sql.Append(EscapedStringWithQuotes(finish.Finish2)); sql.AppendLine(", ");
            sql.Append(Finish3FieldName); sql.Append(" = "); sql.Append(EscapedStringWithQuotes(finish.Finish3)); sql.AppendLine(", ");
            sql.Append(Finish4FieldName); sql.Append(" = "); sql.Append(EscapedStringWithQuotes(finish.Finish4)); sql.AppendLine(", ");
            sql.Append(Finish5FieldName); sql.Append(" = "); sql.Append(EscapedStringWithQuotes(finish.Finish5)); sql.AppendLine(", ");
            sql.Append(Finish6FieldName); sql.Append(" = "); sql.Append(EscapedStringWithQuotes(finish.Finish6)); sql.AppendLine(", ");
            sql.Append(Finish7FieldName); sql.Append(" = "); sql.Append(EscapedStringWithQuotes(finish.Finish7)); sql.AppendLine(", ");
            sql.Append(Finish8FieldName); sql.Append(" = "); sql.Append(EscapedStringWithQuotes(finish.Finish8)); sql.AppendLine(", ");
            // The last column takes no trailing comma, so the WHERE clause follows a valid SET
            // list.
            sql.Append(Finish9FieldName); sql.Append(" = "); sql.Append(EscapedStringWithQuotes(finish.Finish9)); sql.AppendLine(" ");
            sql.AppendLine("WHERE ");
            // The row is matched only by Id; if no row has that Id, zero rows are affected and the
            // check below throws.
            sql.AppendLine(string.Format("{0} = {1}", FinishIdFieldName, finish.Id));

            object recordsAffected;

            Connection.Execute(sql.ToString(), out recordsAffected);
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating {0} record. recordsAffected = {1}", "Finishes", recordsAffected));
            }
        }

        internal void UpdateName(string oldName, string newName)
        {
            // Only the new name is trimmed; the old name is compared as given, so " Red" will not
            // match a stored "Red". A null newName throws here.
            newName = newName.Trim();
            if (oldName == newName)
            {
                return;
            }
            var finishes = Find();
            var index = findIndexByName(finishes, oldName);
            // A name that is not found leaves the table untouched.
            if (index >= 0)
            {
                finishes[index].Name = newName;
                Update(finishes);
            }
        }

        /// <summary>
        /// Returns the first slot whose name matches exactly, so with duplicate names only the
        /// lowest index is found; -1 means none of the first ten matched.
        /// </summary>
        private int findIndexByName(Finishes finishes, string oldName)
        {
            for (var i = 0; i < Math.Min(10, finishes.Count); i++)
            {
                if (finishes[i].Name == oldName)
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion
    }
}
