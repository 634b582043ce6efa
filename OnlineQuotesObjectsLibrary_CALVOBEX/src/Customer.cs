/*
 * Builds a customer record from a login or account string and fills in its address and contact
 * details from a remote customer-retriever web service. A constructor or Initialize normalizes the
 * input through initialValidation, which sets AccountNumber, CustomerNumber, IsInternalAccount,
 * CRLSMNum and the Error code. LookupCustomer runs only when Error is cOK. It sends an encrypted
 * token holding a random number, the service password and a UTC timestamp, and copies the reply
 * into the public properties. The properties carry XmlElement names for XML serialization, and the
 * class is exposed to COM through IInteropCustomer.
 */
using System;
using System.Text;
using System.Security.Policy;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using OnlineQuotesObjectsLibrary_CALVOBEX.CustomerRetriever;
using ElraVan;


namespace OnlineQuotesObjectsLibrary_CALVOBEX
{
    /// <summary>
    /// Summary description for Customer.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("e3639d4e-60d7-4593-a3c4-7760ce29f0a6")]
    public class Customer : IInteropCustomer
    {
        /// <summary>
        /// Result codes kept in Error and returned by Initialize and LookupCustomer; LookupCustomer
        /// maps the service's own codes onto these.
        /// </summary>
        public enum ReturnCode
        {
            cUnknownError = -1 ,
            cOK = 0 ,
            cMalformedRequest = 1 , 
            cNotFound = 2 , 
            cPrivilegedOperation = 3 , 
            cUserCancelled = 4 ,
            cNotInitialized = 5
        }
        [XmlElement("LoginName")]
        public string LoginName { get; set; }

        [XmlElement("CRLSMNum")]
        public string CRLSMNum { get; set; }

        [XmlElement("IsInternalAccount")]
        public bool IsInternalAccount { get; set; }


        [XmlElement("AccountNumber")]
        public string AccountNumber { get; set; }


        [XmlElement("Address1")]
        public string Address1 { get; set; }


        [XmlElement("Address2")]
        public string Address2 { get; set; }


        [XmlElement("City")]
        public string City { get; set; }


        [XmlElement("CompanyName")]
        public string CompanyName { get; set; }


        [XmlElement("CompanyName2")]
        public string CompanyName2 { get; set; }


        [XmlElement("ContactName")]
        public string ContactName { get; set; }


        [XmlElement("CustomerNumber")]
        public string CustomerNumber { get; set; }


        /// <summary>
        /// Holds the state left by construction or Initialize. LookupCustomer refuses to run unless
        /// it is cOK, and never stores its own result here.
        /// </summary>
        [XmlElement("Error")]
        public Customer.ReturnCode Error { get; set; }


        [XmlElement("PhoneNumber")]
        public string PhoneNumber { get; set; }


        [XmlElement("PostalCode")]
        public string PostalCode { get; set; }


        [XmlElement("State")]
        public string State { get; set; }


        [XmlElement("ShipVia")]
        public string ShipVia { get; set; }


        [XmlElement("RequestedShipDate")]
        public string RequestedShipDate { get; set; }


        [XmlElement("AccType")]
        public string AccType { get; set; }


        private const string KEY = "YOUR_KEY_PHRASE";
		private const string PASSWORD = "YOUR_SERVICE_PASSWORD";

        private string[] ENTERED_BY_VALUES = { "CALVOBEX" , "CALVOBEX" , "CALVOBEX" };
        /// <summary>
        /// initialValidation checks these from the last entry to the first, so AR, then SF, then
        /// the empty entry.
        /// </summary>
        private string[] ACCOUNT_NUMBER_PREFIX = { "" , "SF" , "AR" };
        private string[] ACCOUNT_STRIP = { @"CRLAPPS\" };
		private char[] ACCOUNT_NUMBER_DELIMITER = { '-' };


        private const string PELDAVEL_SALESMAN_INDICATOR = "SR";
        private const string PELDAVEL_INTERNAL_INDICATOR = "PELDAVEL";
        /// <summary>
        /// Matches any run of characters other than uppercase letters and digits; initialValidation
        /// deletes such runs from the account number.
        /// </summary>
        private const string REGEX_ACCOUNT = @"([^A-Z0-9]+)";
        private const int PELDAVEL_SMNUM_LENGTH = 3;
        private const int PELDAVEL_SITE_ID = 1;
        internal const int ACCOUNT_NUMBER_LEN = 10;
		private const char DOMAIN_DELIMITER = '\\';

        private const string prodUrl = "https://www.dravinor.com/apps/secure/commitquote8/customerretriever.asmx";
		private const string testUrl = "https://www.dravinor.com/apps/secure/commitquotetest/customerretriever.asmx";
		private const string debugUrl = "http://localhost:2411/apps/secure/commitquotetest/customerretriever.asmx";


		/// <summary>
		/// When set, this variable's value takes priority over both built-in service URLs in
		/// LookupCustomer.
		/// </summary>
		private const string custRetrUrlEnvVar = "CustomerRetriever_URL_CALVOBEX" ;
		private const string testModeEnvVar = "TEST_OQ";

		private bool isTestMode;
		private string commitQuoteUrl = "";





		/// <summary>
		/// Leaves Error at cNotInitialized, so LookupCustomer returns that code until Initialize
		/// succeeds.
		/// </summary>
		public Customer()
		{
			initMembers();
			
			Error = ReturnCode.cNotInitialized;
		}

		/// <summary>
		/// Error starts at cOK from initMembers and becomes cNotFound only if validation finds no
		/// customer number for an external account.
		/// </summary>
		public Customer( string AccountNumber )
		{

			initMembers();
			initialValidation(AccountNumber);
		}

		/// <summary>
		/// Unlike the constructors this does not call initMembers, so fields set by an earlier
		/// initialization, such as IsInternalAccount, carry over. A blank or whitespace-only
		/// argument sets cNotInitialized without parsing anything.
		/// </summary>
		public ReturnCode Initialize(string AccountNumber)
		{

			if (AccountNumber == null || AccountNumber.Trim() == "")
			{
				Error = ReturnCode.cNotInitialized;
				return Error;
			}

			Error = ReturnCode.cOK;
			initialValidation(AccountNumber);

			return Error;
		}

		public ReturnCode Initialize(string AccountNumber, int SiteID)
		{
		
			if (AccountNumber == null || AccountNumber.Trim() == "" )
			{
				Error = ReturnCode.cNotInitialized;
				return Error;
			}

			// For the PELDAVEL site the caller's argument is replaced by what the user enters in a
			// modal AccountForm. Any dialog result other than OK returns cUserCancelled and leaves
			// the fields untouched.
			if (SiteID == PELDAVEL_SITE_ID)
			{
				AccountForm form = new AccountForm();

				if (form.ShowDialog() != DialogResult.OK)
				{
					Error = ReturnCode.cUserCancelled;
					return Error;
				}

				AccountNumber = form.AccountNumber;
			}

			Error = ReturnCode.cOK;
			initialValidation(AccountNumber);

			return Error;
		}


        public ReturnCode LookupCustomer(string Lookup)
        {
            if (Error != ReturnCode.cOK)
            {
                return Error;
            }
            else
            {
                // External accounts may look up only their own AccountNumber; internal accounts
                // may look up any value.
                if (!IsInternalAccount && Lookup != AccountNumber)
                {
                    Error = ReturnCode.cPrivilegedOperation;
                    return Error;
                }
            }

            ReturnCode retr;

			// Create a timestamp to include in the encrypted request / login authentication
			byte[] nonceBytes = new byte[4];
			new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(nonceBytes);
			// Four random bytes reduced modulo 9999999 give 0 to 9999998, padded to seven digits.
			// The password and the current UTC time in the sortable "u" format follow, joined by
			// tildes.
			int nonce = (int)(BitConverter.ToUInt32(nonceBytes, 0) % 9999999);
			string encryptString = nonce.ToString("0000000") + "~" + PASSWORD + "~" + DateTime.Now.ToUniversalTime().ToString("u");
			
			// Create the encryptor => DO NOT SHARE KEY!
			Crypto c = new Crypto();
			c.KeyPhrase = KEY;
			String s = c.Encrypt(encryptString);
			c = null;

			CustomerRetriever.CustomerRetriever cr = new CustomerRetriever.CustomerRetriever();
			
			// URL priority is the environment override, then the test URL when TEST_OQ parsed as
			// true, else production.
			if (this.commitQuoteUrl.Length > 0)
			{
				cr.Url = this.commitQuoteUrl;
			}
			else if (this.isTestMode)
			{
				cr.Url = Customer.testUrl;
			}
			else
			{
				cr.Url = Customer.prodUrl;
			}

			
			CustomerRetriever.CommitQuoteCustomer i = cr.LookupCustomer(s, Lookup);
           
            // Service codes map one to one. RetrievalError and any unlisted code become
            // cUnknownError.
            CustomerRetriever.ReturnCode rt = i.LastError;
            switch (rt)
            {
                case CustomerRetriever.ReturnCode.OK:
                    retr = ReturnCode.cOK;
                    break;
                case CustomerRetriever.ReturnCode.MalformedRequest:
                    retr = ReturnCode.cMalformedRequest;
                    break;
                case CustomerRetriever.ReturnCode.NotFound:
                    retr = ReturnCode.cNotFound;
                    break;
                case CustomerRetriever.ReturnCode.RetrievalError:
                    retr = ReturnCode.cUnknownError;
                    break;
                case CustomerRetriever.ReturnCode.UnauthorizedRequest:
                    retr = ReturnCode.cPrivilegedOperation;
                    break;
                default:
                    retr = ReturnCode.cUnknownError;
                    break;
            }

            // On failure the properties keep their previous values and Error is unchanged, so the
            // object can be used for another lookup.
            if (retr != ReturnCode.cOK)
            {
                return retr;
            }
            
            // Only these address and contact fields and CustomerNumber are overwritten from the
            // reply; AccountNumber, LoginName and the internal-account flags stay as validated.
            this.Address1 = i.Addr1;
            this.Address2 = i.Addr2;
            this.City = i.City;
            this.CompanyName = i.Name1;
            this.CompanyName2 = i.Name2;
            this.ContactName = i.Contact;
            this.CustomerNumber = i.Cust;
            this.PhoneNumber = i.Phone;
            this.PostalCode = i.Zip;
            this.State = i.State;
            this.AccType = i.AccType;
            
            i = null;
            cr = null;

            return retr;
		}

		/// <summary>
		/// Resets the public properties to empty strings or false with Error at cOK, then reads the
		/// two environment variables that choose the service URL.
		/// </summary>
		private void initMembers()
		{
            this.AccountNumber = "";
			this.IsInternalAccount = false;
			this.CRLSMNum = "";
			this.LoginName = "";
			this.Address1 = "";
			this.Address2 = "";
			this.City = "";
			this.CompanyName = "";
			this.CompanyName2 = "";
			this.ContactName = "";
			this.CustomerNumber = "";
			this.Error = ReturnCode.cOK;
			this.PhoneNumber = "";
			this.PostalCode = "";
			this.State = "";
			this.AccType = "";

			//get Envirovnment Variables, if any...
			try
			{
				// Boolean.Parse throws on an unset or non-boolean value, and the catch turns that
				// into false.
				this.isTestMode = Boolean.Parse(Environment.GetEnvironmentVariable(Customer.testModeEnvVar));
			}
			catch
			{
				this.isTestMode = false;
			}
			this.commitQuoteUrl = Environment.GetEnvironmentVariable(Customer.custRetrUrlEnvVar) ?? "";

		}
		/// <summary>
		/// Normalizes a login or account string: it is uppercased, anything up to and including the
		/// first backslash is dropped, and each ACCOUNT_STRIP entry is removed.
		/// </summary>
		private void initialValidation(string AccountNumber)
		{		
			AccountNumber = AccountNumber.ToUpper();

			int MorgPos = AccountNumber.IndexOf(DOMAIN_DELIMITER);
			if (MorgPos >= 0) 
			{
				AccountNumber = AccountNumber.Substring(MorgPos + 1);
			}
			int rr = 0;
			for (rr = 0; rr < ACCOUNT_STRIP.Length; rr ++)
			{
				if (AccountNumber.Contains(ACCOUNT_STRIP[rr]))
				{
					AccountNumber = AccountNumber.Replace(ACCOUNT_STRIP[rr],"");
				}
			}

			// An 11-character value starting with PELDAVEL is an internal login whose last three
			// characters are the salesman number, e.g. PELDAVEL042 gives CRLSMNum 042. Such a
			// value is also long enough to pass through the block below.
			if (AccountNumber.Length == PELDAVEL_SMNUM_LENGTH + PELDAVEL_INTERNAL_INDICATOR.Length)
			{
				if (AccountNumber.Substring(0 , PELDAVEL_INTERNAL_INDICATOR.Length) == PELDAVEL_INTERNAL_INDICATOR)
				{
					this.LoginName = AccountNumber;
					this.IsInternalAccount = true;
					this.CRLSMNum = AccountNumber.Substring( PELDAVEL_INTERNAL_INDICATOR.Length , PELDAVEL_SMNUM_LENGTH);
				}
			}

			// Only the part before the first hyphen is used, with spaces removed. A prefix is
			// accepted when the text starts with it and removing every occurrence of it leaves
			// exactly ten characters, e.g. SF1234567890 gives 1234567890. Non-alphanumeric runs
			// are then stripped.
			if (AccountNumber.Length >= ACCOUNT_NUMBER_LEN )
			{
				this.LoginName = AccountNumber;

				Regex regAcct = new Regex(REGEX_ACCOUNT);

				string sAcctNoDescrip = AccountNumber.ToUpper().Split(this.ACCOUNT_NUMBER_DELIMITER)[0].Replace(" ","");

				int rc = ACCOUNT_NUMBER_PREFIX.Length - 1;
				try
				{
					for (; rc >= 0 ; rc--)
					{
						if (sAcctNoDescrip.Substring(0 , ACCOUNT_NUMBER_PREFIX[rc].Length) == ACCOUNT_NUMBER_PREFIX[rc] &&
							sAcctNoDescrip.Replace(ACCOUNT_NUMBER_PREFIX[rc] , "").Length == ACCOUNT_NUMBER_LEN)
						{
							this.AccountNumber = regAcct.Replace(sAcctNoDescrip.Replace(ACCOUNT_NUMBER_PREFIX[rc] , ""),"");
							break;
						}
					}
				}
				catch
				{
					// Reached when a Substring or Replace in the loop throws; the whole part is
					// kept, minus characters other than uppercase letters and digits. Text
					// matching neither AR nor SF also lands here, since String.Replace throws
					// ArgumentException for an empty search string.
					this.AccountNumber = regAcct.Replace(sAcctNoDescrip, "");
				}

				regAcct = null;


				// An SR prefix marks a salesman account. The salesman number is the three
				// characters just before the last one, e.g. SR0000012345 gives 234.
				if (sAcctNoDescrip.Substring(0 , PELDAVEL_SALESMAN_INDICATOR.Length) == PELDAVEL_SALESMAN_INDICATOR)
				{
					this.IsInternalAccount = true;
					this.CRLSMNum = sAcctNoDescrip.Substring(sAcctNoDescrip.Length - PELDAVEL_SMNUM_LENGTH - 1,PELDAVEL_SMNUM_LENGTH);
					
				}
				
			}

			// CustomerNumber is filled only when the cleaned account number has exactly ten
			// characters, so an external account without one ends as cNotFound.
			if (this.AccountNumber.Length == ACCOUNT_NUMBER_LEN)
            {
                this.CustomerNumber = this.AccountNumber;
            }

			if (this.IsInternalAccount == false && CustomerNumber.Trim() == "")
			{
				this.Error = ReturnCode.cNotFound;
			}
		}



	}
}
