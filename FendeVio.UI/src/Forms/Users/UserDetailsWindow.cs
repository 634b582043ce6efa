/*
 * Shows one User in six text boxes and a licence e-mail label. One of the three Activate methods
 * must run first: each sets Reason and the title and chooses the user. Save copies the boxes back
 * onto that same object, then inserts it when Id is 0 and updates it otherwise. The parameterless
 * constructor leaves userService null, so Save, Activate_EditUser and Activate_ConfirmUser need
 * the service constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.UI.Forms.Users
{
	/// <summary>
	/// Edits a user's details (through the Interop.UserDetailsWindow proxy): an existing user found by
	/// licence e-mail, a new local user for a licence, or the details of a user to confirm. Save writes
	/// the user through the user service.
	/// </summary>
	public class UserDetailsWindow : Form
	{
		private readonly IUserService userService;
		private User user;

		private TextBox firstNameTextBox;
		private TextBox lastNameTextBox;
		private TextBox jobTitleTextBox;
		private TextBox phoneTextBox;
		private TextBox faxTextBox;
		private TextBox emailTextBox;
		private Label licenseEmailLabel;
		private Button saveButton;
		private Button cancelButton;

		public UserDetailsWindow()
		{
			InitializeComponent();
		}

		public UserDetailsWindow(IUserService userService) : this()
		{
			this.userService = userService;
		}

		public UserDetailsNavigation_Reason Reason { get; private set; }

		public void Activate_EditUser(string licenseEmail)
		{
			Reason = UserDetailsNavigation_Reason.Edit;
			Text = "Edit User Details";
			// When no user has this licence e-mail, a new user with Id 0 is shown, and Save will
			// insert it.
			ShowUser(userService.FindOneByLicenseEmail(licenseEmail) ?? new User { LicenseEmail = licenseEmail });
		}

		/// <summary>
		/// The licence token is the host's; only its text (the licence e-mail) is kept on the user.
		/// </summary>
		public void Activate_NewUser(object licenseToken)
		{
			Reason = UserDetailsNavigation_Reason.NewLocalUser;
			Text = "New User";
			ShowUser(new User { LicenseEmail = licenseToken?.ToString() });
		}

		public void Activate_ConfirmUser(int userId, string licenseEmail)
		{
			Reason = UserDetailsNavigation_Reason.ConfirmUserDetails;
			Text = "Confirm Your Details";
			// A missing user keeps the given id, so Save updates rather than inserts unless userId
			// is 0. The licence e-mail passed in always replaces the stored one.
			User found = userService.FindOne(userId) ?? new User { Id = userId };
			found.LicenseEmail = licenseEmail;
			ShowUser(found);
		}

		private void ShowUser(User shown)
		{
			user = shown;
			firstNameTextBox.Text = user.FirstName;
			lastNameTextBox.Text = user.LastName;
			jobTitleTextBox.Text = user.JobTitle;
			phoneTextBox.Text = user.Phone;
			faxTextBox.Text = user.Fax;
			emailTextBox.Text = user.Email;
			licenseEmailLabel.Text = user.LicenseEmail;
		}

		private void SaveButton_Click(object sender, EventArgs e)
		{
			// Only first and last name are required. Until both are filled, nothing is copied,
			// written or closed.
			if (string.IsNullOrWhiteSpace(firstNameTextBox.Text) || string.IsNullOrWhiteSpace(lastNameTextBox.Text))
			{
				MessageBox.Show("Please enter a first and last name.", "User Details");
				return;
			}

			user.FirstName = firstNameTextBox.Text;
			user.LastName = lastNameTextBox.Text;
			user.JobTitle = jobTitleTextBox.Text;
			user.Phone = phoneTextBox.Text;
			user.Fax = faxTextBox.Text;
			user.Email = emailTextBox.Text;
			if (user.Id == 0)
			{
				userService.Insert(user);
			}
			else
			{
				userService.Update(user);
			}

			// OK is returned only after a write; the Cancel button closes with
			// DialogResult.Cancel.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void InitializeComponent()
		{
			string[] labels = { "First Name", "Last Name", "Job Title", "Phone", "Fax", "E-mail", "Licence E-mail" };
			for (int i = 0; i < labels.Length; i++)
			{
				Controls.Add(new Label { AutoSize = true, Location = new Point(12, 15 + i * 28), Text = labels[i] });
			}

			firstNameTextBox = new TextBox { Location = new Point(110, 12), Width = 220 };
			lastNameTextBox = new TextBox { Location = new Point(110, 40), Width = 220 };
			jobTitleTextBox = new TextBox { Location = new Point(110, 68), Width = 220 };
			phoneTextBox = new TextBox { Location = new Point(110, 96), Width = 220 };
			faxTextBox = new TextBox { Location = new Point(110, 124), Width = 220 };
			emailTextBox = new TextBox { Location = new Point(110, 152), Width = 220 };
			licenseEmailLabel = new Label { AutoSize = true, Location = new Point(110, 183) };
			saveButton = new Button { Location = new Point(144, 212), Size = new Size(90, 26), Text = "Save" };
			saveButton.Click += SaveButton_Click;
			cancelButton = new Button { Location = new Point(240, 212), Size = new Size(90, 26), Text = "Cancel", DialogResult = DialogResult.Cancel };

			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(344, 250);
			Controls.AddRange(new Control[] { firstNameTextBox, lastNameTextBox, jobTitleTextBox, phoneTextBox, faxTextBox, emailTextBox, licenseEmailLabel, saveButton, cancelButton });
			AcceptButton = saveButton;
			CancelButton = cancelButton;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "UserDetailsWindow";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "User Details";
		}
	}
}
