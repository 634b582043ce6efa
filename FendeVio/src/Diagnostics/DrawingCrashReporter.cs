using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using Mindscape.Raygun4Net;
using FendeVio.Core.Infrastructure.Diagnostics;

namespace FendeVio.App.Diagnostics;

/// <summary>
/// Detects a native (unhandled C++) crash in the previous session via the Eyeshot phase-tracing
/// breadcrumb trail, then reports it via the existing Raygun pipeline.
///
/// A native crash can't reach managed exception handlers, so the evidence is a minidump that
/// Windows Error Reporting writes when FendeVio.exe dies.
/// <see cref="RegisterWerLocalDumps"/> points WER at FendeVio's own diagnostics folder;
/// <see cref="ReportPreviousSessionCrash"/> (run at the next startup) finds any new dump and
/// attaches its info + the "last known step" breadcrumb to a Raygun event. Dumps are then moved
/// into the upload queue, and old reported/pending dumps are pruned.
/// Only ever reports when there is positive evidence of a native crash — never zero-breadcrumb app exits.
/// </summary>
public static class DrawingCrashReporter
{
    // WER LocalDumps per-app key (HKCU — no admin needed). Keyed by process image name.
    private const string ProcessImageName = "FendeVio.exe";
    /// <summary>
    /// Per-image key under LocalDumps, so these settings apply only to processes whose image name
    /// is exactly FendeVio.exe; renaming the executable silently stops dump capture.
    /// </summary>
    private const string WerLocalDumpsKeyPath =
        @"Software\Microsoft\Windows\Windows Error Reporting\LocalDumps\" + ProcessImageName;
    /// <summary>
    /// Suffix that PruneReportedDumps counts against MaxRetainedReportedDumps.
    /// </summary>
    private const string ReportedDumpSuffix = ".reported";
    private const int MaxRetainedReportedDumps = 5;
    /// <summary>
    /// Pending dumps whose last write is more than 14 days old are deleted on the next report,
    /// whether or not they were uploaded.
    /// </summary>
    private const int MaxRetainedPendingDumpAgeDays = 14;

    /// <summary>
    /// Raygun grouping tag put on EVERY native/drawing-crash send (real and simulated alike).
    /// Filter a Raygun crash list by this tag to see ALL crash events.
    /// </summary>
    private const string CrashTag = "Eyeshot Native Crash";

    /// <summary>
    /// Secondary tag added ON TOP of <see cref="CrashTag"/> ONLY when the run was started by the
    /// crash test harness (see <see cref="SimulatedCrashEnvVar"/>), so a real crash is never
    /// excluded by a filter on <see cref="CrashTag"/>.
    /// </summary>
    private const string SimulatedTag = "Simulated";

    /// <summary>Env var the crash test harness sets on the children it spawns (1 = simulated).</summary>
    private const string SimulatedCrashEnvVar = "FENDEVIO_SIMULATED_CRASH";

    /// <summary>
    /// Sidecar file in the diagnostics folder recording which fallback dumps (copied out of
    /// %LOCALAPPDATA%\CrashDumps) have been staged, so repeated startups don't re-copy.
    /// </summary>
    private const string FallbackStateFileName = "reported-fallback-dumps.txt";


    /// <summary>
    /// Points Windows Error Reporting at FendeVio's diagnostics folder via the per-user
    /// LocalDumps key so a minidump is written if FendeVio.exe dies natively in this, or any
    /// future, session. HKCU — no elevation needed.
    /// </summary>
    public static void RegisterWerLocalDumps()
    {
        try
        {
            // The folder must exist before WER is pointed at it.
            string folder = NativeDrawingTracer.DiagnosticsFolder;
            Directory.CreateDirectory(folder);

            using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(WerLocalDumpsKeyPath);
            if (key is null)
            {
                return;
            }

            // ExpandString keeps any environment variables in the path expandable when WER reads
            // the value.
            key.SetValue("DumpFolder", folder, RegistryValueKind.ExpandString);
            key.SetValue("DumpType", 1, RegistryValueKind.DWord);   // 1 = MiniDump
            key.SetValue("DumpCount", 3, RegistryValueKind.DWord);  // keep a few
        }
        catch
        {
            // Best effort: a broken registry/AV must never touch the startup path.
        }
    }

    /// <summary>
    /// Runs once at startup. If the previous session left a native crash trace and/or a new
    /// minidump, reports it once to Raygun.
    /// </summary>
    public static void ReportPreviousSessionCrash(
        RaygunClient? raygun,
        IReadOnlyDictionary<string, string> baseCustomData,
        string? lastSignedInEmail = null)
    {
        try
        {
            // The trace is read before dumps are staged or moved, so its result does not depend on
            // those file operations.
            TraceResult? trace = ParsePreviousTrace();
            // Fallback minidumps written to %LOCALAPPDATA%\CrashDumps are staged into the
            // diagnostics folder BEFORE scanning so they are reported through the same mechanism.
            StageFallbackDumps();
            List<string> dumps = FindNewDumps();

            // Report ONLY on positive crash evidence: an Eyeshot phase opened and never
            // closed OR a new minidump exists. A normal quit — including an immediate app exit
            // with ZERO breadcrumbs and no dump — must NOT emit a crash event.
            OpenPhase? open = trace?.UnterminatedPhase;
            // With no trace file, the trace is null and only a dump can trigger a report.
            if (open is null && dumps.Count == 0)
            {
                return;
            }

            // A copy is made so the caller's base dictionary is never modified; later keys
            // overwrite base keys of the same name.
            Dictionary<string, string> customData = new();
            foreach (KeyValuePair<string, string> kvp in baseCustomData)
            {
                customData[kvp.Key] = kvp.Value;
            }

            if (!string.IsNullOrWhiteSpace(lastSignedInEmail))
            {
                customData["LastSignedInEmail"] = lastSignedInEmail!;
            }

            // Full breadcrumb context — which module/tool session was live before the crash.
            if (trace?.SessionContext is not null)
            {
                customData["DrawingCrashSession"] = trace.SessionContext;
            }

            string message;
            // An open phase takes precedence for the message even when dumps also exist.
            if (open is not null)
            {
                customData["DrawingCrashPhase"] = open.Phase;
                customData["DrawingCrashPhaseContext"] = open.Context;
                message = $"Eyeshot native crash during {open.Phase}";
            }
            else
            {
                message = "Eyeshot native crash (minidump captured, no breadcrumb phase open)";
            }

            // Record the dump paths and queue the dumps for upload; the upload itself happens
            // after sign-in with user consent.
            List<CrashDumpQueueEntry> queued = new();
            if (dumps.Count > 0)
            {
                customData["DrawingCrashDumpFolder"] = NativeDrawingTracer.DiagnosticsFolder;
                customData["DrawingCrashDumps"] = string.Join(" | ",
                    dumps.Select(d => $"{Path.GetFileName(d)} ({SafeFileLength(d)} bytes)"));

                // Dumps are moved out of the folder here, so FindNewDumps will not see them again
                // at the next startup. A dump that fails to move stays and is counted again then.
                queued = QueueDumpsForUpload(dumps);
                if (queued.Count > 0)
                {
                    customData["CrashDumpS3Keys"] = string.Join(" | ", queued.Select(e => e.S3Key));
                    customData["CrashDumpUploadState"] = "pending (uploads after sign-in with user consent)";
                }
            }

            if (raygun is not null)
            {
                // An existing UserInfo is left as it is; the last signed-in email only fills an
                // empty one.
                if (!string.IsNullOrWhiteSpace(lastSignedInEmail) && raygun.UserInfo is null)
                {
                    raygun.UserInfo = new RaygunIdentifierMessage(lastSignedInEmail!)
                    {
                        IsAnonymous = false,
                        Email = lastSignedInEmail
                    };
                }

                // Simulated-run tagging is ADDITIVE — the shared CrashTag is always present so a filter on
                // CrashTag always shows the full crash list, real + test together.
                List<string> sendTags = new List<string> { CrashTag };
                if (IsSimulatedCrashRun())
                {
                    sendTags.Add(SimulatedTag);
                }

                // The exception is created and sent, never thrown, so it carries no stack trace.
                raygun.Send(new DrawingNativeCrashException(message), sendTags, customData);
            }

            // Pruning runs even when raygun is null, after the report.
            PruneReportedDumps();
        }
        catch
        {
            // Never let crash reporting break startup.
        }
    }


    /// <summary>
    /// Returns null when the trace file is missing or unreadable. Otherwise it always returns a
    /// result, whose phase is null when every BEGIN was matched by an END.
    /// </summary>
    private static TraceResult? ParsePreviousTrace()
    {
        string traceFile = NativeDrawingTracer.PreviousTraceFile;

        if (!File.Exists(traceFile))
        {
            return null;
        }

        string[] lines;
        try
        {
            lines = File.ReadAllLines(traceFile);
        }
        catch
        {
            return null;
        }

        string? session = null;
        Dictionary<long, OpenPhase> open = new();
        List<long> order = new();

        foreach (string line in lines)
        {
            if (line.StartsWith("SESSION ", StringComparison.Ordinal))
            {
                // If there are several SESSION lines, the last one wins.
                session = line["SESSION ".Length..];
            }
            else if (line.StartsWith("BEGIN ", StringComparison.Ordinal))
            {
                // The limit of 4 keeps spaces in the context: "BEGIN 7 Render a b" gives id 7,
                // phase "Render" and context "a b".
                string[] parts = line.Split(' ', 4);
                if (parts.Length >= 3 && long.TryParse(parts[1], out long id))
                {
                    // A repeated id overwrites the phase but is added to order twice. Remove only
                    // drops the first occurrence, so the dictionary lookup below decides what is
                    // still open.
                    open[id] = new OpenPhase(parts[2], parts.Length >= 4 ? parts[3] : string.Empty);
                    order.Add(id);
                }
            }
            else if (line.StartsWith("END ", StringComparison.Ordinal))
            {
                string[] parts = line.Split(' ', 3);
                if (parts.Length >= 2 && long.TryParse(parts[1], out long id))
                {
                    open.Remove(id);
                    order.Remove(id);
                }
            }
        }

        OpenPhase? unterminated = null;
        // Scanning from the end picks the most recently begun phase that is still open, which is
        // the one nearest the crash.
        for (int i = order.Count - 1; i >= 0; i--)
        {
            if (open.TryGetValue(order[i], out OpenPhase? phase))
            {
                unterminated = phase;
                break;
            }
        }

        return new TraceResult(session, unterminated);
    }

    /// <summary>All .dmp files currently in the diagnostics folder.</summary>
    private static List<string> FindNewDumps()
    {
        try
        {
            string folder = NativeDrawingTracer.DiagnosticsFolder;
            if (!Directory.Exists(folder))
            {
                return new List<string>();
            }

            // Any .dmp file counts, not just new ones. Dumps are moved away after queueing, so
            // whatever remains is treated as unreported.
            return Directory.GetFiles(folder, "*.dmp").ToList();
        }
        catch
        {
            return new List<string>();
        }
    }

    /// <summary>
    /// Moves each captured dump into the upload queue and returns one manifest entry per dump.
    /// </summary>
    private static List<CrashDumpQueueEntry> QueueDumpsForUpload(List<string> dumps)
    {
        List<CrashDumpQueueEntry> queued = new();
        // A single timestamp is used, so every dump in this batch shares the same year and month
        // prefix.
        DateTime nowUtc = DateTime.UtcNow;

        foreach (string dump in dumps)
        {
            try
            {
                var entry = new CrashDumpQueueEntry
                {
                    CrashDumpId = Guid.NewGuid().ToString("N"),
                    OriginalFileName = Path.GetFileName(dump),
                    FileSizeBytes = SafeFileLength(dump),
                    CrashTimeUtc = File.GetLastWriteTimeUtc(dump),
                    QueuedAtUtc = nowUtc,
                    AttemptCount = 0
                };

                // Resolve the final S3 key up front so the crash event can cross-reference it even
                // before upload: crash-dumps/{yyyy}/{MM}/{dumpId}.dmp.
                entry.S3Key = $"crash-dumps/{nowUtc:yyyy}/{nowUtc:MM}/{entry.CrashDumpId}.dmp";

                string pendingPath = CrashDumpUploadQueue.GetPendingDumpPath(entry);
                // The move comes before Add, so a manifest entry only ever exists for a file that
                // reached its pending path.
                File.Move(dump, pendingPath);

                CrashDumpUploadQueue.Add(entry);
                queued.Add(entry);
            }
            catch
            {
                // If staging fails, the dump stays where it is for the next session.
            }
        }

        return queued;
    }

    /// <summary>
    /// Copies the minidumps found in %LOCALAPPDATA%\CrashDumps\FendeVio.exe*.dmp into the
    /// diagnostics folder, so <see cref="FindNewDumps"/> and the upload queue handle them.
    /// Files are copied, not moved.
    ///
    /// Identity = dump file name + LastWriteTimeUtc, recorded in a state file, so each new crash
    /// is staged exactly once and an already-staged dump is never copied again.
    /// Best-effort and silent on failure.
    /// </summary>
    private static void StageFallbackDumps()
    {
        try
        {
            string fallbackFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CrashDumps");

            if (!Directory.Exists(fallbackFolder))
            {
                return;
            }

            string diagnosticsFolder = NativeDrawingTracer.DiagnosticsFolder;
            string stateFile = Path.Combine(diagnosticsFolder, FallbackStateFileName);

            // fileName|mtimeTicks keys — already-staged entries are skipped, so a re-run never
            // re-copies. A brand-new crash dump (new name) or a re-crash of the same name with a
            // different mtime both produce a new key and get staged.
            HashSet<string> alreadyCopied = new(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(stateFile))
            {
                foreach (string line in File.ReadAllLines(stateFile))
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        alreadyCopied.Add(line.Trim());
                    }
                }
            }

            List<string> newKeys = new();

            string[] fallbackDumps = Directory.GetFiles(fallbackFolder, "FendeVio.exe*.dmp");

            foreach (string source in fallbackDumps)
            {
                string name = Path.GetFileName(source);
                // Keying on mtime ticks means a dump overwritten under the same name is staged
                // again. For example, "FendeVio.exe.1234.dmp|638..." differs once the write time
                // changes.
                string key = $"{name}|{File.GetLastWriteTimeUtc(source).Ticks}";

                if (alreadyCopied.Contains(key))
                {
                    continue;
                }

                try
                {
                    // The ticks in the destination name keep re-crashes with the same source name
                    // from colliding in the diagnostics folder.
                    string destination = Path.Combine(
                        diagnosticsFolder,
                        $"fallback-{File.GetLastWriteTimeUtc(source).Ticks}-{name}");

                    Directory.CreateDirectory(NativeDrawingTracer.DiagnosticsFolder);

                    // If the destination already exists, the key is still recorded without
                    // copying, which covers a state file that was lost after an earlier copy.
                    if (!File.Exists(destination))
                    {
                        File.Copy(source, destination);
                    }

                    // Only successfully handled dumps are recorded, so a locked dump is retried on
                    // the next startup.
                    newKeys.Add(key);
                }
                catch
                {
                    // A single locked/incomplete dump must not block the rest.
                }
            }

            if (newKeys.Count > 0)
            {
                alreadyCopied.UnionWith(newKeys);

                // Bound the state file so it never grows forever.
                IEnumerable<string> trimmed = alreadyCopied
                    .OrderByDescending(ParseStateKeyTicks)
                    .Take(50);

                File.WriteAllLines(stateFile, trimmed);
            }
        }
        catch
        {
            // Never let dump staging break crash reporting or startup.
        }
    }

    /// <summary>Recovers the mtime from a "name|ticks" state key without depending on file existence.</summary>
    private static long ParseStateKeyTicks(string stateKey)
    {
        int pipe = stateKey.LastIndexOf('|');

        if (pipe >= 0 && long.TryParse(stateKey[(pipe + 1)..], out long ticks))
        {
            return ticks;
        }

        // A missing or non-numeric tail gives 0, which sorts the key as oldest.
        return 0L;
    }

    /// <summary>
    /// True when this run is the crash test harness's simulated run (it set
    /// <see cref="SimulatedCrashEnvVar"/> to 1 on the child it spawned), so real minidumps are
    /// never tagged.
    /// </summary>
    private static bool IsSimulatedCrashRun()
    {
        try
        {
            // Only the exact value "1" counts; "true" or " 1" does not.
            return Environment.GetEnvironmentVariable(SimulatedCrashEnvVar) == "1";
        }
        catch
        {
            return false;
        }
    }

    private static void PruneReportedDumps()
    {
        try
        {
            string folder = NativeDrawingTracer.DiagnosticsFolder;
            if (!Directory.Exists(folder))
            {
                return;
            }

            // Reported dumps: keep only the most recent N.
            List<string> reported = Directory.GetFiles(folder, "*" + ReportedDumpSuffix)
                .OrderByDescending(f => File.GetLastWriteTimeUtc(f))
                .Skip(MaxRetainedReportedDumps)
                .ToList();

            foreach (string old in reported)
            {
                try { File.Delete(old); } catch { }
            }

            // Unsent pending dumps: bound their lifetime too.
            List<string> pending = Directory.GetFiles(folder, "*.dmp.pending")
                .Where(f => (DateTime.UtcNow - File.GetLastWriteTimeUtc(f)).TotalDays > MaxRetainedPendingDumpAgeDays)
                .ToList();

            foreach (string stale in pending)
            {
                try { File.Delete(stale); } catch { }
            }
        }
        catch
        {
            // Best effort.
        }
    }

    private static long SafeFileLength(string path)
    {
        try
        {
            return new FileInfo(path).Length;
        }
        catch
        {
            // -1 marks an unreadable size in the custom data and the manifest, instead of
            // throwing.
            return -1;
        }
    }

    private sealed record OpenPhase(string Phase, string Context);

    private sealed record TraceResult(string? SessionContext, OpenPhase? UnterminatedPhase);

}
