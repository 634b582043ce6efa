// Stand-in for Telerik UI for WinForms (RadGridView rows and cells): only the members this tree calls.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// A row of the grid. A row of the master template stands for a shown DataGridView row; a child row
    /// stands for an item of its parent's related list. Cell values are read from and written to the
    /// bound item's properties.
    /// </summary>
    public class GridViewRowInfo
    {
        private readonly RadGridView grid;
        private readonly GridViewTemplate template;
        private readonly object childItem;
        private string errorText;

        internal GridViewRowInfo(RadGridView grid, DataGridViewRow gridRow)
        {
            this.grid = grid;
            template = grid.MasterTemplate;
            GridRow = gridRow;
        }

        internal GridViewRowInfo(RadGridView grid, GridViewTemplate template, object item, GridViewRowInfo parent)
        {
            this.grid = grid;
            this.template = template;
            childItem = item;
            Parent = parent;
        }

        /// <summary>The shown row, for a row of the master template.</summary>
        internal DataGridViewRow GridRow { get; }

        public GridViewRowInfo Parent { get; }

        public GridViewTemplate ViewTemplate => template;

        public object DataBoundItem => GridRow != null ? GridRow.DataBoundItem : childItem;

        public int Index => GridRow != null ? GridRow.Index : -1;

        public GridViewCellInfoCollection Cells => new GridViewCellInfoCollection(this, template);

        public string ErrorText
        {
            get => GridRow != null ? GridRow.ErrorText : errorText;
            set
            {
                if (GridRow != null) GridRow.ErrorText = value ?? string.Empty;
                else errorText = value;
            }
        }

        public bool IsSelected
        {
            get => GridRow != null && GridRow.Selected;
            // Selecting a child row does nothing in this stub, since such a row has no shown
            // DataGridView row. Telerik can select rows of child templates.
            set { if (GridRow != null) GridRow.Selected = value; }
        }

        /// <summary>
        /// Only stored, with no effect on what is shown. In Telerik, setting it opens or closes the
        /// row's child view.
        /// </summary>
        public bool IsExpanded { get; set; }

        /// <summary>The rows of the items the relation names on this row's item.</summary>
        public IList<GridViewRowInfo> ChildRows
        {
            get
            {
                List<GridViewRowInfo> rows = new List<GridViewRowInfo>();
                object item = DataBoundItem;
                if (item == null || grid == null) return rows;
                foreach (GridViewRelation relation in grid.Relations.Where(r => r.ParentTemplate == template))
                {
                    foreach (string name in relation.ChildColumnNames)
                    {
                        PropertyDescriptor property = TypeDescriptor.GetProperties(item)[name];
                        if (property?.GetValue(item) is IEnumerable children)
                        {
                            foreach (object child in children)
                            {
                                rows.Add(new GridViewDataRowInfo(grid, relation.ChildTemplate, child, this));
                            }
                        }
                    }
                }
                return rows;
            }
        }

        public void InvalidateRow()
        {
            if (GridRow != null && GridRow.Index >= 0 && grid != null)
            {
                grid.InvalidateRow(GridRow.Index);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is GridViewRowInfo other)
            {
                if (GridRow != null) return ReferenceEquals(GridRow, other.GridRow);
                return other.GridRow == null && ReferenceEquals(childItem, other.childItem) && childItem != null;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return GridRow != null ? GridRow.GetHashCode() : (childItem?.GetHashCode() ?? 0);
        }

        internal object GetValue(GridViewColumn column)
        {
            object item = DataBoundItem;
            string field = string.IsNullOrEmpty(column.Expression) ? (column.FieldName ?? column.Name) : null;
            if (item != null && field == null)
            {
                System.Type type = (column as GridViewDataColumn)?.DataType ?? (column is GridViewDecimalColumn ? typeof(decimal) : null);
                return ColumnExpression.Evaluate(item, column.Expression, type);
            }
            if (item != null && field != null)
            {
                PropertyDescriptor property = TypeDescriptor.GetProperties(item)[field];
                if (property != null) return property.GetValue(item);
            }
            if (GridRow != null && column.GridColumn != null && column.GridColumn.Index >= 0)
            {
                return GridRow.Cells[column.GridColumn.Index].Value;
            }
            return null;
        }

        internal void SetValue(GridViewColumn column, object value)
        {
            object old = GetValue(column);
            object item = DataBoundItem;
            string field = string.IsNullOrEmpty(column.Expression) ? (column.FieldName ?? column.Name) : null;
            PropertyDescriptor property = item != null && field != null ? TypeDescriptor.GetProperties(item)[field] : null;
            if (property != null && !property.IsReadOnly)
            {
                property.SetValue(item, value);
            }
            else if (GridRow != null && column.GridColumn != null && column.GridColumn.Index >= 0)
            {
                GridRow.Cells[column.GridColumn.Index].Value = value;
            }
            if (!Equals(old, value))
            {
                InvalidateRow();
                grid?.RaiseCellValueChanged(this, column);
            }
        }
    }

    public class GridViewDataRowInfo : GridViewRowInfo
    {
        internal GridViewDataRowInfo(RadGridView grid, DataGridViewRow gridRow) : base(grid, gridRow)
        {
        }

        internal GridViewDataRowInfo(RadGridView grid, GridViewTemplate template, object item, GridViewRowInfo parent)
            : base(grid, template, item, parent)
        {
        }
    }

    /// <summary>The filter row; the stand-in shows none, so no row is of this kind.</summary>
    public class GridViewFilteringRowInfo : GridViewRowInfo
    {
        internal GridViewFilteringRowInfo(RadGridView grid) : base(grid, grid.MasterTemplate, null, null)
        {
        }
    }

    /// <summary>A cell: a row's value in a column.</summary>
    public class GridViewCellInfo
    {
        internal GridViewCellInfo(GridViewRowInfo row, GridViewColumn column)
        {
            RowInfo = row;
            ColumnInfo = column;
        }

        public GridViewRowInfo RowInfo { get; }

        public GridViewColumn ColumnInfo { get; }

        public object Value
        {
            get => RowInfo.GetValue(ColumnInfo);
            set => RowInfo.SetValue(ColumnInfo, value);
        }

        /// <summary>
        /// Always a fresh GridViewInfo with no grid here. In Telerik it is the view that the cell's
        /// row belongs to.
        /// </summary>
        public GridViewInfo ViewInfo => new GridViewInfo(null);
    }

    public class GridViewCellInfoCollection : IEnumerable<GridViewCellInfo>
    {
        private readonly GridViewRowInfo row;
        private readonly GridViewTemplate template;

        internal GridViewCellInfoCollection(GridViewRowInfo row, GridViewTemplate template)
        {
            this.row = row;
            this.template = template;
        }

        public int Count => template.Columns.Count;

        public GridViewCellInfo this[int index] => new GridViewCellInfo(row, template.Columns[index]);

        public GridViewCellInfo this[string name]
        {
            get
            {
                GridViewColumn column = template.Columns[name];
                if (column == null) throw new System.ArgumentException("No column named " + name, nameof(name));
                return new GridViewCellInfo(row, column);
            }
        }

        public IEnumerator<GridViewCellInfo> GetEnumerator()
        {
            return template.Columns.Select(c => new GridViewCellInfo(row, c)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The shown rows of the master template.</summary>
    public class GridViewRowCollection : IEnumerable<GridViewRowInfo>
    {
        private readonly RadGridView grid;

        internal GridViewRowCollection(RadGridView grid)
        {
            this.grid = grid;
        }

        public int Count => grid.DataRows().Count();

        public GridViewRowInfo this[int index] => grid.DataRows().ElementAt(index);

        public IEnumerator<GridViewRowInfo> GetEnumerator() => grid.DataRows().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The painted row: formatting handlers set its font and colour.</summary>
    public class GridRowElement : VisualElement
    {
        internal GridRowElement(GridViewRowInfo row, System.Drawing.Font font, System.Drawing.Color foreColor) : base(font, foreColor)
        {
            RowInfo = row;
        }

        public GridViewRowInfo RowInfo { get; }
    }

    /// <summary>The painted cell: formatting handlers set its font and colour.</summary>
    public class GridCellElement : VisualElement
    {
        internal GridCellElement(GridViewRowInfo row, GridViewColumn column, System.Drawing.Font font, System.Drawing.Color foreColor) : base(font, foreColor)
        {
            RowInfo = row;
            ColumnInfo = column;
        }

        public GridViewRowInfo RowInfo { get; }

        public GridViewColumn ColumnInfo { get; }

        public object Value => RowInfo.GetValue(ColumnInfo);
    }

    /// <summary>A spin editor of a decimal cell.</summary>
    public class GridSpinEditor
    {
        public RadSpinEditorElement EditorElement { get; } = new RadSpinEditorElement();
    }

    /// <summary>Moves the current row.</summary>
    public class GridNavigator
    {
        private readonly RadGridView grid;

        internal GridNavigator(RadGridView grid)
        {
            this.grid = grid;
        }

        public bool SelectNextRow(int step) => grid.MoveCurrentRow(step);

        public bool SelectPreviousRow(int step) => grid.MoveCurrentRow(-step);
    }
}
