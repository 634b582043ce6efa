using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations
{
    /// <summary>
    /// Interaction logic for AnnotationToolTabAddView.xaml
    /// </summary>
    public partial class AnnotationToolTabAddView : UserControl
    {
        /// <summary>
        /// No code-behind logic; the grid binds the note, its font size and Save/Cancel.
        /// </summary>
        public AnnotationToolTabAddView()
        {
            InitializeComponent();
        }
    }
}
