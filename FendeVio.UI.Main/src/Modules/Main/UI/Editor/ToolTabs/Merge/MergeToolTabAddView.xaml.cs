/*
 * WPF user control code-behind; the constructor's only step is building the layout declared in
 * markup.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge
{
    /// <summary>
    /// Interaction logic for MergeToolTabAddView.xaml
    /// </summary>
    public partial class MergeToolTabAddView : UserControl
    {
        public MergeToolTabAddView()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
