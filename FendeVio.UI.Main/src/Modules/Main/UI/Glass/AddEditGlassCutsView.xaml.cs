/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Glass;

public partial class AddEditGlassCutsView : UserControl
{
    public AddEditGlassCutsView()
    {
        InitializeComponent();
    }
}
