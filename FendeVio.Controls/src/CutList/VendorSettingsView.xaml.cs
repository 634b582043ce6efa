/*
 * Code-behind for the vendor settings view, which only loads its XAML markup.
 */
using System.Windows.Controls;

namespace FendeVio.Controls.CutList
{
    public partial class VendorSettingsView : UserControl
    {
        public VendorSettingsView()
        {
            InitializeComponent();
        }
    }
}
