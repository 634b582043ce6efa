using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>
    /// Interaction logic for ElevationsSelectionView.xaml
    /// </summary>
    public partial class ElevationsSelectionView : UserControl
    {
        /// <summary>
        /// The grid shown here is the one the Save To dialog's view model binds to.
        /// </summary>
        public ElevationsSelectionView()
        {
            InitializeComponent();
        }
    }
    
}
