// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): only the members this tree calls.
// The row-unloaded event: raised with the row whose container leaves the grid.
using System;

namespace Telerik.Windows.Controls.GridView
{
    public class RowUnloadedEventArgs : EventArgs
    {
        public RowUnloadedEventArgs(RadRowItem row)
        {
            Row = row;
        }

        public RadRowItem Row { get; }
    }

    public partial class GridViewDataControl
    {
        public event EventHandler<RowUnloadedEventArgs> RowUnloaded;
    }
}
