/*
 * Code-behind for the rake tool tab container; it only loads its markup.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Rake;

public partial class RakeToolTabContainerView : UserControl
{
    public RakeToolTabContainerView()
    {
        InitializeComponent();
    }
}
