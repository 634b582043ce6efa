namespace FendeVio.Core.Infrastructure.Theming
{
    /// <summary>The concrete theme currently applied (the resolved result of <see cref="ThemeMode"/>).</summary>
    public enum EffectiveTheme
    {
        /// <summary>
        /// Only two values exist; ThemeMode.System always resolves to one of them.
        /// </summary>
        Light,
        Dark,
    }
}
