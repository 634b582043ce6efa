/*
 * Code-behind for the default annotation tool tab view, which only loads its XAML content.
 */
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations
{
    /// <summary>Interaction logic for AnnotationToolTabView.xaml </summary>
    public partial class AnnotationToolTabView : UserControl
    {
        #region Constructors

        public AnnotationToolTabView()
        {
            InitializeComponent();
        }
        #endregion Constructors
    }
}
