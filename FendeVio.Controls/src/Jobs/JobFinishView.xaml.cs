using System.Windows.Controls;

namespace FendeVio.Controls.Jobs
{
    /// <summary>
    /// Interaction logic for JobFinishView.xaml
    /// </summary>
    public partial class JobFinishView : UserControl
    {
        /// <summary>
        /// Lets the user pick a replacement when a job's finish does not match.
        /// </summary>
        public JobFinishView()
        {
            InitializeComponent();
        }
    }
}
