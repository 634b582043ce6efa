/*
 * Runs msinfo32 in report mode into a temp text file and waits until the report's first line shows
 * that it is finished. It then zips the report, checks the zip against a size limit, submits it as
 * a bug-report attachment and deletes the temp file. SendAsync is the entry point: it takes the
 * static Gate, asks the user to confirm and drives the busy callback around CollectAndSubmitAsync.
 * That method chains ExportMsInfoAsync, ZipReport and the API call. Every failure ends in the
 * catch in SendAsync, where it is logged and shown as one generic message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Microsoft.Extensions.Logging;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Core.Infrastructure;

namespace FendeVio.UI.Main.Services
{
    /// <summary>
    /// Captures msinfo32 system information, zips it, and submits it through the existing
    /// bug-report API as an attachment.
    /// </summary>
    public sealed class TroubleshootingDiagnosticsService
    {
        /// <summary>
        /// The wait loop treats the report as done once its first line starts with this text, even
        /// if msinfo32 is still running; the process is killed afterwards.
        /// </summary>
        private const string CompletedReportPrefix = "System Information report written at:";

        // msinfo32 can spend several minutes querying hardware/drivers before the report exists.
        private static readonly TimeSpan CollectionTimeout = TimeSpan.FromMinutes(15);
        /// <summary>
        /// An unchanged wait status is logged again at most once per this interval; status changes
        /// are logged at once.
        /// </summary>
        private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(30);

        // Upper bound for the zipped attachment (5 MB).
        public const int MaxAttachmentBytes = 5 * 1024 * 1024;

        // msinfo32 is heavy; only one run at a time.
        private static readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);

        private readonly IMessageDialog _messageDialog;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly ILogger<TroubleshootingDiagnosticsService> _logger;

        public TroubleshootingDiagnosticsService(
            IMessageDialog messageDialog,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            ILogger<TroubleshootingDiagnosticsService> logger)
        {
            _messageDialog = messageDialog;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _logger = logger;
        }

        /// <param name="setBusy">(busy, message) — cleared with (false, null) when finished.</param>
        public async Task SendAsync(Action<bool, string> setBusy)
        {
            // The gate is taken before the prompt, so a second call waits, even while the first
            // call's dialog is open. The finally below releases it on every path, including when
            // the user declines.
            await Gate.WaitAsync();
            try
            {
                if (!_messageDialog.Prompt(
                        "FendeVio can send Windows system information to our support team to help diagnose display and cursor problems.\r\n\r\n" +
                        "This may take several minutes to collect and send (up to about 10 minutes on some PCs).\r\n\r\n" +
                        "Send diagnostics now?",
                        "Send System Information"))
                {
                    return;
                }

                setBusy(true, "Collecting system information…\r\nThis can take several minutes.");
                // On success the confirmation is shown while still busy. On failure this finally
                // clears the busy state before the outer catch shows the error dialog.
                try
                {
                    await CollectAndSubmitAsync();
                    _messageDialog.ShowMessage("System information was sent to CALVOBEX support.", "Send System Information");
                }
                finally
                {
                    setBusy(false, null);
                }
            }
            catch (Exception ex)
            {
                // Any exception is swallowed here after logging, not rethrown. This covers
                // timeout, oversize zip, missing msinfo32, an API failure, or a throw from the
                // callback or dialog.
                _errorLogger.Catch2(ex, false, null);
                _messageDialog.ShowMessage(
                    "System information could not be sent. Please try again or contact CALVOBEX support.",
                    "Send System Information");
            }
            finally
            {
                Gate.Release();
            }
        }

        /// <summary>
        /// Runs export, zip, size check and submit in that order; any step that throws skips the
        /// rest.
        /// </summary>
        private async Task CollectAndSubmitAsync()
        {
            string? reportPath = null;
            try
            {
                reportPath = await ExportMsInfoAsync();
                if (string.IsNullOrEmpty(reportPath) || !File.Exists(reportPath))
                {
                    throw new InvalidOperationException("msinfo32 did not produce a system information report.");
                }

                // The size is taken before zipping so logs and the message can show both sizes.
                var uncompressedLength = new FileInfo(reportPath).Length;

                _logger.LogInformation(
                    "Zipping system information report {Path} ({Uncompressed} bytes).",
                    reportPath,
                    uncompressedLength);

                var zipBytes = ZipReport(reportPath);

                _logger.LogInformation(
                    "System information zip is {Compressed} bytes (uncompressed {Uncompressed}).",
                    zipBytes.Length,
                    uncompressedLength);

                // The limit applies to the compressed size: 5 * 1024 * 1024 = 5,242,880 bytes.
                if (zipBytes.Length > MaxAttachmentBytes)
                {
                    throw new InvalidOperationException(
                        $"The zipped system information report is {zipBytes.Length} bytes, over the {MaxAttachmentBytes} byte attachment limit (uncompressed {uncompressedLength}).");
                }

                var version = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "unknown";
                // The attachment name is the report's name with ".txt" swapped for ".zip", for
                // example "FendeVio-SystemInfo-yyyy-MM-dd_HHmmss.zip".
                var report = new BugReport
                {
                    Subject = "FendeVio16 System Diagnostic (Developer Tools)",
                    Message =
                        "Windows System Information collected from FendeVio Developer Tools.\r\n\r\n" +
                        $"FendeVio version: {version}\r\n" +
                        $"Windows: {RuntimeInformation.OSDescription}\r\n" +
                        $"Timestamp (UTC): {DateTime.UtcNow:O}\r\n" +
                        $"Trigger: Developer Tools → Send System Information\r\n" +
                        $"Uncompressed report: {uncompressedLength} bytes\r\n" +
                        $"Zip attachment: {zipBytes.Length} bytes\r\n\r\n" +
                        "The msinfo32 report is attached as a zip.",
                    AttachmentData = zipBytes,
                    AttachmentFileName = Path.GetFileNameWithoutExtension(reportPath) + ".zip",
                    AttachmentContentType = "application/zip",
                };

                await _apiClient.BugReports.SubmitAsync(report);
                _logger.LogInformation("System information report submitted.");
            }
            finally
            {
                // Runs on success and failure alike. If ExportMsInfoAsync threw, reportPath is
                // still null and TryDelete returns at once.
                TryDelete(reportPath);
            }
        }

        private async Task<string> ExportMsInfoAsync()
        {
            var tempDir = Path.Combine(Path.GetTempPath(), "FendeVio");
            Directory.CreateDirectory(tempDir);
            const string namePrefix = "FendeVio-SystemInfo-";
            // The local time to the second gives names like
            // "FendeVio-SystemInfo-yyyy-MM-dd_HHmmss.txt".
            var fileName = namePrefix + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".txt";
            var reportPath = Path.Combine(tempDir, fileName);

            var msinfo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msinfo32.exe");
            if (!File.Exists(msinfo))
            {
                throw new FileNotFoundException("msinfo32.exe was not found.", msinfo);
            }

            // msinfo32 instances that were already running are only logged, never touched. Reading
            // StartTime can throw, so each one is caught on its own, and all are disposed in the
            // finally.
            var existing = Process.GetProcessesByName("msinfo32");
            try
            {
                _logger.LogInformation(
                    "Starting msinfo32 /report. Path={Path}. Existing msinfo32 processes: {Count}.",
                    reportPath,
                    existing.Length);
                foreach (var oldProc in existing)
                {
                    try
                    {
                        _logger.LogInformation(
                            "Existing msinfo32 pid={Pid} started={Start}.",
                            oldProc.Id,
                            oldProc.StartTime);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogInformation(ex, "Existing msinfo32 pid={Pid} (start time unavailable).", oldProc.Id);
                    }
                }
            }
            finally
            {
                foreach (var oldProc in existing)
                {
                    oldProc.Dispose();
                }
            }

            // ArgumentList passes each entry as a separate argument, so a report path that
            // contains spaces reaches msinfo32 as one argument.
            var startInfo = new ProcessStartInfo
            {
                FileName = msinfo,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = tempDir,
            };
            startInfo.ArgumentList.Add("/report");
            startInfo.ArgumentList.Add(reportPath);

            using var process = Process.Start(startInfo);
            // Process.Start can return null instead of throwing, so that case is turned into an
            // exception here.
            if (process == null)
            {
                throw new InvalidOperationException("Failed to start msinfo32.exe.");
            }

            _logger.LogInformation(
                "msinfo32 started pid={Pid} hasExited={HasExited}.",
                process.Id,
                process.HasExited);

            try
            {
                await WaitForCompletedReport(process, tempDir, fileName, reportPath);
            }
            finally
            {
                // Kills msinfo32 whether the wait succeeded, timed out or threw, so it does not
                // keep running once the report is judged complete.
                TryKill(process);
            }

            // Checked again after the kill: the report must exist and be non-empty. The exit code
            // is read only when the process has exited, because ExitCode throws otherwise.
            if (!File.Exists(reportPath) || new FileInfo(reportPath).Length == 0)
            {
                var exitCode = process.HasExited ? process.ExitCode.ToString() : "still running";
                throw new InvalidOperationException($"msinfo32 did not produce a system information report (exit {exitCode}).");
            }

            _logger.LogInformation(
                "msinfo32 report ready: {Path} ({Bytes} bytes). Process hasExited={HasExited}.",
                reportPath,
                new FileInfo(reportPath).Length,
                process.HasExited);

            return reportPath;
        }

        /// <summary>
        /// Runs on a pool thread because WaitForChanged blocks. Each pass logs the state, checks
        /// the header, checks for process exit, then blocks up to 1000 ms for a file event. With no
        /// events that is about one pass per second, so roughly 900 passes before the 15-minute
        /// timeout.
        /// </summary>
        private Task WaitForCompletedReport(Process process, string directory, string fileName, string reportPath)
        {
            return Task.Run(() =>
            {
                using var watcher = new FileSystemWatcher(directory, fileName)
                {
                    NotifyFilter = NotifyFilters.FileName
                        | NotifyFilters.Size
                        | NotifyFilters.LastWrite
                        | NotifyFilters.CreationTime,
                    EnableRaisingEvents = true,
                };

                var stopwatch = Stopwatch.StartNew();
                var lastHeartbeat = TimeSpan.Zero;
                string? lastStatus = null;

                while (stopwatch.Elapsed < CollectionTimeout)
                {
                    // The status includes the file length, so a growing file counts as a change
                    // and is logged each pass; heartbeats fire only while the status stays the
                    // same.
                    var status = DescribeReportState(reportPath, process);
                    if (status != lastStatus)
                    {
                        _logger.LogInformation("msinfo32 wait: {Status} elapsed={Elapsed}.", status, stopwatch.Elapsed);
                        lastStatus = status;
                    }
                    else if (stopwatch.Elapsed - lastHeartbeat >= HeartbeatInterval)
                    {
                        _logger.LogInformation("msinfo32 wait heartbeat: {Status} elapsed={Elapsed}.", status, stopwatch.Elapsed);
                        lastHeartbeat = stopwatch.Elapsed;
                    }

                    if (IsCompletedReport(reportPath, out var reason))
                    {
                        _logger.LogInformation(
                            "msinfo32 report complete ({Reason}) elapsed={Elapsed}.",
                            reason,
                            stopwatch.Elapsed);
                        return;
                    }

                    if (process.HasExited)
                    {
                        // Checked again because the report may have been finished between the
                        // first check and the exit.
                        if (IsCompletedReport(reportPath, out reason))
                        {
                            _logger.LogInformation("msinfo32 exited then report complete ({Reason}).", reason);
                            return;
                        }

                        throw new InvalidOperationException(
                            $"msinfo32 exited (code {process.ExitCode}) without producing a system information report. Last state: {status}");
                    }

                    // The return value is ignored. A change to the watched file name only ends the
                    // one-second wait early, and the loop re-checks everything itself.
                    watcher.WaitForChanged(
                        WatcherChangeTypes.Created | WatcherChangeTypes.Changed | WatcherChangeTypes.Renamed, 1000);
                }

                // TotalMinutes formatted as "0" prints "15" for the current timeout.
                throw new TimeoutException(
                    $"Timed out after {CollectionTimeout.TotalMinutes:0} minutes waiting for msinfo32 to finish. Last state: {lastStatus}");
            });
        }

        /// <summary>
        /// Builds a text summary for logging only; no decision uses it. Showing both exclusive and
        /// shared opens reveals whether another handle, such as msinfo32's, still has the file
        /// open.
        /// </summary>
        private string DescribeReportState(string path, Process process)
        {
            var procDesc = process.HasExited ? $"exited code={process.ExitCode}" : $"running pid={process.Id}";
            if (!File.Exists(path))
            {
                return $"file missing; {procDesc}";
            }

            long length;
            try
            {
                length = new FileInfo(path).Length;
            }
            catch (Exception ex)
            {
                return $"file exists but FileInfo failed ({ex.GetType().Name}); {procDesc}";
            }

            // An open with FileShare.None fails while any other handle is open on the file.
            var exclusiveOk = ProbeOpen(path, FileShare.None, out var exclusiveError);
            var sharedOk = ProbeOpen(path, FileShare.ReadWrite, out var sharedError);
            var header = TryReadReportHeader(path);

            return $"file {length} bytes; exclusive={(exclusiveOk ? "ok" : exclusiveError)}; " +
                   $"shared={(sharedOk ? "ok" : sharedError)}; header=[{header ?? "unreadable"}]; {procDesc}";
        }

        /// <summary>
        /// On success error holds "ok len=…"; on failure it holds the exception type and message.
        /// </summary>
        private static bool ProbeOpen(string path, FileShare share, out string? error)
        {
            try
            {
                using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, share);
                error = $"ok len={fs.Length}";
                return true;
            }
            catch (Exception ex)
            {
                error = $"{ex.GetType().Name}: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Returns false when the file is missing or unreadable (header null), empty (header ""),
        /// or its first line lacks the prefix.
        /// </summary>
        private static bool IsCompletedReport(string path, out string reason)
        {
            reason = "";
            var header = TryReadReportHeader(path);
            if (header == null || !header.StartsWith(CompletedReportPrefix, StringComparison.Ordinal))
            {
                return false;
            }

            reason = $"header: {header}";
            return true;
        }

        /// <summary>
        /// Opens with FileShare.ReadWrite so reading does not fail just because msinfo32 has the
        /// file open for writing, and reads only the first line. A byte order mark, if present,
        /// overrides Encoding.Default.
        /// </summary>
        private static string? TryReadReportHeader(string path)
        {
            try
            {
                using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                if (fs.Length == 0)
                {
                    // An empty file returns "" rather than null, so the state log shows header=[]
                    // rather than header=[unreadable].
                    return "";
                }

                using var reader = new StreamReader(fs, System.Text.Encoding.Default, detectEncodingFromByteOrderMarks: true, bufferSize: 256);
                return reader.ReadLine();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static byte[] ZipReport(string reportPath)
        {
            using var zipStream = new MemoryStream();
            // The archive is disposed at the end of this block, which writes the zip's closing
            // records. leaveOpen keeps zipStream usable for ToArray after that. The entry is named
            // with the file name only, with no folders.
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, leaveOpen: true))
            {
                var entry = archive.CreateEntry(Path.GetFileName(reportPath), CompressionLevel.SmallestSize);
                using var entryStream = entry.Open();
                using var source = File.OpenRead(reportPath);
                source.CopyTo(entryStream);
            }

            return zipStream.ToArray();
        }

        private static void TryKill(Process process)
        {
            try
            {
                if (!process.HasExited)
                {
                    // Kills the process tree as well. Exceptions are swallowed, for example when
                    // the process exits between the HasExited check and Kill.
                    process.Kill(entireProcessTree: true);
                }
            }
            catch
            {
                // Best-effort cleanup
            }
        }

        private static void TryDelete(string? path)
        {
            // Null or empty means nothing was created, as when the export threw before returning a
            // path.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                // Best-effort cleanup; temp files are not user data.
            }
        }
    }
}
