namespace OnlineQuotesObjectsLibrary_CALVOBEX.CustomerRetriever {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CustomerRetrieverSoap", Namespace="http://dravinor.com/")]
    public partial class CustomerRetriever : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback LookupCustomerOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public CustomerRetriever() {
            this.Url = global::OnlineQuotesObjectsLibrary_CALVOBEX.Properties.Settings.Default.OnlineQuotesObjectsLibrary_SOL_CustomerRetriever_CustomerRetriever;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event LookupCustomerCompletedEventHandler LookupCustomerCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/LookupCustomer", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CommitQuoteCustomer LookupCustomer(string AuthCode, string Lookup) {
            object[] results = this.Invoke("LookupCustomer", new object[] {
                        AuthCode,
                        Lookup});
            return ((OnlineQuotesObjectsLibrary_CALVOBEX.CustomerRetriever.CommitQuoteCustomer)(results[0]));
        }
        
        /// <remarks/>
        public void LookupCustomerAsync(string AuthCode, string Lookup) {
            this.LookupCustomerAsync(AuthCode, Lookup, null);
        }
        
        /// <remarks/>
        public void LookupCustomerAsync(string AuthCode, string Lookup, object userState) {
            if ((this.LookupCustomerOperationCompleted == null)) {
                this.LookupCustomerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLookupCustomerOperationCompleted);
            }
            this.InvokeAsync("LookupCustomer", new object[] {
                        AuthCode,
                        Lookup}, this.LookupCustomerOperationCompleted, userState);
        }
        
        private void OnLookupCustomerOperationCompleted(object arg) {
            if ((this.LookupCustomerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LookupCustomerCompleted(this, new LookupCustomerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dravinor.com/")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CommitQuoteCustomer {
        
        private string addr1Field;
        
        private string addr2Field;
        
        private string cityField;
        
        private string contactField;
        
        private string countryField;
        
        private string custField;
        
        private string name1Field;
        
        private string name2Field;
        
        private string phoneField;
        
        private string stateField;
        
        private string zipField;
        
        private string zip4Field;
        
        private string shipCodeField;
        
        private string accTypeField;
        
        private ReturnCode lastErrorField;
        
        /// <remarks/>
        public string Addr1 {
            get {
                return this.addr1Field;
            }
            set {
                this.addr1Field = value;
            }
        }
        
        /// <remarks/>
        public string Addr2 {
            get {
                return this.addr2Field;
            }
            set {
                this.addr2Field = value;
            }
        }
        
        /// <remarks/>
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        /// <remarks/>
        public string Contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
            }
        }
        
        /// <remarks/>
        public string Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }
        
        /// <remarks/>
        public string Cust {
            get {
                return this.custField;
            }
            set {
                this.custField = value;
            }
        }
        
        /// <remarks/>
        public string Name1 {
            get {
                return this.name1Field;
            }
            set {
                this.name1Field = value;
            }
        }
        
        /// <remarks/>
        public string Name2 {
            get {
                return this.name2Field;
            }
            set {
                this.name2Field = value;
            }
        }
        
        /// <remarks/>
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        /// <remarks/>
        public string State {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
        
        /// <remarks/>
        public string Zip {
            get {
                return this.zipField;
            }
            set {
                this.zipField = value;
            }
        }
        
        /// <remarks/>
        public string Zip4 {
            get {
                return this.zip4Field;
            }
            set {
                this.zip4Field = value;
            }
        }
        
        /// <remarks/>
        public string ShipCode {
            get {
                return this.shipCodeField;
            }
            set {
                this.shipCodeField = value;
            }
        }
        
        /// <remarks/>
        public string AccType {
            get {
                return this.accTypeField;
            }
            set {
                this.accTypeField = value;
            }
        }
        
        /// <remarks/>
        public ReturnCode LastError {
            get {
                return this.lastErrorField;
            }
            set {
                this.lastErrorField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dravinor.com/")]
    public enum ReturnCode {
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        MalformedRequest,
        
        /// <remarks/>
        NotFound,
        
        /// <remarks/>
        RetrievalError,
        
        /// <remarks/>
        UnauthorizedRequest,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    public delegate void LookupCustomerCompletedEventHandler(object sender, LookupCustomerCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class LookupCustomerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal LookupCustomerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OnlineQuotesObjectsLibrary_CALVOBEX.CustomerRetriever.CommitQuoteCustomer Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OnlineQuotesObjectsLibrary_CALVOBEX.CustomerRetriever.CommitQuoteCustomer)(this.results[0]));
            }
        }
    }
}
