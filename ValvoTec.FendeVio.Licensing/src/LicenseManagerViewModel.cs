using System;
using System.Security;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace ValvoTec.FendeVio.Licensing
{
	/// <summary>
	/// The licence manager dialog ("LicenseManagerView"): shows the saved licence or the error the host
	/// passes ("errorMessage"), signs in with e-mail and password, signs out. It closes with true when a
	/// verified, unexpired licence with days left is saved, else false.
	/// </summary>
	public class LicenseManagerViewModel : ViewModelBase, IDialogAware
	{
		private readonly ILicenseService licenseService;
		private readonly UserSettingsService userSettingsService = new UserSettingsService();

		public LicenseManagerViewModel(ILicenseService licenseService)
		{
			this.licenseService = licenseService;
		}

		public event Action<object> RequestClose;

		public string Title { get; } = "FendeVio License Manager";

		private string email;
		public string Email
		{
			get { return email; }
			set { Set(ref email, value); }
		}

		private string errorMessage;
		public string ErrorMessage
		{
			get { return errorMessage; }
			set { Set(ref errorMessage, value); }
		}

		private LicenseToken token;
		/// <summary>The saved licence, or null when none verifies.</summary>
		public LicenseToken Token
		{
			get { return token; }
			private set
			{
				Set(ref token, value);
				RaisePropertyChanged(nameof(HasValidLicense));
			}
		}

		public bool HasValidLicense => Token != null && Token.DaysLeft > 0 && !Token.IsExpired && Token.LicenseError == null;

		private bool isBusy;
		public bool IsBusy
		{
			get { return isBusy; }
			set { Set(ref isBusy, value); }
		}

		public bool CanCloseDialog() => !IsBusy;

		public void OnDialogOpening(DialogParameters parameters)
		{
			ErrorMessage = parameters.GetValue<string>("errorMessage");
			Email = userSettingsService.LoadUserSettings().LastLoginEmail;
			Token = licenseService.GetSavedToken();
		}

		/// <summary>
		/// Asks the server for a licence. A token comes back only verified; it is saved while it has
		/// days left. The server's or the check's message is shown either way.
		/// </summary>
		public async Task SignIn(SecureString password)
		{
			IsBusy = true;
			try
			{
				userSettingsService.SaveUserSettings(new UserSettings { LastLoginEmail = Email });
				var result = await licenseService.SignIn(Email, password);
				if (result.Token != null && result.Token.DaysLeft > 0)
					licenseService.SaveToken(result.EncryptedToken);
				Token = licenseService.GetSavedToken();
				ErrorMessage = result.HasError ? result.Error : Token == null ? "No license was granted." : null;
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.GetBaseException().Message;
			}
			finally
			{
				IsBusy = false;
			}
		}

		private RelayCommand<SecureString> signInCommand;
		public RelayCommand<SecureString> SignInCommand => signInCommand ?? (signInCommand = new RelayCommand<SecureString>(async password => await SignIn(password)));

		private RelayCommand signOutCommand;
		public RelayCommand SignOutCommand => signOutCommand ?? (signOutCommand = new RelayCommand(() =>
		{
			licenseService.SignOut();
			Token = null;
		}));

		private RelayCommand closeCommand;
		public RelayCommand CloseCommand => closeCommand ?? (closeCommand = new RelayCommand(() => RequestClose?.Invoke(HasValidLicense)));
	}
}
