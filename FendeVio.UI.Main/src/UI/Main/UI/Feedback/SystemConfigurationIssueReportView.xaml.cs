/*
 * Code-behind for the configuration issue report view; its constructor only loads the markup
 * defined in XAML.
 */
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Feedback
{
    /// <summary>
    /// Interaction logic for SystemConfigurationIssueReportView.xaml
    /// </summary>
    public partial class SystemConfigurationIssueReportView : UserControl
    {
        public SystemConfigurationIssueReportView()
        {
            InitializeComponent();
        }
    }
}
