/*
 * WPF user control whose layout and child controls come from its XAML markup.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly {
	public partial class AssemblyToolTabAddView : UserControl  {
		public AssemblyToolTabAddView() {
			// Builds the XAML-defined content; named elements stay null until this runs.
			this.InitializeComponent();
		}        
    }
}
