/*
 * Code-behind for the splice tool tab container; it only loads its markup.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice;

public partial class SpliceToolTabContainer : UserControl
{
    public SpliceToolTabContainer()
    {
        InitializeComponent();
    }
}
