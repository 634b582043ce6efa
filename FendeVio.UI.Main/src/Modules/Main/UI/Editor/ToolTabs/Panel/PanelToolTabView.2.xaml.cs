using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel;

/// <summary>
/// Interaction logic for PanelToolTabView.xaml
/// </summary>
public partial class PanelToolTabView : UserControl
{
    public PanelToolTabView()
    {
        InitializeComponent();
    }
}
