/*
 * Code-behind for the arches tool tab view; the constructor only loads XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Arches
{
    public partial class ArchesToolTabView : UserControl
    {
        public ArchesToolTabView()
        {
            InitializeComponent();
        }
    }
}
