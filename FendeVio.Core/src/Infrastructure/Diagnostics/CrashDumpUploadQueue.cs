using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace FendeVio.Core.Infrastructure.Diagnostics
{
    /// <summary>
    /// Entry for a minidump whose upload should be deferred until the user is signed in and
    /// can be linked to a team.
    /// </summary>
    public sealed class CrashDumpQueueEntry
    {
        /// <summary>
        /// Also names the staging file: CrashDumpId + ".dmp.pending" in the queue folder.
        /// </summary>
        public string CrashDumpId { get; set; } = string.Empty;
        public DateTime CrashTimeUtc { get; set; }
        public long FileSizeBytes { get; set; }
        public string OriginalFileName { get; set; } = string.Empty;
        public string S3Key { get; set; } = string.Empty;
        /// <summary>
        /// Queue age is measured from this time, not from CrashTimeUtc.
        /// </summary>
        public DateTime QueuedAtUtc { get; set; }
        /// <summary>
        /// When this reaches MaxUploadAttempts (5), LoadAndPrune drops the entry.
        /// </summary>
        public int AttemptCount { get; set; }
    }

    /// <summary>
    /// Manages the persisted queue of deferred crash-dump uploads (crash-dump-upload-queue.json) and
    /// the <c>.pending</c> staging copies it refers to.
    /// </summary>
    public static class CrashDumpUploadQueue
    {
        public const string PendingDumpSuffix = ".pending";

        private const string QueueFileName = "crash-dump-upload-queue.json";

        /// <summary>Queue entries older than this are dropped and their staging files deleted.</summary>
        private const int MaxQueueAgeDays = 14;

        /// <summary>After this many failed attempts an entry is dropped.</summary>
        private const int MaxUploadAttempts = 5;

        /// <summary>
        /// A single process-wide lock around every read-modify-write of the queue file.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// A null folder means NativeDrawingTracer.DiagnosticsFolder under the temp path.
        /// </summary>
        public static string GetQueueFilePath(string? folder = null)
            => Path.Combine(folder ?? NativeDrawingTracer.DiagnosticsFolder, QueueFileName);

        public static string GetPendingDumpPath(CrashDumpQueueEntry entry, string? folder = null)
            => Path.Combine(folder ?? NativeDrawingTracer.DiagnosticsFolder, entry.CrashDumpId + ".dmp" + PendingDumpSuffix);

        /// <summary>
        /// Loads the queue, dropping (and deleting the staging files of) entries that are too old,
        /// have failed too many times, or whose staging file has gone missing.
        /// </summary>
        public static List<CrashDumpQueueEntry> LoadAndPrune(string? folder = null)
        {
            lock (_lock)
            {
                var entries = LoadNoLock(folder);
                var kept = new List<CrashDumpQueueEntry>();
                var changed = false;
                foreach (var entry in entries)
                {
                    var path = GetPendingDumpPath(entry, folder);
                    // Uses strictly more than 14 days, so an entry queued 14.5 days ago is dropped
                    // and one queued exactly 14 days ago is kept.
                    var expired = (DateTime.UtcNow - entry.QueuedAtUtc).TotalDays > MaxQueueAgeDays;
                    var exhausted = entry.AttemptCount >= MaxUploadAttempts;
                    if (expired || exhausted || !File.Exists(path))
                    {
                        changed = true;
                        // Delete failures are ignored; the entry is dropped either way.
                        try { if (File.Exists(path)) File.Delete(path); } catch { }
                        continue;
                    }
                    kept.Add(entry);
                }
                // The queue file is rewritten only when at least one entry was dropped.
                if (changed)
                    SaveNoLock(kept, folder);
                return kept;
            }
        }

        /// <summary>Appends an entry to the persisted queue.</summary>
        public static void Add(CrashDumpQueueEntry entry, string? folder = null)
        {
            lock (_lock)
            {
                var entries = LoadNoLock(folder);
                entries.Add(entry);
                SaveNoLock(entries, folder);
            }
        }

        /// <summary>
        /// Replaces the whole persisted queue with the given list, so entries not in it are lost.
        /// </summary>
        public static void Save(List<CrashDumpQueueEntry> entries, string? folder = null)
        {
            lock (_lock)
            {
                SaveNoLock(entries, folder);
            }
        }

        /// <summary>Removes entries for finished (uploaded or discarded) dumps and deletes their staging files.</summary>
        public static void Discard(IReadOnlyList<CrashDumpQueueEntry> entries, string? folder = null)
        {
            // Null or empty input leaves both the queue file and the staging files untouched.
            if (entries == null || entries.Count == 0) return;
            lock (_lock)
            {
                // Ids are matched ignoring case. An entry with an empty id still has its staging
                // file deleted, but it is not removed from the queue.
                var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var entry in entries)
                {
                    if (!string.IsNullOrEmpty(entry.CrashDumpId))
                        ids.Add(entry.CrashDumpId);
                    try
                    {
                        var path = GetPendingDumpPath(entry, folder);
                        if (File.Exists(path)) File.Delete(path);
                    }
                    catch { }
                }
                var remaining = LoadNoLock(folder);
                remaining.RemoveAll(e => ids.Contains(e.CrashDumpId));
                SaveNoLock(remaining, folder);
            }
        }

        private static List<CrashDumpQueueEntry> LoadNoLock(string? folder)
        {
            try
            {
                var path = GetQueueFilePath(folder);
                if (!File.Exists(path))
                    return new List<CrashDumpQueueEntry>();
                var json = File.ReadAllText(path);
                // A missing, unreadable or malformed file, or JSON null, all yield an empty queue.
                // The next save then overwrites that file.
                return JsonSerializer.Deserialize<List<CrashDumpQueueEntry>>(json) ?? new List<CrashDumpQueueEntry>();
            }
            catch
            {
                return new List<CrashDumpQueueEntry>();
            }
        }

        private static void SaveNoLock(List<CrashDumpQueueEntry> entries, string? folder)
        {
            try
            {
                Directory.CreateDirectory(folder ?? NativeDrawingTracer.DiagnosticsFolder);
                var json = JsonSerializer.Serialize(entries, new JsonSerializerOptions { WriteIndented = true });
                // Write failures are swallowed, so callers get no signal that the queue was not
                // persisted.
                File.WriteAllText(GetQueueFilePath(folder), json);
            }
            catch
            {
            }
        }
    }
}
