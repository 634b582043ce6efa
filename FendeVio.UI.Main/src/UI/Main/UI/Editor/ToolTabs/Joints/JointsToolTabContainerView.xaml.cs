/*
 * Code-behind for the container view; its constructor only loads the XAML.
 */
namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Joints;

public partial class JointsToolTabContainerView
{
    public JointsToolTabContainerView()
    {
        InitializeComponent();
    }
}
