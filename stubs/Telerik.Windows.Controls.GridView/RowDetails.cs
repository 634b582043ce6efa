// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): only the members this tree calls.
// The row-details event: raised with the row whose details are about to show.
using System;
using System.Windows;

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRowDetailsEventArgs : EventArgs
    {
        public GridViewRowDetailsEventArgs(GridViewRow row)
        {
            Row = row;
        }

        public GridViewRow Row { get; }
    }

    public partial class GridViewDataControl
    {
        public event EventHandler<GridViewRowDetailsEventArgs> LoadingRowDetails;
    }
}
