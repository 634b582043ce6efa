/*
 * Blocks typed text containing any character outside 0-9 by marking the input event handled before
 * it reaches the text box.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace FendeVio.Modules.Main.UI.Labor.Hub;

public partial class LaborDefaultsView : UserControl
{
	public LaborDefaultsView() => this.InitializeComponent();

	private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
	{
		Regex regex = new Regex("[^0-9]+");
		e.Handled = regex.IsMatch(e.Text);
	}
}
