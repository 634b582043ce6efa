/*
 * Keeps the view model's SelectedTabIndex in step with the user's tab choice. The handler ignores
 * events bubbled up from nested selectors, a missing view model, a cleared selection, and an index
 * the view model already holds.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Labor.Hub;

public partial class LaborHubView : UserControl
{
	public LaborHubView() => this.InitializeComponent();

	private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (!object.Equals(e.Source, sender))
		{
			return;
		}
		TabControl tabControl = sender as TabControl;
		if (tabControl == null)
		{
			return;
		}
		LaborHubViewModel laborHubViewModel = base.DataContext as LaborHubViewModel;
		if (laborHubViewModel == null)
		{
			return;
		}
		if (tabControl.SelectedIndex < 0)
		{
			return;
		}
		if (laborHubViewModel.SelectedTabIndex == tabControl.SelectedIndex)
		{
			return;
		}
		laborHubViewModel.SelectedTabIndex = tabControl.SelectedIndex;
	}
}
