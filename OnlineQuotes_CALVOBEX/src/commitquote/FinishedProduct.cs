// The result type of CommitQuoteCalculatePrice(Suppress), which no file of the tree holds. Nothing
// reads its members, so it carries none; the serializer ignores the elements the service sends.
namespace OnlineQuotes_CALVOBEX.commitquote {
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quotes.example/")]
    public class FinishedProduct {
    }
}
