/*
 * Rebuilds MiscJobParts with new ID, Note and FinishName columns while keeping its checked rows.
 * Rows whose bSave is not True are deleted first. The remaining rows are read into a detached
 * in-memory recordset and written to a JSON file beside the database, and then the table is
 * emptied. The columns are added after the transaction is committed and restarted, and the saved
 * rows are copied back. The backup file is deleted only after the copy succeeds. A failure after
 * the table has been emptied shows and logs an error naming the backup path, then rethrows.
 */
using ADODB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Windows;

namespace FendeVio.Data.Services.MSAccess.Migration.Migrations
{
    public class FinalPartsIdFinishNotesMigration : DbMigration
    {
        public override Guid Key => new Guid("0A4B3B81-57CA-4B36-9AD5-2690ABB58262");
        internal override void RunMigration()
        {
            RemoveObsoleteTableRows();
            // This one recordset feeds both the backup and the later copy back, so it has to be
            // read before DeleteAllTableRows runs.
            ADODB.Recordset rs = ReadTableIntoMemory();
            // This call sits outside the try. If the backup fails, the exception leaves
            // RunMigration before any row is deleted and no dialog is shown.
            BackupTableData(rs);
            DeleteAllTableRows();

            try
            {
                AddNewFields();

                CopyRecordsetRowsToTable(rs);

                //If we've reached this area we can delete the backup file
                // The file may exist if the user restored from backup, restarted ixbefen and the migration occured again.
                var filePath = GetFinalPartsBackupFilePath();
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                // This point is reached only after the table has been emptied, so the message
                // points to the backup file. The original exception is rethrown after logging.
                var msg = "Critical Error: While updating your catalog database, an error occurred resulting in some loss of data--Manual adjusments to Final Parts in all jobs. This data is backed up at '" + GetFinalPartsBackupFilePath() + "'.\r\n\r\nPlease contact support@helpdesk.example for assistance in restoring this data.";
                MessageBox.Show(msg);
                logger.Error(msg);
                logger.Error(ex.ToString());
                throw;
            }

        }

        private void BackupTableData(ADODB.Recordset rs)
        {
            try
            {
                // An empty table writes no backup file, which is why the later delete checks that
                // the file exists.
                if (rs.RecordCount == 0)
                {
                    return;
                }
                var fileName = GetFinalPartsBackupFilePath();
                // An existing backup stops the migration instead of being overwritten. The catch
                // below wraps this empty-message exception in a descriptive one.
                if (File.Exists(fileName))
                {
                    throw new Exception("");
                }

                var json = new JArray();
                while (rs.EOF != true)
                {
                    var recordJson = new JObject();
                    // Each row becomes one JSON object keyed by column name, added to the array in
                    // recordset order.
                    foreach (Field field in rs.Fields)
                    {
                        recordJson[field.Name] = new JValue(field.Value);
                    }

                    json.Add(recordJson);
                    rs.MoveNext();
                }

                // After the loop the recordset is at EOF, which is why CopyRecordsetRowsToTable
                // calls MoveFirst before reading again.
                using (StreamWriter file = File.CreateText(fileName))
                using (JsonTextWriter writer = new JsonTextWriter(file))
                {
                    json.WriteTo(writer);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Issue backing up Final Parts data before updating the DB Table. Aborting operation.", ex);
            }
        }

        private string GetFinalPartsBackupFilePath()
        {
            // Example: D:\Data\Vendor.mdb gives
            // D:\Data\Vendor_FinalPartsBackup-15_11_migration.json. Because the name is fixed, a
            // second run finds the file left by an earlier run.
            return Path.Combine(Path.GetDirectoryName(Connection.GetDatabaseFilePath()), $"{Path.GetFileNameWithoutExtension(Connection.GetDatabaseFilePath())}_FinalPartsBackup-15_11_migration.json");
        }

        private void CopyRecordsetRowsToTable(ADODB.Recordset rs)
        {
            // Nothing was saved, so there is nothing to copy back.
            if (rs.RecordCount == 0)
            {
                return;
            }
            ADODB.Recordset rsTable = new RecordsetClass();
            // A static recordset with optimistic locking on the live connection accepts AddNew and
            // Update, which the read-only source recordset is not used for.
            rsTable.Open("SELECT * FROM [MiscJobParts]", Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
            rs.MoveFirst();

            while (rs.EOF != true)
            {
                rsTable.AddNew();
                // Columns are matched by name. Columns the saved rows lack, such as a just-added
                // ID, are filled by the database, with the COUNTER numbering ID.
                foreach (ADODB.Field field in rs.Fields)
                {
                    rsTable.Fields[field.Name].Value = field.Value;
                }
                rsTable.Update();
                rs.MoveNext();
            }
        }

        private void AddNewFields()
        {
            // For some reason trying to alter a table is restricted within an open transaction
            Connection.CommitTrans();
            // Committing also makes the earlier DELETE statements permanent. From here on a
            // failure cannot roll those rows back, and the JSON backup holds the only copy.
            Connection.BeginTrans(); //DB migration handles calling RollbackTrans if needed.
            
            try
            {
                // Each column add is guarded by an existence check, so a rerun skips columns
                // already present. Each failure is logged and rethrown with the column named.
                if (!FieldExistsInTable("MiscJobParts", "ID"))
                {
                    // COUNTER PRIMARY KEY adds an auto-numbered key. Since the table is empty at
                    // this point, every restored row gets a fresh number.
                    Execute("ALTER TABLE [MiscJobParts] ADD COLUMN [ID] COUNTER PRIMARY KEY");
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error adding [MiscJobParts].[ID]: " + ex.Message);
                throw new Exception("Error adding [MiscJobParts].[ID] field", ex);
            }

            try
            {
                if (!FieldExistsInTable("MiscJobParts", "Note"))
                {
                    // If FinalPartsFinishMigration already added Note at 50 characters, this check
                    // finds it and the column keeps that length.
                    Execute("ALTER TABLE [MiscJobParts] ADD COLUMN [Note] NVARCHAR(100)");
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error adding [MiscJobParts].[Note]: " + ex.Message);
                throw new Exception("Error adding [MiscJobParts].[Note] field", ex);
            }

            try
            {
                if (!FieldExistsInTable("MiscJobParts", "FinishName"))
                {
                    Execute("ALTER TABLE [MiscJobParts] ADD COLUMN [FinishName] NVARCHAR(25)");
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error adding [MiscJobParts].[FinishName]: " + ex.Message);
                throw new Exception("Error adding [MiscJobParts].[FinishName] field", ex);
            }
        }

        private void DeleteAllTableRows()
        {
            // Removes every remaining row; by now the in-memory recordset and the backup file
            // carry them.
            Execute("DELETE FROM [MiscJobParts]");
        }

        private ADODB.Recordset ReadTableIntoMemory()
        {
          ADODB.Recordset recordset = OpenReadOnlyRecordset("SELECT * FROM [MiscJobParts]");
          // Clearing ActiveConnection detaches the recordset, so its rows stay readable after the
          // table itself has been emptied.
          recordset.ActiveConnection = null;
          return recordset;
        }

        /// <summary>
        /// This runs before the read, so rows matched by this DELETE are neither in the backup nor
        /// copied back.
        /// </summary>
        private void RemoveObsoleteTableRows()
        {
            // delete any rows with no checkmark (unavailability in the application made it possible for a user to delete the final parts checkmark
            Execute("DELETE FROM [MiscJobParts] WHERE [bSave] <> True");
        }
    }
}
