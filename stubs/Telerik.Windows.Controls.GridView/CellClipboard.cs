// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): only the members this tree calls.
// The cell clipboard events: raised per cell with the value copied or pasted; setting Cancel skips the cell.
using System;
using System.ComponentModel;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class GridViewCellClipboardEventArgs : CancelEventArgs
    {
        public GridViewCellClipboardEventArgs(GridViewCellInfo cell, object value)
        {
            Cell = cell;
            Value = value;
        }

        public GridViewCellInfo Cell { get; }

        public object Value { get; set; }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public partial class GridViewDataControl
    {
        public event EventHandler<GridViewCellClipboardEventArgs> CopyingCellClipboardContent;

        public event EventHandler<GridViewCellClipboardEventArgs> PastingCellClipboardContent;
    }
}
