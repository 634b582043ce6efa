/*
 * Code-behind for the merge tool-tab container view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge
{
    /// <summary>
    /// Interaction logic for MergeToolTabContainer.xaml
    /// </summary>
    public partial class MergeToolTabContainer
    {
        public MergeToolTabContainer()
        {
            InitializeComponent();
        }
    }
}
