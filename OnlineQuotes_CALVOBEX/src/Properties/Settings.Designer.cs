// The settings the web-service clients of this library read (their default addresses), in the form
// of the companion library's Settings.Designer.cs. The clients' own constructors and the forms then
// set Url; the environment variables CommitQuote_URL_CALVOBEX and CreditCard_URL override it.
namespace OnlineQuotes_CALVOBEX.Properties {
    
    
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
        public string OnlineQuotes_SOL_CustomerRetriever_CustomerRetriever {
            get {
                return ((string)(this["OnlineQuotes_SOL_CustomerRetriever_CustomerRetriever"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:2411/apps/secure/commitquotetest/commitquote.asmx")]
        public string OnlineQuotes_SOL_commitquote_CommitQuote {
            get {
                return ((string)(this["OnlineQuotes_SOL_commitquote_CommitQuote"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:2411/apps/secure/commitquotetest/creditcard.asmx")]
        public string OnlineQuotes_CALVOBEX_CreditCard_creditcard {
            get {
                return ((string)(this["OnlineQuotes_CALVOBEX_CreditCard_creditcard"]));
            }
        }
    }
}
