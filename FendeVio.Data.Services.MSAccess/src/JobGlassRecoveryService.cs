/*
 * Recovers JobGlass rows with ElevID 0 from a weekday backup of a vendor database. It lists backup
 * files beside the database, scores each one by opening it, and picks the best. A backup scores
 * only when its JobGlass.ElevID has no foreign key to Elevations, and its score is its highest
 * JobGlass ID. From the chosen backup, rows with ElevID 0 whose job still exists in the current
 * JobSummary are added to the current JobGlass table. Nothing is copied when no backup scores
 * above zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// Addresses a bug where the code that removed glass from jobs
    /// inadvertently also removed spacers that had been applied to glass.
    /// User wouldn't notice this unless glass was being removed and added
    /// to the same elevation ID. (JobGlassID might be the same and the missing spacer
    /// would be missed).
    /// </summary>
    public class JobGlassRecoveryService
    {
        readonly ILogger logger;

        internal JobGlassRecoveryService(ILogger logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            
            this.logger = logger;
        }

        public void TryRecoveringManuallyAddedJobGlass(Connection vendorConnection)
        {
            var fileName = vendorConnection.GetDatabaseFilePath();
            var dbDir = Path.GetDirectoryName(fileName);
            var dbNameNoExt = Path.GetFileNameWithoutExtension(fileName);
            // Backups must sit in the same folder and be named '<database name> <weekday>.bak'.
            // For C:\data\Shop.mdb this matches C:\data\Shop Monday.bak but not Shop_Monday.bak.
            // Regex.Escape keeps dots in the name literal, and the leading backslash anchors the
            // match to the file-name part of the full path.
            var regex = new Regex($@"\\{Regex.Escape(dbNameNoExt)} (Monday|Tuesday|Wednesday|Thursday|Friday|Saturday|Sunday)\.bak$");
            var foundBackups = Directory.EnumerateFiles(dbDir).Where(f => regex.IsMatch(f));
            logger.Debug($"{foundBackups.Count()} backup files found for db \"{fileName}\". Checking for JobGlass data...");
            // Each candidate is opened and closed to score it, and the highest score wins.
            // OrderByDescending is stable, so on a tie the file listed first is chosen.
            var bestBackup = foundBackups.Select(f => new { Score = GetBackupScore(f), FilePath = f }).OrderByDescending(o => o.Score).FirstOrDefault();

            // A score of -1 marks a backup that failed to open or read, still has the foreign key,
            // or has an empty JobGlass table.
            if (bestBackup != null && bestBackup.Score > 0) // was able to read from the backup
            {
                var jobIds = GetJobIds(vendorConnection);
                var backupConnection = GetDBConnection(bestBackup.FilePath);
                try
                {
                    CopyJobGlassFromBackup(vendorConnection, backupConnection, jobIds);
                }
                catch
                {
                    // On failure the backup connection is closed before rethrowing. Errors from
                    // Close itself are swallowed so the original exception is the one that
                    // surfaces.
                    if (backupConnection.State != (int) ObjectStateEnum.adStateClosed)
                    {
                        try
                        {
                            backupConnection.Close();
                        }
                        catch { }
                    }
                    throw;
                }
            }
        }

        void CopyJobGlassFromBackup(Connection vendorConnection, Connection backupConnection, HashSet<int> jobIds)
        {
            const string sql = "SELECT * FROM [JobGlass] WHERE ElevID = 0";
            logger.Debug($"{sql} -- (In backup DB)");
            var backupRS = new Recordset
            {
                CursorLocation = CursorLocationEnum.adUseClient
            };
            backupRS.Open(sql, backupConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
            var currentRS = new Recordset
            {
                CursorLocation = CursorLocationEnum.adUseClient
            };
            // The current table is opened on the same ElevID = 0 query with an optimistic lock, so
            // AddNew and Update can write through it.
            currentRS.Open(sql, vendorConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
            while (!backupRS.EOF)
            {
                var jobId = (int)backupRS.Fields["JobID"].Value;
                // Rows for jobs no longer in JobSummary are skipped rather than restored.
                if (!jobIds.Contains(jobId))
                {
                    backupRS.MoveNext();
                    continue;
                }
                currentRS.AddNew();
                foreach (Field field in backupRS.Fields)
                {
                    // Fields are matched by name, so every backup JobGlass column must also exist
                    // in the current table or the lookup fails.
                    currentRS.Fields[field.Name].Value = field.Value;
                }

                logger.Debug("JobGlass Insert");

                // Each row is saved on its own with no transaction, so an error partway through
                // leaves the earlier rows written.
                currentRS.Update();
                backupRS.MoveNext();
            }
            logger.Debug($"Successfully recovered {backupRS.RecordCount} manually added JobGlass records.");
            backupRS.Close();
            currentRS.Close();
        }

        HashSet<int> GetJobIds(Connection connection)
        {
            var result = new HashSet<int>();
            const string sql = "SELECT [JobID] FROM JobSummary";
            logger.Debug(sql);
            var rs = new Recordset
            {
                CursorLocation = CursorLocationEnum.adUseClient
            };
            rs.Open(sql, connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
            while (!rs.EOF)
            {
                result.Add((int)rs.Fields["JobID"].Value);
                rs.MoveNext();
            }
            rs.Close();
            return result;
        }

        public int GetBackupScore(string backupFilePath)
        {
            Connection backupConn;
            try
            {
                backupConn = GetDBConnection(backupFilePath);
            }
            catch
            {
                logger.Error($"Failed to open connection to backup DB at \"{backupFilePath}\"");
                return -1;
            }
            try
            {
                if (ManuallyAddedJobGlassWasNotRemovedFromDB(backupConn))
                {
                    const string sql = "SELECT TOP 1 [ID] FROM [JobGlass] ORDER BY [ID] DESC";
                    logger.Debug(sql + "; -- (using backup DB)");
                    object recordsAffected;
                    var result = backupConn.Execute(sql, out recordsAffected);
                    if (!result.EOF)
                    {
                        // The score is the largest JobGlass ID, so a backup whose highest ID is
                        // 5400 is chosen over one at 5120.
                        return (int)result.Fields[0].Value;
                    }
                }
                return -1;
            }
            catch (Exception ex)
            {
                logger.Error($"Failed to check backup at '{backupFilePath}' for JobGlass recovery: {ex.Message}");
                return -1;
            }
            finally
            {
                try
                {
                    if (backupConn != null && backupConn.State != (int) ObjectStateEnum.adStateClosed)
                    {
                        backupConn.Close();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error($"Failed to close backup connection: {ex.Message}");
                }
            }
        }

        bool ManuallyAddedJobGlassWasNotRemovedFromDB(Connection backupConn)
        {
            // True when no foreign key links JobGlass.ElevID to Elevations.ElevID, which is the
            // condition for a backup to be scored.
            return backupConn.GetForeignKeyName(logger, "JobGlass", "ElevID", "Elevations", "ElevID") == null;
        }

        public Connection GetDBConnection(string filePath)
        {
            var backupConnectionString = $@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={filePath};Persist Security Info=False";
            // The caller owns the opened connection and must close it.
            var backupConnection = new ConnectionClass();
            backupConnection.Open(backupConnectionString);
            return backupConnection;
        }
    }
}
