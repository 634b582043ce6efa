using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
	/// <summary>
	/// Set up the options for vertical interruptions the user selected.
	/// </summary>
	// Interaction logic for VerticalInterruptionsConfigurationOptions.xaml
	public partial class VerticalInterruptionsConfigurationOptions : UserControl
	{
		/// <summary>
		/// Only loads the XAML; the options are set up through bindings.
		/// </summary>
		public VerticalInterruptionsConfigurationOptions()
		{
			InitializeComponent();
		}
	}
}
