using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel;

/// <summary>
/// Interaction logic for PanelToolTabInsertRemoveView.xaml
/// </summary>
public partial class PanelToolTabInsertRemoveView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; the view model is bound elsewhere.
    /// </summary>
    public PanelToolTabInsertRemoveView()
    {
        InitializeComponent();
    }
}
