using System.Windows.Controls;

namespace FendeVio.App.Views.ShopDrawings
{
    /// <summary>
    /// Interaction logic for ShopDrawingSettingsView.xaml
    /// </summary>
    public partial class ShopDrawingSettingsView : UserControl
    {
        /// <summary>
        /// Its inputs are bound to the shop drawing settings view model (the window sets it as the DataContext).
        /// </summary>
        public ShopDrawingSettingsView()
        {
            InitializeComponent();
        }
    }
}
