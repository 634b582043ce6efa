using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Settings
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// The version text comes from the AboutViewModel navigation parameters.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
