/*
 * Code-behind for the TigerStop export view; its constructor only loads the XAML-defined content.
 */
using FendeVio.Modules.Main.UI.CutList;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.CutList
{
    public partial class TigerStopExportView : UserControl
    {
        public TigerStopExportView()
        {
            InitializeComponent();
        }
    }
}
