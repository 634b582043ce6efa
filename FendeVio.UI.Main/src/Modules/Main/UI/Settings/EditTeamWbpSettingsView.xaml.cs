/*
 * Code-behind for the team settings view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Settings
{
    public partial class EditTeamWbpSettingsView : UserControl
    {
        public EditTeamWbpSettingsView()
        {
            InitializeComponent();
        }
    }
}
