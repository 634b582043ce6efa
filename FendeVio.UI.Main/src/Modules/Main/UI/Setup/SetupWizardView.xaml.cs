using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Setup
{
    /// <summary>
    /// Interaction logic for SetupWizardView.xaml
    /// </summary>
    public partial class SetupWizardView : UserControl
    {
        /// <summary>
        /// Code-behind for the wizard shell view that holds the wizard region.
        /// </summary>
        public SetupWizardView()
        {
            InitializeComponent();
        }
    }
}
