namespace OnlineQuotes_CALVOBEX.CustomerRetriever
{
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://dravinor.example/")]
    public enum ReturnCode
    {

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
}
