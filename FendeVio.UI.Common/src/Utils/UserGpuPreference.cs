/*
 * Reads and edits the per-user DirectX GPU preference that Windows keeps under HKCU for this
 * process's executable. Read finds the running executable's path and classifies the registry value
 * with that name as Absent, HighPerformance, Custom or Unavailable. TryEnableHighPerformance and
 * TryRestoreDefault call Read first to get the path, then write or delete that value. All three
 * public methods catch every exception, so failures come back as Unavailable or false instead of
 * throwing.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace FendeVio.UI.Common.Utils
{
    public static class UserGpuPreference
    {
        private const string RegistryKeyPath = @"Software\Microsoft\DirectX\UserGpuPreferences";
        /// <summary>
        /// Written exactly as shown by TryEnableHighPerformance and compared exactly by Read.
        /// </summary>
        public const string HighPerformanceValue = "GpuPreference=2;";

        public static UserGpuPreferenceSnapshot Read()
        {
            try
            {
                var exePath = GetRunningExecutablePath();
                if (string.IsNullOrEmpty(exePath))
                {
                    // With no executable path there is no value name to look up, so the state is
                    // Unavailable rather than Absent.
                    return new UserGpuPreferenceSnapshot { State = UserGpuPreferenceState.Unavailable };
                }

                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath, writable: false);
                // A missing key, a missing value or a non-string value all give null here and are
                // reported as Absent.
                var rawValue = key?.GetValue(exePath) as string;
                if (rawValue is null)
                {
                    return new UserGpuPreferenceSnapshot
                    {
                        State = UserGpuPreferenceState.Absent,
                        ExePath = exePath
                    };
                }

                // Only an exact ordinal match after trimming counts as high performance. Any other
                // casing or any other number reads as Custom.
                var state = string.Equals(rawValue.Trim(), HighPerformanceValue, StringComparison.Ordinal)
                    ? UserGpuPreferenceState.HighPerformance
                    : UserGpuPreferenceState.Custom;
                return new UserGpuPreferenceSnapshot
                {
                    State = state,
                    ExePath = exePath,
                    RawValue = rawValue
                };
            }
            catch
            {
                return new UserGpuPreferenceSnapshot { State = UserGpuPreferenceState.Unavailable };
            }
        }

        public static bool TryEnableHighPerformance()
        {
            try
            {
                var snapshot = Read();
                // Read also returns Unavailable when it caught an exception, so a failing registry
                // stops the write.
                if (snapshot.State == UserGpuPreferenceState.Unavailable)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(snapshot.ExePath))
                {
                    return false;
                }

                using RegistryKey? key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath, writable: true);
                if (key is null)
                {
                    return false;
                }

                // CreateSubKey opens the key, creating it if missing, and this overwrites any
                // existing custom preference for the executable.
                key.SetValue(snapshot.ExePath, HighPerformanceValue, RegistryValueKind.String);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool TryRestoreDefault()
        {
            try
            {
                var snapshot = Read();
                if (snapshot.State == UserGpuPreferenceState.Unavailable)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(snapshot.ExePath))
                {
                    return false;
                }
                // With no value there is nothing to delete, so this counts as success and a second
                // restore also returns true.
                if (snapshot.State == UserGpuPreferenceState.Absent)
                {
                    return true;
                }

                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath, writable: true);
                if (key is null)
                {
                    return false;
                }

                // Passing false keeps a value that disappeared after Read from raising an error.
                key.DeleteValue(snapshot.ExePath, throwOnMissingValue: false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string? GetRunningExecutablePath()
        {
            var processPath = Environment.ProcessPath;
            if (!string.IsNullOrEmpty(processPath))
            {
                return processPath;
            }
            // Fallback when Environment.ProcessPath is null or empty; a null MainModule gives
            // null.
            return Process.GetCurrentProcess().MainModule?.FileName;
        }
    }
}
