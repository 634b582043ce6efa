/*
 * Declares a pane's settable Telerik DockState position and header text.
 */
using Telerik.Windows.Controls.Docking;

namespace FendeVio.Modules.Main.Docking
{
    public interface IPaneModel
    {
        DockState Position { get; set; }

        string Header { get; set; }
    }
}
