/*
 * Code-behind for a WPF user control. Its constructor only loads the XAML-defined content through
 * InitializeComponent, and the class holds no logic of its own.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    /// <summary>
    /// Interaction logic for HorizontalToolTabContainer.xaml
    /// </summary>
    public partial class HorizontalToolTabContainer : UserControl
    {
        public HorizontalToolTabContainer()
        {
            InitializeComponent();
        }
    }
}
