using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Setup
{
    /// <summary>
    /// Interaction logic for SetupWelcomeView.xaml
    /// </summary>
    public partial class SetupWelcomeView : UserControl
    {
        /// <summary>
        /// Code-behind for the welcome step view; all behaviour sits in its view model.
        /// </summary>
        public SetupWelcomeView()
        {
            InitializeComponent();
        }
    }
}
