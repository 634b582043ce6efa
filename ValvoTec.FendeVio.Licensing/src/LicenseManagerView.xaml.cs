using System.Windows;
using System.Windows.Controls;

namespace ValvoTec.FendeVio.Licensing
{
	/// <summary>
	/// The licence manager dialog's view. The password goes to the view model as a SecureString from
	/// the PasswordBox (it cannot be bound).
	/// </summary>
	public partial class LicenseManagerView : UserControl
	{
		public LicenseManagerView()
		{
			InitializeComponent();
		}

		private void SignIn_Click(object sender, RoutedEventArgs e)
		{
			(DataContext as LicenseManagerViewModel)?.SignInCommand.Execute(PasswordBox.SecurePassword);
		}
	}
}
