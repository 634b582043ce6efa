/*
 * Code-behind for the template add view; it only loads the view's XAML-defined content.
 */
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.OperableWindows
{
	/// <summary>
	/// Interaction logic for OperableWindowTemplateAddView.xaml
	/// </summary>
	public partial class OperableWindowTemplateAddView : UserControl
    {
        public OperableWindowTemplateAddView()
        {
            InitializeComponent();
        }
	}
}
