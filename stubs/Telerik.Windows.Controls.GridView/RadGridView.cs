// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): only the members this tree calls.
// The grid is a plain ListBox of its items; columns, descriptors and control-panel items are kept as data.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    public partial class GridViewDataControl : ListBox
    {
        public static readonly DependencyProperty ShowColumnFootersProperty =
            DependencyProperty.Register(nameof(ShowColumnFooters), typeof(bool), typeof(GridViewDataControl));

        public static readonly DependencyProperty ShowGroupFootersProperty =
            DependencyProperty.Register(nameof(ShowGroupFooters), typeof(bool), typeof(GridViewDataControl));

        public static readonly DependencyProperty ShowGroupPanelProperty =
            DependencyProperty.Register(nameof(ShowGroupPanel), typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(GridViewDataControl));

        /// <summary>
        /// Defaults to true as in Telerik, but no columns are ever generated from the item
        /// properties here.
        /// </summary>
        public static readonly DependencyProperty AutoGenerateColumnsProperty =
            DependencyProperty.Register(nameof(AutoGenerateColumns), typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));

        public GridViewDataControl()
        {
            Columns = new GridViewColumnCollection(this);
        }

        public GridViewColumnCollection Columns { get; }

        public FilterDescriptorCollection FilterDescriptors { get; } = new FilterDescriptorCollection();

        public SortDescriptorCollection SortDescriptors { get; } = new SortDescriptorCollection();

        public GroupDescriptorCollection GroupDescriptors { get; } = new GroupDescriptorCollection();

        public bool ShowColumnFooters
        {
            get => (bool)GetValue(ShowColumnFootersProperty);
            set => SetValue(ShowColumnFootersProperty, value);
        }

        public bool ShowGroupFooters
        {
            get => (bool)GetValue(ShowGroupFootersProperty);
            set => SetValue(ShowGroupFootersProperty, value);
        }

        public bool ShowGroupPanel
        {
            get => (bool)GetValue(ShowGroupPanelProperty);
            set => SetValue(ShowGroupPanelProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool AutoGenerateColumns
        {
            get => (bool)GetValue(AutoGenerateColumnsProperty);
            set => SetValue(AutoGenerateColumnsProperty, value);
        }

        public event EventHandler<ColumnWidthChangedEventArgs> ColumnWidthChanged;

        public event EventHandler<GridViewColumnEventArgs> ColumnReordered;

        internal void AttachColumn(GridViewColumn column)
        {
            AddLogicalChild(column);
            DependencyPropertyDescriptor.FromProperty(GridViewColumn.WidthProperty, typeof(GridViewColumn)).AddValueChanged(column, OnColumnWidthChanged);
            DependencyPropertyDescriptor.FromProperty(GridViewColumn.DisplayIndexProperty, typeof(GridViewColumn)).AddValueChanged(column, OnColumnDisplayIndexChanged);
        }

        internal void DetachColumn(GridViewColumn column)
        {
            DependencyPropertyDescriptor.FromProperty(GridViewColumn.WidthProperty, typeof(GridViewColumn)).RemoveValueChanged(column, OnColumnWidthChanged);
            DependencyPropertyDescriptor.FromProperty(GridViewColumn.DisplayIndexProperty, typeof(GridViewColumn)).RemoveValueChanged(column, OnColumnDisplayIndexChanged);
            RemoveLogicalChild(column);
        }

        private void OnColumnWidthChanged(object sender, EventArgs e)
        {
            var column = (GridViewColumn)sender;
            // The event gets the new width as both the original and the new width, unlike Telerik,
            // which passes the width from before the change.
            ColumnWidthChanged?.Invoke(this, new ColumnWidthChangedEventArgs(column, column.Width, column.Width));
        }

        private void OnColumnDisplayIndexChanged(object sender, EventArgs e)
        {
            ColumnReordered?.Invoke(this, new GridViewColumnEventArgs((GridViewColumn)sender));
        }

        /// <summary>Writes the visible bound columns of the items as comma-separated text.</summary>
        public void Export(Stream stream, GridViewExportOptions options)
        {
            options ??= new GridViewExportOptions();
            var columns = Columns.OfType<GridViewBoundColumnBase>().Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            var writer = new StreamWriter(stream, options.Encoding ?? Encoding.UTF8, 1024, leaveOpen: true);
            if (options.ShowColumnHeaders)
            {
                writer.WriteLine(string.Join(",", columns.Select(c => Quote(c.Header?.ToString() ?? c.UniqueName))));
            }
            foreach (var item in Items)
            {
                writer.WriteLine(string.Join(",", columns.Select(c => Quote(Convert.ToString(c.GetValueForItem(item), System.Globalization.CultureInfo.CurrentCulture)))));
            }
            writer.Flush();
        }

        private static string Quote(string value)
        {
            value ??= string.Empty;
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        /// <summary>
        /// Both group methods do nothing in this stub, unlike Telerik, which expands or collapses
        /// the groups.
        /// </summary>
        public void ExpandAllGroups() { }

        public void CollapseAllGroups() { }

        /// <summary>
        /// BeginEdit always returns false and CommitEdit and CancelEdit always return true without
        /// any edit happening, unlike Telerik, which opens, commits or cancels the row edit.
        /// </summary>
        public bool BeginEdit() => false;

        public bool CommitEdit() => true;

        public bool CancelEdit() => true;
    }
}

namespace Telerik.Windows.Controls
{
    public partial class RadGridView : GridViewDataControl
    {
        public ControlPanelItemCollection ControlPanelItems { get; } = new ControlPanelItemCollection();
    }
}
