using System;
using System.IO;

namespace Estimating.Tests.V15Logic
{
    /// <summary>
    /// The exports show their file in Explorer when done (Process.Start("explorer.exe", ...)). This
    /// machine has no Explorer: a do-nothing explorer.exe is put first on PATH so that call succeeds.
    /// </summary>
    internal static class ExplorerOnPath
    {
        static bool installed;

        public static void Install()
        {
            lock (typeof(ExplorerOnPath))
            {
                if (installed || OperatingSystem.IsWindows()) return;
                var folder = Path.Combine(Path.GetTempPath(), "no-explorer-" + Environment.ProcessId);
                Directory.CreateDirectory(folder);
                var explorer = Path.Combine(folder, "explorer.exe");
                File.WriteAllText(explorer, "#!/bin/sh\nexit 0\n");
                File.SetUnixFileMode(explorer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
                installed = true;
            }
        }
    }
}
