using System.Windows.Controls;

namespace FendeVio.Controls.Jobs
{
    /// <summary>
    /// Interaction logic for CopyToPhase.xaml
    /// </summary>
    public partial class CopyToPhaseView : UserControl
    {
        /// <summary>
        /// View for the copy-to-phase dialog, which has an empty layout.
        /// </summary>
        public CopyToPhaseView()
        {
            InitializeComponent();
        }
    }
}
