/*
 * Code-behind for the terms view, which opens clicked hyperlinks in the system's default handler.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace FendeVio.Modules.Main.UI.Setup
{
    /// <summary>
    /// Interaction logic for TermsAndPrivacyView.xaml
    /// </summary>
    public partial class TermsAndPrivacyView : UserControl
    {
        public TermsAndPrivacyView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute set to true lets the shell resolve the URI to the default browser
            // rather than trying to run it as an executable.
            Process.Start(new ProcessStartInfo(e.Uri.OriginalString)
            {
                UseShellExecute = true
            });
        }
    }
}
