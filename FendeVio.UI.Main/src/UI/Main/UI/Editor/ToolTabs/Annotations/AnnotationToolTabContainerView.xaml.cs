/*
 * Code-behind for the annotation tool tab container view; its constructor only loads the content
 * defined in XAML, and the container's behavior lives in its view model.
 */
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations
{
    /// <summary>   Interaction logic for AnnotationToolTabContainerView.xaml </summary>  
    public partial class AnnotationToolTabContainerView : UserControl
    {
        #region Constructors

        #region Constructors

        /// <summary>   Default constructor. 
        /// 
        /// https://www.telerik.com/forums/using-the-toolbox-from-a-dll-library-via-a-prism-module 
        /// </summary>  
        public AnnotationToolTabContainerView()
        {
            InitializeComponent();
        }
        #endregion Constructors

        #endregion Constructors
    }
}
