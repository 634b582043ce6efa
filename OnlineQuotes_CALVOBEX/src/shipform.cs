/*
 * Collects and checks the shipping details for a quote in a modal Windows dialog, then records
 * them in internal fields for the caller to read after the form hides. The caller first loads up
 * to three candidate address sets with setShipInfo, then calls selectShipInfo or selectQuoteInfo
 * to fill the text boxes. The radio-button handlers call selectShipInfo again whenever the user
 * switches source. On OK, the form checks the required fields and asks the CommitQuote web service
 * for branch, country and currency and for any shipping objection. It then stores trimmed values
 * plus derived ship and payment codes, and sets m_Status.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Web.Services;

using OnlineQuotes_CALVOBEX.commitquote; 

namespace OnlineQuotes_CALVOBEX
{
	/// <summary>
	/// The form is hidden rather than closed on OK and Cancel, so the instance and its m_ fields
	/// stay readable by whoever showed it.
	/// </summary>
	public class ShipForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label lblPONumber;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label lblAccType;
		private System.Windows.Forms.Label lblEmail;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TextBox txtAddress1;
		private System.Windows.Forms.TextBox txtAddress2;
		private System.Windows.Forms.TextBox txtCity;
		private System.Windows.Forms.TextBox txtZip;
		private System.Windows.Forms.TextBox txtState;
		private System.Windows.Forms.TextBox txtPONumber;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.TextBox txtContact;
		private System.Windows.Forms.TextBox tbxEmail;
		private System.Windows.Forms.RadioButton rdoThisQuote;
		private System.Windows.Forms.RadioButton rdoMyLast;
		private System.Windows.Forms.RadioButton rdoMyAccount;
		private System.Windows.Forms.DateTimePicker dateTimePicker;

		private System.Windows.Forms.ComboBox comShipVia;
		private System.Windows.Forms.ComboBox comPaymentTerms;		
	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// When true, the email address becomes optional and the account radio button reads
		/// "Customer Account".
		/// </summary>
		private bool m_IsInternalAccount;
		private string TEST_URL = "https://www.dravinor.com/apps/secure/commitquotetest/commitquote.asmx";
		private string DEBUG_URL = "http://localhost:2411/apps/secure/commitquotetest/commitquote.asmx"; 
		private string PROD_URL = "https://www.dravinor.com/apps/secure/commitquote8/commitquote.asmx"; 

		private const string COD_CUST_OK = "COD-CUSTOMER CHECK O.K."; 
		private const string COD_CERT_MO = "COD-CERT.CHECK OR M.O."; 
		private const string COD_BANKCARD = "COD-CHARGE TO BANKCARD"; 
		private const string PELDAVEL_BANKCARD = "PELDAVEL BANKCARD"; 
		/// <summary>
		/// Matches one or more consecutive asterisks, so a Replace with "" strips every run, e.g.
		/// "12**3 Main" becomes "123 Main".
		/// </summary>
		private const string REGEX_ADDRESS = "([*]+)";

        internal enum InfoType
		{
			itQuote,
			itAccount,
			itLast
		}
		internal enum ReturnCode
		{
			sfOK,
			sfCancelled,
			sfUnknown
		}

		/// <summary>
		/// One candidate set of shipping values; any field left null is skipped when the form is
		/// filled, so the text box keeps its current text.
		/// </summary>
		internal struct ScreenInfo
		{
			internal string Name;
			internal string Contact;
			internal string EmailAddress;
			internal string Address1;
			internal string Address2;
			internal string City;
			internal string State;
			internal string Zip;
			internal string PONumber;
			internal string RequestedShipDate;
			internal string ShipVia;
			internal string AccType; 
		}
		/// <summary>
		/// The three candidate sets behind the This Quote, My Account and My Last Order radio
		/// buttons, filled by setShipInfo.
		/// </summary>
		internal ScreenInfo m_QuoteInfo;
		internal ScreenInfo m_AccountInfo;
		internal ScreenInfo m_LastInfo;
		internal string m_Branch;
		internal string m_AccountNumber;
		internal string m_Currency;
		internal string m_Name1;
		internal string m_Contact;
		internal string m_EmailAddress;
		internal string m_Address1;
		internal string m_Address2;
		internal string m_City;
		internal string m_State;
		internal string m_Zip;
		internal string m_Country;
		/// <summary>
		/// The m_ fields below hold the result of the last OK or Cancel and are only meaningful
		/// after the user has pressed one of those buttons.
		/// </summary>
		internal string m_PONumber;
		internal string m_ShipCode;
		internal string m_ShipMsg;
		internal string m_ShipVia;
		internal string m_RequestedShipDate;
		internal string m_AccType; 
		internal string m_AccTypeCode; 
		/// <summary>
		/// Holds sfOK after a successful OK and sfCancelled after Cancel; the constructor does not
		/// set it.
		/// </summary>
		internal ReturnCode m_Status;

        private const string testOqEnvVar = "TEST_OQ"; 
        private const string commitQuoteUrlEnvVar = "CommitQuote_URL_CALVOBEX"; 
        private string commitQuoteUrl; 
        
		internal ShipForm(bool isInternal, string accNumber)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent because the combo box is created there; the item
			// order here is what selectShipVia's indexes rely on.
			loadShipVia();
			// Each source radio button stays hidden until setShipInfo or a select method supplies
			// data for it.
			rdoMyLast.Visible = false; 
			rdoMyAccount.Visible = false; 
			rdoThisQuote.Visible = false; 

			if (isInternal)
			{
				rdoMyAccount.Text = "Customer Account"; 
			}

			m_IsInternalAccount = isInternal;
			m_AccountNumber = accNumber;
			m_QuoteInfo  = new ScreenInfo();
			m_AccountInfo  = new ScreenInfo();
			m_LastInfo  = new ScreenInfo();

            // check for CommitQuote url override environment variable 
            try
            {
                // GetEnvironmentVariable returns null when the variable is unset, so ToString
                // throws and the catch leaves the URL empty, meaning "no override".
                commitQuoteUrl = Environment.GetEnvironmentVariable(commitQuoteUrlEnvVar).ToString(); 
            }
            catch
            {
                commitQuoteUrl = ""; 
            } // try-catch 
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Standard designer disposal: managed components are released only on an explicit
			// Dispose, never from the finalizer path.
			if( disposing )
			{
				if(components != null)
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
			this.label1 = new System.Windows.Forms.Label();
			this.txtAddress1 = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtAddress2 = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtCity = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.txtZip = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.lblPONumber = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.txtState = new System.Windows.Forms.TextBox();
			this.txtPONumber = new System.Windows.Forms.TextBox();
			this.comShipVia = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.rdoThisQuote = new System.Windows.Forms.RadioButton();
			this.rdoMyLast = new System.Windows.Forms.RadioButton();
			this.rdoMyAccount = new System.Windows.Forms.RadioButton();
			this.txtContact = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.dateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.lblAccType = new System.Windows.Forms.Label();
			this.comPaymentTerms = new System.Windows.Forms.ComboBox();
			this.tbxEmail = new System.Windows.Forms.TextBox();
			this.lblEmail = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 192);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(55, 16);
			this.label1.TabIndex = 11;
			this.label1.Text = "Address 1";
			// 
			// txtAddress1
			// 
			this.txtAddress1.Location = new System.Drawing.Point(8, 208);
			this.txtAddress1.MaxLength = 22;
			this.txtAddress1.Name = "txtAddress1";
			this.txtAddress1.Size = new System.Drawing.Size(280, 20);
			this.txtAddress1.TabIndex = 12;
			this.txtAddress1.Text = "";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 232);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(55, 16);
			this.label2.TabIndex = 13;
			this.label2.Text = "Address 2";
			// 
			// txtAddress2
			// 
			this.txtAddress2.Location = new System.Drawing.Point(8, 248);
			this.txtAddress2.MaxLength = 22;
			this.txtAddress2.Name = "txtAddress2";
			this.txtAddress2.Size = new System.Drawing.Size(280, 20);
			this.txtAddress2.TabIndex = 14;
			this.txtAddress2.Text = "";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(8, 272);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(24, 16);
			this.label3.TabIndex = 15;
			this.label3.Text = "City";
			// 
			// txtCity
			// 
			this.txtCity.Location = new System.Drawing.Point(8, 288);
			this.txtCity.MaxLength = 17;
			this.txtCity.Name = "txtCity";
			this.txtCity.Size = new System.Drawing.Size(160, 20);
			this.txtCity.TabIndex = 16;
			this.txtCity.Text = "";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(176, 272);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(31, 16);
			this.label4.TabIndex = 17;
			this.label4.Text = "State";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(224, 272);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(20, 16);
			this.label5.TabIndex = 19;
			this.label5.Text = "Zip";
			// 
			// txtZip
			// 
			this.txtZip.Location = new System.Drawing.Point(224, 288);
			this.txtZip.MaxLength = 6;
			this.txtZip.Name = "txtZip";
			this.txtZip.Size = new System.Drawing.Size(64, 20);
			this.txtZip.TabIndex = 20;
			this.txtZip.Text = "";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(8, 352);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(46, 16);
			this.label7.TabIndex = 24;
			this.label7.Text = "Ship Via";
			// 
			// lblPONumber
			// 
			this.lblPONumber.AutoSize = true;
			this.lblPONumber.Location = new System.Drawing.Point(8, 312);
			this.lblPONumber.Name = "lblPONumber";
			this.lblPONumber.Size = new System.Drawing.Size(64, 16);
			this.lblPONumber.TabIndex = 21;
			this.lblPONumber.Text = "PO Number";
			this.lblPONumber.Visible = true;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(72, 448);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 24);
			this.btnOK.TabIndex = 28;
			this.btnOK.Text = "&OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(152, 448);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 29;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// txtState
			// 
			this.txtState.Location = new System.Drawing.Point(176, 288);
			this.txtState.MaxLength = 2;
			this.txtState.Name = "txtState";
			this.txtState.Size = new System.Drawing.Size(40, 20);
			this.txtState.TabIndex = 18;
			this.txtState.Text = "";
			// 
			// txtPONumber
			// 
			this.txtPONumber.Location = new System.Drawing.Point(8, 328);
			this.txtPONumber.MaxLength = 15;
			this.txtPONumber.Name = "txtPONumber";
			this.txtPONumber.Size = new System.Drawing.Size(160, 20);
			this.txtPONumber.TabIndex = 22;
			this.txtPONumber.Text = "";
			// 
			// comShipVia
			// 
			this.comShipVia.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comShipVia.Location = new System.Drawing.Point(8, 368);
			this.comShipVia.Name = "comShipVia";
			this.comShipVia.Size = new System.Drawing.Size(216, 21);
			this.comShipVia.TabIndex = 25;
			this.comShipVia.SelectedIndexChanged += new System.EventHandler(this.comShipVia_SelectedIndexChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(8, 64);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(86, 16);
			this.label6.TabIndex = 5;
			this.label6.Text = "Company Name";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(8, 88);
			this.txtName.MaxLength = 30;
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(216, 20);
			this.txtName.TabIndex = 6;
			this.txtName.Text = "";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(8, 16);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(126, 16);
			this.label9.TabIndex = 1;
			this.label9.Text = "Use Shipping Info From:";
			// 
			// rdoThisQuote
			// 
			this.rdoThisQuote.Checked = true;
			this.rdoThisQuote.Location = new System.Drawing.Point(8, 40);
			this.rdoThisQuote.Name = "rdoThisQuote";
			this.rdoThisQuote.Size = new System.Drawing.Size(80, 16);
			this.rdoThisQuote.TabIndex = 2;
			this.rdoThisQuote.TabStop = true;
			this.rdoThisQuote.Text = "This Quote";
			this.rdoThisQuote.CheckedChanged += new System.EventHandler(this.rdoThisQuote_CheckedChanged);
			// 
			// rdoMyLast
			// 
			this.rdoMyLast.Location = new System.Drawing.Point(176, 40);
			this.rdoMyLast.Name = "rdoMyLast";
			this.rdoMyLast.Size = new System.Drawing.Size(104, 16);
			this.rdoMyLast.TabIndex = 4;
			this.rdoMyLast.Text = "My Last Order";
			this.rdoMyLast.CheckedChanged += new System.EventHandler(this.rdoMyLast_CheckedChanged);
			// 
			// rdoMyAccount
			// 
			this.rdoMyAccount.Location = new System.Drawing.Point(88, 40);
			this.rdoMyAccount.Name = "rdoMyAccount";
			this.rdoMyAccount.Size = new System.Drawing.Size(128, 16);
			this.rdoMyAccount.TabIndex = 3;
			this.rdoMyAccount.Text = "My Account";
			this.rdoMyAccount.CheckedChanged += new System.EventHandler(this.rdoMyAccount_CheckedChanged);
			// 
			// txtContact
			// 
			this.txtContact.Location = new System.Drawing.Point(8, 128);
			this.txtContact.MaxLength = 30;
			this.txtContact.Name = "txtContact";
			this.txtContact.Size = new System.Drawing.Size(216, 20);
			this.txtContact.TabIndex = 8;
			this.txtContact.Text = "";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(8, 112);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(76, 16);
			this.label10.TabIndex = 7;
			this.label10.Text = "Contact Name";
			// 
			// dateTimePicker
			// 
			this.dateTimePicker.Location = new System.Drawing.Point(8, 328);
			this.dateTimePicker.Name = "dateTimePicker";
			this.dateTimePicker.TabIndex = 23;
			this.dateTimePicker.Visible = false;
			// 
			// lblAccType
			// 
			this.lblAccType.AutoSize = true;
			this.lblAccType.Location = new System.Drawing.Point(8, 392);
			this.lblAccType.Name = "lblAccType";
			this.lblAccType.Size = new System.Drawing.Size(84, 16);
			this.lblAccType.TabIndex = 26;
			this.lblAccType.Text = "Payment Terms";
			this.lblAccType.Click += new System.EventHandler(this.lblAccType_Click);
			// 
			// comPaymentTerms
			// 
			this.comPaymentTerms.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comPaymentTerms.Location = new System.Drawing.Point(8, 408);
			this.comPaymentTerms.Name = "comPaymentTerms";
			this.comPaymentTerms.Size = new System.Drawing.Size(216, 21);
			this.comPaymentTerms.TabIndex = 27;
			// 
			// tbxEmail
			// 
			this.tbxEmail.Location = new System.Drawing.Point(8, 168);
			this.tbxEmail.MaxLength = 40;
			this.tbxEmail.Name = "tbxEmail";
			this.tbxEmail.Size = new System.Drawing.Size(216, 20);
			this.tbxEmail.TabIndex = 10;
			this.tbxEmail.Text = "";
			// 
			// lblEmail
			// 
			this.lblEmail.AutoSize = true;
			this.lblEmail.Location = new System.Drawing.Point(8, 152);
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Size = new System.Drawing.Size(77, 16);
			this.lblEmail.TabIndex = 9;
			this.lblEmail.Text = "Email Address";
			// 
			// ShipForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(298, 488);
			this.ControlBox = false;
			this.Controls.Add(this.lblEmail);
			this.Controls.Add(this.tbxEmail);
			this.Controls.Add(this.comPaymentTerms);
			this.Controls.Add(this.lblAccType);
			this.Controls.Add(this.txtContact);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.rdoThisQuote);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.txtPONumber);
			this.Controls.Add(this.txtState);
			this.Controls.Add(this.lblPONumber);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.txtZip);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.txtCity);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txtAddress2);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtAddress1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.dateTimePicker);
			this.Controls.Add(this.rdoMyLast);
			this.Controls.Add(this.rdoMyAccount);
			this.Controls.Add(this.comShipVia);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ShipForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Shipping Information";
			this.Load += new System.EventHandler(this.ShipForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Adds the ten ship-via labels; GetShipCode and selectShipVia map these exact strings and
		/// positions to two-letter codes.
		/// </summary>
		private void loadShipVia()
		{
			comShipVia.Items.Add("Best Way");
			comShipVia.Items.Add("Best Way - Prepay & Add");
			comShipVia.Items.Add("Will Call");
			comShipVia.Items.Add("UPS Ground");
			comShipVia.Items.Add("UPS Next Day Air");
			comShipVia.Items.Add("UPS 2nd Day Air");
			comShipVia.Items.Add("UPS 3 Day Select");
			comShipVia.Items.Add("Parcel Post");
			comShipVia.Items.Add("Fed Ex-Priority");
			comShipVia.Items.Add("Fed Ex-2 Day");
		}

		/// <summary>
		/// Rebuilds the payment-terms list for an account-type code, e.g. "7" gives four entries
		/// with COD_CERT_MO selected, "C" gives two with PELDAVEL_BANKCARD selected, and any other
		/// value, null included, gives COD, Credit Card and Open Account with Open Account
		/// selected.
		/// </summary>
		private void loadPaymentTerms(string AccType)
		{
			// Clearing first keeps repeated calls, one per source switch, from piling up duplicate
			// entries.
			comPaymentTerms.Items.Clear(); 
			switch (AccType)
			{
				case "6":
					comPaymentTerms.Items.Add(COD_CUST_OK);
					comPaymentTerms.Items.Add(COD_CERT_MO);
					comPaymentTerms.Items.Add(COD_BANKCARD);
					comPaymentTerms.Items.Add(PELDAVEL_BANKCARD); 
					comPaymentTerms.SelectedIndex = 0; 
					break; 
				case "7":
					comPaymentTerms.Items.Add(COD_CUST_OK);
					comPaymentTerms.Items.Add(COD_CERT_MO);
					comPaymentTerms.Items.Add(COD_BANKCARD);
					comPaymentTerms.Items.Add(PELDAVEL_BANKCARD); 
					comPaymentTerms.SelectedIndex = 1; 
					break; 
				case "8":
					comPaymentTerms.Items.Add(COD_BANKCARD);
					comPaymentTerms.Items.Add(PELDAVEL_BANKCARD); 
					comPaymentTerms.SelectedIndex = 0; 
					break; 
				case "C":
					comPaymentTerms.Items.Add(COD_BANKCARD);
					comPaymentTerms.Items.Add(PELDAVEL_BANKCARD); 
					comPaymentTerms.SelectedIndex = 1; 
					break; 
				default:
					comPaymentTerms.Items.Add("COD");
					comPaymentTerms.Items.Add("Credit Card");
					comPaymentTerms.Items.Add("Open Account");
					comPaymentTerms.SelectedIndex = 2; 
					break; 
			} // switch 
		}
		
		/////////////////////////////////////////////////////////////////////////

		internal void btnOK_Click(object sender, System.EventArgs e)
		{
			string shipMessage = ""; 
			Regex regexAddress = new Regex(REGEX_ADDRESS);
			CommitQuote theCommitQuote = new CommitQuote(); 
			ShipInfo theShipInfo = new ShipInfo(); 
            
            // An override from the environment variable wins; otherwise TEST_OQ must equal exactly
            // "true" (case-sensitive) to reach the test service, and anything else uses
            // production.
            if (commitQuoteUrl.Length > 0)
            {
                theCommitQuote.Url = commitQuoteUrl; 
            }
            else
            {
                if (Environment.GetEnvironmentVariable(testOqEnvVar) == "true")
                {
                    theCommitQuote.Url = TEST_URL;
                }
                else
                {
                    theCommitQuote.Url = PROD_URL;
                }
            } // if-else 

			////////////////////////////////////////////////////////////////
			// Edits: 
			//         The first few are required for any account 
			//
			////////////////////////////////////////////////////////////////
			if (txtName.Text.Trim().Length == 0) 
			{
				MessageBox.Show("Please enter a name.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
				return; 
			} // if statement 		
			if (txtContact.Text.Trim().Length == 0) 
			{
				MessageBox.Show("Please enter a contact name.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
				return; 
			} // if statement 		
			// Email is required only for non-internal accounts; state and zip are never required
			// here, but they are still sent to checkShipping.
			if (tbxEmail.Text.Trim().Length == 0 && !m_IsInternalAccount ) 
			{
				MessageBox.Show("Please enter an email address.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
				return; 
			} // if statement 		
            if (txtAddress1.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter an address.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
				return; 
			} // if statement 		
			// On an asterisk the field is cleaned in place and the click ends, so the user sees
			// the corrected text and must press OK again.
			if (txtAddress1.Text.Trim().IndexOf("*") > -1) 
			{
				MessageBox.Show("'*' are not allowed in the address field.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
				txtAddress1.Text = regexAddress.Replace(txtAddress1.Text, "");
				return; 
			} // if statement 		
			if (txtAddress2.Text.Trim().IndexOf("*") > -1) 
			{
				MessageBox.Show("'*' are not allowed in the address field.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
				txtAddress2.Text = regexAddress.Replace(txtAddress2.Text, "");
				return; 
			} // if statement 		
			if (txtCity.Text.Trim().Length == 0) 
			{
				MessageBox.Show("Please enter a city.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
				return; 
			} // if statement 		
			///////////////////////////////////////////////////////////
			// get branch and currency 
			///////////////////////////////////////////////////////////
			try
			{
				// A failed lookup is ignored and theShipInfo stays the freshly constructed object,
				// so branch, country and currency take whatever defaults that type has.
				theShipInfo = theCommitQuote.getShipInfo(m_AccountNumber); 
			}
			catch
			{												
				// do nothing; 
			} // try - catch 
			///////////////////////////////////////////////////////////
			try
			{
				// Any non-empty message from the service blocks the OK, but an exception here is
				// ignored and the form proceeds as if shipping were accepted.
				shipMessage = theCommitQuote.checkShipping(txtCity.Text.Trim(), txtState.Text.Trim(), txtZip.Text.Trim(), m_AccountNumber);  
				if (shipMessage != "")
				{
					MessageBox.Show(shipMessage, "Shipping Information", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
					return; 
				}
			}
			catch
			{												
				// do nothing; 
			} // try - catch 
			///////////////////////////////////////////////////////////

			// store form data 
			m_Name1 = txtName.Text.Trim();  
			m_Contact = txtContact.Text.Trim();  
			m_EmailAddress = tbxEmail.Text.Trim(); 
			m_Address1 = txtAddress1.Text.Trim();  
			m_Address2 = txtAddress2.Text.Trim();  
			m_City = txtCity.Text.Trim();  
			m_State = txtState.Text.Trim();  
			m_Zip = txtZip.Text.Trim();  
			m_PONumber = txtPONumber.Text.Trim();  
			m_AccType = comPaymentTerms.Text;
			m_ShipMsg = comShipVia.Text; 

			// The ship code must be computed first because GetAccTypeCode needs it to decide how
			// COD_BANKCARD maps.
			m_ShipCode = GetShipCode(m_ShipMsg);
			m_AccTypeCode = GetAccTypeCode(m_AccType, m_ShipCode);
			// m_ShipVia receives the two-letter code, not the display text, which stays in
			// m_ShipMsg.
			m_ShipVia = m_ShipCode;
			m_Status = ReturnCode.sfOK; 
			m_Branch = theShipInfo.Branch; 
			m_Country = theShipInfo.Country; 
			m_Currency = theShipInfo.Currency; 

			// hide form  
			this.Hide(); 
		}

		/// <summary>
		/// Maps a ship-via label to its two-letter code by exact, case-sensitive match, e.g. "UPS
		/// 2nd Day Air" gives "U2"; any other text gives "".
		/// </summary>
		private string GetShipCode(string shipMsg)
		{
			string retValue = ""; 

			if (shipMsg == "Best Way")
				retValue = "BW"; 
			else if (shipMsg == "Best Way - Prepay & Add")
				retValue = "BP"; 
			else if (shipMsg == "Will Call")
				retValue = "WC"; 
			else if (shipMsg == "UPS Ground")
				retValue = "UP"; 
			else if (shipMsg == "UPS Next Day Air")
				retValue = "U1"; 
			else if (shipMsg == "UPS 2nd Day Air")
				retValue = "U2"; 
			else if (shipMsg == "UPS 3 Day Select")
				retValue = "U3"; 
			else if (shipMsg == "Parcel Post")
				retValue = "PP"; 
			else if (shipMsg == "Fed Ex-Priority")
				retValue = "F1"; 
			else if (shipMsg == "Fed Ex-2 Day")
				retValue = "F2";

			return retValue; 
		}

		/// <summary>
		/// Turns a payment-terms label into COD, CBC or OPEN; COD_BANKCARD gives "COD" only for
		/// Will Call ("WC") and "CBC" for every other ship code, and an unrecognised label gives
		/// "".
		/// </summary>
		private string GetAccTypeCode(string accType, string shipCode) 
		{
			string retValue = ""; 
			switch (accType)
			{
				case COD_CUST_OK: 
					retValue = "COD"; 
					break; 
				case COD_CERT_MO: 
					retValue = "COD"; 
					break; 
				case COD_BANKCARD: 
					if (shipCode == "WC")
						retValue = "COD"; 
					else
						retValue = "CBC"; 
					break;
				case PELDAVEL_BANKCARD: 
					retValue = "CBC"; 
					break;
            	case "COD": 
					retValue = "COD"; 
					break; 
				case "Credit Card": 
					retValue = "CBC"; 
					break;
				case "Open Account": 
					retValue = "OPEN"; 
					break; 
			}

			return retValue; 
		}

		/// <summary>
		/// Blanks the address outputs and marks the result cancelled so the caller can tell the two
		/// outcomes apart.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			m_Name1 = "";  
			m_Contact = "";  
			m_EmailAddress = ""; 
			m_Address1 = "";  
			m_Address2 = "";  
			m_City = "";  
			m_State = "";  
			m_Zip = "";  
			m_PONumber = "";  
			m_ShipCode = ""; 
			m_ShipMsg = ""; 
			m_Status = ReturnCode.sfCancelled; 
			m_AccType = ""; 

			this.Hide(); 
		}

		private void comShipVia_SelectedIndexChanged(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Trims the address fields into a new ScreenInfo, but copies AccType and ShipVia
		/// untrimmed; PONumber and RequestedShipDate are never set, so they stay null and
		/// selectShipInfo leaves the PO box alone.
		/// </summary>
		internal void setShipInfo(InfoType DataType, string Name1, string Contact, string EmailAddress, string Address1,
								string Address2, string City, string State, string Zip, string ShipVia, string AccType)
		{
			ScreenInfo newInfo;
			newInfo = new ScreenInfo();

			if (Name1 != null) {newInfo.Name = Name1.Trim();}
			if (Contact != null) {newInfo.Contact = Contact.Trim();}
			if (EmailAddress != null) {newInfo.EmailAddress = EmailAddress.Trim();} 
			if (Address1 != null) {newInfo.Address1 = Address1.Trim();}
			if (Address2 != null) {newInfo.Address2 = Address2.Trim();}
			if (City != null) {newInfo.City = City.Trim();}
			if (State != null) {newInfo.State = State.Trim();}
			if (Zip != null) {newInfo.Zip = Zip.Trim();}
			if (AccType != null) {newInfo.AccType = AccType;} 
			if (ShipVia != null) {newInfo.ShipVia = ShipVia;} 

			// Storing a set also reveals its radio button, so only sources that were actually
			// supplied become selectable.
			switch (DataType)
			{
				case InfoType.itAccount:
					m_AccountInfo = newInfo; 
					rdoMyAccount.Visible = true; 
					break; 
				case InfoType.itLast:
					m_LastInfo = newInfo; 
					rdoMyLast.Visible = true; 
					break;
				case InfoType.itQuote:
					m_QuoteInfo = newInfo; 
					rdoThisQuote.Visible = true; 
					break;
			} // switch 
		}

		/// <summary>
		/// Setting Checked raises that radio button's CheckedChanged only when its state actually
		/// changes, and the handler re-enters this method with the same type. The nested call fills
		/// the boxes, then this outer call fills them again with the same values.
		/// </summary>
		internal void selectShipInfo(InfoType DataType)
		{
			ScreenInfo thisInfo; 
			switch (DataType) 
			{
				case InfoType.itQuote:
					thisInfo = m_QuoteInfo; 
					rdoThisQuote.Visible = true; 
					rdoThisQuote.Checked = true; 
					break; 
				case InfoType.itAccount:
					thisInfo = m_AccountInfo;
					rdoMyAccount.Visible = true;  
					rdoMyAccount.Checked = true; 
					break;
				case InfoType.itLast:
					thisInfo = m_LastInfo;
					rdoMyLast.Visible = true;  
					rdoMyLast.Checked = true; 
					break; 
				// Unreachable for the three defined enum values; it falls back to the account set
				// if a cast integer arrives.
				default:
					thisInfo = m_AccountInfo;
					rdoMyAccount.Visible = true;  
					rdoMyAccount.Checked = true; 
					break;
			} // switch 

			if (thisInfo.Address1 != null) {txtAddress1.Text = thisInfo.Address1;}
			// Only Address2 has asterisks stripped on load; an asterisk left in Address1 is caught
			// later by the OK check.
			if (thisInfo.Address2 != null) {txtAddress2.Text = (thisInfo.Address2).Replace("*", "");}
			if (thisInfo.Contact != null) {txtContact.Text = thisInfo.Contact;}
			if (thisInfo.EmailAddress != null) {tbxEmail.Text = thisInfo.EmailAddress;}
			if (thisInfo.City != null) {txtCity.Text = thisInfo.City;}
			if (thisInfo.Name != null) {txtName.Text = thisInfo.Name;}
			if (thisInfo.PONumber != null) {txtPONumber.Text = thisInfo.PONumber;}
			if (thisInfo.State != null) {txtState.Text = thisInfo.State;}
			if (thisInfo.Zip != null) {txtZip.Text = thisInfo.Zip;}
			// The stored AccType code picks which payment-terms list is shown and which entry is
			// selected.
			selectPaymentTerms(thisInfo.AccType);
			selectShipVia(thisInfo.ShipVia); 
		}
		/// <summary>
		/// A variant for when no PO number or payment terms are wanted: it fills the same boxes but
		/// hides those controls and the This Quote button, and never reloads the payment-terms
		/// list.
		/// </summary>
		internal void selectQuoteInfo(InfoType DataType)
		{
			ScreenInfo thisInfo; 
			switch (DataType) 
			{
				case InfoType.itQuote:
					thisInfo = m_QuoteInfo; 
					rdoThisQuote.Checked = true; 
					break;
				case InfoType.itAccount:
					thisInfo = m_AccountInfo;
					rdoMyAccount.Checked = true; 
					break;
				case InfoType.itLast:
					thisInfo = m_LastInfo;
					rdoMyLast.Checked = true;
					break; 
				default:
					thisInfo = m_AccountInfo;
					rdoMyAccount.Checked = true; 
					break;
			} // switch 

			if (thisInfo.Address1 != null) {txtAddress1.Text = thisInfo.Address1;}
			if (thisInfo.Address2 != null) {txtAddress2.Text = (thisInfo.Address2).Replace("*", "");}
			if (thisInfo.Contact != null) {txtContact.Text = thisInfo.Contact;}
			if (thisInfo.EmailAddress != null) {tbxEmail.Text = thisInfo.EmailAddress;}
			if (thisInfo.City != null) {txtCity.Text = thisInfo.City;}
			if (thisInfo.Name != null) {txtName.Text = thisInfo.Name;}
			if (thisInfo.State != null) {txtState.Text = thisInfo.State;}
			if (thisInfo.Zip != null) {txtZip.Text = thisInfo.Zip;}
			txtPONumber.Visible = false; 
			lblPONumber.Visible = false; 
			lblAccType.Visible = false; 
			comPaymentTerms.Visible = false; 
			selectShipVia(thisInfo.ShipVia); 
			rdoThisQuote.Visible = false; 
			// The choice uses the Name of the set picked above. With no name, the account button
			// is hidden and My Last Order is checked, which through its handler refills the boxes
			// from m_LastInfo.
			if (thisInfo.Name == null || thisInfo.Name.Trim() == "") 
			{
				rdoMyAccount.Visible = false; 
				rdoMyLast.Checked = true; 										
			}
			else
			{
				rdoMyAccount.Checked = true; 
				rdoMyAccount.Visible = true; 										
			}
		}

		/////////////////////////////////////////////////////////////////////////

		private void selectPaymentTerms(string PaymentTerms)
		{
			loadPaymentTerms(PaymentTerms); 
		}

		/// <summary>
		/// Reverses GetShipCode onto loadShipVia's positions, e.g. "U3" selects index 6; null
		/// selects Will Call (2), and any unknown code selects UPS Ground (3).
		/// </summary>
		private void selectShipVia(string ShipVia)
		{
			if (ShipVia == null) {comShipVia.SelectedIndex = 2; return;}

			switch(ShipVia)
			{
				case "BW":
					comShipVia.SelectedIndex = 0;
					break;
				case "BP":
					comShipVia.SelectedIndex = 1;
					break;
				case "WC":
					comShipVia.SelectedIndex = 2;
					break;
				case "UP":
					comShipVia.SelectedIndex = 3;
					break;
				case "U1":
					comShipVia.SelectedIndex = 4;
					break;
				case "U2":
					comShipVia.SelectedIndex = 5;
					break;
				case "U3":
					comShipVia.SelectedIndex = 6;
					break;
				case "PP":
					comShipVia.SelectedIndex = 7;
					break;
				case "F1":
					comShipVia.SelectedIndex = 8;
					break;
				case "F2":
					comShipVia.SelectedIndex = 9;
					break;
				default:
					comShipVia.SelectedIndex = 3;
					break;
			}
		}

		private void ShipForm_Load(object sender, System.EventArgs e)
		{
		}

		private void lblAccType_Click(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Each handler reacts only to the button becoming checked, since the button that loses its
		/// check also raises CheckedChanged.
		/// </summary>
		private void rdoMyLast_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rdoMyLast.Checked)
				selectShipInfo(InfoType.itLast);
		}

		private void rdoMyAccount_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rdoMyAccount.Checked)
				selectShipInfo(InfoType.itAccount);
		}

		private void rdoThisQuote_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rdoThisQuote.Checked)
				selectShipInfo(InfoType.itQuote);
		}

		private void ShipForm_Load()
		{
		}

	}
}
