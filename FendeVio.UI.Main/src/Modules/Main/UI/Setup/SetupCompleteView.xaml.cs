using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Setup
{
    /// <summary>
    /// Interaction logic for SetupCompleteView.xaml
    /// </summary>
    public partial class SetupCompleteView : UserControl
    {
        /// <summary>
        /// Code-behind only sets up the XAML.
        /// </summary>
        public SetupCompleteView()
        {
            InitializeComponent();
        }
    }
}
