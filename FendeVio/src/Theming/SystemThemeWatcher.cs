/*
 * Tracks whether Windows is set to dark app mode. The constructor reads the current value from the
 * user's registry and subscribes to system preference changes. Each General change rereads the
 * value and raises SystemThemeChanged only when it differs from the cached one. On other operating
 * systems the watcher never subscribes and always reports light. SystemEvents is static and holds
 * the handler, so the watcher stays reachable and keeps reacting until Dispose unsubscribes it.
 */
using FendeVio.Core.Infrastructure.Theming;
using Microsoft.Win32;

namespace FendeVio.UI.Theming
{
    /// <summary>
    /// Reads the Windows app-mode (HKCU Personalize AppsUseLightTheme) and raises
    /// <see cref="SystemThemeChanged"/> when it changes. Created with App, disposed at exit.
    /// </summary>
    public sealed class SystemThemeWatcher : ISystemThemeProvider, IDisposable
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private bool _isSystemDark;
        private bool _disposed;

        public SystemThemeWatcher()
        {
            // Read before subscribing, so IsSystemDark is valid at once and the first change
            // compares against a real value.
            _isSystemDark = ReadIsSystemDark();
            if (OperatingSystem.IsWindows())
            {
                SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
            }
        }

        public bool IsSystemDark => _isSystemDark;

        public event EventHandler SystemThemeChanged;

        private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // The app-mode switch arrives as a General preference change.
            if (e.Category != UserPreferenceCategory.General)
            {
                return;
            }

            bool dark = ReadIsSystemDark();
            // Unrelated General changes also arrive here; comparing with the cached value keeps
            // them silent. For example, a change with the value still 0 reads dark, equal to the
            // cached true, and returns.
            if (dark == _isSystemDark)
            {
                return;
            }

            _isSystemDark = dark;
            SystemThemeChanged?.Invoke(this, EventArgs.Empty);
        }

        private static bool ReadIsSystemDark()
        {
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }

            try
            {
                // A missing key gives null, and a value that is not an int fails the pattern, so
                // both read as light. Only an int 0 reads as dark; 1 reads as light.
                using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
                // 0 means dark; a missing value means the light default.
                return key?.GetValue("AppsUseLightTheme") is int light && light == 0;
            }
            catch
            {
                // Any registry failure counts as light instead of escaping the constructor or the
                // event handler.
                return false;
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Set before unsubscribing, so a second Dispose returns at once.
            _disposed = true;
            if (OperatingSystem.IsWindows())
            {
                SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
            }
        }
    }
}
