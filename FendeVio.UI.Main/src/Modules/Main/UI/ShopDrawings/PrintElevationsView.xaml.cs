/*
 * Code-behind for the print elevations view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    /// <summary>
    /// Interaction logic for PrintElevationsView.xaml
    /// </summary>
    public partial class PrintElevationsView : UserControl
    {
        public PrintElevationsView()
        {
            InitializeComponent();
        }
    }
}
