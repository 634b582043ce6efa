/*
 * Builds a telemetry data dictionary holding the last lines of the app log kept under the temp
 * folder. BuildLogTailData always records the operation and the requested line count. It then adds
 * path, tail text and error keys only when TryReadLogTail filled them with non-blank values, so a
 * failed read still yields a usable dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FendeVio.Core.Infrastructure.Diagnostics
{
    /// <summary>
    /// Provides a last-lines tail of the IxbeFen Pro app log for telemetry error events.
    /// </summary>
    public static class LogTailContext
    {
        public const int DefaultTailLines = 100;

        private const string LogFolderName = "FendeVio";
        private const string LogVersionFolder = "v16";
        private const string LogFileName = "fendevio.log";

        public static Dictionary<string, object> BuildLogTailData(string operation, int? maxLines = null)
        {
            // A null maxLines falls back to 100; a zero or negative value passes through and comes
            // back as a logTailError entry instead of throwing.
            var lineCount = maxLines ?? DefaultTailLines;
            var data = new Dictionary<string, object>
            {
                ["operation"] = operation,
                ["logTailLines"] = lineCount,
            };

            var tail = TryReadLogTail(lineCount, out var logPath, out var error);
            if (!string.IsNullOrWhiteSpace(logPath))
                data["logTailPath"] = logPath;
            if (!string.IsNullOrWhiteSpace(tail))
                data["logTail"] = tail;
            if (!string.IsNullOrWhiteSpace(error))
                data["logTailError"] = error;

            return data;
        }

        /// <summary>Reads up to <paramref name="maxLines"/> trailing lines from the app log.</summary>
        private static string TryReadLogTail(int maxLines, out string? logPath, out string? error)
        {
            logPath = null;
            error = null;
            if (maxLines <= 0)
            {
                error = "Log tail line count must be greater than zero.";
                return string.Empty;
            }

            try
            {
                var folder = Path.Combine(Path.GetTempPath(), LogFolderName, LogVersionFolder);
                logPath = Path.Combine(folder, LogFileName);
                if (!File.Exists(logPath))
                {
                    error = "Log file not found.";
                    return string.Empty;
                }

                var lines = new Queue<string>(maxLines);
                // ReadWrite sharing lets the file be read while a writer still has it open.
                using var stream = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var reader = new StreamReader(stream, Encoding.UTF8);
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (lines.Count == maxLines)
                        lines.Dequeue();
                    lines.Enqueue(line);
                }

                return string.Join(Environment.NewLine, lines);
            }
            catch (Exception ex)
            {
                // Any IO failure is reported through the error out value rather than thrown, so
                // building telemetry never fails the caller.
                error = ex.Message;
                return string.Empty;
            }
        }
    }
}
