using System;

namespace FendeVio.Core.Infrastructure.Theming
{
    /// <summary>Event args carrying the new mode and both the old and new effective theme.</summary>
    public sealed class ThemeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both effective themes are carried so handlers can tell whether the applied look actually
        /// changed. For example, switching Mode from Dark to System while the OS is dark leaves it
        /// unchanged.
        /// </summary>
        public ThemeChangedEventArgs(ThemeMode mode, EffectiveTheme effectiveTheme, EffectiveTheme oldEffectiveTheme)
        {
            Mode = mode;
            EffectiveTheme = effectiveTheme;
            OldEffectiveTheme = oldEffectiveTheme;
        }

        public ThemeMode Mode { get; }
        public EffectiveTheme EffectiveTheme { get; }
        public EffectiveTheme OldEffectiveTheme { get; }
    }
}
