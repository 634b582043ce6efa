using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using OnlineQuotes_CALVOBEX;

namespace OnlineQuotes_CALVOBEX.CreditCard {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="creditcardSoap", Namespace="http://tempuri.org/")]
    public abstract class creditcard0 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private System.Threading.SendOrPostCallback CreateProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback AuthorizeOperationCompleted;
        
        private System.Threading.SendOrPostCallback RevAuthorizeOperationCompleted;
        
        private System.Threading.SendOrPostCallback RG69QOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadPrevCCOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateProfile", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract CCRequestInfo CreateProfile(CCObj cc);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Authorize", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract CCRequestInfo Authorize(CCObj cc);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RevAuthorize", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract CCRequestInfo RevAuthorize(CCObj cc);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RG69Q", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract bool RG69Q(CardInfo cc);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/LoadPrevCC", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract CCProfile LoadPrevCC(string cust);
        
        public creditcard0() {

            this.Url = global::OnlineQuotes_CALVOBEX.Properties.Settings.Default.OnlineQuotes_CALVOBEX_CreditCard_creditcard;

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
        
        public event CreateProfileCompletedEventHandler CreateProfileCompleted;
        
        public event AuthorizeCompletedEventHandler AuthorizeCompleted;

        public event RevAuthorizeCompletedEventHandler RevAuthorizeCompleted;

        public event RG69QCompletedEventHandler RG69QCompleted;

        public event LoadPrevCCCompletedEventHandler LoadPrevCCCompleted;

        public void CreateProfileAsync(CCObj cc) {
            this.CreateProfileAsync(cc, null);
        }

        public void CreateProfileAsync(CCObj cc, object userState) {

            if ((this.CreateProfileOperationCompleted == null)) {

                this.CreateProfileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateProfileOperationCompleted);

            }
            this.InvokeAsync("CreateProfile", new object[] {
                        cc}, this.CreateProfileOperationCompleted, userState);
        }
        
        private void OnCreateProfileOperationCompleted(object arg) {

            if ((this.CreateProfileCompleted != null)) {

                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));

                this.CreateProfileCompleted(this, new CreateProfileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public void AuthorizeAsync(CCObj cc) {
            this.AuthorizeAsync(cc, null);
        }
        
        public void AuthorizeAsync(CCObj cc, object userState) {

            if ((this.AuthorizeOperationCompleted == null)) {

                this.AuthorizeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAuthorizeOperationCompleted);

            }
            this.InvokeAsync("Authorize", new object[] {
                        cc}, this.AuthorizeOperationCompleted, userState);
        }
        
        private void OnAuthorizeOperationCompleted(object arg) {

            if ((this.AuthorizeCompleted != null)) {

                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));

                this.AuthorizeCompleted(this, new AuthorizeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public void RevAuthorizeAsync(CCObj cc) {
            this.RevAuthorizeAsync(cc, null);
        }
        
        public void RevAuthorizeAsync(CCObj cc, object userState) {

            if ((this.RevAuthorizeOperationCompleted == null)) {

                this.RevAuthorizeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRevAuthorizeOperationCompleted);

            }
            this.InvokeAsync("RevAuthorize", new object[] {
                        cc}, this.RevAuthorizeOperationCompleted, userState);
        }
        
        private void OnRevAuthorizeOperationCompleted(object arg) {

            if ((this.RevAuthorizeCompleted != null)) {

                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));

                this.RevAuthorizeCompleted(this, new RevAuthorizeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public void RG69QAsync(CardInfo cc) {
            this.RG69QAsync(cc, null);
        }
        
        public void RG69QAsync(CardInfo cc, object userState) {

            if ((this.RG69QOperationCompleted == null)) {

                this.RG69QOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRG69QOperationCompleted);

            }
            this.InvokeAsync("RG69Q", new object[] {
                        cc}, this.RG69QOperationCompleted, userState);
        }
        
        private void OnRG69QOperationCompleted(object arg) {

            if ((this.RG69QCompleted != null)) {

                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));

                this.RG69QCompleted(this, new RG69QCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public void LoadPrevCCAsync(string cust) {
            this.LoadPrevCCAsync(cust, null);
        }
        
        public void LoadPrevCCAsync(string cust, object userState) {

            if ((this.LoadPrevCCOperationCompleted == null)) {

                this.LoadPrevCCOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoadPrevCCOperationCompleted);

            }
            this.InvokeAsync("LoadPrevCC", new object[] {
                        cust}, this.LoadPrevCCOperationCompleted, userState);
        }
        
        private void OnLoadPrevCCOperationCompleted(object arg) {

            if ((this.LoadPrevCCCompleted != null)) {

                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));

                this.LoadPrevCCCompleted(this, new LoadPrevCCCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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

    public class creditcard : creditcard0 {
        public creditcard() {
            Url = "https://www.raltenor.com/SoapServer.pway";
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateProfile", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public override CCRequestInfo CreateProfile(CCObj cc) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            object[] results = this.Invoke("CreateProfile", new object[] {
                        cc});
            return ((CCRequestInfo)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Authorize", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public override CCRequestInfo Authorize(CCObj cc) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            object[] results = this.Invoke("Authorize", new object[] {
                        cc});
            return ((CCRequestInfo)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RevAuthorize", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public override CCRequestInfo RevAuthorize(CCObj cc) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            object[] results = this.Invoke("RevAuthorize", new object[] {
                        cc});
            return ((CCRequestInfo)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RG69Q", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public override bool RG69Q(CardInfo cc) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            object[] results = this.Invoke("RG69Q", new object[] {
                        cc});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/LoadPrevCC", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public override CCProfile LoadPrevCC(string cust) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            object[] results = this.Invoke("LoadPrevCC", new object[] {
                        cust});
            return ((CCProfile)(results[0]));
        }
    }
}
