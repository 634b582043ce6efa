/*
 * Code-behind for the container control; InitializeComponent loads its XAML layout.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    public partial class PanelToolTabContainer : UserControl
    {
        public PanelToolTabContainer()
        {
            InitializeComponent();
        }
    }
}
