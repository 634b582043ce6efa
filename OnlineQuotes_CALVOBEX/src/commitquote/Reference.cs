#pragma warning disable 1591

namespace OnlineQuotes_CALVOBEX.commitquote {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quotes.example/")]
    public class ComponentPart {
        
        private object[] m_SubcomponentsField;
        
        private string bComponentField;
        
        private string bDescriptionField;
        
        private string bFormulaField;
        
        private string bPurchUOMField;
        
        private double bConversionFactorField;
        
        private double bMaterialCostField;
        
        private double bBurdenCostField;
        
        private double bLaborCostField;
        
        private double bSetupCostField;
        
        private double bSubContCostField;
        
        private double bCalculatedQtyField;
        
        private double bParentMultiplierField;
        
        private double bBOMQtyField;
        
        private bool bIsProcessedField;
        
        private string bTypeCodeField;
        
        public object[] m_Subcomponents {
            get {
                return this.m_SubcomponentsField;
            }
            set {
                this.m_SubcomponentsField = value;
            }
        }
        
        public string BComponent {
            get {
                return this.bComponentField;
            }
            set {
                this.bComponentField = value;
            }
        }
        
        public string BDescription {
            get {
                return this.bDescriptionField;
            }
            set {
                this.bDescriptionField = value;
            }
        }
        
        public string BFormula {
            get {
                return this.bFormulaField;
            }
            set {
                this.bFormulaField = value;
            }
        }
        
        public string BPurchUOM {
            get {
                return this.bPurchUOMField;
            }
            set {
                this.bPurchUOMField = value;
            }
        }
        
        public double BConversionFactor {
            get {
                return this.bConversionFactorField;
            }
            set {
                this.bConversionFactorField = value;
            }
        }
        
        public double BMaterialCost {
            get {
                return this.bMaterialCostField;
            }
            set {
                this.bMaterialCostField = value;
            }
        }
        
        public double BBurdenCost {
            get {
                return this.bBurdenCostField;
            }
            set {
                this.bBurdenCostField = value;
            }
        }
        
        public double BLaborCost {
            get {
                return this.bLaborCostField;
            }
            set {
                this.bLaborCostField = value;
            }
        }
        
        public double BSetupCost {
            get {
                return this.bSetupCostField;
            }
            set {
                this.bSetupCostField = value;
            }
        }
        
        public double BSubContCost {
            get {
                return this.bSubContCostField;
            }
            set {
                this.bSubContCostField = value;
            }
        }
        
        public double BCalculatedQty {
            get {
                return this.bCalculatedQtyField;
            }
            set {
                this.bCalculatedQtyField = value;
            }
        }
        
        public double BParentMultiplier {
            get {
                return this.bParentMultiplierField;
            }
            set {
                this.bParentMultiplierField = value;
            }
        }
        
        public double BBOMQty {
            get {
                return this.bBOMQtyField;
            }
            set {
                this.bBOMQtyField = value;
            }
        }
        
        public bool BIsProcessed {
            get {
                return this.bIsProcessedField;
            }
            set {
                this.bIsProcessedField = value;
            }
        }
        
        public string BTypeCode {
            get {
                return this.bTypeCodeField;
            }
            set {
                this.bTypeCodeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quotes.example/")]
    public class ShipInfo {
        
        private string name1Field;
        
        private string contactField;
        
        private string emailAddressField;
        
        private string address1Field;
        
        private string address2Field;
        
        private string cityField;
        
        private string stateField;
        
        private string zipField;
        
        private string shipViaField;
        
        private string accTypeField;
        
        private string countryField;
        
        private string branchField;
        
        private string currencyField;
        
        public string Name1 {
            get {
                return this.name1Field;
            }
            set {
                this.name1Field = value;
            }
        }
        
        public string Contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
            }
        }
        
        public string EmailAddress {
            get {
                return this.emailAddressField;
            }
            set {
                this.emailAddressField = value;
            }
        }
        
        public string Address1 {
            get {
                return this.address1Field;
            }
            set {
                this.address1Field = value;
            }
        }
        
        public string Address2 {
            get {
                return this.address2Field;
            }
            set {
                this.address2Field = value;
            }
        }
        
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        public string State {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
        
        public string Zip {
            get {
                return this.zipField;
            }
            set {
                this.zipField = value;
            }
        }
        
        public string ShipVia {
            get {
                return this.shipViaField;
            }
            set {
                this.shipViaField = value;
            }
        }
        
        public string AccType {
            get {
                return this.accTypeField;
            }
            set {
                this.accTypeField = value;
            }
        }
        
        public string Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }
        
        public string Branch {
            get {
                return this.branchField;
            }
            set {
                this.branchField = value;
            }
        }
        
        public string Currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quotes.example/")]
    public class Contact {
        
        private string contactNameField;
        
        private string emailAddressField;
        
        public string ContactName {
            get {
                return this.contactNameField;
            }
            set {
                this.contactNameField = value;
            }
        }
        
        public string EmailAddress {
            get {
                return this.emailAddressField;
            }
            set {
                this.emailAddressField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quotes.example/")]
    public class Order {
        
        private string orderNoField;
        
        private System.DateTime expirationField;
        
        private string errorDescriptionField;
        
        private bool isInReviewField;
        
        public string OrderNo {
            get {
                return this.orderNoField;
            }
            set {
                this.orderNoField = value;
            }
        }
        
        public System.DateTime Expiration {
            get {
                return this.expirationField;
            }
            set {
                this.expirationField = value;
            }
        }
        
        public string ErrorDescription {
            get {
                return this.errorDescriptionField;
            }
            set {
                this.errorDescriptionField = value;
            }
        }
        
        public bool IsInReview {
            get {
                return this.isInReviewField;
            }
            set {
                this.isInReviewField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quotes.example/")]
    public class LineItem {
        
        private int appLineNumberField;
        
        private int quantityField;
        
        private string descriptionField;
        
        private string el_idField;
        
        private string productField;
        
        private string umField;
        
        private bool isCustomField;
        
        private ReturnCode lastErrorField;
        
        private string[] notesField;
        
        private double priceField;
        
        private double totalField;
        
        private bool hasCalculatedPriceField;
        
        private decimal extPriceField;
        
        public int AppLineNumber {
            get {
                return this.appLineNumberField;
            }
            set {
                this.appLineNumberField = value;
            }
        }
        
        public int Quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public string el_id {
            get {
                return this.el_idField;
            }
            set {
                this.el_idField = value;
            }
        }
        
        public string Product {
            get {
                return this.productField;
            }
            set {
                this.productField = value;
            }
        }
        
        public string UM {
            get {
                return this.umField;
            }
            set {
                this.umField = value;
            }
        }
        
        public bool IsCustom {
            get {
                return this.isCustomField;
            }
            set {
                this.isCustomField = value;
            }
        }
        
        public ReturnCode LastError {
            get {
                return this.lastErrorField;
            }
            set {
                this.lastErrorField = value;
            }
        }
        
        public string[] Notes {
            get {
                return this.notesField;
            }
            set {
                this.notesField = value;
            }
        }
        
        public double Price {
            get {
                return this.priceField;
            }
            set {
                this.priceField = value;
            }
        }
        
        public double Total {
            get {
                return this.totalField;
            }
            set {
                this.totalField = value;
            }
        }
        
        public bool HasCalculatedPrice {
            get {
                return this.hasCalculatedPriceField;
            }
            set {
                this.hasCalculatedPriceField = value;
            }
        }
        
        public decimal ExtPrice {
            get {
                return this.extPriceField;
            }
            set {
                this.extPriceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quotes.example/")]
    public class Quote {
        
        private int siteIDField;
        
        private string accountNumberField;
        
        private bool isInternalAccountField;
        
        private string enteredByField;
        
        private System.DateTime expirationField;
        
        private string quoteNumberField;
        
        private string quoteDateField;
        
        private string[] notesField;
        
        private bool hasCustomItemsField;
        
        private LineItem[] lineItemsField;
        
        private string lastErrorDescriptionField;
        
        private string emailAddressField;
        
        private string contactNameField;
        
        private string address1Field;
        
        private string address2Field;
        
        private string cityField;
        
        private string stateField;
        
        private string zipField;
        
        private string pONumberField;
        
        private string shipCodeField;
        
        private string shipMsgField;
        
        private string loginNameField;
        
        private string applicationField;
        
        private string cRLSMNumField;
        
        private string takenByField;
        
        private string jobNameField;
        
        private string statusField;
        
        private string accTypeField;
        
        private string phoneField;
        
        private string paymentField;
        
        private string billNameField;
        
        private string billAddress1Field;
        
        private string billAddress2Field;
        
        private string billCityField;
        
        private string billStateField;
        
        private string billZipField;
        
        private string shpBranchField;
        
        private string shpComments1Field;
        
        private string shpComments2Field;
        
        private string shpNameField;
        
        private decimal salesAmountField;
        
        private string hideField;

        /// <remarks/>
        public int SiteID {
            get {
                return this.siteIDField;
            }
            set {
                this.siteIDField = value;
            }
        }
        
        public string AccountNumber {
            get {
                return this.accountNumberField;
            }
            set {
                this.accountNumberField = value;
            }
        }
        
        public bool IsInternalAccount {
            get {
                return this.isInternalAccountField;
            }
            set {
                this.isInternalAccountField = value;
            }
        }
        
        public string EnteredBy {
            get {
                return this.enteredByField;
            }
            set {
                this.enteredByField = value;
            }
        }
        
        public System.DateTime Expiration {
            get {
                return this.expirationField;
            }
            set {
                this.expirationField = value;
            }
        }
        
        public string QuoteNumber {
            get {
                return this.quoteNumberField;
            }
            set {
                this.quoteNumberField = value;
            }
        }
        
        public string QuoteDate {
            get {
                return this.quoteDateField;
            }
            set {
                this.quoteDateField = value;
            }
        }
        
        public string[] Notes {
            get {
                return this.notesField;
            }
            set {
                this.notesField = value;
            }
        }
        
        public bool HasCustomItems {
            get {
                return this.hasCustomItemsField;
            }
            set {
                this.hasCustomItemsField = value;
            }
        }
        
        public LineItem[] LineItems {
            get {
                return this.lineItemsField;
            }
            set {
                this.lineItemsField = value;
            }
        }
        
        public string LastErrorDescription {
            get {
                return this.lastErrorDescriptionField;
            }
            set {
                this.lastErrorDescriptionField = value;
            }
        }
        
        public string EmailAddress {
            get {
                return this.emailAddressField;
            }
            set {
                this.emailAddressField = value;
            }
        }
        
        public string ContactName {
            get {
                return this.contactNameField;
            }
            set {
                this.contactNameField = value;
            }
        }
        
        public string Address1 {
            get {
                return this.address1Field;
            }
            set {
                this.address1Field = value;
            }
        }
        
        public string Address2 {
            get {
                return this.address2Field;
            }
            set {
                this.address2Field = value;
            }
        }
        
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        public string State {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
        
        public string Zip {
            get {
                return this.zipField;
            }
            set {
                this.zipField = value;
            }
        }
        
        public string PONumber {
            get {
                return this.pONumberField;
            }
            set {
                this.pONumberField = value;
            }
        }
        
        public string ShipCode {
            get {
                return this.shipCodeField;
            }
            set {
                this.shipCodeField = value;
            }
        }
        
        public string ShipMsg {
            get {
                return this.shipMsgField;
            }
            set {
                this.shipMsgField = value;
            }
        }
        
        public string LoginName {
            get {
                return this.loginNameField;
            }
            set {
                this.loginNameField = value;
            }
        }
        
        public string Application {
            get {
                return this.applicationField;
            }
            set {
                this.applicationField = value;
            }
        }
        
        public string CRLSMNum {
            get {
                return this.cRLSMNumField;
            }
            set {
                this.cRLSMNumField = value;
            }
        }
        
        public string TakenBy {
            get {
                return this.takenByField;
            }
            set {
                this.takenByField = value;
            }
        }
        
        public string JobName {
            get {
                return this.jobNameField;
            }
            set {
                this.jobNameField = value;
            }
        }
        
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public string AccType {
            get {
                return this.accTypeField;
            }
            set {
                this.accTypeField = value;
            }
        }
        
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        public string Payment {
            get {
                return this.paymentField;
            }
            set {
                this.paymentField = value;
            }
        }
        
        public string BillName {
            get {
                return this.billNameField;
            }
            set {
                this.billNameField = value;
            }
        }
        
        public string BillAddress1 {
            get {
                return this.billAddress1Field;
            }
            set {
                this.billAddress1Field = value;
            }
        }
        
        public string BillAddress2 {
            get {
                return this.billAddress2Field;
            }
            set {
                this.billAddress2Field = value;
            }
        }
        
        public string BillCity {
            get {
                return this.billCityField;
            }
            set {
                this.billCityField = value;
            }
        }
        
        public string BillState {
            get {
                return this.billStateField;
            }
            set {
                this.billStateField = value;
            }
        }
        
        public string BillZip {
            get {
                return this.billZipField;
            }
            set {
                this.billZipField = value;
            }
        }
        
        public string ShpBranch {
            get {
                return this.shpBranchField;
            }
            set {
                this.shpBranchField = value;
            }
        }
        
        public string ShpComments1 {
            get {
                return this.shpComments1Field;
            }
            set {
                this.shpComments1Field = value;
            }
        }
        
        public string ShpComments2 {
            get {
                return this.shpComments2Field;
            }
            set {
                this.shpComments2Field = value;
            }
        }
        
        public string ShpName {
            get {
                return this.shpNameField;
            }
            set {
                this.shpNameField = value;
            }
        }
        
        public decimal SalesAmount {
            get {
                return this.salesAmountField;
            }
            set {
                this.salesAmountField = value;
            }
        }
        
        public string Hide {
            get {
                return this.hideField;
            }
            set {
                this.hideField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CommitQuoteCalculatePriceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CommitQuoteCalculatePriceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public FinishedProduct Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((FinishedProduct)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ProcessQuoteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ProcessQuoteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public Quote Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((Quote)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
