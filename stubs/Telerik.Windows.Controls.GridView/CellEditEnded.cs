// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): the cell-edit-ended event and its
// arguments. No editing engine: the event is raised by whoever edits a cell.
using System;
using System.Windows;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls.GridView
{
    public partial class GridViewDataControl
    {
        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;

        /// <summary>Raises <see cref="CellEditEnded"/> for a cell whose edit ended.</summary>
        protected internal void OnCellEditEnded(GridViewCellEditEndedEventArgs args) => CellEditEnded?.Invoke(this, args);
    }
}

namespace Telerik.Windows.Controls
{
    public class GridViewCellEditEndedEventArgs : EventArgs
    {
        public GridViewCellEditEndedEventArgs(GridViewCell cell, FrameworkElement editingElement, GridViewEditAction editAction, object oldData, object newData)
        {
            Cell = cell;
            EditingElement = editingElement;
            EditAction = editAction;
            OldData = oldData;
            NewData = newData;
        }

        public GridViewCell Cell { get; }

        public FrameworkElement EditingElement { get; }

        public GridViewEditAction EditAction { get; }

        public object OldData { get; }

        public object NewData { get; }
    }
}
