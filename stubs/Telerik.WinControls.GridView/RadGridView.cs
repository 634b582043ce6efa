// Stand-in for Telerik UI for WinForms (RadGridView): only the members this tree calls.
// A WinForms DataGridView underneath: the master template's columns are DataGridView columns bound by
// field name, the data source is the DataGridView's, so the rows are really held and shown. Child
// templates are kept (their rows are read through ChildRows) but not shown; descriptors and summaries
// are held without effect; calculated columns show their expression's value (Expressions.cs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Data;

namespace Telerik.WinControls.UI
{
    public class RadGridView : DataGridView
    {
        private object dataSource;
        private GridViewRowInfo currentRow;
        private int updateLevel;
        private bool raisingValueChanged;

        public RadGridView()
        {
            base.AutoGenerateColumns = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            base.MultiSelect = false;
            RowHeadersWidth = 24;
            MasterTemplate = new GridViewTemplate(this);
            MasterView = new GridViewInfo(this);
            SummaryRowsBottom = new GridViewSummaryRowItemCollection(MasterView);
            Rows = new GridViewRowCollection(this);
            GridNavigator = new GridNavigator(this);

            base.CurrentCellChanged += OnGridCurrentCellChanged;
            base.DataBindingComplete += (s, e) => OnGridCurrentCellChanged(s, e);
            base.CellValidating += OnGridCellValidating;
            base.RowValidating += OnGridRowValidating;
            base.RowValidated += OnGridRowValidated;
            base.CellValueChanged += OnGridCellValueChanged;
            base.CellBeginEdit += OnGridCellBeginEdit;
            base.UserDeletingRow += OnGridUserDeletingRow;
            base.CellFormatting += OnGridCellFormatting;
            base.EditingControlShowing += (s, e) => CellEditorInitialized?.Invoke(this, new GridViewCellEventArgs(CurrentRow, ColumnOf(CurrentCellAddress.X)));
        }

        public GridViewTemplate MasterTemplate { get; }

        public GridViewInfo MasterView { get; }

        public new GridViewColumnCollection Columns => MasterTemplate.Columns;

        public System.Collections.ObjectModel.Collection<GridViewTemplate> Templates => MasterTemplate.Templates;

        public GridViewRelationCollection Relations { get; } = new GridViewRelationCollection();

        public new GridViewRowCollection Rows { get; }

        /// <summary>The rows of the master template as shown.</summary>
        public IList<GridViewRowInfo> ChildRows => DataRows().ToList();

        public new object DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                if (MasterTemplate.AutoGenerateColumns && Columns.Count == 0)
                {
                    GenerateColumns(value);
                }
                base.DataSource = value;
                OnGridCurrentCellChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each get wraps the DataGridView row in a new object, unlike Telerik, which keeps one
        /// GridViewRowInfo per row. Compare rows with Equals, not by reference. The new-row line
        /// gives null here.
        /// </summary>
        public new GridViewRowInfo CurrentRow
        {
            get
            {
                DataGridViewRow row = base.CurrentRow;
                if (row == null || row.IsNewRow) return null;
                return new GridViewDataRowInfo(this, row);
            }
            set
            {
                if (value?.GridRow == null || value.GridRow.DataGridView != this) return;
                DataGridViewColumn first = base.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault();
                if (first != null)
                {
                    CurrentCell = value.GridRow.Cells[first.Index];
                }
            }
        }

        public new IList<GridViewRowInfo> SelectedRows =>
            base.SelectedRows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).OrderBy(r => r.Index)
                .Select(r => (GridViewRowInfo)new GridViewDataRowInfo(this, r)).ToList();

        /// <summary>The open cell editor, if any.</summary>
        public object ActiveEditor => EditingControl;

        public FilterDescriptorCollection FilterDescriptors { get; } = new FilterDescriptorCollection();

        public SortDescriptorCollection SortDescriptors { get; } = new SortDescriptorCollection();

        public GroupDescriptorCollection GroupDescriptors { get; } = new GroupDescriptorCollection();

        public GridViewSummaryRowItemCollection SummaryRowsBottom { get; }

        public GridViewBottomPinnedRowsMode BottomPinnedRowsMode { get; set; }

        public GridNavigator GridNavigator { get; }

        public GridPrintStyle PrintStyle { get; set; } = new GridPrintStyle();

        /// <summary>
        /// Stored only, since this stub shows no groups. In Telerik it decides whether groups open
        /// expanded.
        /// </summary>
        public bool AutoExpandGroups { get; set; }

        public bool AutoScroll { get; set; }

        internal bool BaseMultiSelect
        {
            set => base.MultiSelect = value;
        }

        public new event CurrentRowChangedEventHandler CurrentRowChanged;
        public new event CellValidatingEventHandler CellValidating;
        public new event RowValidatingEventHandler RowValidating;
        public new event RowValidatedEventHandler RowValidated;
        public new event GridViewCellEventHandler CellValueChanged;
        public new event GridViewCellCancelEventHandler CellBeginEdit;
        public new event GridViewRowCancelEventHandler UserDeletingRow;
        public new event CellFormattingEventHandler CellFormatting;
        /// <summary>
        /// Raised once for every painted cell of a row, inside cell formatting. Telerik raises it
        /// once per visual row element.
        /// </summary>
        public event RowFormattingEventHandler RowFormatting;
        public event GridViewCellEventHandler CellEditorInitialized;
        /// <summary>
        /// Never raised by this stub. Telerik raises it when it evaluates group headers and summary
        /// cells.
        /// </summary>
        public event GroupSummaryEvaluateEventHandler GroupSummaryEvaluate;

        public void BeginUpdate()
        {
            if (updateLevel++ == 0) SuspendLayout();
        }

        public void EndUpdate()
        {
            if (updateLevel > 0 && --updateLevel == 0)
            {
                ResumeLayout();
                Invalidate();
            }
        }

        /// <summary>Shows the print preview dialog for the document (the stand-in draws no pages).</summary>
        public void PrintPreview(RadPrintDocument document)
        {
            using (PrintPreviewDialog dialog = new PrintPreviewDialog())
            {
                dialog.Document = document;
                dialog.ShowDialog(this);
            }
        }

        internal IEnumerable<GridViewRowInfo> DataRows()
        {
            foreach (DataGridViewRow row in base.Rows)
            {
                if (!row.IsNewRow)
                {
                    yield return new GridViewDataRowInfo(this, row);
                }
            }
        }

        internal void ShowColumn(GridViewDataColumn column)
        {
            base.Columns.Add(column.Attach());
            OrderColumns();
        }

        internal void OrderColumns()
        {
            int index = 0;
            foreach (GridViewDataColumn column in MasterTemplate.Columns)
            {
                if (column.GridColumn != null && column.GridColumn.DataGridView == this)
                {
                    column.GridColumn.DisplayIndex = index++;
                }
            }
        }

        internal bool MoveCurrentRow(int step)
        {
            DataGridViewRow row = base.CurrentRow;
            if (row == null) return false;
            int target = row.Index + step;
            if (target < 0 || target >= base.Rows.Count || base.Rows[target].IsNewRow) return false;
            CurrentRow = new GridViewDataRowInfo(this, base.Rows[target]);
            return true;
        }

        internal void RaiseCellValueChanged(GridViewRowInfo row, GridViewColumn column)
        {
            if (raisingValueChanged) return;
            CellValueChanged?.Invoke(this, new GridViewCellEventArgs(row, column));
        }

        /// <summary>
        /// Only check-box and text-box columns are made here. Telerik also generates decimal
        /// columns for numeric properties and date-time columns for DateTime properties.
        /// </summary>
        private void GenerateColumns(object source)
        {
            Type itemType = ListBindingHelper.GetListItemType(source);
            if (itemType == null) return;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(itemType))
            {
                if (property.PropertyType != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType))
                {
                    continue;
                }
                GridViewDataColumn column = property.PropertyType == typeof(bool)
                    ? new GridViewCheckBoxColumn(property.Name)
                    : new GridViewTextBoxColumn(property.Name);
                column.IsAutoGenerated = true;
                column.DataType = property.PropertyType;
                Columns.Add(column);
            }
        }

        private GridViewColumn ColumnOf(int gridColumnIndex)
        {
            if (gridColumnIndex < 0 || gridColumnIndex >= base.Columns.Count) return null;
            return base.Columns[gridColumnIndex].Tag as GridViewColumn;
        }

        private GridViewRowInfo RowOf(int gridRowIndex)
        {
            if (gridRowIndex < 0 || gridRowIndex >= base.Rows.Count) return null;
            return new GridViewDataRowInfo(this, base.Rows[gridRowIndex]);
        }

        private void OnGridCurrentCellChanged(object sender, EventArgs e)
        {
            GridViewRowInfo row = CurrentRow;
            if (Equals(row, currentRow) && (row != null || currentRow == null)) return;
            GridViewRowInfo old = currentRow;
            currentRow = row;
            CurrentRowChanged?.Invoke(this, new CurrentRowChangedEventArgs(old, row));
        }

        /// <summary>
        /// Raised only for a cell in edit mode. Telerik also raises CellValidating when the current
        /// cell is left without being edited.
        /// </summary>
        private void OnGridCellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (CellValidating == null || !IsCurrentCellInEditMode) return;
            GridViewRowInfo row = RowOf(e.RowIndex);
            GridViewColumn column = ColumnOf(e.ColumnIndex);
            if (row == null || column == null) return;
            object oldValue = row.GetValue(column);
            object value = e.FormattedValue;
            Type type = oldValue?.GetType() ?? (column as GridViewDataColumn)?.DataType;
            if (value is string text && type != null && type != typeof(string))
            {
                try
                {
                    value = TypeDescriptor.GetConverter(type).ConvertFromString(text);
                }
                catch (Exception)
                {
                    // The edited text stays as it was typed.
                }
            }
            CellValidatingEventArgs args = new CellValidatingEventArgs(row, column, value, oldValue);
            CellValidating(this, args);
            e.Cancel = args.Cancel;
        }

        private void OnGridRowValidating(object sender, DataGridViewCellCancelEventArgs e)
        {
            GridViewRowInfo row = RowOf(e.RowIndex);
            if (row == null || RowValidating == null) return;
            RowValidatingEventArgs args = new RowValidatingEventArgs(row);
            RowValidating(this, args);
            e.Cancel = args.Cancel;
        }

        private void OnGridRowValidated(object sender, DataGridViewCellEventArgs e)
        {
            GridViewRowInfo row = RowOf(e.RowIndex);
            if (row != null) RowValidated?.Invoke(this, new RowValidatedEventArgs(row));
        }

        private void OnGridCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            GridViewRowInfo row = RowOf(e.RowIndex);
            GridViewColumn column = ColumnOf(e.ColumnIndex);
            if (row == null || column == null) return;
            RaiseCellValueChanged(row, column);
        }

        private void OnGridCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            GridViewRowInfo row = RowOf(e.RowIndex);
            GridViewColumn column = ColumnOf(e.ColumnIndex);
            if (row == null || column == null || CellBeginEdit == null) return;
            GridViewCellCancelEventArgs args = new GridViewCellCancelEventArgs(row, column);
            CellBeginEdit(this, args);
            e.Cancel = args.Cancel;
        }

        private void OnGridUserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            if (UserDeletingRow == null) return;
            GridViewRowCancelEventArgs args = new GridViewRowCancelEventArgs(new[] { (GridViewRowInfo)new GridViewDataRowInfo(this, e.Row) });
            UserDeletingRow(this, args);
            e.Cancel = args.Cancel;
        }

        /// <summary>Row and cell formatting handlers style the painted cell.</summary>
        private void OnGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            GridViewRowInfo row = RowOf(e.RowIndex);
            GridViewColumn column = ColumnOf(e.ColumnIndex);
            if (row == null || column == null || row.DataBoundItem == null) return;
            if (!string.IsNullOrEmpty(column.Expression))
            {
                try
                {
                    e.Value = row.GetValue(column);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("RadGridView expression: " + ex.Message);
                }
            }
            Font font = e.CellStyle.Font ?? Font;
            Color foreColor = e.CellStyle.ForeColor.IsEmpty ? ForeColor : e.CellStyle.ForeColor;
            try
            {
                if (RowFormatting != null)
                {
                    GridRowElement rowElement = new GridRowElement(row, font, foreColor);
                    RowFormatting(this, new RowFormattingEventArgs(rowElement));
                    font = rowElement.Font;
                    foreColor = rowElement.ForeColor;
                }
                if (CellFormatting != null)
                {
                    GridCellElement cellElement = new GridCellElement(row, column, font, foreColor);
                    CellFormatting(this, new CellFormattingEventArgs(cellElement));
                    font = cellElement.Font;
                    foreColor = cellElement.ForeColor;
                }
            }
            catch (Exception ex)
            {
                // A formatting handler that fails leaves the cell in its default style, as painting goes on.
                System.Diagnostics.Trace.WriteLine("RadGridView formatting: " + ex.Message);
            }
            e.CellStyle.Font = font;
            e.CellStyle.ForeColor = foreColor;
        }
    }
}
