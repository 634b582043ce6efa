using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Configuration;

namespace FendeVio.Modules.Main.Properties {
    /// <summary>
    /// Settings class.
    /// </summary>
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed partial class Settings : ApplicationSettingsBase {

        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
