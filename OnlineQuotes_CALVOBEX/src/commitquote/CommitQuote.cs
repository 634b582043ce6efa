/*
 * Wraps the remote quote and order service in a client whose address is fixed when the client is
 * built. Each override follows the same path: it looks up the shared connection settings for the
 * current Url, makes connections close after one request and not sit idle, then sends a blocking
 * SOAP call. It returns the first result cast to the declared type. The calls share no state
 * beyond Url and the per-host connection settings, so they can be made in any order, but each one
 * waits for the server's reply.
 */
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using OnlineQuotes_CALVOBEX;

namespace OnlineQuotes_CALVOBEX.commitquote {
    /// <summary>
    /// Supplies the synchronous bodies for the operations declared by CommitQuote0; the SOAP
    /// attributes are repeated on each override so every call keeps its action name and wrapped
    /// literal message layout.
    /// </summary>
    public class CommitQuote : CommitQuote0 {
        public CommitQuote() {
            // The base constructor has already run, so this assignment replaces any address it
            // set; every call later reads this.Url, so a caller that changes Url after
            // construction redirects all later requests.
            Url = "https://www.raltenor.com/SoapServer.pway";
        }

        [SoapDocumentMethodAttribute("http://dravinor.com/SetTakenBy", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override ApplicationID SetTakenBy(string CallingApp) {
            // Uri construction throws if Url is null or not an absolute address, so a bad Url
            // fails here, before any request is sent.
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            // A lease timeout of zero makes each connection close after it serves one request, so
            // every call opens a fresh connection rather than reusing one.
            srvPoint.ConnectionLeaseTimeout = 0;
            // A zero idle time closes unused connections at once; because the ServicePoint is
            // shared for the whole host, this also applies to the other clients in this document
            // that use the same address.
            srvPoint.MaxIdleTime = 0;

            // Invoke blocks until the reply arrives and raises a SoapException when the server
            // returns a fault, so none of these methods returns a partial result.
            object[] results = this.Invoke("SetTakenBy", new object[] {
                        CallingApp});
            // results[0] holds the decoded return value; a null reply passes through as null, and
            // a reply of a different type throws InvalidCastException.
            return ((ApplicationID)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("http://dravinor.com/QuoteStatus", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override Quote QuoteStatus(string QuoteNo, bool HeaderOnly)
        {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            // The array is matched to the method's parameters by position, so QuoteNo must come
            // before HeaderOnly here and in the signature.
            object[] results = this.Invoke("QuoteStatus", new object[] {
                        QuoteNo,
                        HeaderOnly});
            return ((Quote)(results[0]));
        }

        /// <summary>
        /// Same as ProcessQuote but also sends profileId, an int, so a missing value is sent as 0
        /// rather than omitted.
        /// </summary>
        [SoapDocumentMethodAttribute("http://dravinor.com/ProcessCalvobexQuote", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override Quote ProcessCalvobexQuote(Quote Quote, string ApplicationExe, int profileId) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;
            
            // The order of Quote, ApplicationExe and profileId must match the parameter order, or
            // the server reads the values in the wrong fields.
            object[] results = this.Invoke("ProcessCalvobexQuote", new object[] {
                        Quote,
                        ApplicationExe,
                        profileId});
            return ((Quote)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://dravinor.com/ProcessQuote", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override Quote ProcessQuote(Quote Quote, string ApplicationExe) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            // Sends the whole Quote object and gets back a Quote built by the server; the argument
            // is not changed in place, so callers must use the returned value.
            object[] results = this.Invoke("ProcessQuote", new object[] {
                        Quote,
                        ApplicationExe});
            return ((Quote)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("http://dravinor.com/ConvertQuoteToOrder", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override Order ConvertQuoteToOrder(string QuoteNo, string LoginName, string Name1, string ContactName, string EmailAddress, string Address1, string Address2, string City, string State, string Zip, string PONumber, string ShipCode, string ShipMsg, string AccType, string ApplicationExe, string ccNumber, string ccType, string ccCVV, string ccBillingZip, string ccExpDateMonth, string ccExpDateYear, string ccName, Quote Quote, bool bEN63) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;
            
            // All 24 values are passed by position; adding, removing or reordering a parameter in
            // the signature without the same change here shifts every later field, for example
            // moving ccCVV ahead of ccType would send the security code as the card type.
            object[] results = this.Invoke("ConvertQuoteToOrder", new object[] {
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
                        bEN63});
            // Returns the Order the server builds from the quote and the values above.
            return ((Order)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://dravinor.com/getContact", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override Contact getContact(string LoginName) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            // Looks up one contact by LoginName; no local check is made for null or empty names,
            // so such input reaches the server as it is.
            object[] results = this.Invoke("getContact", new object[] {
                        LoginName});
            return ((Contact)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("http://dravinor.com/getDefaultShipInfo", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override ShipInfo getDefaultShipInfo(string AccountNum) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            // Sends the account number as given and returns the server's default shipping record
            // for it.
            object[] results = this.Invoke("getDefaultShipInfo", new object[] {
                        AccountNum});
            return ((ShipInfo)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://dravinor.com/getShipInfo", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override ShipInfo getShipInfo(string AccountNum) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            // Uses the same account argument as getDefaultShipInfo but a different SOAP action, so
            // the two calls can return different ShipInfo values for one account.
            object[] results = this.Invoke("getShipInfo", new object[] {
                        AccountNum});
            return ((ShipInfo)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://dravinor.com/checkBankCardInfo", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override string checkBankCardInfo(string CCType, string CCNumber, string CVV, string BillingZip, string NameOnCC, string ExpDateMonth, string ExpDateYear) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;

            // The seven card fields go in the same order as the parameters; the result comes back
            // as a plain string, which the caller must interpret.
            object[] results = this.Invoke("checkBankCardInfo", new object[] {
                        CCType,
                        CCNumber,
                        CVV,
                        BillingZip,
                        NameOnCC,
                        ExpDateMonth,
                        ExpDateYear});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://dravinor.com/checkShipping", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override string checkShipping(string strCity, string strState, string strZip, string accNumber) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;
            
            // The city, state, zip and account are sent as strings in this fixed order, and the
            // result is returned as a string.
            object[] results = this.Invoke("checkShipping", new object[] {
                        strCity,
                        strState,
                        strZip,
                        accNumber});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://dravinor.com/CancelQuote", RequestNamespace="http://dravinor.com/", ResponseNamespace="http://dravinor.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public override Quote CancelQuote(string QuoteNo, string LoginName, string ApplicationExe) {
            System.Net.ServicePoint srvPoint = System.Net.ServicePointManager.FindServicePoint(new System.Uri(this.Url));
            srvPoint.ConnectionLeaseTimeout = 0;
            srvPoint.MaxIdleTime = 0;
            
            // Sends the quote number with the login and application name, and returns the Quote as
            // the server reports it after the cancel request.
            object[] results = this.Invoke("CancelQuote", new object[] {
                        QuoteNo,
                        LoginName,
                        ApplicationExe});
            return ((Quote)(results[0]));
        }
    }
}
