/*
 * A fixed welcome dialog. Its buttons raise OpenFormRaised with a form name for the host to open,
 * and its link starts a process for Url. The do-not-show choice is read from the user's integer
 * setting when the window is built and is written back as 1 or 0 when it closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using FendeVio.Data.Services.MSAccess;

namespace FendeVio.UI.Forms.Users
{
	/// <summary>
	/// The start window shown by the host (through the Interop.WelcomeWindow proxy): a link to the
	/// welcome page, buttons that ask the host to open a form by name, and the "do not show" choice,
	/// kept per user in the user settings.
	/// </summary>
	public class WelcomeWindow : Form
	{
		public delegate void OpenFormHandler(string formName);

		public event OpenFormHandler OpenFormRaised;

		private const string DoNotShowSettingName = "WelcomeWindowDoNotShow";

		private readonly int userId;
		private readonly IUserSettingsService userSettingsService;
		private string url;

		private Label titleLabel;
		private LinkLabel urlLink;
		private Button openJobsButton;
		private Button openCatalogsButton;
		private CheckBox doNotShowCheckBox;
		private Button closeButton;

		public WelcomeWindow()
		{
			InitializeComponent();
		}

		public WelcomeWindow(int userId, string version, IUserSettingsService userSettingsService) : this()
		{
			this.userId = userId;
			this.userSettingsService = userSettingsService;
			titleLabel.Text = "Welcome to FendeVio " + version;
			// Any non-zero stored value checks the box.
			DoNotShowNextTime = userSettingsService.FindIntSetting(userId, DoNotShowSettingName, 0) != 0;
		}

		public bool DoNotShowNextTime
		{
			get { return doNotShowCheckBox.Checked; }
			set { doNotShowCheckBox.Checked = value; }
		}

		public string Url
		{
			get { return url; }
			set
			{
				url = value;
				urlLink.Text = value ?? string.Empty;
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// The choice is saved only when the window was opened for a user.
			userSettingsService?.SaveSetting(userId, DoNotShowSettingName, string.Empty, DoNotShowNextTime ? 1 : 0);
			base.OnFormClosed(e);
		}

		private void RaiseOpenForm(string formName)
		{
			// With no handler attached, the button does nothing.
			OpenFormRaised?.Invoke(formName);
		}

		/// <summary>
		/// The link is ignored while Url is null or empty. The form names JobsView and
		/// VendorListView are passed unchanged for the host to act on.
		/// </summary>
		private void InitializeComponent()
		{
			titleLabel = new Label { AutoSize = true, Location = new Point(12, 12), Font = new Font("Segoe UI", 12F, FontStyle.Bold), Text = "Welcome to FendeVio" };
			urlLink = new LinkLabel { AutoSize = true, Location = new Point(14, 48) };
			urlLink.LinkClicked += (s, e) => { if (!string.IsNullOrEmpty(url)) Process.Start(url); };
			openJobsButton = new Button { Location = new Point(14, 80), Size = new Size(140, 28), Text = "Open a Job" };
			openJobsButton.Click += (s, e) => RaiseOpenForm("JobsView");
			openCatalogsButton = new Button { Location = new Point(164, 80), Size = new Size(140, 28), Text = "Vendor Catalogs" };
			openCatalogsButton.Click += (s, e) => RaiseOpenForm("VendorListView");
			doNotShowCheckBox = new CheckBox { AutoSize = true, Location = new Point(14, 128), Text = "Do not show this window next time" };
			closeButton = new Button { Location = new Point(314, 124), Size = new Size(90, 26), Text = "Close", DialogResult = DialogResult.OK };
			closeButton.Click += (s, e) => Close();

			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(420, 162);
			Controls.AddRange(new Control[] { titleLabel, urlLink, openJobsButton, openCatalogsButton, doNotShowCheckBox, closeButton });
			CancelButton = closeButton;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "WelcomeWindow";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Welcome";
		}
	}
}
