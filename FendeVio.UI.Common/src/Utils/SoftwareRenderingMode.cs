using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Newtonsoft.Json;

namespace FendeVio.UI.Common.Utils
{
    /// <summary>
    /// The "disable hardware acceleration" diagnostic: when the local setting
    /// "disableHardwareAcceleration" is true in UserSettings.json, the process renders in software.
    /// Apply runs once at start-up, before WPF draws anything; a change takes effect on restart.
    /// </summary>
    public static class SoftwareRenderingMode
    {
        /// <summary>The local setting key (LocalSettingConstants.DisableHardwareAcceleration).</summary>
        private const string DisableHardwareAccelerationSetting = "disableHardwareAcceleration";

        /// <summary>True when Apply switched this process to software rendering.</summary>
        public static bool IsSoftwareOnly { get; private set; }

        /// <summary>
        /// Reads the local setting and, when it is on, makes WPF render in software. A missing or
        /// unreadable settings file leaves hardware rendering on.
        /// </summary>
        public static void Apply()
        {
            IsSoftwareOnly = ReadDisableHardwareAccelerationSetting();
            if (IsSoftwareOnly)
            {
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
        }

        /// <summary>
        /// Starts a new instance of the program and shuts this one down without the close prompts.
        /// </summary>
        public static void RestartApp()
        {
            var exePath = Environment.ProcessPath;
            if (!string.IsNullOrEmpty(exePath))
            {
                Process.Start(new ProcessStartInfo(exePath) { UseShellExecute = true });
            }

            ForcedShutdown.Begin();
            Application.Current?.Shutdown();
        }

        private static bool ReadDisableHardwareAccelerationSetting()
        {
            try
            {
                var path = Environment.ExpandEnvironmentVariables(SystemUtilities.GetApplicationDataFolder() + @"\UserSettings.json");
                if (!File.Exists(path))
                {
                    return false;
                }

                var settings = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path));
                return settings != null
                       && settings.TryGetValue(DisableHardwareAccelerationSetting, out var value)
                       && value is bool disabled
                       && disabled;
            }
            catch
            {
                return false;
            }
        }
    }
}
