/*
 * Code-behind for the operable windows tool-tab container; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.OperableWindows;

/// <summary>
/// Interaction logic for OperableWindowToolTabContainerView.xaml
/// </summary>
public partial class OperableWindowToolTabContainerView : UserControl
{
    public OperableWindowToolTabContainerView()
    {
        InitializeComponent();
    }
}
