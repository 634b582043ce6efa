/*
 * Code-behind for the add-exclude view; its constructor only loads the XAML-defined layout, with
 * no other logic.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude
{
    /// <summary>
    /// Interaction logic for ExcludeToolTabAddView.xaml
    /// </summary>
    public partial class ExcludeToolTabAddView : UserControl
    {
        public ExcludeToolTabAddView()
        {
            InitializeComponent();
        }
    }
}
