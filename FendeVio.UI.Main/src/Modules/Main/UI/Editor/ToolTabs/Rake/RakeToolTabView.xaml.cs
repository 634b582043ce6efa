using System.Windows.Controls;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Rake;

public partial class RakeToolTabView : UserControl
{

	/// <summary>
	/// The grid's bindings are in markup; only keyboard handling is set up here.
	/// </summary>
	public RakeToolTabView()
    {

		InitializeComponent();

		// Tab commits the cell being edited through the custom provider.
		RakeGrid.KeyboardCommandProvider = new RadGridTabCommitsCellEditProvider(RakeGrid);
    }
}
