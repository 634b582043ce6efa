/*
 * Code-behind for the default panel tool view; InitializeComponent loads its XAML.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    public partial class PanelToolTabView : UserControl
    {
        public PanelToolTabView()
        {
            InitializeComponent();
        }
    }
}
