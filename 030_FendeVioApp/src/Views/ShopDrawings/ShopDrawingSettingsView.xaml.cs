using System.Windows.Controls;

namespace FendeVio.App.Views.ShopDrawings
{
    /// <summary>
    /// Interaction logic for ShopDrawingSettingsView.xaml
    /// </summary>
    public partial class ShopDrawingSettingsView : UserControl
    {
        /// <summary>
        /// Its check boxes have no bindings or handlers here.
        /// </summary>
        public ShopDrawingSettingsView()
        {
            InitializeComponent();
        }
    }
}
