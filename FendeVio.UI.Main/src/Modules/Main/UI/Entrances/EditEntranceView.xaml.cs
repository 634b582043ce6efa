/*
 * Code-behind for the entrance editing control; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Entrances
{
    /// <summary>
    /// Interaction logic for EditEntranceView.xaml
    /// </summary>
    public partial class EditEntranceView : UserControl
    {
        public EditEntranceView()
        {
            InitializeComponent();
        }

    }
}
