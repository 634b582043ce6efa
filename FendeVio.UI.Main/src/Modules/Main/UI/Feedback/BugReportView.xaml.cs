/*
 * Code-behind for the bug report view; its constructor loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Feedback
{
    public partial class BugReportView : UserControl
    {
        public BugReportView()
        {
            InitializeComponent();
        }

    }
}
