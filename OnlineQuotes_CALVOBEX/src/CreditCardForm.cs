/*
 * A Windows Forms dialog that collects credit card details and, on OK, runs them through web
 * services before hiding itself. The constructors fill the lists, read the service URL overrides
 * from the environment, and then ask the credit card service for a saved profile, which appears as
 * an option in comExisting. Picking that option fills and locks the fields from m_profile and
 * clears newProfile. btnOK_Click then validates the card, creates a profile when newProfile is
 * set, and authorizes the quote amount. It next sends a CardInfo record through RG69Q and reverses
 * the authorization if that fails. Results go into the m_ fields and m_CCStatus; ShipForm and
 * m_quote come from the third constructor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using OnlineQuotes_CALVOBEX.CreditCard;
using OnlineQuotes_CALVOBEX.commitquote;

namespace OnlineQuotes_CALVOBEX
{
	public class CreditCardForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Matches one or more consecutive asterisks, the character loadStoredCC and
		/// comExisting_SelectedIndexChanged use to mask card numbers.
		/// </summary>
		private const string REGEX_ADDRESS = "([*]+)";

		private const string testOqEnvVar = "TEST_OQ";			// environment var to determine test or live
		private const string commitQuoteUrlEnvVar = "CommitQuote_URL_CALVOBEX";
		private const string creditcardUrlEnvVar = "CreditCard_URL";

		/// <summary>
		/// Every service call picks its URL the same way: a non-empty override from the environment
		/// wins; otherwise TEST_OQ must equal exactly "true" (case-sensitive) to pick the test URL;
		/// any other value, or no variable at all, picks production.
		/// </summary>
		private string TEST_URL = "https://www.quotes.example/apps/secure/commitquotetest/commitquote.asmx";
		private string DEBUG_URL = "http://localhost:2411/apps/secure/commitquotetest/commitquote.asmx";
		private string PROD_URL = "https://www.quotes.example/apps/secure/commitquote8/commitquote.asmx";

		private string CC_TEST_URL = "https://www.quotes.example/apps/secure/commitquotetest/creditcard.asmx";
		private string CC_DEBUG_URL = "https://web1.quotes.example/apps/secure/commitquotetest2/creditcard.asmx";
		private string CC_PROD_URL = "https://www.quotes.example/apps/secure/commitquote8/creditcard.asmx";

		/// <summary>
		/// Result fields, filled by btnOK_Click only after the whole payment sequence finishes, and
		/// reset by ClearForm.
		/// </summary>
		internal string m_CCNumber = "";
		internal string m_CVV = "";
		internal string m_CCType = "";
		internal string m_NameOnCC = "";
		internal string m_BillingZip = "";
		internal string m_ExpDateMonth = "";
		internal string m_ExpDateYear = "";

		/// <summary>
		/// Set to ccOK on OK and to ccCancelled on Cancel; before either button it holds the enum
		/// default, which is ccOK as its first member.
		/// </summary>
		internal ReturnCode m_CCStatus;

		/// <summary>
		/// Two parallel ship-via vocabularies: numeric strings and two-letter codes. GetShipEst
		/// accepts both, while the cartyp switch in btnOK_Click matches only the letter codes.
		/// </summary>
		internal const string SHIP_BEST_WAY = "0";
		internal const string SHIP_WILL_CALL = "1";
		internal const string SHIP_UPS_GROUND = "2";
		internal const string SHIP_UPS_NEXT_DAY_AIR = "3";
		internal const string SHIP_UPS_SECOND_DAY_AIR = "4";
		internal const string SHIP_UPS_3_DAY_SELECT = "5";
		internal const string SHIP_PARCEL_POST = "6";
		internal const string SHIP_FEDEX_OVERNIGHT = "7";
		internal const string SHIP_FEDEX_SECOND_DAY = "8";
		internal const string SHIP_OTHER = "9";
		internal const string SHIP_FOB_MANUFACTURER = "10";

		internal const string SHIP_BEST_WAY_CODE = "BW";
		internal const string SHIP_WILL_CALL_CODE = "WC";
		internal const string SHIP_UPS_GROUND_CODE = "UP";
		internal const string SHIP_UPS_NEXT_DAY_AIR_CODE = "U1";
		internal const string SHIP_UPS_SECOND_DAY_AIR_CODE = "U2";
		internal const string SHIP_UPS_3_DAY_SELECT_CODE = "U3";
		internal const string SHIP_PARCEL_POST_CODE = "PP";
		internal const string SHIP_FEDEX_OVERNIGHT_CODE = "F1";
		internal const string SHIP_FEDEX_SECOND_DAY_CODE = "F2";

		/// <summary>
		/// Padded to four characters like the other card constants; GetCardType trims it before
		/// comparing, but GetCardTypeDesc returns it padded.
		/// </summary>
		internal const string MC = "MC  ";
		internal const string VISA = "VISA";
		internal const string DISC = "DISC";
		internal const string AMEX = "AMEX";

		private bool m_IsInternalAccount;
		internal string m_branch = "";
		internal string m_country = "";
		internal string m_currency = "";
		private System.Windows.Forms.Label lblCCNumber;
		private System.Windows.Forms.Label lblHeading;
		private System.Windows.Forms.TextBox tbxCCNumber;
		private System.Windows.Forms.Label lblCVV;
		private System.Windows.Forms.TextBox tbxCVV;
		private System.Windows.Forms.Label lblExpDate;
		private System.Windows.Forms.Label lblCCType;
		private System.Windows.Forms.ComboBox comCCType;
		private System.Windows.Forms.Label lblNameOnCC;
		private System.Windows.Forms.Label lblBillingZip;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TextBox tbxNameOnCC;
		private System.Windows.Forms.TextBox tbxBillingZip;
		private System.Windows.Forms.ComboBox comExpDateMonth;
		private System.Windows.Forms.ComboBox comExpDateYear;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbxLNameOnCC;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbxAddressOnCC;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox tbxCityOnCC;
		private System.Windows.Forms.TextBox tbxStateOnCC;
		private CheckBox chkRemember;
		private Label lblExisting;
		private ComboBox comExisting;
		/// <summary>
		/// The order matters here: InitializeComponent must run before the loaders because they
		/// fill its controls. The URLs must be read before loadStoredCC because it uses
		/// creditcardUrl. m_quote stays null with this constructor.
		/// </summary>
		internal CreditCardForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			loadCCType();

			loadCCExpDateMonth();

			loadCCExpDateYear();

			m_IsInternalAccount = false;

			commitQuoteUrl = System.Environment.GetEnvironmentVariable(commitQuoteUrlEnvVar) ?? "";
			creditcardUrl = System.Environment.GetEnvironmentVariable(creditcardUrlEnvVar) ?? "";

			loadStoredCC();

		}

		internal CreditCardForm(bool IsInternalAccount)
		{
			
			InitializeComponent();


			m_IsInternalAccount = IsInternalAccount;
			IsInternalAccount = m_IsInternalAccount;
			loadCCType();

			loadCCExpDateMonth();

			loadCCExpDateYear();

			commitQuoteUrl = System.Environment.GetEnvironmentVariable(commitQuoteUrlEnvVar) ?? "";
			creditcardUrl = System.Environment.GetEnvironmentVariable(creditcardUrlEnvVar) ?? "";

			loadStoredCC();

		}

		/// <summary>
		/// Supplies AccountNumber for profile lookup and CardInfo, SalesAmount for every amount
		/// sent, and QuoteNumber for refno and revno.
		/// </summary>
		internal OnlineQuotes_CALVOBEX.commitquote.Quote m_quote;
		/// <summary>
		/// Profile returned by LoadPrevCC. Every value sent while newProfile is false comes from
		/// here instead of from the controls.
		/// </summary>
		internal CCProfile m_profile;
		internal ShipForm ShipForm;
		/// <summary>
		/// True means the typed values are used and a new profile is created first;
		/// comExisting_SelectedIndexChanged sets it false when the saved card is chosen.
		/// </summary>
		internal bool newProfile = true;
		/// <summary>
		/// The only constructor that sets ShipForm and m_quote. btnOK_Click reads branch, country,
		/// currency, account, email and ship-via from ShipForm.
		/// </summary>
		internal CreditCardForm(bool IsInternalAccount, ShipForm ShipForm, OnlineQuotes_CALVOBEX.commitquote.Quote quote)
		{

			InitializeComponent();

			this.ShipForm = ShipForm;
			
			m_quote = quote;

			m_IsInternalAccount = IsInternalAccount;
			IsInternalAccount = m_IsInternalAccount;
			loadCCType();

			loadCCExpDateMonth();

			loadCCExpDateYear();

			commitQuoteUrl = System.Environment.GetEnvironmentVariable(commitQuoteUrlEnvVar) ?? "";
			creditcardUrl = System.Environment.GetEnvironmentVariable(creditcardUrlEnvVar) ?? "";

			loadStoredCC();

		}


		/// <summary>
		/// Stays true unless RG69Q returns true in btnOK_Click.
		/// </summary>
		internal bool m_EN63 = true;

		/// <summary>
		/// Builds a credit card client and looks up the account's saved card. The lookup fills
		/// comExisting only when a profile with a non-empty cardType comes back.
		/// </summary>
		void loadStoredCC()
		{
			OnlineQuotes_CALVOBEX.CreditCard.creditcard creditCard = new OnlineQuotes_CALVOBEX.CreditCard.creditcard();

			if (creditcardUrl.Length > 0)
			{
				creditCard.Url = creditcardUrl;
			}

			else if (System.Environment.GetEnvironmentVariable(testOqEnvVar) == "true")
			{
				creditCard.Url = CC_TEST_URL;
			}

			else
			{
				creditCard.Url = CC_PROD_URL;
			}

			try
			{
				// If this throws, for example because m_quote is null, the empty catch leaves
				// m_profile unchanged and comExisting unfilled.
				OnlineQuotes_CALVOBEX.CreditCard.CCProfile profile = creditCard.LoadPrevCC(m_quote.AccountNumber);
				m_profile = profile;
				if(profile!=null)
				if (profile.cardType != "")
				{
					// Twelve asterisks are prefixed to the trimmed stored number; a stored "1234"
					// becomes "************1234", sixteen characters, which matches tbxCCNumber's
					// MaxLength.
					string ccNum = "************" + profile.number.Trim();
					string ccCode = profile.cardType.Trim();
					string ccDesc = GetCardTypeDesc(ccCode);
					
					// The list is rebuilt with "No" first, so the saved card is always index 1.
					// For a Visa profile it reads "VISA: ************1234".
					comExisting.Items.Clear();
					comExisting.Items.Add("No");
					comExisting.Items.Add(ccDesc + ": " + ccNum);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// The item texts are also what GetCardType receives, through SelectedItem; "PELDAVEL
		/// Credit Card" maps to an empty code there.
		/// </summary>
		private void loadCCType()
		{
			comCCType.Items.Add("American Express");
			comCCType.Items.Add("Visa");
			comCCType.Items.Add("Discover");
			comCCType.Items.Add("MasterCard");
			comCCType.Items.Add("PELDAVEL Credit Card");
			comCCType.SelectedIndex = 0;
		}

		/// <summary>
		/// Offers the current year and the nine years after it, as strings; index 0 is the current
		/// year.
		/// </summary>
		private void loadCCExpDateYear()
		{
			for(int i = 0; i < 10; i++)
			{
				comExpDateYear.Items.Add((System.DateTime.Now.Year + i).ToString());
			}
		}

		/// <summary>
		/// Months 1 to 9 are added as zero-padded strings ("01".."09"), while 10 to 12 are added as
		/// boxed ints. SelectedItem.ToString() still yields "10", "11" or "12".
		/// </summary>
		private void loadCCExpDateMonth()
		{
			for(int i = 1; i < 13; i++)
			{
				if(i < 10)
					comExpDateMonth.Items.Add("0" + i.ToString());
				else
					comExpDateMonth.Items.Add(i);
			}
		}

		/// <summary>
		/// Runs the payment sequence: URL choice, field checks, card check, optional profile
		/// creation, authorization, the RG69Q record, and a reversal if that record fails. Any
		/// early return leaves the form open with m_CCStatus unchanged.
		/// </summary>
		internal void btnOK_Click(object sender, System.EventArgs e)
		{
			string ret = "";

			Regex ccRegex = new Regex(REGEX_ADDRESS);

			CommitQuote processor = new CommitQuote();

			if (commitQuoteUrl.Length > 0)
			{
				processor.Url = commitQuoteUrl;
			}

			else if (System.Environment.GetEnvironmentVariable(testOqEnvVar) == "true")
			{
				processor.Url = TEST_URL;
			}

			else
			{
				processor.Url = PROD_URL;
			}
			
			// The checks run in order, and the first empty field shows its message and stops.
			if(comCCType.Text.Trim().Length ==0)
			{
				MessageBox.Show("Please select Credit Card.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			if(tbxCCNumber.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter a Credit Card Number.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			// CVV may be empty only when "PELDAVEL Credit Card" is selected; the saved-card path
			// fills tbxCVV with a placeholder so this passes.
			if(tbxCVV.Text.Trim().Length == 0 && comCCType.Text.Trim() !="PELDAVEL Credit Card" )
			{
				MessageBox.Show("Please enter a CVV Number.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			// The name and address checks compare the raw Text with "", so whitespace-only input
			// passes them, unlike the trimmed checks around them.
			if(tbxNameOnCC.Text == "")
			{
				MessageBox.Show("Please enter the Name.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			if (tbxLNameOnCC.Text == "")
			{
				MessageBox.Show("Please enter the Last Name.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			if (tbxAddressOnCC.Text == "")
			{
				MessageBox.Show("Please enter the Address.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			if (tbxCityOnCC.Text == "")
			{
				MessageBox.Show("Please enter the City.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			if (tbxStateOnCC.Text == "")
			{
				MessageBox.Show("Please enter the State.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			if(tbxBillingZip.Text.Trim().Length ==0)
			{
				MessageBox.Show("Please enter a Zip.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			try
			{
				// An empty return means the card passed; any other text is shown as the reason and
				// stops the sequence.
				ret = processor.checkBankCardInfo(comCCType.Text.Trim(), tbxCCNumber.Text.Trim(), tbxCVV.Text.Trim(), tbxBillingZip.Text.Trim(), tbxNameOnCC.Text.Trim(), comExpDateMonth.Text, comExpDateYear.Text);
				
				if(ret!="")
				{
					MessageBox.Show(ret,"Credit Card Information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				#region Profile
				string newProf = "";
				string newref = "";
				string newtoken = "";
				string newAuthCode="";
			

				bool EN67;

				// Creates the profile with a fixed orderTot of 100 and zero freight and tax;
				// saveProf is "1" or "0" from chkRemember.
				if (newProfile)
				{
					newProfile = true;

					CCRequestInfo request = new CCRequestInfo();
					CCObj newCC = new CCObj();
					newCC = new CCObj();
					newCC.branch = ShipForm.m_Branch;
					newCC.cardNum = tbxCCNumber.Text.Trim();
					newCC.cardType = comCCType.SelectedItem.ToString();
					newCC.ccAddr = tbxAddressOnCC.Text.Trim();
					newCC.ccCity = tbxCityOnCC.Text.Trim();
					newCC.ccCountry = ShipForm.m_Country;
					newCC.ccCurrency = ShipForm.m_Currency;
					newCC.ccFname = tbxNameOnCC.Text.Trim();
					newCC.ccLname = tbxLNameOnCC.Text.Trim();
					newCC.ccMonth = comExpDateMonth.SelectedItem.ToString();
					newCC.ccProfileID = "";
					newCC.ccReqID = "";
					newCC.ccReqToken = "";
					newCC.ccState = tbxStateOnCC.Text.Trim();
					newCC.ccYear = comExpDateYear.SelectedItem.ToString();
					newCC.ccZip = tbxBillingZip.Text.Trim();
					newCC.cust = ShipForm.m_AccountNumber;
					newCC.cvv = tbxCVV.Text.Trim();
					newCC.email = ShipForm.m_EmailAddress;
					newCC.frtAmt = 0;
					newCC.orderTot = 100;
					newCC.refNo = "";
					newCC.reqType = "";
					newCC.saveProf = chkRemember.Checked ? "1" : "0";
					newCC.shipEst = GetShipEst(ShipForm.m_ShipVia);
					newCC.shipVia = ShipForm.m_ShipVia;
					newCC.taxAmt = 0;

					OnlineQuotes_CALVOBEX.CreditCard.creditcard creditCard = new OnlineQuotes_CALVOBEX.CreditCard.creditcard();
					if (creditcardUrl.Length > 0)
					{
						creditCard.Url = creditcardUrl;
					}

					else if (System.Environment.GetEnvironmentVariable(testOqEnvVar) == "true")
					{
						creditCard.Url = CC_TEST_URL;
					}

					else
					{
						creditCard.Url = CC_PROD_URL;
					}

					request = creditCard.CreateProfile(newCC);

					// Only error code "100" counts as success; anything else shows m_ErrorCodeDesc
					// and returns before authorization.
					if (request.m_ErrorCode.Trim() != "100")
					{

						MessageBox.Show(request.m_ErrorCodeDesc, "Credit Card Error");
						return;

					}
					// These IDs feed ccObject below as ccProfileID, ccReqID and ccReqToken.
					newref = request.m_RequestID;
					newProf = request.m_ProfileID;
					newtoken = request.m_RequestToken;
					newAuthCode = request.m_AuthCode;

				}

				// Each field comes from the controls when newProfile is true and from m_profile
				// otherwise. Request ID and token are sent only for a new profile; orderTot is the
				// real quote amount.
				CCRequestInfo requestInfo = new CCRequestInfo();
				CCObj ccObject = new CCObj();
				ccObject = new CCObj();
				ccObject.branch = ShipForm.m_Branch;
				ccObject.cardNum = newProfile ? tbxCCNumber.Text.Trim() : m_profile.number;
				ccObject.cardType = newProfile ? comCCType.SelectedItem.ToString() : m_profile.cardType;
				ccObject.ccAddr = newProfile ? tbxAddressOnCC.Text.Trim() : m_profile.billAddr;
				ccObject.ccCity = newProfile ? tbxCityOnCC.Text.Trim() : m_profile.billCity;
				ccObject.ccCountry = newProfile ? ShipForm.m_Country : m_profile.billCntry;
				ccObject.ccCurrency = newProfile ? ShipForm.m_Currency : m_profile.currency;
				ccObject.ccFname = newProfile ? tbxNameOnCC.Text.Trim() : m_profile.firstName;
				ccObject.ccLname = newProfile ? tbxLNameOnCC.Text.Trim() : m_profile.lastName;
				ccObject.ccMonth = newProfile ? comExpDateMonth.SelectedItem.ToString() : m_profile.expMonth;
				ccObject.ccProfileID = newProfile ? newProf : m_profile.ccProfileID;
				ccObject.ccReqID = newProfile ? newref : "";
				ccObject.ccReqToken = newProfile ? newtoken : "";
				ccObject.ccState = newProfile ? tbxStateOnCC.Text.Trim() : m_profile.billState;
				ccObject.ccYear = newProfile ? comExpDateYear.SelectedItem.ToString() : m_profile.expYear;
				ccObject.ccZip = newProfile ? tbxBillingZip.Text.Trim() : m_profile.billZip;
				ccObject.cust = ShipForm.m_AccountNumber;
				ccObject.cvv = newProfile ? tbxCVV.Text.Trim() : m_profile.cvn;
				ccObject.email = ShipForm.m_EmailAddress;
				ccObject.frtAmt = 0;
				ccObject.orderTot = Convert.ToDouble(m_quote.SalesAmount);
				ccObject.refNo = "";
				ccObject.reqType = "";
				ccObject.saveProf = (chkRemember.Checked ? "1" : "0");
				ccObject.shipEst = GetShipEst(ShipForm.m_ShipVia);
				ccObject.shipVia = ShipForm.m_ShipVia;
				ccObject.taxAmt = 0;

				OnlineQuotes_CALVOBEX.CreditCard.creditcard panda = new OnlineQuotes_CALVOBEX.CreditCard.creditcard();
				if (creditcardUrl.Length > 0)
				{
					panda.Url = creditcardUrl;
				}

				else if (System.Environment.GetEnvironmentVariable(testOqEnvVar) == "true")
				{
					panda.Url = CC_TEST_URL;
				}

				else
				{
					panda.Url = CC_PROD_URL;
				}


				// After authorization succeeds, its IDs and auth code replace those from
				// CreateProfile and are the ones placed into CardInfo.
				requestInfo = panda.Authorize(ccObject);

				if (requestInfo.m_ErrorCode.Trim() != "100")
				{

					MessageBox.Show(requestInfo.m_ErrorCodeDesc, "Credit Card Error");
					return;

				}
				newref = requestInfo.m_RequestID;
				newProf = requestInfo.m_ProfileID;
				newtoken = requestInfo.m_RequestToken;
				newAuthCode = requestInfo.m_AuthCode;

				// Any exception while building or sending CardInfo sets EN67 to false, which
				// triggers the reversal below.
				try
				{


					OnlineQuotes_CALVOBEX.CreditCard.CardInfo CreditCardParameter = new OnlineQuotes_CALVOBEX.CreditCard.CardInfo();

					CreditCardParameter.cust = m_quote.AccountNumber;
					CreditCardParameter.proid = newProfile ? newProf : m_profile.ccProfileID;
					// A new card maps the list text through GetCardType ("Visa" gives "V"); a
					// saved card uses its stored cardType.
					CreditCardParameter.cccde = (newProfile ? GetCardType(comCCType.SelectedItem.ToString()) : m_profile.cardType).ToUpper();
					// A saved card is always retained as "P"; a new card is "P" only when
					// chkRemember is checked, otherwise "T".
					if (!newProfile)
					{
						CreditCardParameter.retain = "P";
					}
					else
					{
						CreditCardParameter.retain = chkRemember.Checked ? "P" : "T";
					}

					CreditCardParameter.seqno = newProfile ? 1 : 0;

					string last4digits = "";
					// Keeps the last four characters, so "4111111111111111" gives "1111". A value
					// shorter than four throws, and the catch then triggers the reversal.
					if (newProfile)
						last4digits = tbxCCNumber.Text.Trim().Substring(tbxCCNumber.Text.Trim().Length - 4, 4);
					else
						last4digits = m_profile.number.Substring(m_profile.number.Length - 4, 4);

					CreditCardParameter.ccnmbr = last4digits;
					CreditCardParameter.ccvcde = newProfile ? tbxCVV.Text.Trim() : m_profile.cvn;
					CreditCardParameter.ccexmm = newProfile ? comExpDateMonth.SelectedItem.ToString() : m_profile.expMonth;
					CreditCardParameter.ccexyy = newProfile ? comExpDateYear.SelectedItem.ToString() : m_profile.expYear;
					CreditCardParameter.ccfnm = (newProfile ? tbxNameOnCC.Text.Trim() : m_profile.firstName).ToUpper();
					CreditCardParameter.cclnm = (newProfile ? tbxLNameOnCC.Text.Trim() : m_profile.lastName).ToUpper();
					CreditCardParameter.ccaddr = (newProfile ? tbxAddressOnCC.Text.Trim() : m_profile.billAddr).ToUpper();
					CreditCardParameter.cccty = (newProfile ? tbxCityOnCC.Text.Trim() : m_profile.billCity).ToUpper();
					CreditCardParameter.ccste = (newProfile ? tbxStateOnCC.Text.Trim() : m_profile.billState).ToUpper();
					CreditCardParameter.cczip = (newProfile ? tbxBillingZip.Text.Trim() : m_profile.billZip).ToUpper();
					CreditCardParameter.cccntry = (newProfile ? ShipForm.m_Country : m_profile.billCntry).ToUpper();
					CreditCardParameter.email = ShipForm.m_EmailAddress.ToUpper();


					// Converts the amount to whole cents by formatting with two invariant decimals
					// and removing the point; 123.4 becomes "123.40" and then 12340.
					string strCreditLimit = m_quote.SalesAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

					CreditCardParameter.crlmt = Convert.ToInt32(strCreditLimit.Replace(".", ""));

					// ToOADate is a day count with the time as a fraction. Convert.ToInt16 rounds,
					// so subtracting one more after noon gives the same integer all day. For
					// example, N+0.3 minus 25568 and N+0.7 minus 25569 both round to N-25568.
					short entryDate = 0;
					if (System.DateTime.Now.Hour >= 12)
						entryDate = Convert.ToInt16(System.DateTime.Now.ToOADate() - 25569);
					else
						entryDate = Convert.ToInt16(System.DateTime.Now.ToOADate() - 25568);
					CreditCardParameter.dteent = entryDate;

					// Takes the first six characters of the quote number, uppercased; a shorter
					// quote number throws and leads to the reversal.
					CreditCardParameter.refno = m_quote.QuoteNumber.Substring(0, 6).ToUpper();
					CreditCardParameter.reftyp = "R";
					CreditCardParameter.revno = m_quote.QuoteNumber.Substring(0, 6).ToUpper();
					CreditCardParameter.order = "";

					CreditCardParameter.cust = m_quote.AccountNumber;
					CreditCardParameter.cccde = newProfile ? GetCardType(comCCType.SelectedItem.ToString()) : m_profile.cardType;
					CreditCardParameter.ccnmbr = last4digits;
					CreditCardParameter.ccvcde = newProfile ? tbxCVV.Text.Trim() : m_profile.cvn;
					CreditCardParameter.ccexmm = newProfile ? comExpDateMonth.SelectedItem.ToString() : m_profile.expMonth;
					CreditCardParameter.ccexyy = newProfile ? comExpDateYear.SelectedItem.ToString() : m_profile.expYear;
					CreditCardParameter.ccfnm = (newProfile ? tbxNameOnCC.Text.Trim() : m_profile.firstName).ToUpper();
					CreditCardParameter.cclnm = (newProfile ? tbxLNameOnCC.Text.Trim() : m_profile.lastName).ToUpper();
					CreditCardParameter.ccaddr = (newProfile ? tbxAddressOnCC.Text.Trim() : m_profile.billAddr).ToUpper();
					CreditCardParameter.cccty = (newProfile ? tbxCityOnCC.Text.Trim() : m_profile.billCity).ToUpper();
					CreditCardParameter.ccste = (newProfile ? tbxStateOnCC.Text.Trim() : m_profile.billState).ToUpper();
					CreditCardParameter.cczip = (newProfile ? tbxBillingZip.Text.Trim() : m_profile.billZip).ToUpper();
					CreditCardParameter.cccntry = (newProfile ? ShipForm.m_Country : m_profile.billCntry).ToUpper();
					// Currency is the last of these fields, and for a new card it comes from
					// ShipForm.
					CreditCardParameter.curncy = (newProfile ? ShipForm.m_Currency : m_profile.currency).ToUpper() ;
					CreditCardParameter.sbr = ShipForm.m_Branch;
					CreditCardParameter.bbr = ShipForm.m_Branch;
					CreditCardParameter.svcde = ShipForm.m_ShipVia.ToUpper();

					// Compares the uppercased ship-via with the letter codes, so "u1" gives "Air".
					// Numeric ship-via values fall to the default "None", unlike GetShipEst, which
					// maps them to Ground or Air.
					switch (ShipForm.m_ShipVia.ToUpper())
					{
						case SHIP_BEST_WAY_CODE:
						case SHIP_WILL_CALL_CODE:
							CreditCardParameter.cartyp = "None";
							break;

						case SHIP_UPS_GROUND_CODE:
						case SHIP_UPS_3_DAY_SELECT_CODE:
						case SHIP_PARCEL_POST_CODE:
							CreditCardParameter.cartyp = "Ground";
							break;

						case SHIP_UPS_NEXT_DAY_AIR_CODE:
						case SHIP_UPS_SECOND_DAY_AIR_CODE:
						case SHIP_FEDEX_OVERNIGHT_CODE:
						case SHIP_FEDEX_SECOND_DAY_CODE:
							CreditCardParameter.cartyp = "Air";
							break;

						default:
							CreditCardParameter.cartyp = "None";
							break;
					}

					CreditCardParameter.authct = 1;
					
					// Same cents conversion as crlmt; the authorized amount equals the sales
					// amount, and tax, freight and invoice amounts are zero.
					string strSlsamt = m_quote.SalesAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
					CreditCardParameter.slsamt = Convert.ToInt32(strSlsamt.Replace(".", ""));
					CreditCardParameter.taxamt = 0;
					CreditCardParameter.frtamt = 0;
					CreditCardParameter.authamt = CreditCardParameter.slsamt;
					CreditCardParameter.invamt = 0;
					
					// Same rounding as entryDate, so authdt and dteent hold the same day number.
					short AS400Offset = 0;
					if (System.DateTime.Now.Hour >= 12)
						AS400Offset = Convert.ToInt16(System.DateTime.Now.ToOADate() - 25569);
					else
						AS400Offset = Convert.ToInt16(System.DateTime.Now.ToOADate() - 25568);
					CreditCardParameter.authdt = AS400Offset;
					// Hour without padding followed by a two-digit minute: 9:05 gives "905" and
					// 905, while 14:30 gives 1430.
					CreditCardParameter.authtm = Convert.ToInt16(
					DateTime.Now.Hour.ToString() + string.Format("{0:00}", DateTime.Now.Minute));
					// Seven more than authdt, in the same day units.
					CreditCardParameter.authex = Convert.ToInt16(AS400Offset + 7);
					CreditCardParameter.proid = newProfile ? newProf : m_profile.ccProfileID;
					CreditCardParameter.reqid = newref;
					CreditCardParameter.reqtok = newtoken;
					CreditCardParameter.authid = newAuthCode;
					
					OnlineQuotes_CALVOBEX.CreditCard.creditcard panda1 = new OnlineQuotes_CALVOBEX.CreditCard.creditcard();
					if (creditcardUrl.Length > 0)
					{
						panda1.Url = creditcardUrl;
					}

					else if (System.Environment.GetEnvironmentVariable(testOqEnvVar) == "true")
					{
						panda1.Url = CC_TEST_URL;
					}

					else
					{
						panda1.Url = CC_PROD_URL;
					}

					// Its bool result alone decides whether the authorization is kept or reversed.
					EN67 = panda1.RG69Q(CreditCardParameter);
				}
				catch
				{
					EN67 = false;
				}

				if (EN67)
				{
					m_EN63 = false;
				}
				
				// Rebuilds the same request as ccObject and asks for a reversal. A non-"100" code
				// shows the error and returns; success falls through to the result fields below.
				if (!EN67)
				{
					CCRequestInfo requestReveseInfo = new CCRequestInfo();
					CCObj ccreverseObject = new CCObj();
					ccreverseObject = new CCObj();
					ccreverseObject.branch = ShipForm.m_Branch;
					ccreverseObject.cardNum = newProfile ? tbxCCNumber.Text.Trim(): m_profile.number;
					ccreverseObject.cardType = newProfile ? comCCType.SelectedItem.ToString() : m_profile.cardType;
					ccreverseObject.ccAddr = newProfile ? tbxAddressOnCC.Text.Trim() : m_profile.billAddr;
					ccreverseObject.ccCity = newProfile ? tbxCityOnCC.Text.Trim() : m_profile.billCity;
					ccreverseObject.ccCountry = newProfile ? ShipForm.m_Country : m_profile.billCntry;
					ccreverseObject.ccCurrency = newProfile ? ShipForm.m_Currency : m_profile.currency;
					ccreverseObject.ccFname = newProfile ? tbxNameOnCC.Text.Trim() : m_profile.firstName;
					ccreverseObject.ccLname = newProfile ? tbxLNameOnCC.Text.Trim() : m_profile.lastName;
					ccreverseObject.ccMonth = newProfile ? comExpDateMonth.SelectedItem.ToString() : m_profile.expMonth;
					ccreverseObject.ccProfileID = newProfile ? newProf:m_profile.ccProfileID;
					ccreverseObject.ccReqID = newProfile? newref : "";
					ccreverseObject.ccReqToken = newProfile ? newtoken : "";
					ccreverseObject.ccState = newProfile ? tbxStateOnCC.Text.Trim() : m_profile.billState;
					ccreverseObject.ccYear = newProfile ? comExpDateYear.SelectedItem.ToString() : m_profile.expYear;
					ccreverseObject.ccZip = newProfile ? tbxBillingZip.Text.Trim() : m_profile.billZip;
					ccreverseObject.cust = ShipForm.m_AccountNumber;
					ccreverseObject.cvv = newProfile ? tbxCVV.Text.Trim() : m_profile.cvn;
					ccreverseObject.email = ShipForm.m_EmailAddress;
					ccreverseObject.frtAmt = 0;
					ccreverseObject.orderTot = Convert.ToDouble(m_quote.SalesAmount);
					ccreverseObject.refNo = "";
					ccreverseObject.reqType = "";
					ccreverseObject.saveProf = (chkRemember.Checked ? "1" : "0");
					ccreverseObject.shipEst = GetShipEst(ShipForm.m_ShipVia);
					ccreverseObject.shipVia = ShipForm.m_ShipVia;
					ccreverseObject.taxAmt = 0;

					OnlineQuotes_CALVOBEX.CreditCard.creditcard panda1 = new OnlineQuotes_CALVOBEX.CreditCard.creditcard();
					if (creditcardUrl.Length > 0)
					{
						panda1.Url = creditcardUrl;
					}

					else if (System.Environment.GetEnvironmentVariable(testOqEnvVar) == "true")
					{
						panda1.Url = CC_TEST_URL;
					}

					else
					{
						panda1.Url = CC_PROD_URL;
					}


					requestReveseInfo = panda1.RevAuthorize(ccreverseObject);

					if (requestReveseInfo.m_ErrorCode.Trim() != "100")
					{

						MessageBox.Show(requestReveseInfo.m_ErrorCodeDesc, "Credit Card Error");
						return;

					}
					newref = requestReveseInfo.m_RequestID;
					newProf = requestReveseInfo.m_ProfileID;
					newtoken = requestReveseInfo.m_RequestToken;
					newAuthCode = requestReveseInfo.m_AuthCode;
				}

				#endregion
			}
			catch(System.Exception XcptnCode)
			{
				MessageBox.Show("The credit card could not be processed. " + XcptnCode.Message, "Credit Card Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// Reached after either RG69Q success or a successful reversal; m_EN63 tells the two
			// apart. For a saved card, m_CCNumber holds the masked text from the box. Hide keeps
			// the object, so these fields stay readable.
			m_CCNumber = tbxCCNumber.Text.Trim();
			m_CCType = comCCType.Text.Trim();
			m_BillingZip = tbxBillingZip.Text.Trim();
			m_CVV = tbxCVV.Text.Trim();
			m_ExpDateMonth = comExpDateMonth.Text.ToString();
			m_ExpDateYear = comExpDateYear.Text.ToString();
			m_NameOnCC = tbxNameOnCC.Text.Trim();
			m_CCStatus = ReturnCode.ccOK;
			this.Hide();
		}

		/// <summary>
		/// Maps a ship-via value to "Ground" or "Air   " (padded to six characters). "9", "10",
		/// "UP" and "U3" give Ground; "3" and "F1" give Air; "1", "WC" and unknown values give "".
		/// </summary>
		internal string GetShipEst(string shipViaCode)
		{
			string shipEst = "";
			if (shipViaCode == SHIP_BEST_WAY || shipViaCode == SHIP_FOB_MANUFACTURER ||
				shipViaCode == SHIP_OTHER || shipViaCode == SHIP_PARCEL_POST ||
				shipViaCode == SHIP_UPS_3_DAY_SELECT || shipViaCode == SHIP_UPS_GROUND ||
				shipViaCode == SHIP_BEST_WAY_CODE || shipViaCode == SHIP_PARCEL_POST_CODE ||
				shipViaCode == SHIP_UPS_3_DAY_SELECT_CODE || shipViaCode == SHIP_UPS_GROUND_CODE)
			{
				shipEst = "Ground";
			}

			else if (shipViaCode == SHIP_FEDEX_OVERNIGHT || shipViaCode == SHIP_FEDEX_SECOND_DAY ||
				shipViaCode == SHIP_UPS_NEXT_DAY_AIR || shipViaCode == SHIP_UPS_SECOND_DAY_AIR ||
				shipViaCode == SHIP_FEDEX_OVERNIGHT_CODE || shipViaCode == SHIP_FEDEX_SECOND_DAY_CODE ||
				shipViaCode == SHIP_UPS_NEXT_DAY_AIR_CODE || shipViaCode == SHIP_UPS_SECOND_DAY_AIR_CODE)
			{
				shipEst = "Air   ";
			}

			return shipEst;
		}

		/// <summary>
		/// Matches case-insensitively against both codes and list texts: "mc" or "MasterCard" gives
		/// "M", "Visa" gives "V", "Discover" gives "D", "AMEX" gives "A". Anything else gives "".
		/// </summary>
		internal static string GetCardType(string desc)
		{
			string code = "";
			if (string.Compare(desc, MC.Trim(), true) == 0 || string.Compare(desc, "MasterCard", true) == 0)
			{
				code = "M";
			}
			else if (string.Compare(desc, VISA.Trim(), true) == 0)
			{
				code = "V";
			}
			else if (string.Compare(desc, DISC.Trim(), true) == 0 || string.Compare(desc, "Discover", true) == 0)
			{
				code = "D";
			}
			else if (string.Compare(desc, AMEX.Trim(), true) == 0 || string.Compare(desc, "American Express", true) == 0)
			{
				code = "A";
			}

			return code;
		}

		/// <summary>
		/// Turns a stored type into the short label shown in comExisting. "m" or "MC" returns "MC
		/// " with its padding; an unmatched value such as "MASTERCARD" returns "".
		/// </summary>
		internal string GetCardTypeDesc(string cardType)
		{
			string ccDesc = "";
			switch (cardType.ToUpper().Trim())
			{
				case "V":
				case "VISA":
					ccDesc = "VISA";
					break;

				case "M":
				case "MC":
				case "MASTER CARD":
					ccDesc = MC;
					break;

				case "D":
				case "DISC":
				case "DISCOVER":
					ccDesc = "DISC";
					break;

				case "A":
				case "AMEX":
				case "AMERICAN EXPRESS":
					ccDesc = "AMEX";
					break;

				default:
					break;
			}

			return ccDesc;
		}


		/// <summary>
		/// btnCancel is also the form's CancelButton, so Esc runs this too. Only the result fields
		/// are reset, not the controls.
		/// </summary>
		internal void btnCancel_Click(object sender, System.EventArgs e)
		{
			ClearForm();

			m_CCStatus = ReturnCode.ccCancelled;

			this.Hide();
		}

		/// <summary>
		/// Selects the first card type, month "01" and the current year each time the form loads.
		/// </summary>
		private void CreditCardForm_Load(object sender, System.EventArgs e)
		{
			comCCType.SelectedIndex = 0;
			comExpDateMonth.SelectedIndex = 0;
			comExpDateYear.SelectedIndex = 0;
		}

		/// <summary>
		/// Month and year are reset to the current date without padding, so March gives "3", unlike
		/// the "03" the month list offers.
		/// </summary>
		internal void ClearForm()
		{
			m_BillingZip= "";
			m_CCNumber= "";
			m_CCType= "";
			m_CVV= "";
			m_ExpDateMonth= System.DateTime.Now.Month.ToString();
			m_ExpDateYear= System.DateTime.Now.Year.ToString();
			m_NameOnCC= "";
		}

		private void comCCType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			
		}

		private void label1_Click(object sender, EventArgs e)
		{

		}
		
		/// <summary>
		/// Outcome read from m_CCStatus after the form hides.
		/// </summary>
		internal enum ReturnCode
		{
			ccOK,
			ccCancelled,
			ccUnknown
		}

		/// <summary>
		/// Set by every constructor from CommitQuote_URL_CALVOBEX; empty means btnOK_Click falls
		/// back to the test or production URL.
		/// </summary>
		private string commitQuoteUrl;

		/// <summary>
		/// "No" (compared case-insensitively) clears and unlocks every field for a new card; the
		/// other entry fills the fields from m_profile and locks them. Both branches set newProfile
		/// to match.
		/// </summary>
		private void comExisting_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (string.Compare(comExisting.SelectedItem.ToString(), "No", true) == 0)
			{
				tbxCCNumber.Text = "";
				tbxNameOnCC.Text = "";
				tbxLNameOnCC.Text = "";
				tbxAddressOnCC.Text = "";
				tbxCityOnCC.Text = "";
				tbxStateOnCC.Text = "";
				tbxBillingZip.Text = "";
				tbxCVV.Text = "";
				comExpDateMonth.SelectedIndex = 0;
				comExpDateYear.SelectedIndex = 0;
				comCCType.SelectedIndex = 0;

				comCCType.Enabled = true;
				tbxCCNumber.Enabled = true;
				tbxNameOnCC.Enabled = true;
				tbxLNameOnCC.Enabled = true;
				tbxAddressOnCC.Enabled = true;
				tbxCityOnCC.Enabled = true;
				tbxStateOnCC.Enabled = true;
				tbxBillingZip.Enabled = true;
				tbxCVV.Enabled = true;
				tbxCVV.Visible = true;
				lblCVV.Visible = true;
				comExpDateMonth.Enabled = true;
				comExpDateYear.Enabled = true;
				chkRemember.Checked = false;
				chkRemember.Enabled = true;
				newProfile = true;

			}
			else
			{
				// The placeholder CVV only satisfies the CVV check, since the saved-card path
				// sends m_profile.cvn. American Express gets four zeros, the other types three.
				tbxCCNumber.Text = "************" + m_profile.number.Trim();
				tbxCVV.Text = "000";

				
					// An unrecognized stored type leaves the card-type list enabled with its
					// current selection.
					switch (m_profile.cardType.ToUpper().Trim())
					{
						case "A":
						case "AMEX":
						case "AMERICAN EXPRESS":
							comCCType.SelectedItem = "American Express";
							comCCType.Enabled = false;
							tbxCVV.Text = "0000";
							break;

						case "M":
						case "MC":
						case "MASTER CARD":
							comCCType.SelectedItem = "MasterCard";
							comCCType.Enabled = false;
							break;

						case "D":
						case "DISC":
						case "DISCOVER":
							comCCType.SelectedItem = "Discover";
							comCCType.Enabled = false;
							break;

						case "V":
						case "VISA":
							comCCType.SelectedItem = "Visa";
							comCCType.Enabled = false;
							break;

						default:
							comCCType.Enabled = true;
							tbxCVV.Text = "000";
							break;
					}
					tbxNameOnCC.Text = m_profile.firstName;
					tbxLNameOnCC.Text = m_profile.lastName;
					tbxAddressOnCC.Text = m_profile.billAddr;
					tbxCityOnCC.Text = m_profile.billCity;
					tbxStateOnCC.Text = m_profile.billState;
					tbxBillingZip.Text = m_profile.billZip;

					comExpDateMonth.SelectedItem = m_profile.expMonth;
					comExpDateYear.SelectedItem = m_profile.expYear;

				try
				{
					// A profile without a currency takes ShipForm's, and any exception here is
					// ignored. This value is what the saved-card path sends as curncy.
					if (string.IsNullOrEmpty(m_profile.currency))
					{
						m_profile.currency = ShipForm.m_Currency.ToString();
					}
				}
				catch
				{ }

				// Remember is forced on and locked because the card is already stored; retain is
				// then always "P".
				tbxCCNumber.Enabled = false;
				tbxNameOnCC.Enabled = false;
				tbxLNameOnCC.Enabled = false;
				tbxAddressOnCC.Enabled = false;
				tbxCityOnCC.Enabled = false;
				tbxStateOnCC.Enabled = false;
				tbxBillingZip.Enabled = false;
				tbxCVV.Enabled = false;
				tbxCVV.Visible = false;
				lblCVV.Visible = false;
				comExpDateMonth.Enabled = false;
				comExpDateYear.Enabled = false;
				chkRemember.Checked = true;
				chkRemember.Enabled = false;
				newProfile = false;
				

			}
			
			
			
		}


		/// <summary>
		/// Disposes the designer's components container before the base form cleans up.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblCCNumber = new System.Windows.Forms.Label();
			this.lblHeading = new System.Windows.Forms.Label();
			this.tbxCCNumber = new System.Windows.Forms.TextBox();
			this.lblCVV = new System.Windows.Forms.Label();
			this.tbxCVV = new System.Windows.Forms.TextBox();
			this.lblExpDate = new System.Windows.Forms.Label();
			this.lblCCType = new System.Windows.Forms.Label();
			this.comCCType = new System.Windows.Forms.ComboBox();
			this.lblNameOnCC = new System.Windows.Forms.Label();
			this.tbxNameOnCC = new System.Windows.Forms.TextBox();
			this.lblBillingZip = new System.Windows.Forms.Label();
			this.tbxBillingZip = new System.Windows.Forms.TextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.comExpDateMonth = new System.Windows.Forms.ComboBox();
			this.comExpDateYear = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tbxLNameOnCC = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tbxAddressOnCC = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.tbxCityOnCC = new System.Windows.Forms.TextBox();
			this.tbxStateOnCC = new System.Windows.Forms.TextBox();
			this.chkRemember = new System.Windows.Forms.CheckBox();
			this.lblExisting = new System.Windows.Forms.Label();
			this.comExisting = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// lblCCNumber
			// 
			this.lblCCNumber.Location = new System.Drawing.Point(19, 104);
			this.lblCCNumber.Name = "lblCCNumber";
			this.lblCCNumber.Size = new System.Drawing.Size(112, 23);
			this.lblCCNumber.TabIndex = 0;
			this.lblCCNumber.Text = "Credit Card Number";
			// 
			// lblHeading
			// 
			this.lblHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblHeading.Location = new System.Drawing.Point(19, 16);
			this.lblHeading.Name = "lblHeading";
			this.lblHeading.Size = new System.Drawing.Size(168, 23);
			this.lblHeading.TabIndex = 1;
			this.lblHeading.Text = "Credit Card Entry";
			// 
			// tbxCCNumber
			// 
			this.tbxCCNumber.Location = new System.Drawing.Point(140, 101);
			this.tbxCCNumber.MaxLength = 16;
			this.tbxCCNumber.Name = "tbxCCNumber";
			this.tbxCCNumber.Size = new System.Drawing.Size(128, 20);
			this.tbxCCNumber.TabIndex = 3;
			// 
			// lblCVV
			// 
			this.lblCVV.Location = new System.Drawing.Point(20, 136);
			this.lblCVV.Name = "lblCVV";
			this.lblCVV.Size = new System.Drawing.Size(112, 23);
			this.lblCVV.TabIndex = 3;
			this.lblCVV.Text = "CVV";
			// 
			// tbxCVV
			// 
			this.tbxCVV.Location = new System.Drawing.Point(140, 133);
			this.tbxCVV.MaxLength = 4;
			this.tbxCVV.Name = "tbxCVV";
			this.tbxCVV.Size = new System.Drawing.Size(48, 20);
			this.tbxCVV.TabIndex = 4;
			// 
			// lblExpDate
			// 
			this.lblExpDate.Location = new System.Drawing.Point(19, 168);
			this.lblExpDate.Name = "lblExpDate";
			this.lblExpDate.Size = new System.Drawing.Size(112, 23);
			this.lblExpDate.TabIndex = 5;
			this.lblExpDate.Text = "Expiration Date";
			// 
			// lblCCType
			// 
			this.lblCCType.Location = new System.Drawing.Point(20, 72);
			this.lblCCType.Name = "lblCCType";
			this.lblCCType.Size = new System.Drawing.Size(112, 23);
			this.lblCCType.TabIndex = 7;
			this.lblCCType.Text = "Credit Card";
			// 
			// comCCType
			// 
			this.comCCType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comCCType.Location = new System.Drawing.Point(140, 69);
			this.comCCType.Name = "comCCType";
			this.comCCType.Size = new System.Drawing.Size(128, 21);
			this.comCCType.TabIndex = 2;
			this.comCCType.SelectedIndexChanged += new System.EventHandler(this.comCCType_SelectedIndexChanged);
			// 
			// lblNameOnCC
			// 
			this.lblNameOnCC.Location = new System.Drawing.Point(20, 200);
			this.lblNameOnCC.Name = "lblNameOnCC";
			this.lblNameOnCC.Size = new System.Drawing.Size(112, 23);
			this.lblNameOnCC.TabIndex = 9;
			this.lblNameOnCC.Text = "First Name";
			// 
			// tbxNameOnCC
			// 
			this.tbxNameOnCC.Location = new System.Drawing.Point(140, 197);
			this.tbxNameOnCC.MaxLength = 11;
			this.tbxNameOnCC.Name = "tbxNameOnCC";
			this.tbxNameOnCC.Size = new System.Drawing.Size(208, 20);
			this.tbxNameOnCC.TabIndex = 7;
			// 
			// lblBillingZip
			// 
			this.lblBillingZip.Location = new System.Drawing.Point(20, 349);
			this.lblBillingZip.Name = "lblBillingZip";
			this.lblBillingZip.Size = new System.Drawing.Size(112, 23);
			this.lblBillingZip.TabIndex = 11;
			this.lblBillingZip.Text = "Billing Zip Code";
			// 
			// tbxBillingZip
			// 
			this.tbxBillingZip.Location = new System.Drawing.Point(140, 346);
			this.tbxBillingZip.Name = "tbxBillingZip";
			this.tbxBillingZip.Size = new System.Drawing.Size(208, 20);
			this.tbxBillingZip.TabIndex = 12;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(87, 417);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 32);
			this.btnCancel.TabIndex = 14;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(188, 417);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 32);
			this.btnOK.TabIndex = 15;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// comExpDateMonth
			// 
			this.comExpDateMonth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comExpDateMonth.Location = new System.Drawing.Point(140, 165);
			this.comExpDateMonth.Name = "comExpDateMonth";
			this.comExpDateMonth.Size = new System.Drawing.Size(64, 21);
			this.comExpDateMonth.TabIndex = 5;
			// 
			// comExpDateYear
			// 
			this.comExpDateYear.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comExpDateYear.Location = new System.Drawing.Point(212, 165);
			this.comExpDateYear.Name = "comExpDateYear";
			this.comExpDateYear.Size = new System.Drawing.Size(56, 21);
			this.comExpDateYear.TabIndex = 6;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(19, 230);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(58, 13);
			this.label1.TabIndex = 12;
			this.label1.Text = "Last Name";
			this.label1.Click += new System.EventHandler(this.label1_Click);
			// 
			// tbxLNameOnCC
			// 
			this.tbxLNameOnCC.Location = new System.Drawing.Point(140, 227);
			this.tbxLNameOnCC.Name = "tbxLNameOnCC";
			this.tbxLNameOnCC.Size = new System.Drawing.Size(208, 20);
			this.tbxLNameOnCC.TabIndex = 8;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(20, 259);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(45, 13);
			this.label2.TabIndex = 14;
			this.label2.Text = "Address";
			// 
			// tbxAddressOnCC
			// 
			this.tbxAddressOnCC.Location = new System.Drawing.Point(140, 256);
			this.tbxAddressOnCC.Name = "tbxAddressOnCC";
			this.tbxAddressOnCC.Size = new System.Drawing.Size(208, 20);
			this.tbxAddressOnCC.TabIndex = 9;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(20, 290);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(24, 13);
			this.label3.TabIndex = 16;
			this.label3.Text = "City";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(20, 320);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(32, 13);
			this.label4.TabIndex = 17;
			this.label4.Text = "State";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(20, 383);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(113, 13);
			this.label5.TabIndex = 18;
			this.label5.Text = "Remember Credit Card";
			// 
			// tbxCityOnCC
			// 
			this.tbxCityOnCC.Location = new System.Drawing.Point(140, 287);
			this.tbxCityOnCC.Name = "tbxCityOnCC";
			this.tbxCityOnCC.Size = new System.Drawing.Size(208, 20);
			this.tbxCityOnCC.TabIndex = 10;
			// 
			// tbxStateOnCC
			// 
			this.tbxStateOnCC.Location = new System.Drawing.Point(140, 317);
			this.tbxStateOnCC.Name = "tbxStateOnCC";
			this.tbxStateOnCC.Size = new System.Drawing.Size(208, 20);
			this.tbxStateOnCC.TabIndex = 11;
			// 
			// chkRemember
			// 
			this.chkRemember.AutoSize = true;
			this.chkRemember.Location = new System.Drawing.Point(140, 383);
			this.chkRemember.Name = "chkRemember";
			this.chkRemember.Size = new System.Drawing.Size(15, 14);
			this.chkRemember.TabIndex = 13;
			this.chkRemember.UseVisualStyleBackColor = true;
			// 
			// lblExisting
			// 
			this.lblExisting.AutoSize = true;
			this.lblExisting.Location = new System.Drawing.Point(19, 42);
			this.lblExisting.Name = "lblExisting";
			this.lblExisting.Size = new System.Drawing.Size(90, 13);
			this.lblExisting.TabIndex = 22;
			this.lblExisting.Text = "Use Existing Card";
			// 
			// comExisting
			// 
			this.comExisting.FormattingEnabled = true;
			this.comExisting.Location = new System.Drawing.Point(140, 39);
			this.comExisting.Name = "comExisting";
			this.comExisting.Size = new System.Drawing.Size(208, 21);
			this.comExisting.TabIndex = 1;
			this.comExisting.SelectedIndexChanged += new System.EventHandler(this.comExisting_SelectedIndexChanged);
			// 
			// CreditCardForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(360, 469);
			this.ControlBox = false;
			this.Controls.Add(this.comExisting);
			this.Controls.Add(this.lblExisting);
			this.Controls.Add(this.chkRemember);
			this.Controls.Add(this.tbxStateOnCC);
			this.Controls.Add(this.tbxCityOnCC);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tbxAddressOnCC);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tbxLNameOnCC);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comExpDateYear);
			this.Controls.Add(this.comExpDateMonth);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.tbxBillingZip);
			this.Controls.Add(this.tbxNameOnCC);
			this.Controls.Add(this.tbxCVV);
			this.Controls.Add(this.tbxCCNumber);
			this.Controls.Add(this.lblBillingZip);
			this.Controls.Add(this.lblNameOnCC);
			this.Controls.Add(this.comCCType);
			this.Controls.Add(this.lblCCType);
			this.Controls.Add(this.lblExpDate);
			this.Controls.Add(this.lblCVV);
			this.Controls.Add(this.lblHeading);
			this.Controls.Add(this.lblCCNumber);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreditCardForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "CreditCardForm";
			this.Load += new System.EventHandler(this.CreditCardForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Set by every constructor from CreditCard_URL; empty means each credit card call falls
		/// back to the test or production URL.
		/// </summary>
		private string creditcardUrl;
	}
}
