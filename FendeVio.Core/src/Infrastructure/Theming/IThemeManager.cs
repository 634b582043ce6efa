using System;

namespace FendeVio.Core.Infrastructure.Theming
{
    /// <summary>
    /// Owns the current theme mode, resolves it to a concrete <see cref="EffectiveTheme"/>,
    /// and broadcasts changes (WinForms shell and all pane ViewModels via the EventBus).
    /// </summary>
    public interface IThemeManager
    {
        /// <summary>Applies the persisted theme and subscribes to OS changes. Call once, at startup.</summary>
        void Initialize();

        /// <summary>Sets and persists the mode, then applies and broadcasts.</summary>
        void SetMode(ThemeMode mode);

        /// <summary>
        /// Mode may be System, while EffectiveTheme is always the resolved Light or Dark.
        /// </summary>
        ThemeMode Mode { get; }
        EffectiveTheme EffectiveTheme { get; }
        /// <summary>
        /// Handlers receive both the old and new effective theme, so they can skip work when only
        /// Mode changed.
        /// </summary>
        event EventHandler<ThemeChangedEventArgs> ThemeChanged;
    }
}
