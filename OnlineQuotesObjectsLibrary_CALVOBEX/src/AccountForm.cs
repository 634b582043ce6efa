/*
 * A modal dialog that asks for a customer number and returns it only once the trimmed text is
 * exactly Customer.ACCOUNT_NUMBER_LEN characters long. Customer.Initialize shows it, checks
 * ShowDialog for DialogResult.OK and then reads AccountNumber.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace OnlineQuotesObjectsLibrary_CALVOBEX
{
	/// <summary>
	/// Summary description for AccountForm.
	/// </summary>
	public class AccountForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox TextCustomer;
		private System.Windows.Forms.Label LabelCustomer;
		private System.Windows.Forms.Button ButtonOK;
		private System.Windows.Forms.Button ButtonCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Stays null until OK is pressed with a valid entry. It holds the trimmed text, so
		/// surrounding spaces are never kept.
		/// </summary>
		private string accountNumber;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows Forms generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TextCustomer = new System.Windows.Forms.TextBox();
			this.LabelCustomer = new System.Windows.Forms.Label();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			
			this.TextCustomer.Location = new System.Drawing.Point(8, 24);
			this.TextCustomer.Name = "TextCustomer";
			this.TextCustomer.Size = new System.Drawing.Size(168, 20);
			this.TextCustomer.TabIndex = 0;
			this.TextCustomer.Text = "";
			
			this.LabelCustomer.Location = new System.Drawing.Point(8, 8);
			this.LabelCustomer.Name = "LabelCustomer";
			this.LabelCustomer.Size = new System.Drawing.Size(208, 23);
			this.LabelCustomer.TabIndex = 1;
			this.LabelCustomer.Text = "Please enter the customer number";
			
			this.ButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ButtonOK.Location = new System.Drawing.Point(8, 56);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.TabIndex = 2;
			this.ButtonOK.Text = "OK";
			this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
			
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(96, 56);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.TabIndex = 3;
			this.ButtonCancel.Text = "&Cancel";
			
			this.AcceptButton = this.ButtonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new System.Drawing.Size(186, 95);
			this.ControlBox = false;
			this.Controls.Add(this.TextCustomer);
			this.Controls.Add(this.ButtonCancel);
			this.Controls.Add(this.ButtonOK);
			this.Controls.Add(this.LabelCustomer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "AccountForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Customer Number";
			this.ResumeLayout(false);

		}
		#endregion

		public string AccountNumber
		{
			get { return accountNumber; }
		}

		public AccountForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// ButtonOK has DialogResult.OK, so the click would close the dialog by itself. Setting
		/// DialogResult to None on a bad length keeps the dialog open for another try. For example,
		/// "12345" fails, while " 1234567890 " passes and is stored as "1234567890".
		/// </summary>
		private void ButtonOK_Click(object sender, System.EventArgs e)
		{
			if (this.TextCustomer.Text.Trim().Length != Customer.ACCOUNT_NUMBER_LEN)
			{
				MessageBox.Show("Please enter a " + Customer.ACCOUNT_NUMBER_LEN.ToString() + " character customer number");
				this.DialogResult = DialogResult.None;
			}
			else
			{
				accountNumber = TextCustomer.Text.Trim();
			}
		}

		
	}
}
