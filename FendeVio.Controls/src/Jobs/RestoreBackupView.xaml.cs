using System.Windows.Controls;

namespace FendeVio.Controls.Jobs
{
    /// <summary>
    /// Interaction logic for RestoreBackupView.xaml
    /// </summary>
    public partial class RestoreBackupView : UserControl
    {
        /// <summary>
        /// Shows the jobs found in a backup database for RestoreBackupViewModel.
        /// </summary>
        public RestoreBackupView()
        {
            InitializeComponent();
        }
    }
}
