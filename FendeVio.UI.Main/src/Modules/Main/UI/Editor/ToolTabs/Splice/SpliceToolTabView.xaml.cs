/*
 * Code-behind for the splice tool tab view; it only loads its markup.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice;

public partial class SpliceToolTabView : UserControl
{
    public SpliceToolTabView()
    {
        InitializeComponent();
    }
}
