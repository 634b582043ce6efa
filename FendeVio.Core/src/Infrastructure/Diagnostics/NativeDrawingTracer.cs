/*
 * Writes a line-per-event trace of drawing work to a file in the temp diagnostics folder, flushing
 * each line to disk so the trail survives an abrupt process exit. Initialize must run first: it
 * copies the last session's file to the .prev name, opens a fresh file and writes a SESSION
 * header. Until then, or after a failed open, every write is silently skipped. Phase writes a
 * numbered BEGIN line and returns a scope whose disposal writes the matching END with elapsed
 * milliseconds, while Note writes free-form lines. All writes share one lock and a sequence
 * counter that restarts at zero per session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FendeVio.Core.Infrastructure.Diagnostics
{
    /// <summary>
    /// Minimal breadcrumb stream for native drawing/DXF activity. The file is
    /// flushed after every event so it remains useful if the process terminates
    /// through a native crash path instead of a managed exception.
    /// </summary>
    public static class NativeDrawingTracer
    {
        private const string DiagnosticsFolderName = "diagnostics";

        private const string CurrentFileName = "drawing-trace.txt";

        private const string PreviousFileName = "drawing-trace.prev.txt";

        private static readonly object _lock = new object();

        /// <summary>
        /// Null whenever no session is open; WriteLineNoLock checks both this and the writer and
        /// does nothing, so tracing calls made before Initialize never throw.
        /// </summary>
        private static FileStream? _stream;

        private static StreamWriter? _writer;

        /// <summary>
        /// Per-session counter; Phase pre-increments it, so the first BEGIN of a session is
        /// numbered 1 and its END reuses that number.
        /// </summary>
        private static long _sequence;

        public static string DiagnosticsFolder
            => Path.Combine(Path.GetTempPath(), "FendeVio", "v16", DiagnosticsFolderName);

        public static string CurrentTraceFile
            => Path.Combine(DiagnosticsFolder, CurrentFileName);

        public static string PreviousTraceFile
            => Path.Combine(DiagnosticsFolder, PreviousFileName);

        public static void Initialize(IReadOnlyDictionary<string, string?>? globalContext = null)
        {
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(DiagnosticsFolder);
                    // Closing first lets Initialize run again without keeping the previous handle
                    // open or the current file locked during the copy below.
                    CloseStreamNoLock();

                    var currentPath = CurrentTraceFile;
                    var previousPath = PreviousTraceFile;
                    if (File.Exists(currentPath))
                    {
                        // The copy must come before opening with FileMode.Create, which truncates
                        // the current file and would otherwise lose the prior session's trace.
                        try { File.Copy(currentPath, previousPath, overwrite: true); } catch { }
                    }

                    _sequence = 0;
                    // WriteThrough plus the per-line flush pushes each event past OS caching;
                    // FileShare.Read lets others read the trace while it is open.
                    _stream = new FileStream(
                        currentPath,
                        FileMode.Create,
                        FileAccess.Write,
                        FileShare.Read,
                        bufferSize: 4096,
                        options: FileOptions.WriteThrough);
                    // No BOM is emitted, so the file begins directly with the SESSION line.
                    _writer = new StreamWriter(_stream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));

                    var session = new StringBuilder();
                    session.Append("SESSION ")
                        .Append(Guid.NewGuid().ToString("N"))
                        .Append(' ')
                        .Append(DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                    if (globalContext != null)
                    {
                        foreach (var item in globalContext)
                        {
                            session.Append(' ')
                                .Append(Sanitize(item.Key))
                                .Append('=')
                                .Append(Sanitize(item.Value));
                        }
                    }

                    WriteLineNoLock(session.ToString());
                }
                catch
                {
                    // On any failure the tracer stays closed and later writes become no-ops rather
                    // than exceptions.
                    CloseStreamNoLock();
                }
            }
        }

        public static IDisposable Phase(string phase, string? context = null)
        {
            long sequence;
            lock (_lock)
            {
                // Increment and write happen under one lock, so BEGIN numbers appear in file order
                // even across threads.
                sequence = ++_sequence;
                WriteLineNoLock(context == null
                    ? $"BEGIN {sequence} {Sanitize(phase)}"
                    : $"BEGIN {sequence} {Sanitize(phase)} {Sanitize(context)}");
            }

            return new PhaseScope(sequence, phase);
        }

        public static string DescribeFile(string? filePath)
        {
            try
            {
                // A null or missing path yields exists=false rather than an error; this branch
                // prints the full given path, whereas the success branch prints only the file
                // name.
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                    return "file=" + Sanitize(filePath ?? "<null>") + " exists=false";

                var info = new FileInfo(filePath);
                using var stream = File.OpenRead(filePath);
                using var sha256 = SHA256.Create();
                // Hashing reads the whole file, so the cost grows with file size.
                var hash = sha256.ComputeHash(stream);
                return $"file={Sanitize(Path.GetFileName(filePath))} bytes={info.Length} sha256={Convert.ToHexString(hash)}";
            }
            catch
            {
                return "file=" + Sanitize(filePath ?? "<null>") + " hashError=true";
            }
        }

        public static string DescribeBytes(byte[]? bytes, string? label = null)
        {
            try
            {
                if (bytes == null)
                    return "source=" + Sanitize(label ?? "bytes") + " bytes=null";

                using var sha256 = SHA256.Create();
                var hash = sha256.ComputeHash(bytes);
                return $"source={Sanitize(label ?? "bytes")} bytes={bytes.Length} sha256={Convert.ToHexString(hash)}";
            }
            catch
            {
                return "source=" + Sanitize(label ?? "bytes") + " hashError=true";
            }
        }

        public static void Note(string category, string? message = null)
        {
            lock (_lock)
            {
                WriteLineNoLock(message == null
                    ? "NOTE " + Sanitize(category)
                    : "NOTE " + Sanitize(category) + " " + Sanitize(message));
            }
        }

        /// <summary>
        /// Takes the lock separately from Phase, so lines from other threads can appear between a
        /// BEGIN and its END.
        /// </summary>
        private static void EndPhase(long sequence, string phase, long elapsedMs)
        {
            lock (_lock)
            {
                WriteLineNoLock($"END {sequence} {Sanitize(phase)} ms={elapsedMs}");
            }
        }

        private static void WriteLineNoLock(string line)
        {
            if (_writer == null || _stream == null)
                return;

            try
            {
                _writer.Write(line);
                // An explicit LF is written instead of Environment.NewLine, so line endings do not
                // depend on the platform.
                _writer.Write('\n');
                _writer.Flush();
                _stream.Flush(flushToDisk: true);
            }
            catch
            {
            }
        }

        private static void CloseStreamNoLock()
        {
            try { _writer?.Dispose(); } catch { }
            try { _stream?.Dispose(); } catch { }
            _writer = null;
            _stream = null;
        }

        /// <summary>
        /// Replacing CR and LF keeps multi-line input from breaking the one-event-per-line format;
        /// null and empty both become empty.
        /// </summary>
        private static string Sanitize(string? value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            return value.Replace('\r', ' ').Replace('\n', ' ');
        }

        private sealed class PhaseScope : IDisposable
        {
            private readonly long _sequence;
            private readonly string _phase;
            private readonly long _startTimestamp;
            /// <summary>
            /// Set on first Dispose so that repeated disposal does not write a second END line.
            /// </summary>
            private bool _disposed;

            public PhaseScope(long sequence, string phase)
            {
                _sequence = sequence;
                _phase = phase;
                _startTimestamp = Stopwatch.GetTimestamp();
            }

            public void Dispose()
            {
                if (_disposed)
                    return;
                _disposed = true;

                var ticks = Stopwatch.GetTimestamp() - _startTimestamp;
                // Converts Stopwatch ticks to milliseconds: 25,000 ticks at a frequency of
                // 10,000,000 gives 2.5, and the cast truncates it to 2.
                var elapsedMs = (long)(ticks * 1000.0 / Stopwatch.Frequency);
                EndPhase(_sequence, _phase, elapsedMs);
            }
        }
    }
}
