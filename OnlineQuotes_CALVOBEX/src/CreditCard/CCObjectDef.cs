namespace OnlineQuotes_CALVOBEX.CreditCard
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/")]
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    public partial class CCObj
    {
        private string reqTypeField;

        private string refNoField;

        private string emailField;

        private string ccProfileIDField;

        private string ccReqIDField;

        private string ccReqTokenField;

        private string custField;

        private string branchField;

        private string cardTypeField;

        private string cardNumField;

        private string cvvField;

        private string ccFnameField;

        private string ccLnameField;

        private string ccAddrField;

        private string ccCityField;

        private string ccStateField;

        private string ccZipField;

        private string ccCountryField;

        private string ccCurrencyField;

        private string ccMonthField;

        private string ccYearField;

        private string saveProfField;

        private double orderTotField;

        private double taxAmtField;

        private double frtAmtField;

        private string shipViaField;

        private string shipEstField;

        /// <remarks/>
        public string reqType
        {
            get
            {
                return this.reqTypeField;
            }
            set
            {
                this.reqTypeField = value;
            }
        }

        /// <remarks/>
        public string refNo
        {
            get
            {
                return this.refNoField;
            }
            set
            {
                this.refNoField = value;
            }
        }

        /// <remarks/>
        public string email
        {
            get
            {
                return this.emailField;
            }
            set
            {
                this.emailField = value;
            }
        }

        /// <remarks/>
        public string ccProfileID
        {
            get
            {
                return this.ccProfileIDField;
            }
            set
            {
                this.ccProfileIDField = value;
            }
        }

        /// <remarks/>
        public string ccReqID
        {
            get
            {
                return this.ccReqIDField;
            }
            set
            {
                this.ccReqIDField = value;
            }
        }

        /// <remarks/>
        public string ccReqToken
        {
            get
            {
                return this.ccReqTokenField;
            }
            set
            {
                this.ccReqTokenField = value;
            }
        }

        /// <remarks/>
        public string cust
        {
            get
            {
                return this.custField;
            }
            set
            {
                this.custField = value;
            }
        }

        /// <remarks/>
        public string branch
        {
            get
            {
                return this.branchField;
            }
            set
            {
                this.branchField = value;
            }
        }

        /// <remarks/>
        public string cardType
        {
            get
            {
                return this.cardTypeField;
            }
            set
            {
                this.cardTypeField = value;
            }
        }

        /// <remarks/>
        public string cardNum
        {
            get
            {
                return this.cardNumField;
            }
            set
            {
                this.cardNumField = value;
            }
        }

        /// <remarks/>
        public string cvv
        {
            get
            {
                return this.cvvField;
            }
            set
            {
                this.cvvField = value;
            }
        }

        /// <remarks/>
        public string ccFname
        {
            get
            {
                return this.ccFnameField;
            }
            set
            {
                this.ccFnameField = value;
            }
        }

        /// <remarks/>
        public string ccLname
        {
            get
            {
                return this.ccLnameField;
            }
            set
            {
                this.ccLnameField = value;
            }
        }

        /// <remarks/>
        public string ccAddr
        {
            get
            {
                return this.ccAddrField;
            }
            set
            {
                this.ccAddrField = value;
            }
        }

        /// <remarks/>
        public string ccCity
        {
            get
            {
                return this.ccCityField;
            }
            set
            {
                this.ccCityField = value;
            }
        }

        /// <remarks/>
        public string ccState
        {
            get
            {
                return this.ccStateField;
            }
            set
            {
                this.ccStateField = value;
            }
        }

        /// <remarks/>
        public string ccZip
        {
            get
            {
                return this.ccZipField;
            }
            set
            {
                this.ccZipField = value;
            }
        }

        /// <remarks/>
        public string ccCountry
        {
            get
            {
                return this.ccCountryField;
            }
            set
            {
                this.ccCountryField = value;
            }
        }

        /// <remarks/>
        public string ccCurrency
        {
            get
            {
                return this.ccCurrencyField;
            }
            set
            {
                this.ccCurrencyField = value;
            }
        }

        /// <remarks/>
        public string ccMonth
        {
            get
            {
                return this.ccMonthField;
            }
            set
            {
                this.ccMonthField = value;
            }
        }

        /// <remarks/>
        public string ccYear
        {
            get
            {
                return this.ccYearField;
            }
            set
            {
                this.ccYearField = value;
            }
        }

        /// <remarks/>
        public string saveProf
        {
            get
            {
                return this.saveProfField;
            }
            set
            {
                this.saveProfField = value;
            }
        }

        /// <remarks/>
        public double orderTot
        {
            get
            {
                return this.orderTotField;
            }
            set
            {
                this.orderTotField = value;
            }
        }

        /// <remarks/>
        public double taxAmt
        {
            get
            {
                return this.taxAmtField;
            }
            set
            {
                this.taxAmtField = value;
            }
        }

        /// <remarks/>
        public double frtAmt
        {
            get
            {
                return this.frtAmtField;
            }
            set
            {
                this.frtAmtField = value;
            }
        }

        /// <remarks/>
        public string shipVia
        {
            get
            {
                return this.shipViaField;
            }
            set
            {
                this.shipViaField = value;
            }
        }

        /// <remarks/>
        public string shipEst
        {
            get
            {
                return this.shipEstField;
            }
            set
            {
                this.shipEstField = value;
            }
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/")]
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    public partial class CCProfile
    {
        private string ccProfileIDField;

        private string cardTypeField;

        private string numberField;

        private string cvnField;

        private string expMonthField;

        private string expYearField;

        private string firstNameField;

        private string lastNameField;

        private string billAddrField;

        private string billCityField;

        private string billStateField;

        private string billZipField;

        private string billCntryField;

        private string currencyField;

        private string emailField;

        /// <remarks/>
        public string ccProfileID
        {
            get
            {
                return this.ccProfileIDField;
            }
            set
            {
                this.ccProfileIDField = value;
            }
        }

        /// <remarks/>
        public string cardType
        {
            get
            {
                return this.cardTypeField;
            }
            set
            {
                this.cardTypeField = value;
            }
        }

        /// <remarks/>
        public string number
        {
            get
            {
                return this.numberField;
            }
            set
            {
                this.numberField = value;
            }
        }

        /// <remarks/>
        public string cvn
        {
            get
            {
                return this.cvnField;
            }
            set
            {
                this.cvnField = value;
            }
        }

        /// <remarks/>
        public string expMonth
        {
            get
            {
                return this.expMonthField;
            }
            set
            {
                this.expMonthField = value;
            }
        }

        /// <remarks/>
        public string expYear
        {
            get
            {
                return this.expYearField;
            }
            set
            {
                this.expYearField = value;
            }
        }

        /// <remarks/>
        public string firstName
        {
            get
            {
                return this.firstNameField;
            }
            set
            {
                this.firstNameField = value;
            }
        }

        /// <remarks/>
        public string lastName
        {
            get
            {
                return this.lastNameField;
            }
            set
            {
                this.lastNameField = value;
            }
        }

        /// <remarks/>
        public string billAddr
        {
            get
            {
                return this.billAddrField;
            }
            set
            {
                this.billAddrField = value;
            }
        }

        /// <remarks/>
        public string billCity
        {
            get
            {
                return this.billCityField;
            }
            set
            {
                this.billCityField = value;
            }
        }

        /// <remarks/>
        public string billState
        {
            get
            {
                return this.billStateField;
            }
            set
            {
                this.billStateField = value;
            }
        }

        /// <remarks/>
        public string billZip
        {
            get
            {
                return this.billZipField;
            }
            set
            {
                this.billZipField = value;
            }
        }

        /// <remarks/>
        public string billCntry
        {
            get
            {
                return this.billCntryField;
            }
            set
            {
                this.billCntryField = value;
            }
        }

        /// <remarks/>
        public string currency
        {
            get
            {
                return this.currencyField;
            }
            set
            {
                this.currencyField = value;
            }
        }

        /// <remarks/>
        public string email
        {
            get
            {
                return this.emailField;
            }
            set
            {
                this.emailField = value;
            }
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/")]
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    public partial class CardInfo
    {
        private string custField;

        private int seqnoField;

        private string retainField;

        private string proidField;

        private string reqidField;

        private string reqtokField;

        private string authidField;

        private string cccdeField;

        private string ccnmbrField;

        private string ccvcdeField;

        private string ccexmmField;

        private string ccexyyField;

        private string ccfnmField;

        private string cclnmField;

        private string ccaddrField;

        private string ccctyField;

        private string ccsteField;

        private string cczipField;

        private string cccntryField;

        private string emailField;

        private int crlmtField;

        private short dteentField;

        private string refnoField;

        private string revnoField;

        private string reftypField;

        private string orderField;

        private string curncyField;

        private string sbrField;

        private string bbrField;

        private string svcdeField;

        private string cartypField;

        private short authctField;

        private int slsamtField;

        private int taxamtField;

        private int frtamtField;

        private int authamtField;

        private int invamtField;

        private short authdtField;

        private short authtmField;

        private short authexField;

        private string notesField;

        /// <remarks/>
        public string cust
        {
            get
            {
                return this.custField;
            }
            set
            {
                this.custField = value;
            }
        }

        /// <remarks/>
        public int seqno
        {
            get
            {
                return this.seqnoField;
            }
            set
            {
                this.seqnoField = value;
            }
        }

        /// <remarks/>
        public string retain
        {
            get
            {
                return this.retainField;
            }
            set
            {
                this.retainField = value;
            }
        }

        /// <remarks/>
        public string proid
        {
            get
            {
                return this.proidField;
            }
            set
            {
                this.proidField = value;
            }
        }

        /// <remarks/>
        public string reqid
        {
            get
            {
                return this.reqidField;
            }
            set
            {
                this.reqidField = value;
            }
        }

        /// <remarks/>
        public string reqtok
        {
            get
            {
                return this.reqtokField;
            }
            set
            {
                this.reqtokField = value;
            }
        }

        /// <remarks/>
        public string authid
        {
            get
            {
                return this.authidField;
            }
            set
            {
                this.authidField = value;
            }
        }

        /// <remarks/>
        public string cccde
        {
            get
            {
                return this.cccdeField;
            }
            set
            {
                this.cccdeField = value;
            }
        }

        /// <remarks/>
        public string ccnmbr
        {
            get
            {
                return this.ccnmbrField;
            }
            set
            {
                this.ccnmbrField = value;
            }
        }

        /// <remarks/>
        public string ccvcde
        {
            get
            {
                return this.ccvcdeField;
            }
            set
            {
                this.ccvcdeField = value;
            }
        }

        /// <remarks/>
        public string ccexmm
        {
            get
            {
                return this.ccexmmField;
            }
            set
            {
                this.ccexmmField = value;
            }
        }

        /// <remarks/>
        public string ccexyy
        {
            get
            {
                return this.ccexyyField;
            }
            set
            {
                this.ccexyyField = value;
            }
        }

        /// <remarks/>
        public string ccfnm
        {
            get
            {
                return this.ccfnmField;
            }
            set
            {
                this.ccfnmField = value;
            }
        }

        /// <remarks/>
        public string cclnm
        {
            get
            {
                return this.cclnmField;
            }
            set
            {
                this.cclnmField = value;
            }
        }

        /// <remarks/>
        public string ccaddr
        {
            get
            {
                return this.ccaddrField;
            }
            set
            {
                this.ccaddrField = value;
            }
        }

        /// <remarks/>
        public string cccty
        {
            get
            {
                return this.ccctyField;
            }
            set
            {
                this.ccctyField = value;
            }
        }

        /// <remarks/>
        public string ccste
        {
            get
            {
                return this.ccsteField;
            }
            set
            {
                this.ccsteField = value;
            }
        }

        /// <remarks/>
        public string cczip
        {
            get
            {
                return this.cczipField;
            }
            set
            {
                this.cczipField = value;
            }
        }

        /// <remarks/>
        public string cccntry
        {
            get
            {
                return this.cccntryField;
            }
            set
            {
                this.cccntryField = value;
            }
        }

        /// <remarks/>
        public string email
        {
            get
            {
                return this.emailField;
            }
            set
            {
                this.emailField = value;
            }
        }

        /// <remarks/>
        public int crlmt
        {
            get
            {
                return this.crlmtField;
            }
            set
            {
                this.crlmtField = value;
            }
        }

        /// <remarks/>
        public short dteent
        {
            get
            {
                return this.dteentField;
            }
            set
            {
                this.dteentField = value;
            }
        }

        /// <remarks/>
        public string refno
        {
            get
            {
                return this.refnoField;
            }
            set
            {
                this.refnoField = value;
            }
        }

        /// <remarks/>
        public string revno
        {
            get
            {
                return this.revnoField;
            }
            set
            {
                this.revnoField = value;
            }
        }

        /// <remarks/>
        public string reftyp
        {
            get
            {
                return this.reftypField;
            }
            set
            {
                this.reftypField = value;
            }
        }

        /// <remarks/>
        public string order
        {
            get
            {
                return this.orderField;
            }
            set
            {
                this.orderField = value;
            }
        }

        /// <remarks/>
        public string curncy
        {
            get
            {
                return this.curncyField;
            }
            set
            {
                this.curncyField = value;
            }
        }

        /// <remarks/>
        public string sbr
        {
            get
            {
                return this.sbrField;
            }
            set
            {
                this.sbrField = value;
            }
        }

        /// <remarks/>
        public string bbr
        {
            get
            {
                return this.bbrField;
            }
            set
            {
                this.bbrField = value;
            }
        }

        /// <remarks/>
        public string svcde
        {
            get
            {
                return this.svcdeField;
            }
            set
            {
                this.svcdeField = value;
            }
        }

        /// <remarks/>
        public string cartyp
        {
            get
            {
                return this.cartypField;
            }
            set
            {
                this.cartypField = value;
            }
        }

        /// <remarks/>
        public short authct
        {
            get
            {
                return this.authctField;
            }
            set
            {
                this.authctField = value;
            }
        }

        /// <remarks/>
        public int slsamt
        {
            get
            {
                return this.slsamtField;
            }
            set
            {
                this.slsamtField = value;
            }
        }

        /// <remarks/>
        public int taxamt
        {
            get
            {
                return this.taxamtField;
            }
            set
            {
                this.taxamtField = value;
            }
        }

        /// <remarks/>
        public int frtamt
        {
            get
            {
                return this.frtamtField;
            }
            set
            {
                this.frtamtField = value;
            }
        }

        /// <remarks/>
        public int authamt
        {
            get
            {
                return this.authamtField;
            }
            set
            {
                this.authamtField = value;
            }
        }

        /// <remarks/>
        public int invamt
        {
            get
            {
                return this.invamtField;
            }
            set
            {
                this.invamtField = value;
            }
        }

        /// <remarks/>
        public short authdt
        {
            get
            {
                return this.authdtField;
            }
            set
            {
                this.authdtField = value;
            }
        }

        /// <remarks/>
        public short authtm
        {
            get
            {
                return this.authtmField;
            }
            set
            {
                this.authtmField = value;
            }
        }

        /// <remarks/>
        public short authex
        {
            get
            {
                return this.authexField;
            }
            set
            {
                this.authexField = value;
            }
        }

        /// <remarks/>
        public string notes
        {
            get
            {
                return this.notesField;
            }
            set
            {
                this.notesField = value;
            }
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/")]
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    public partial class CCRequestInfo
    {
        private string m_ErrorCodeField;

        private string m_ErrorCodeDescField;

        private string m_RequestIDField;

        private string m_RequestTokenField;

        private string m_ProfileIDField;

        private string m_AuthCodeField;

        /// <remarks/>
        public string m_ErrorCode
        {
            get
            {
                return this.m_ErrorCodeField;
            }
            set
            {
                this.m_ErrorCodeField = value;
            }
        }

        /// <remarks/>
        public string m_ErrorCodeDesc
        {
            get
            {
                return this.m_ErrorCodeDescField;
            }
            set
            {
                this.m_ErrorCodeDescField = value;
            }
        }

        /// <remarks/>
        public string m_RequestID
        {
            get
            {
                return this.m_RequestIDField;
            }
            set
            {
                this.m_RequestIDField = value;
            }
        }

        /// <remarks/>
        public string m_RequestToken
        {
            get
            {
                return this.m_RequestTokenField;
            }
            set
            {
                this.m_RequestTokenField = value;
            }
        }

        /// <remarks/>
        public string m_ProfileID
        {
            get
            {
                return this.m_ProfileIDField;
            }
            set
            {
                this.m_ProfileIDField = value;
            }
        }

        /// <remarks/>
        public string m_AuthCode
        {
            get
            {
                return this.m_AuthCodeField;
            }
            set
            {
                this.m_AuthCodeField = value;
            }
        }
    }
}
