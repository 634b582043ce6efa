using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace OnlineQuotes_CALVOBEX.CustomerRetriever {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CustomerRetrieverSoap", Namespace="http://dravinor.com/")]
    public abstract class CustomerRetriever0 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback LookupCustomerOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/LookupCustomer", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract CommitQuoteCustomer LookupCustomer(string AuthCode, string Lookup);
        
        public CustomerRetriever0() {

            this.Url = global::OnlineQuotes_CALVOBEX.Properties.Settings.Default.OnlineQuotes_SOL_CustomerRetriever_CustomerRetriever;

            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            } else {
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
        
        public event LookupCustomerCompletedEventHandler LookupCustomerCompleted;
        
        public void LookupCustomerAsync(string AuthCode, string Lookup) {

            this.LookupCustomerAsync(AuthCode, Lookup, null);
        }
        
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
    public class CustomerRetriever : CustomerRetriever0 {
        public CustomerRetriever() {
            if (string.IsNullOrEmpty(Url)) {
                Url = "https://www.raltenor.com/SoapServer.pway";
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/LookupCustomer", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public override CommitQuoteCustomer LookupCustomer(string AuthCode, string Lookup) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            object[] results = this.Invoke("LookupCustomer", new object[] {
                        AuthCode,
                        Lookup});
            return ((CommitQuoteCustomer)(results[0]));
        }
    }
}
