/*
 * Collects an account number in a small fixed dialog. OK removes every character that is not an
 * uppercase letter or digit and accepts the text only if exactly ten remain, then stores it with a
 * status and hides the form. Cancel clears the number instead. Callers read m_AccountNumber and
 * m_Status after the form is hidden.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace OnlineQuotes_CALVOBEX
{
	public class AccountForm : System.Windows.Forms.Form
	{
		internal enum ReturnCode
		{
			afOK,
			afCancelled,
			afUnknown
		}
		private const int ACCOUNT_LEN = 10;
		/// <summary>
		/// Matches runs of characters outside A-Z and 0-9, so lowercase letters are dropped rather
		/// than uppercased; "ab-12 34" becomes "1234".
		/// </summary>
		private const string REGEX_ACCOUNT = "([^A-Z0-9]+)";
		internal string m_AccountNumber;
		internal ReturnCode m_Status;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TextBox txtAccount;
		private System.ComponentModel.IContainer components = null;

		internal AccountForm()
		{
			InitializeComponent();
			m_AccountNumber = "";
			// Stays afUnknown until a button handler sets a result.
			m_Status = ReturnCode.afUnknown;
		}

		private void btnCancel_Click(Object sender, System.EventArgs e)
		{
			m_AccountNumber = "";
			m_Status = ReturnCode.afCancelled;
			Hide();
		}

		private void btnOK_Click(Object sender, System.EventArgs e)
		{
			Regex ValidChars = new Regex(REGEX_ACCOUNT);
			// The cleaned text is written back so the user sees what was kept even when the length
			// check fails.
			txtAccount.Text = ValidChars.Replace(txtAccount.Text, "");
			if(txtAccount.Text.Length != ACCOUNT_LEN)
			{
				MessageBox.Show("Please enter a valid 10 character account number.", "",
								MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			m_AccountNumber = txtAccount.Text;
			m_Status = ReturnCode.afOK;
			Hide();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			btnOK = new System.Windows.Forms.Button();
			btnCancel = new System.Windows.Forms.Button();
			txtAccount = new System.Windows.Forms.TextBox();
			SuspendLayout();
			// 
			// btnOK
			// 
			btnOK.Location = new System.Drawing.Point(16, 40);
			btnOK.Name = "btnOK";
			btnOK.Size = new System.Drawing.Size(50, 25);
			btnOK.TabIndex = 1;
			btnOK.Text = "&OK";
			btnOK.Click += new System.EventHandler(btnOK_Click);
			// 
			// btnCancel
			// 
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(80, 40);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(50, 25);
			btnCancel.TabIndex = 2;
			btnCancel.Text = "&Cancel";
			btnCancel.Click += new System.EventHandler(btnCancel_Click);
			// 
			// txtAccount
			// 
			txtAccount.AllowDrop = true;
			txtAccount.Location = new System.Drawing.Point(8, 8);
			txtAccount.MaxLength = 10;
			txtAccount.Name = "txtAccount";
			txtAccount.Size = new System.Drawing.Size(128, 20);
			txtAccount.TabIndex = 0;
			txtAccount.Text = "";
			// 
			// AccountForm
			// 
			AcceptButton = btnOK;
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size(146, 79);
			ControlBox = false;
			Controls.Add(txtAccount);
			Controls.Add(btnCancel);
			Controls.Add(btnOK);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AccountForm";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Enter Account Number";
			ResumeLayout(false);
		}
		#endregion
	}
}
