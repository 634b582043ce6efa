// Stand-in for Telerik UI for WinForms (RadGridView events): only the members this tree calls.
using System.Collections.Generic;
using System.ComponentModel;

namespace Telerik.WinControls.UI
{
    public delegate void CurrentRowChangedEventHandler(object sender, CurrentRowChangedEventArgs e);
    public delegate void CellValidatingEventHandler(object sender, CellValidatingEventArgs e);
    public delegate void RowValidatingEventHandler(object sender, RowValidatingEventArgs e);
    public delegate void RowValidatedEventHandler(object sender, RowValidatedEventArgs e);
    public delegate void GridViewRowEventHandler(object sender, GridViewRowEventArgs e);
    public delegate void GridViewCellEventHandler(object sender, GridViewCellEventArgs e);
    public delegate void GridViewCellCancelEventHandler(object sender, GridViewCellCancelEventArgs e);
    public delegate void GridViewRowCancelEventHandler(object sender, GridViewRowCancelEventArgs e);
    public delegate void RowFormattingEventHandler(object sender, RowFormattingEventArgs e);
    public delegate void CellFormattingEventHandler(object sender, CellFormattingEventArgs e);
    public delegate void GroupSummaryEvaluateEventHandler(object sender, GroupSummaryEvaluationEventArgs e);

    public class CurrentRowChangedEventArgs : System.EventArgs
    {
        public CurrentRowChangedEventArgs(GridViewRowInfo oldRow, GridViewRowInfo currentRow)
        {
            OldRow = oldRow;
            CurrentRow = currentRow;
        }

        public GridViewRowInfo OldRow { get; }

        public GridViewRowInfo CurrentRow { get; }
    }

    public class GridViewRowEventArgs : System.EventArgs
    {
        public GridViewRowEventArgs(GridViewRowInfo row)
        {
            Row = row;
        }

        public GridViewRowInfo Row { get; }
    }

    public class RowValidatingEventArgs : CancelEventArgs
    {
        public RowValidatingEventArgs(GridViewRowInfo row)
        {
            Row = row;
        }

        public GridViewRowInfo Row { get; }
    }

    public class RowValidatedEventArgs : System.EventArgs
    {
        public RowValidatedEventArgs(GridViewRowInfo row)
        {
            Row = row;
        }

        public GridViewRowInfo Row { get; }
    }

    public class GridViewCellEventArgs : System.EventArgs
    {
        public GridViewCellEventArgs(GridViewRowInfo row, GridViewColumn column)
        {
            Row = row;
            Column = column;
        }

        public GridViewRowInfo Row { get; }

        public GridViewColumn Column { get; }

        public int RowIndex => Row?.Index ?? -1;

        public int ColumnIndex => Column?.Index ?? -1;

        public object Value => Row?.GetValue(Column);
    }

    public class GridViewCellCancelEventArgs : CancelEventArgs
    {
        public GridViewCellCancelEventArgs(GridViewRowInfo row, GridViewColumn column)
        {
            Row = row;
            Column = column;
        }

        public GridViewRowInfo Row { get; }

        public GridViewColumn Column { get; }

        public int RowIndex => Row?.Index ?? -1;

        public int ColumnIndex => Column?.Index ?? -1;
    }

    public class CellValidatingEventArgs : GridViewCellCancelEventArgs
    {
        public CellValidatingEventArgs(GridViewRowInfo row, GridViewColumn column, object value, object oldValue)
            : base(row, column)
        {
            Value = value;
            OldValue = oldValue;
        }

        public object Value { get; }

        public object OldValue { get; }
    }

    public class GridViewRowCancelEventArgs : CancelEventArgs
    {
        public GridViewRowCancelEventArgs(IList<GridViewRowInfo> rows)
        {
            Rows = rows;
        }

        public IList<GridViewRowInfo> Rows { get; }
    }

    public class RowFormattingEventArgs : System.EventArgs
    {
        public RowFormattingEventArgs(GridRowElement rowElement)
        {
            RowElement = rowElement;
        }

        public GridRowElement RowElement { get; }
    }

    public class CellFormattingEventArgs : System.EventArgs
    {
        public CellFormattingEventArgs(GridCellElement cellElement)
        {
            CellElement = cellElement;
        }

        public GridCellElement CellElement { get; }

        public GridViewColumn Column => CellElement.ColumnInfo;

        public GridViewRowInfo Row => CellElement.RowInfo;
    }

    public class GroupSummaryEvaluationEventArgs : System.EventArgs
    {
        public object Value { get; set; }

        public string FormatString { get; set; }
    }
}
