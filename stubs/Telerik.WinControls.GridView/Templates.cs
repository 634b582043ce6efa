// Stand-in for Telerik UI for WinForms (RadGridView templates, relations, summaries): only the members this tree calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Telerik.WinControls.UI
{
    public enum GridViewBottomPinnedRowsMode
    {
        Float,
        Fixed
    }

    public enum PinnedRowPosition
    {
        Top,
        Bottom
    }

    public enum GridAggregateFunction
    {
        None,
        Sum,
        Count,
        Min,
        Max,
        Avg
    }

    /// <summary>How rows are laid out; the stand-in has only the table.</summary>
    public class TableViewDefinition
    {
    }

    /// <summary>A level of the grid: its columns and switches. The master template's columns are shown.</summary>
    public class GridViewTemplate : ISupportInitialize
    {
        public GridViewTemplate()
        {
            Columns = new GridViewColumnCollection(this);
        }

        internal GridViewTemplate(RadGridView owner) : this()
        {
            Owner = owner;
        }

        internal RadGridView Owner { get; }

        public GridViewColumnCollection Columns { get; }

        public Collection<GridViewTemplate> Templates { get; } = new Collection<GridViewTemplate>();

        public object DataSource
        {
            get => Owner != null ? Owner.DataSource : dataSource;
            set
            {
                if (Owner != null) Owner.DataSource = value;
                else dataSource = value;
            }
        }

        private object dataSource;
        private bool allowAddNewRow = true;
        private bool multiSelect;

        public bool AllowAddNewRow
        {
            get => allowAddNewRow;
            set { allowAddNewRow = value; if (Owner != null) Owner.AllowUserToAddRows = value; }
        }

        public bool MultiSelect
        {
            get => multiSelect;
            set { multiSelect = value; if (Owner != null) Owner.BaseMultiSelect = value; }
        }

        public bool AllowRowHeaderContextMenu { get; set; } = true;

        public bool AllowCellContextMenu { get; set; } = true;

        public bool AutoGenerateColumns { get; set; } = true;

        public bool EnableFiltering { get; set; }

        public bool AllowColumnChooser { get; set; } = true;

        public bool AllowDeleteRow { get; set; } = true;

        public GridViewAutoSizeColumnsMode AutoSizeColumnsMode { get; set; }

        public TableViewDefinition ViewDefinition { get; set; }

        /// <summary>
        /// Only a template with an owner grid does anything here, and it sizes every column of that
        /// grid to fit all its cells; in Telerik, BestFitColumns fits the columns of whichever
        /// template it is called on.
        /// </summary>
        public void BestFitColumns()
        {
            Owner?.AutoResizeColumns(System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells);
        }

        internal void ColumnAdded(GridViewDataColumn column)
        {
            Owner?.ShowColumn(column);
        }

        internal void ColumnsMoved()
        {
            Owner?.OrderColumns();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>Ties a child template to a list property of the parent rows' items.</summary>
    public class GridViewRelation
    {
        public GridViewRelation(GridViewTemplate parentTemplate, GridViewTemplate childTemplate)
        {
            ParentTemplate = parentTemplate;
            ChildTemplate = childTemplate;
        }

        public GridViewTemplate ParentTemplate { get; }

        public GridViewTemplate ChildTemplate { get; }

        public List<string> ChildColumnNames { get; } = new List<string>();

        public List<string> ParentColumnNames { get; } = new List<string>();
    }

    public class GridViewRelationCollection : Collection<GridViewRelation>
    {
    }

    /// <summary>One total of a summary row: a column, a format and an aggregate.</summary>
    public class GridViewSummaryItem
    {
        public GridViewSummaryItem(string name, string formatString, GridAggregateFunction aggregate)
        {
            Name = name;
            FormatString = formatString;
            Aggregate = aggregate;
        }

        public string Name { get; set; }

        public string FormatString { get; set; }

        public GridAggregateFunction Aggregate { get; set; }
    }

    public class GridViewSummaryRowItem : List<GridViewSummaryItem>
    {
    }

    /// <summary>The summary rows at the grid's bottom; each added item gets a row in the master view.</summary>
    public class GridViewSummaryRowItemCollection : Collection<GridViewSummaryRowItem>
    {
        private readonly GridViewInfo view;

        internal GridViewSummaryRowItemCollection(GridViewInfo view)
        {
            this.view = view;
        }

        protected override void InsertItem(int index, GridViewSummaryRowItem item)
        {
            base.InsertItem(index, item);
            view.SummaryRows.Insert(index, new GridViewSummaryRowInfo(item));
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            view.SummaryRows.RemoveAt(index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            view.SummaryRows.Clear();
        }
    }

    public class GridViewSummaryRowInfo
    {
        internal GridViewSummaryRowInfo(GridViewSummaryRowItem item)
        {
            Item = item;
        }

        public GridViewSummaryRowItem Item { get; }

        public bool IsPinned { get; set; }

        public PinnedRowPosition PinPosition { get; set; }
    }

    /// <summary>The view of a template: its summary rows.</summary>
    public class GridViewInfo
    {
        private readonly RadGridView grid;

        internal GridViewInfo(RadGridView grid)
        {
            this.grid = grid;
        }

        public List<GridViewSummaryRowInfo> SummaryRows { get; } = new List<GridViewSummaryRowInfo>();

        public void Refresh()
        {
            grid?.Invalidate();
        }
    }

    /// <summary>Print settings of the grid; the stand-in prints nothing.</summary>
    public class GridPrintStyle
    {
        public bool PrintHeaderOnEachPage { get; set; }

        public PrintFitWidthMode FitWidthMode { get; set; }
    }

    public enum PrintFitWidthMode
    {
        NoFit,
        FitPageWidth,
        NoFitCentered
    }

    /// <summary>A print document with page header and footer texts.</summary>
    public class RadPrintDocument : System.Drawing.Printing.PrintDocument
    {
        public bool Landscape
        {
            get => DefaultPageSettings.Landscape;
            set => DefaultPageSettings.Landscape = value;
        }

        public string LeftFooter { get; set; }

        public string RightFooter { get; set; }

        public string LeftHeader { get; set; }

        public System.Drawing.Font HeaderFont { get; set; }
    }
}
