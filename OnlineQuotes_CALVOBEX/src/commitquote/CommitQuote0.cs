namespace OnlineQuotes_CALVOBEX.commitquote {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CommitQuoteSoap", Namespace="http://dravinor.com/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(object[]))]
    public abstract class CommitQuote0 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SetTakenByOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitQuoteCalculatePriceOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitQuoteCalculatePriceSuppressOperationCompleted;
        
        private System.Threading.SendOrPostCallback QuoteStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProcessCalvobexQuoteOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProcessQuoteOperationCompleted;
        
        private System.Threading.SendOrPostCallback ConvertQuoteToOrderOperationCompleted;
        
        private System.Threading.SendOrPostCallback getContactOperationCompleted;
        
        private System.Threading.SendOrPostCallback getDefaultShipInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback getShipInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback checkBankCardInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback checkShippingOperationCompleted;
        
        private System.Threading.SendOrPostCallback CancelQuoteOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/SetTakenBy", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract ApplicationID SetTakenBy(string CallingApp);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/QuoteStatus", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract Quote QuoteStatus(string QuoteNo, bool HeaderOnly);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/ProcessCalvobexQuote", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract Quote ProcessCalvobexQuote(Quote Quote, string ApplicationExe, int profileId);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/ProcessQuote", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract Quote ProcessQuote(Quote Quote, string ApplicationExe);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/ConvertQuoteToOrder", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract Order ConvertQuoteToOrder(string QuoteNo, string LoginName, string Name1, string ContactName, string EmailAddress, string Address1, string Address2, string City, string State, string Zip, string PONumber, string ShipCode, string ShipMsg, string AccType, string ApplicationExe, string ccNumber, string ccType, string ccCVV, string ccBillingZip, string ccExpDateMonth, string ccExpDateYear, string ccName, Quote Quote, bool bEN63);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/getContact", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract Contact getContact(string LoginName);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/getDefaultShipInfo", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract ShipInfo getDefaultShipInfo(string AccountNum);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/getShipInfo", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract ShipInfo getShipInfo(string AccountNum);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/checkBankCardInfo", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract string checkBankCardInfo(string CCType, string CCNumber, string CVV, string BillingZip, string NameOnCC, string ExpDateMonth, string ExpDateYear);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/checkShipping", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract string checkShipping(string strCity, string strState, string strZip, string accNumber);

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dravinor.com/CancelQuote", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract Quote CancelQuote(string QuoteNo, string LoginName, string ApplicationExe);
        
        public CommitQuote0() {
            this.Url = global::OnlineQuotes_CALVOBEX.Properties.Settings.Default.OnlineQuotes_SOL_commitquote_CommitQuote;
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
        
        public event SetTakenByCompletedEventHandler SetTakenByCompleted;

        public event CommitQuoteCalculatePriceCompletedEventHandler CommitQuoteCalculatePriceCompleted;
        
        public event CommitQuoteCalculatePriceSuppressCompletedEventHandler CommitQuoteCalculatePriceSuppressCompleted;
        
        public event QuoteStatusCompletedEventHandler QuoteStatusCompleted;
        
        public event ProcessCalvobexQuoteCompletedEventHandler ProcessCalvobexQuoteCompleted;
        
        public event ProcessQuoteCompletedEventHandler ProcessQuoteCompleted;
        
        public event ConvertQuoteToOrderCompletedEventHandler ConvertQuoteToOrderCompleted;
        
        public event getContactCompletedEventHandler getContactCompleted;
        
        public event getDefaultShipInfoCompletedEventHandler getDefaultShipInfoCompleted;
        
        public event getShipInfoCompletedEventHandler getShipInfoCompleted;
        
        public event checkBankCardInfoCompletedEventHandler checkBankCardInfoCompleted;
        
        public event checkShippingCompletedEventHandler checkShippingCompleted;
        
        public event CancelQuoteCompletedEventHandler CancelQuoteCompleted;

        public void SetTakenByAsync(string CallingApp) {
            this.SetTakenByAsync(CallingApp, null);
        }

        public void SetTakenByAsync(string CallingApp, object userState) {
            if ((this.SetTakenByOperationCompleted == null)) {
                this.SetTakenByOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetTakenByOperationCompleted);
            }
            this.InvokeAsync("SetTakenBy", new object[] {
                        CallingApp}, this.SetTakenByOperationCompleted, userState);
        }
        
        private void OnSetTakenByOperationCompleted(object arg) {
            if ((this.SetTakenByCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetTakenByCompleted(this, new SetTakenByCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public void CommitQuoteCalculatePriceAsync(string AuthCode, string XmlCustomProductBase, string accNumber) {
            this.CommitQuoteCalculatePriceAsync(AuthCode, XmlCustomProductBase, accNumber, null);
        }
        
        public void CommitQuoteCalculatePriceAsync(string AuthCode, string XmlCustomProductBase, string accNumber, object userState) {
            if ((this.CommitQuoteCalculatePriceOperationCompleted == null)) {
                this.CommitQuoteCalculatePriceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitQuoteCalculatePriceOperationCompleted);
            }
            this.InvokeAsync("CommitQuoteCalculatePrice", new object[] {
                        AuthCode,
                        XmlCustomProductBase,
                        accNumber}, this.CommitQuoteCalculatePriceOperationCompleted, userState);
        }
        
        private void OnCommitQuoteCalculatePriceOperationCompleted(object arg) {
            if ((this.CommitQuoteCalculatePriceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitQuoteCalculatePriceCompleted(this, new CommitQuoteCalculatePriceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public void CommitQuoteCalculatePriceSuppressAsync(string AuthCode, string XmlCustomProductBase, string accNumber, bool suppressErrorCode) {
            this.CommitQuoteCalculatePriceSuppressAsync(AuthCode, XmlCustomProductBase, accNumber, suppressErrorCode, null);
        }

        public void CommitQuoteCalculatePriceSuppressAsync(string AuthCode, string XmlCustomProductBase, string accNumber, bool suppressErrorCode, object userState) {
            if ((this.CommitQuoteCalculatePriceSuppressOperationCompleted == null)) {
                this.CommitQuoteCalculatePriceSuppressOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitQuoteCalculatePriceSuppressOperationCompleted);
            }
            this.InvokeAsync("CommitQuoteCalculatePriceSuppress", new object[] {
                        AuthCode,
                        XmlCustomProductBase,
                        accNumber,
                        suppressErrorCode}, this.CommitQuoteCalculatePriceSuppressOperationCompleted, userState);
        }

        private void OnCommitQuoteCalculatePriceSuppressOperationCompleted(object arg) {
            if ((this.CommitQuoteCalculatePriceSuppressCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitQuoteCalculatePriceSuppressCompleted(this, new CommitQuoteCalculatePriceSuppressCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public void QuoteStatusAsync(string QuoteNo, bool HeaderOnly) {
            this.QuoteStatusAsync(QuoteNo, HeaderOnly, null);
        }
        
        public void QuoteStatusAsync(string QuoteNo, bool HeaderOnly, object userState) {
            if ((this.QuoteStatusOperationCompleted == null)) {
                this.QuoteStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnQuoteStatusOperationCompleted);
            }
            this.InvokeAsync("QuoteStatus", new object[] {
                        QuoteNo,
                        HeaderOnly}, this.QuoteStatusOperationCompleted, userState);
        }
        
        private void OnQuoteStatusOperationCompleted(object arg) {
            if ((this.QuoteStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.QuoteStatusCompleted(this, new QuoteStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public void ProcessCalvobexQuoteAsync(Quote Quote, string ApplicationExe, int profileId) {
            this.ProcessCalvobexQuoteAsync(Quote, ApplicationExe, profileId, null);
        }

        public void ProcessCalvobexQuoteAsync(Quote Quote, string ApplicationExe, int profileId, object userState) {
            if ((this.ProcessCalvobexQuoteOperationCompleted == null)) {
                this.ProcessCalvobexQuoteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnProcessCalvobexQuoteOperationCompleted);
            }
            this.InvokeAsync("ProcessCalvobexQuote", new object[] {
                        Quote,
                        ApplicationExe,
                        profileId}, this.ProcessCalvobexQuoteOperationCompleted, userState);
        }
        
        private void OnProcessCalvobexQuoteOperationCompleted(object arg) {
            if ((this.ProcessCalvobexQuoteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ProcessCalvobexQuoteCompleted(this, new ProcessCalvobexQuoteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public void ProcessQuoteAsync(Quote Quote, string ApplicationExe) {
            this.ProcessQuoteAsync(Quote, ApplicationExe, null);
        }
        
        public void ProcessQuoteAsync(Quote Quote, string ApplicationExe, object userState) {
            if ((this.ProcessQuoteOperationCompleted == null)) {
                this.ProcessQuoteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnProcessQuoteOperationCompleted);
            }
            this.InvokeAsync("ProcessQuote", new object[] {
                        Quote,
                        ApplicationExe}, this.ProcessQuoteOperationCompleted, userState);
        }
        
        private void OnProcessQuoteOperationCompleted(object arg) {
            if ((this.ProcessQuoteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ProcessQuoteCompleted(this, new ProcessQuoteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public void ConvertQuoteToOrderAsync(string QuoteNo, string LoginName, string Name1, string ContactName, string EmailAddress, string Address1, string Address2, string City, string State, string Zip, string PONumber, string ShipCode, string ShipMsg, string AccType, string ApplicationExe, string ccNumber, string ccType, string ccCVV, string ccBillingZip, string ccExpDateMonth, string ccExpDateYear, string ccName, Quote Quote, bool bEN63) {
            this.ConvertQuoteToOrderAsync(QuoteNo, LoginName, Name1, ContactName, EmailAddress, Address1, Address2, City, State, Zip, PONumber, ShipCode, ShipMsg, AccType, ApplicationExe, ccNumber, ccType, ccCVV, ccBillingZip, ccExpDateMonth, ccExpDateYear, ccName, Quote, bEN63, null);
        }
        
        public void ConvertQuoteToOrderAsync(string QuoteNo, string LoginName, string Name1, string ContactName, string EmailAddress, string Address1, string Address2, string City, string State, string Zip, string PONumber, string ShipCode, string ShipMsg, string AccType, string ApplicationExe, string ccNumber, string ccType, string ccCVV, string ccBillingZip, string ccExpDateMonth, string ccExpDateYear, string ccName, Quote Quote, bool bEN63, object userState) {
            if ((this.ConvertQuoteToOrderOperationCompleted == null)) {
                this.ConvertQuoteToOrderOperationCompleted = new System.Threading.SendOrPostCallback(this.OnConvertQuoteToOrderOperationCompleted);
            }
            this.InvokeAsync("ConvertQuoteToOrder", new object[] {
                        QuoteNo,
                        LoginName,
                        Name1,
                        ContactName,
                        EmailAddress,
                        Address1,
                        Address2,
                        City,
                        State,
                        Zip,
                        PONumber,
                        ShipCode,
                        ShipMsg,
                        AccType,
                        ApplicationExe,
                        ccNumber,
                        ccType,
                        ccCVV,
                        ccBillingZip,
                        ccExpDateMonth,
                        ccExpDateYear,
                        ccName,
                        Quote,
                        bEN63}, this.ConvertQuoteToOrderOperationCompleted, userState);
        }
        
        private void OnConvertQuoteToOrderOperationCompleted(object arg) {
            if ((this.ConvertQuoteToOrderCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ConvertQuoteToOrderCompleted(this, new ConvertQuoteToOrderCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public void getContactAsync(string LoginName) {
            this.getContactAsync(LoginName, null);
        }

        public void getContactAsync(string LoginName, object userState) {
            if ((this.getContactOperationCompleted == null)) {
                this.getContactOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContactOperationCompleted);
            }
            this.InvokeAsync("getContact", new object[] {
                        LoginName}, this.getContactOperationCompleted, userState);
        }
        
        private void OngetContactOperationCompleted(object arg) {
            if ((this.getContactCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getContactCompleted(this, new getContactCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public void getDefaultShipInfoAsync(string AccountNum) {
            this.getDefaultShipInfoAsync(AccountNum, null);
        }
        
        public void getDefaultShipInfoAsync(string AccountNum, object userState) {
            if ((this.getDefaultShipInfoOperationCompleted == null)) {
                this.getDefaultShipInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetDefaultShipInfoOperationCompleted);
            }
            this.InvokeAsync("getDefaultShipInfo", new object[] {
                        AccountNum}, this.getDefaultShipInfoOperationCompleted, userState);
        }
        
        private void OngetDefaultShipInfoOperationCompleted(object arg) {
            if ((this.getDefaultShipInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getDefaultShipInfoCompleted(this, new getDefaultShipInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public void getShipInfoAsync(string AccountNum) {
            this.getShipInfoAsync(AccountNum, null);
        }

        public void getShipInfoAsync(string AccountNum, object userState) {
            if ((this.getShipInfoOperationCompleted == null)) {
                this.getShipInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetShipInfoOperationCompleted);
            }
            this.InvokeAsync("getShipInfo", new object[] {
                        AccountNum}, this.getShipInfoOperationCompleted, userState);
        }
        
        private void OngetShipInfoOperationCompleted(object arg) {
            if ((this.getShipInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getShipInfoCompleted(this, new getShipInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public void checkBankCardInfoAsync(string CCType, string CCNumber, string CVV, string BillingZip, string NameOnCC, string ExpDateMonth, string ExpDateYear) {
            this.checkBankCardInfoAsync(CCType, CCNumber, CVV, BillingZip, NameOnCC, ExpDateMonth, ExpDateYear, null);
        }
        
        public void checkBankCardInfoAsync(string CCType, string CCNumber, string CVV, string BillingZip, string NameOnCC, string ExpDateMonth, string ExpDateYear, object userState) {
            if ((this.checkBankCardInfoOperationCompleted == null)) {
                this.checkBankCardInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OncheckBankCardInfoOperationCompleted);
            }
            this.InvokeAsync("checkBankCardInfo", new object[] {
                        CCType,
                        CCNumber,
                        CVV,
                        BillingZip,
                        NameOnCC,
                        ExpDateMonth,
                        ExpDateYear}, this.checkBankCardInfoOperationCompleted, userState);
        }
        
        private void OncheckBankCardInfoOperationCompleted(object arg) {
            if ((this.checkBankCardInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.checkBankCardInfoCompleted(this, new checkBankCardInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public void checkShippingAsync(string strCity, string strState, string strZip, string accNumber) {
            this.checkShippingAsync(strCity, strState, strZip, accNumber, null);
        }
        
        public void checkShippingAsync(string strCity, string strState, string strZip, string accNumber, object userState) {
            if ((this.checkShippingOperationCompleted == null)) {
                this.checkShippingOperationCompleted = new System.Threading.SendOrPostCallback(this.OncheckShippingOperationCompleted);
            }
            this.InvokeAsync("checkShipping", new object[] {
                        strCity,
                        strState,
                        strZip,
                        accNumber}, this.checkShippingOperationCompleted, userState);
        }
        
        private void OncheckShippingOperationCompleted(object arg) {
            if ((this.checkShippingCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.checkShippingCompleted(this, new checkShippingCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public void CancelQuoteAsync(string QuoteNo, string LoginName, string ApplicationExe) {
            this.CancelQuoteAsync(QuoteNo, LoginName, ApplicationExe, null);
        }

        public void CancelQuoteAsync(string QuoteNo, string LoginName, string ApplicationExe, object userState) {
            if ((this.CancelQuoteOperationCompleted == null)) {
                this.CancelQuoteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCancelQuoteOperationCompleted);
            }
            this.InvokeAsync("CancelQuote", new object[] {
                        QuoteNo,
                        LoginName,
                        ApplicationExe}, this.CancelQuoteOperationCompleted, userState);
        }

        private void OnCancelQuoteOperationCompleted(object arg) {
            if ((this.CancelQuoteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CancelQuoteCompleted(this, new CancelQuoteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
}
