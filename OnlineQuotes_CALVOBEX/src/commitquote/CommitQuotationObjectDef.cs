namespace OnlineQuotes_CALVOBEX.commitquote
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://dravinor.example/")]
    public enum ApplicationID
    {

        /// <remarks/>
        NotListed,

        /// <remarks/>
        SOL,

        /// <remarks/>
        AGSFOL,

        /// <remarks/>
        ARSOL,

        /// <remarks/>
        Q2O,

        /// <remarks/>
        SSOL,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://dravinor.example/")]
    public enum BFPReturnCode
    {

        /// <remarks/>
        UnknownError,

        /// <remarks/>
        OK,

        /// <remarks/>
        InvalidProduct,

        /// <remarks/>
        MissingDimensions,

        /// <remarks/>
        PackCostNotFound,

        /// <remarks/>
        HardwareCostNotFound,

        /// <remarks/>
        FinishCostNotFound,

        /// <remarks/>
        OptionNotFound,

        /// <remarks/>
        OptionListParseError,

        /// <remarks/>
        CustomerNotFound,

        /// <remarks/>
        CustomerDiscountNotFound,

        /// <remarks/>
        MarkupNotFound,

        /// <remarks/>
        StationNotFound,

        /// <remarks/>
        CurrencyConversionNotFound,

        /// <remarks/>
        ErrorCalculatingTotal,

        /// <remarks/>
        ErrorCalculatingMarkup,

        /// <remarks/>
        BOMNotFound,

        /// <remarks/>
        NotInitialized,

        /// <remarks/>
        BadPassword,

        /// <remarks/>
        SentRecTimeDifference,

        /// <remarks/>
        SentTimeNotFound,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://dravinor.example/")]
    public enum ReturnCode
    {

        /// <remarks/>
        liOK,

        /// <remarks/>
        liInvalidQuantity,

        /// <remarks/>
        liAddNoteFailure,

        /// <remarks/>
        liClearNoteFailure,
    }
}
