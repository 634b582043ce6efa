/*
 * Code-behind for the editor settings view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Settings
{
    public partial class EditorSettingsView : UserControl
    {
        public EditorSettingsView()
        {
            InitializeComponent();
        }
    }
}
