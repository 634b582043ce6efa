/*
 * Code-behind for the test tool tab's view; its constructor only loads the markup defined in XAML.
 */
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.TestToolTab
{
    public partial class TestToolTabView : UserControl
    {
        public TestToolTabView()
        {
            InitializeComponent();
        }
    }
}
