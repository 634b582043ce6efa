/*
 * Code-behind for a WPF user control; its constructor only loads the layout defined in the
 * matching XAML.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Glass
{
    /// <summary>
    /// Interaction logic for AddEditGlassCutsView.xaml
    /// </summary>
    public partial class AddEditGlassCutsView : UserControl
    {
        public AddEditGlassCutsView()
        {
            this.InitializeComponent();

        }
    }
}
