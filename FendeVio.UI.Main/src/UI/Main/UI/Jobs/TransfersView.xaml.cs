using System.Windows;
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Jobs
{
    /// <summary>
    /// Interaction logic for TransfersView.xaml
    /// </summary>
    public partial class TransfersView : UserControl
    {
        /// <summary>
        /// Code-behind only; it loads the XAML layout.
        /// </summary>
        public TransfersView()
        {
            InitializeComponent();
        }
    }
}
