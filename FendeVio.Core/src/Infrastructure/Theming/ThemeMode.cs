namespace FendeVio.Core.Infrastructure.Theming
{
    /// <summary>The user's chosen theme mode; <see cref="System"/> follows the OS app-mode.</summary>
    public enum ThemeMode
    {
        Light,
        Dark,
        /// <summary>
        /// This is a mode, not an applied theme; it still resolves to Light or Dark as an
        /// EffectiveTheme.
        /// </summary>
        System,
    }
}
