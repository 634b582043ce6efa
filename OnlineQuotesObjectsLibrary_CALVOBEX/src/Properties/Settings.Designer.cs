namespace OnlineQuotesObjectsLibrary_CALVOBEX.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:2411/apps/secure/commitquotetest/CustomerRetriever.asmx")]
        public string OnlineQuotesObjectsLibrary_CALVOBEX_CustomerRetriever_CustomerRetriever {
            get {
                return ((string)(this["OnlineQuotesObjectsLibrary_CALVOBEX_CustomerRetriever_CustomerRetriever"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:2411/apps/secure/commitquotetest/CustomerRetriever.asmx")]
        public string OnlineQuotesObjectsLibrary_SOL_CustomerRetriever_CustomerRetriever {
            get {
                return ((string)(this["OnlineQuotesObjectsLibrary_SOL_CustomerRetriever_CustomerRetriever"]));
            }
        }
    }
}
