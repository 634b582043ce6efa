/*
 * Code-behind for the insert/remove panel view; InitializeComponent loads its XAML.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    public partial class PanelToolTabInsertRemoveView : UserControl
    {
        public PanelToolTabInsertRemoveView()
        {
            InitializeComponent();
        }
    }
}
