using System;

namespace FendeVio.Core.Infrastructure.Theming
{
    /// <summary>
    /// Reads the OS app-mode (light/dark) and notifies when it changes.
    /// </summary>
    public interface ISystemThemeProvider
    {
        /// <summary>True when the OS is currently in dark app-mode.</summary>
        bool IsSystemDark { get; }

        /// <summary>Raised when the OS app-mode changes. May be raised off the UI thread.</summary>
        event EventHandler SystemThemeChanged;
    }
}
