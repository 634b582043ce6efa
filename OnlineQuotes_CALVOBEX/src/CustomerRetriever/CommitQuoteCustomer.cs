// The result type of this library's CustomerRetriever.LookupCustomer: the same customer record the
// companion library (OnlineQuotesObjectsLibrary_CALVOBEX) receives from the service.
namespace OnlineQuotes_CALVOBEX.CustomerRetriever {
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dravinor.com/")]
    public class CommitQuoteCustomer {
        
        /// <summary>
        /// Public read-write properties on a class with a parameterless constructor: XmlSerializer
        /// sets each one from the element of the same name in the response. A property whose
        /// element is absent stays null.
        /// </summary>
        public string Addr1 { get; set; }
        
        public string Addr2 { get; set; }
        
        public string City { get; set; }
        
        public string Contact { get; set; }
        
        public string Country { get; set; }
        
        public string Cust { get; set; }
        
        public string Name1 { get; set; }
        
        public string Name2 { get; set; }
        
        public string Phone { get; set; }
        
        public string State { get; set; }
        
        public string Zip { get; set; }
        
        public string Zip4 { get; set; }
        
        public string ShipCode { get; set; }
        
        public string AccType { get; set; }
        
        /// <summary>
        /// This ReturnCode is the type visible in this namespace, not the one nested in Quote. Like
        /// the strings, it keeps its default when the response carries no LastError element.
        /// </summary>
        public ReturnCode LastError { get; set; }
    }
}
