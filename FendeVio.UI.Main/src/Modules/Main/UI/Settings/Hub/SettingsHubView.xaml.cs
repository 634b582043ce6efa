/*
 * Code-behind that only loads the XAML-defined settings hub view.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Settings.Hub;

public partial class SettingsHubView : UserControl
{
    public SettingsHubView()
    {
        InitializeComponent();
    }
}
