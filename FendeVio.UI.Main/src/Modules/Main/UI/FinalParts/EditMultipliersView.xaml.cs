/*
 * Hosts the XAML markup for the multiplier editor; its constructor only loads that markup.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    /// <summary>
    /// Interaction logic for EditMultipliersView.xaml
    /// </summary>
    public partial class EditMultipliersView : UserControl
    {
        public EditMultipliersView()
        {
            InitializeComponent();
        }
    }
}
