/*
 * Code-behind for the joints tab view; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Joints;

public partial class JointsToolTabView : UserControl
{
    public JointsToolTabView()
    {
        InitializeComponent();
    }
}
