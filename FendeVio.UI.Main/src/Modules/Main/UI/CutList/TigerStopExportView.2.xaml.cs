/*
 * Code-behind for the export view; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.CutList;

public partial class TigerStopExportView : UserControl
{
    public TigerStopExportView()
    {
        InitializeComponent();
    }
}
