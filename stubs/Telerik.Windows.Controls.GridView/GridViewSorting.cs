// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): the column sorting state, the
// sorted event's data and the group type the screens name. The stand-in grid neither sorts nor groups.
using System;

namespace Telerik.Windows.Controls
{
    public enum SortingState { None, Ascending, Descending }

    public partial class GridViewColumn
    {
        public SortingState SortingState { get; set; }
    }

    public class GridViewSortedEventArgs : EventArgs
    {
        public GridViewSortedEventArgs(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; }
    }
}

namespace Telerik.Windows.Data
{
    /// <summary>A group of the grid's items.</summary>
    public interface IGroup
    {
        object Key { get; }
    }
}
