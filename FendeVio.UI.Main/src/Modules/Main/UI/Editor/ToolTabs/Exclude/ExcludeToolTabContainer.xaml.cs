/*
 * Code-behind for the Exclude tool tab container control; its constructor only loads the
 * XAML-defined content.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude
{
    /// <summary>
    /// Interaction logic for ExcludeToolTabContainer.xaml
    /// </summary>
    public partial class ExcludeToolTabContainer : UserControl
    {
        public ExcludeToolTabContainer()
        {
            InitializeComponent();
        }
    }
}
