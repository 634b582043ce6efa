// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): the preparing-cell-for-edit, row loading,
// selection-changing and cell selection events, the new row and the row in edit the screens handle, with their event data. No editing engine: nothing
// raises the events.
using System;
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls.GridView
{
    public enum GridViewNewRowPosition { None, Top, Bottom }

    /// <summary>One selected cell: its item and column.</summary>
    public class GridViewCellInfo
    {
        public GridViewCellInfo(object item, GridViewColumn column)
        {
            Item = item;
            Column = column;
        }

        public object Item { get; }

        public GridViewColumn Column { get; }
    }

    public class GridViewSelectedCellsChangedEventArgs : EventArgs
    {
        public GridViewSelectedCellsChangedEventArgs(IList<GridViewCellInfo> addedCells, IList<GridViewCellInfo> removedCells)
        {
            AddedCells = addedCells ?? new List<GridViewCellInfo>();
            RemovedCells = removedCells ?? new List<GridViewCellInfo>();
        }

        public IList<GridViewCellInfo> AddedCells { get; }

        public IList<GridViewCellInfo> RemovedCells { get; }
    }

    public class RowLoadedEventArgs : EventArgs
    {
        public RowLoadedEventArgs(RadRowItem row, object dataElement)
        {
            Row = row;
            DataElement = dataElement;
        }

        public RadRowItem Row { get; }

        public object DataElement { get; }
    }

    /// <summary>The row a grid shows for the item being inserted.</summary>
    public class GridViewNewRow : GridViewRow { }

    public partial class GridViewDataControl
    {
        /// <summary>The row being edited; null when no row is in edit (the stand-in has no editing engine).</summary>
        public GridViewRow RowInEditMode { get; set; }

        public static readonly DependencyProperty NewRowPositionProperty =
            DependencyProperty.Register(nameof(NewRowPosition), typeof(GridViewNewRowPosition), typeof(GridViewDataControl));

        public GridViewNewRowPosition NewRowPosition
        {
            get => (GridViewNewRowPosition)GetValue(NewRowPositionProperty);
            set => SetValue(NewRowPositionProperty, value);
        }

        public event EventHandler<GridViewPreparingCellForEditEventArgs> PreparingCellForEdit;

        public event EventHandler<RowLoadedEventArgs> RowLoaded;

        public event EventHandler<GridViewSelectedCellsChangedEventArgs> SelectedCellsChanged;
    }
}

namespace Telerik.Windows.Controls
{
    public class SelectionChangingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public SelectionChangingEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems ?? new List<object>();
            RemovedItems = removedItems ?? new List<object>();
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }

    public class GridViewPreparingCellForEditEventArgs : EventArgs
    {
        public GridViewPreparingCellForEditEventArgs(RadRowItem row, GridViewColumn column, FrameworkElement editingElement)
        {
            Row = row;
            Column = column;
            EditingElement = editingElement;
        }

        public RadRowItem Row { get; }

        public GridViewColumn Column { get; }

        public FrameworkElement EditingElement { get; }
    }
}
