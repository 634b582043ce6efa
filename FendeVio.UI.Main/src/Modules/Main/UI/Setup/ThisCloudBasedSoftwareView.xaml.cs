/*
 * Code-behind for the wizard step that follows the welcome screen.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Setup
{
    /// <summary>
    /// Interaction logic for ThisCloudBasedSoftwareView.xaml
    /// </summary>
    public partial class ThisCloudBasedSoftwareView : UserControl
    {
        public ThisCloudBasedSoftwareView()
        {
            InitializeComponent();
        }
    }
}
