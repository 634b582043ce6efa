using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge
{
    /// <summary>
    /// Interaction logic for MergeToolTabAddView.xaml
    /// </summary>
    public partial class MergeToolTabAddView : UserControl
    {
        /// <summary>
        /// Code-behind only; the view defines no content of its own.
        /// </summary>
        public MergeToolTabAddView()
        {
            InitializeComponent();
        }
    }
}
