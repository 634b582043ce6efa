/*
 * Keeps the user's chosen theme mode and the Light or Dark theme it resolves to. Initialize must
 * run once before use: it loads the saved mode, resolves it without raising ThemeChanged, and
 * subscribes to the OS provider, so a system change re-applies the current mode on the UI thread.
 * SetMode saves and then applies the new mode. Apply always raises ThemeChanged with the old and
 * new effective themes, even when they are equal, so listeners compare them if that matters.
 * Before Initialize, Mode is System and the effective theme is Light whatever the OS says.
 */
using System.Windows;
using FendeVio.Core.Infrastructure.Theming;
using ThemeMode = FendeVio.Core.Infrastructure.Theming.ThemeMode;
using Newtonsoft.Json;

namespace FendeVio.UI.Theming
{
    /// <summary>
    /// Owns the user's theme mode (kept in Theme.json in the application-data folder), resolves it to
    /// Light or Dark (System follows the OS app-mode) and raises <see cref="ThemeChanged"/> on the UI thread.
    /// </summary>
    public class ThemeManager : IThemeManager
    {
        private const string SettingsFileName = "Theme.json";

        private readonly ISystemThemeProvider _systemTheme;
        private readonly string _settingsPath;
        private bool _initialized;

        /// <summary>
        /// Only the path is fixed here; the folder need not exist yet, because Save creates it.
        /// </summary>
        public ThemeManager(ISystemThemeProvider systemTheme, string applicationDataFolder)
        {
            _systemTheme = systemTheme;
            _settingsPath = Path.Combine(applicationDataFolder, SettingsFileName);
        }

        public ThemeMode Mode { get; private set; } = ThemeMode.System;

        public EffectiveTheme EffectiveTheme { get; private set; } = EffectiveTheme.Light;

        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            // Set first, so a second call neither reloads nor adds a second OS subscription that
            // would apply every change twice.
            _initialized = true;
            Mode = Load();
            EffectiveTheme = Resolve(Mode);
            // The lambda reads Mode when it runs rather than when it is subscribed, so a later
            // SetMode is honoured. The OS event may arrive off the UI thread, hence the dispatch.
            _systemTheme.SystemThemeChanged += (_, _) => RunOnUiThread(() => Apply(Mode));
        }

        /// <summary>
        /// The file is written before the change is applied, and a failed write is swallowed, so
        /// the mode takes effect even when it cannot be kept. SetMode does not dispatch, so
        /// ThemeChanged fires on the caller's thread.
        /// </summary>
        public void SetMode(ThemeMode mode)
        {
            Save(mode);
            Apply(mode);
        }

        private void Apply(ThemeMode mode)
        {
            var old = EffectiveTheme;
            Mode = mode;
            EffectiveTheme = Resolve(mode);
            ThemeChanged?.Invoke(this, new ThemeChangedEventArgs(Mode, EffectiveTheme, old));
        }

        /// <summary>
        /// Only System consults the OS. For example, System with the OS dark gives Dark, while
        /// Light stays Light whatever the OS reports.
        /// </summary>
        private EffectiveTheme Resolve(ThemeMode mode) => mode switch
        {
            ThemeMode.Dark => EffectiveTheme.Dark,
            ThemeMode.Light => EffectiveTheme.Light,
            _ => _systemTheme.IsSystemDark ? EffectiveTheme.Dark : EffectiveTheme.Light,
        };

        private ThemeMode Load()
        {
            try
            {
                if (File.Exists(_settingsPath))
                {
                    var saved = JsonConvert.DeserializeObject<ThemeSettings>(File.ReadAllText(_settingsPath));
                    // Enum.IsDefined rejects a number outside the enum that the JSON may carry,
                    // for example a Mode of 7. That falls back to System, like a missing or
                    // unreadable file.
                    if (saved != null && Enum.IsDefined(saved.Mode))
                    {
                        return saved.Mode;
                    }
                }
            }
            catch (Exception)
            {
                // An unreadable file falls back to following the system.
            }

            return ThemeMode.System;
        }

        private void Save(ThemeMode mode)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_settingsPath)!);
                File.WriteAllText(_settingsPath, JsonConvert.SerializeObject(new ThemeSettings { Mode = mode }));
            }
            catch (Exception)
            {
                // The mode still applies for this session.
            }
        }

        private static void RunOnUiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // With no Application, or when already on the UI thread, the action runs
            // synchronously; otherwise BeginInvoke queues it without waiting.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// The file holds this single Mode property; Newtonsoft writes the enum as its number by
        /// default.
        /// </summary>
        private sealed class ThemeSettings
        {
            public ThemeMode Mode { get; set; }
        }
    }
}
