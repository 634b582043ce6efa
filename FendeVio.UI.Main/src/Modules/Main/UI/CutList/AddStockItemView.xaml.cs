/*
 * Code-behind for the stock item view; it only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.CutList
{
    /// <summary>
    /// Interaction logic for AddStockItemView.xaml
    /// </summary>
    public partial class AddStockItemView : UserControl
    {
        public AddStockItemView()
        {
            InitializeComponent();
        }
    }
}
