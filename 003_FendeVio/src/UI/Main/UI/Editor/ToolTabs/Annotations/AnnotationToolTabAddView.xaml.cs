using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations
{
    /// <summary>
    /// Interaction logic for AnnotationToolTabAddView.xaml
    /// </summary>
    public partial class AnnotationToolTabAddView : UserControl
    {
        /// <summary>
        /// No code-behind logic; the grid starts empty and is filled elsewhere.
        /// </summary>
        public AnnotationToolTabAddView()
        {
            InitializeComponent();
        }
    }
}
