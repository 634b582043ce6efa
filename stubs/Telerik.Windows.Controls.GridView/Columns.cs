// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): only the members this tree calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>A column width: a number of pixels, or Auto/Star sizing.</summary>
    public struct GridViewLength : IEquatable<GridViewLength>
    {
        public GridViewLength(double value) : this(value, GridViewLengthUnitType.Pixel) { }

        public GridViewLength(double value, GridViewLengthUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; }

        public GridViewLengthUnitType UnitType { get; }

        public bool IsAbsolute => UnitType == GridViewLengthUnitType.Pixel;

        public static GridViewLength Auto => new GridViewLength(1, GridViewLengthUnitType.Auto);

        public static implicit operator GridViewLength(double value) => new GridViewLength(value);

        public bool Equals(GridViewLength other) => Value.Equals(other.Value) && UnitType == other.UnitType;

        public override bool Equals(object obj) => obj is GridViewLength other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode() ^ (int)UnitType;

        public static bool operator ==(GridViewLength a, GridViewLength b) => a.Equals(b);

        public static bool operator !=(GridViewLength a, GridViewLength b) => !a.Equals(b);

        public override string ToString() => UnitType switch
        {
            GridViewLengthUnitType.Auto => "Auto",
            GridViewLengthUnitType.Star => Value == 1 ? "*" : Value + "*",
            _ => Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
        };
    }

    public enum GridViewLengthUnitType
    {
        Auto,
        Pixel,
        SizeToCells,
        SizeToHeader,
        Star
    }

    /// <summary>A grid column (data only: the stand-in grid draws no cells).</summary>
    public partial class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(GridViewColumn));

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(GridViewColumn),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register(nameof(Width), typeof(GridViewLength), typeof(GridViewColumn), new PropertyMetadata(GridViewLength.Auto));

        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.Register(nameof(MinWidth), typeof(double), typeof(GridViewColumn), new PropertyMetadata(0d));

        public static readonly DependencyProperty MaxWidthProperty =
            DependencyProperty.Register(nameof(MaxWidth), typeof(double), typeof(GridViewColumn), new PropertyMetadata(double.PositiveInfinity));

        public static readonly DependencyProperty DisplayIndexProperty =
            DependencyProperty.Register(nameof(DisplayIndex), typeof(int), typeof(GridViewColumn), new PropertyMetadata(-1));

        public static readonly DependencyProperty IsFilterableProperty =
            DependencyProperty.Register(nameof(IsFilterable), typeof(bool), typeof(GridViewColumn), new PropertyMetadata(true));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(GridViewColumn), new PropertyMetadata(false));

        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register(nameof(CellTemplate), typeof(DataTemplate), typeof(GridViewColumn));

        public static readonly DependencyProperty CellEditTemplateProperty =
            DependencyProperty.Register(nameof(CellEditTemplate), typeof(DataTemplate), typeof(GridViewColumn));

        private string _uniqueName;
        private IColumnFilterDescriptor _columnFilterDescriptor;

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public new bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public GridViewLength Width
        {
            get => (GridViewLength)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public double MinWidth
        {
            get => (double)GetValue(MinWidthProperty);
            set => SetValue(MinWidthProperty, value);
        }

        public double MaxWidth
        {
            get => (double)GetValue(MaxWidthProperty);
            set => SetValue(MaxWidthProperty, value);
        }

        public int DisplayIndex
        {
            get => (int)GetValue(DisplayIndexProperty);
            set => SetValue(DisplayIndexProperty, value);
        }

        public bool IsFilterable
        {
            get => (bool)GetValue(IsFilterableProperty);
            set => SetValue(IsFilterableProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public DataTemplate CellTemplate
        {
            get => (DataTemplate)GetValue(CellTemplateProperty);
            set => SetValue(CellTemplateProperty, value);
        }

        public DataTemplate CellEditTemplate
        {
            get => (DataTemplate)GetValue(CellEditTemplateProperty);
            set => SetValue(CellEditTemplateProperty, value);
        }

        /// <summary>The column's key; defaults to its Name, or for a bound column to its binding path.</summary>
        public virtual string UniqueName
        {
            get => _uniqueName ?? (string.IsNullOrEmpty(Name) ? null : Name);
            set => _uniqueName = value;
        }

        public string FilterMemberPath { get; set; }

        /// <summary>The grid that holds this column.</summary>
        public GridViewDataControl DataControl { get; internal set; }

        public IColumnFilterDescriptor ColumnFilterDescriptor => _columnFilterDescriptor ??= CreateColumnFilterDescriptor();

        /// <summary>Makes the column's filter (a column type may filter its own way).</summary>
        public virtual IColumnFilterDescriptor CreateColumnFilterDescriptor() => new MemberColumnFilterDescriptor(this);

        public void ClearFilters()
        {
            _columnFilterDescriptor?.Clear();
        }

        public virtual FrameworkElement CreateFieldFilterEditor() => null;

        /// <summary>
        /// Every column type returns null here, because GridViewDataColumn overrides neither
        /// method; in Telerik, GridViewDataColumn returns a text block to show the value and a text
        /// box to edit it.
        /// </summary>
        public virtual FrameworkElement CreateCellElement(GridViewCell cell, object dataItem) => null;

        public virtual FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem) => null;

        /// <summary>Binds each cell's read-only state to its row item (kept; the stand-in grid does not edit).</summary>
        public System.Windows.Data.BindingBase IsReadOnlyBinding { get; set; }

        /// <summary>Picks each cell's style (kept; the stand-in draws no cells).</summary>
        public System.Windows.Controls.StyleSelector CellStyleSelector { get; set; }

        /// <summary>The style of the column's header cell (kept; the stand-in draws no headers).</summary>
        public Style HeaderCellStyle { get; set; }
    }

    public abstract class GridViewBoundColumnBase : GridViewColumn
    {
        public static readonly DependencyProperty DataFormatStringProperty =
            DependencyProperty.Register(nameof(DataFormatString), typeof(string), typeof(GridViewBoundColumnBase));

        public Binding DataMemberBinding { get; set; }

        /// <summary>The editor's property the edited value is read from.</summary>
        public DependencyProperty BindingTarget { get; set; }

        /// <summary>The value an editor holds (its BindingTarget property, if the column names one).</summary>
        public virtual object GetNewValueFromEditor(object editor) =>
            BindingTarget != null && editor is DependencyObject element ? element.GetValue(BindingTarget) : null;

        /// <summary>The style given to the edit element.</summary>
        public Style EditorStyle { get; set; }

        /// <summary>Asks the grid to redraw the column's cells (the stand-in grid draws none).</summary>
        public void Refresh() { }

        public string DataFormatString
        {
            get => (string)GetValue(DataFormatStringProperty);
            set => SetValue(DataFormatStringProperty, value);
        }

        public override string UniqueName
        {
            get => base.UniqueName ?? DataMemberBinding?.Path?.Path;
            set => base.UniqueName = value;
        }

        /// <summary>The cell value of this column for a row item (reflection over the binding path).</summary>
        public object GetValueForItem(object item)
        {
            var path = DataMemberBinding?.Path?.Path;
            if (item == null || string.IsNullOrEmpty(path))
            {
                return null;
            }

            object current = item;
            foreach (var part in path.Split('.'))
            {
                if (current == null)
                {
                    return null;
                }
                current = current.GetType().GetProperty(part)?.GetValue(current);
            }
            return current;
        }

        /// <summary>The type of the column's values (set by the screens; the stand-in only keeps it).</summary>
        public System.Type DataType { get; set; }

        /// <summary>The property path the column is bound to; null for an unbound column.</summary>
        public string GetDataMemberName() => DataMemberBinding?.Path?.Path;
    }

    public class GridViewDataColumn : GridViewBoundColumnBase { }

    public class GridViewCheckBoxColumn : GridViewBoundColumnBase { }

    public class GridViewComboBoxColumn : GridViewBoundColumnBase
    {
        public object ItemsSource { get; set; }
        public string DisplayMemberPath { get; set; }
        public string SelectedValueMemberPath { get; set; }
    }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        private readonly GridViewDataControl _owner;

        public GridViewColumnCollection() { }

        internal GridViewColumnCollection(GridViewDataControl owner)
        {
            _owner = owner;
        }

        /// <summary>The column with this unique name, or null.</summary>
        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(c => c.UniqueName == uniqueName);

        public void RemoveAll(Func<GridViewColumn, bool> predicate)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (predicate(this[i])) RemoveAt(i);
            }
        }

        protected override void InsertItem(int index, GridViewColumn item)
        {
            base.InsertItem(index, item);
            Attach(item);
            if (item.DisplayIndex < 0) item.DisplayIndex = index;
        }

        protected override void SetItem(int index, GridViewColumn item)
        {
            Detach(this[index]);
            base.SetItem(index, item);
            Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var column in this) Detach(column);
            base.ClearItems();
        }

        private void Attach(GridViewColumn column)
        {
            if (column == null || _owner == null) return;
            column.DataControl = _owner;
            _owner.AttachColumn(column);
        }

        private void Detach(GridViewColumn column)
        {
            if (column == null || _owner == null) return;
            _owner.DetachColumn(column);
            column.DataControl = null;
        }
    }

    public class ColumnSortDescriptor : ISortDescriptor
    {
        public GridViewColumn Column { get; set; }
        public System.ComponentModel.ListSortDirection SortDirection { get; set; }
    }

    public class ColumnGroupDescriptor : IGroupDescriptor
    {
        public GridViewColumn Column { get; set; }
        public System.ComponentModel.ListSortDirection? SortDirection { get; set; }
        public object DisplayContent { get; set; }
    }

    /// <summary>What RadGridView.Export writes.</summary>
    public class GridViewExportOptions
    {
        /// <summary>The format asked for; the stand-in writes comma-separated text whatever it is.</summary>
        public Enum Format { get; set; }
        public bool ShowColumnHeaders { get; set; } = true;
        public bool ShowColumnFooters { get; set; }
        public bool ShowGroupFooters { get; set; }
        public System.Text.Encoding Encoding { get; set; } = System.Text.Encoding.UTF8;
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public interface IFieldFilterDescriptor
    {
        OperatorValueFilterDescriptorBase Filter1 { get; }
        OperatorValueFilterDescriptorBase Filter2 { get; }
        FilterCompositionLogicalOperator LogicalOperator { get; set; }
        bool IsActive { get; }
        System.Linq.Expressions.Expression CreateFilterExpression(System.Linq.Expressions.Expression instance);
    }

    /// <summary>The column filter's list of chosen values (a row passes when its value is one of them).</summary>
    public interface IDistinctValuesFilterDescriptor
    {
        IList<object> DistinctValues { get; }
        bool IsActive { get; }
        void AddDistinctValue(object value);
        void RemoveDistinctValue(object value);
    }

    internal sealed class DistinctValuesFilterDescriptor : IDistinctValuesFilterDescriptor
    {
        public IList<object> DistinctValues { get; } = new List<object>();
        public bool IsActive => DistinctValues.Count > 0;
        public void AddDistinctValue(object value) { if (!DistinctValues.Contains(value)) DistinctValues.Add(value); }
        public void RemoveDistinctValue(object value) => DistinctValues.Remove(value);
    }

    public interface IColumnFilterDescriptor : IFilterDescriptor, ISuspendNotifications
    {
        GridViewColumn Column { get; }
        IFieldFilterDescriptor FieldFilter { get; }
        IDistinctValuesFilterDescriptor DistinctFilter { get; }
        bool IsActive { get; }
        void Clear();
    }

    internal sealed class FieldFilterDescriptor : IFieldFilterDescriptor
    {
        public OperatorValueFilterDescriptorBase Filter1 { get; } = new FilterDescriptor();
        public OperatorValueFilterDescriptorBase Filter2 { get; } = new FilterDescriptor();
        public FilterCompositionLogicalOperator LogicalOperator { get; set; }

        public bool IsActive => Filter1.IsActive || Filter2.IsActive;

        /// <summary>The active filters' conditions joined by the logical operator (null when none is active).</summary>
        public System.Linq.Expressions.Expression CreateFilterExpression(System.Linq.Expressions.Expression instance)
        {
            var first = Filter1.IsActive ? Filter1.CreateFilterExpression(instance) : null;
            var second = Filter2.IsActive ? Filter2.CreateFilterExpression(instance) : null;
            if (first == null || second == null) return first ?? second;
            return LogicalOperator == FilterCompositionLogicalOperator.And
                ? System.Linq.Expressions.Expression.AndAlso(first, second)
                : System.Linq.Expressions.Expression.OrElse(first, second);
        }
    }

    /// <summary>A column's filter: chosen values and up to two field conditions.</summary>
    public class MemberColumnFilterDescriptor : FilterDescriptorBase, IColumnFilterDescriptor
    {
        private FieldFilterDescriptor _fieldFilter = new FieldFilterDescriptor();
        private DistinctValuesFilterDescriptor _distinctFilter = new DistinctValuesFilterDescriptor();

        public MemberColumnFilterDescriptor(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; }

        public IFieldFilterDescriptor FieldFilter => _fieldFilter;

        public IDistinctValuesFilterDescriptor DistinctFilter => _distinctFilter;

        public bool IsActive => _fieldFilter.IsActive || _distinctFilter.IsActive;

        /// <summary>
        /// These bodies are empty in this stub, so nothing is deferred or batched and each filter
        /// change stands as made; in Telerik, SuspendNotifications holds back filtering until
        /// ResumeNotifications, which then applies the changed filters once.
        /// </summary>
        public void SuspendNotifications() { }

        public void ResumeNotifications() { }

        public void Clear()
        {
            _fieldFilter = new FieldFilterDescriptor();
            _distinctFilter = new DistinctValuesFilterDescriptor();
            OnPropertyChanged(nameof(FieldFilter));
            OnPropertyChanged(nameof(DistinctFilter));
        }
    }

    /// <summary>The header row of a grid (a placeholder element: the stand-in draws no headers).</summary>
    public class GridViewHeaderRow : System.Windows.Controls.Control { }

    /// <summary>A header cell of a grid (a placeholder element: the stand-in draws no headers).</summary>
    public class GridViewHeaderCell : System.Windows.Controls.ContentControl { }

    public partial class GridViewRow : Telerik.Windows.Controls.RadRowItem
    {
        /// <summary>The row's cells (the stand-in makes none: rows hold their item only).</summary>
        public System.Collections.Generic.IList<GridViewCell> Cells { get; } = new System.Collections.Generic.List<GridViewCell>();
    }

    public class GridViewCell : GridViewCellBase
    {
        public GridViewColumn Column { get; set; }
        public object Value { get; set; }
        public GridViewBoundColumnBase DataColumn => Column as GridViewBoundColumnBase;
    }

    /// <summary>An item of the grid's control panel: a button with optional drop-down content.</summary>
    public class ControlPanelItem : System.Windows.Controls.ContentControl
    {
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register(nameof(ButtonContent), typeof(object), typeof(ControlPanelItem));

        public static readonly DependencyProperty ButtonTooltipProperty =
            DependencyProperty.Register(nameof(ButtonTooltip), typeof(object), typeof(ControlPanelItem));

        public object ButtonContent
        {
            get => GetValue(ButtonContentProperty);
            set => SetValue(ButtonContentProperty, value);
        }

        public object ButtonTooltip
        {
            get => GetValue(ButtonTooltipProperty);
            set => SetValue(ButtonTooltipProperty, value);
        }
    }

    public class ControlPanelItemCollection : ObservableCollection<ControlPanelItem> { }

    public class GridViewColumnEventArgs : EventArgs
    {
        public GridViewColumnEventArgs(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; }
    }

    public class ColumnWidthChangedEventArgs : GridViewColumnEventArgs
    {
        public ColumnWidthChangedEventArgs(GridViewColumn column, GridViewLength originalWidth, GridViewLength newWidth) : base(column)
        {
            OriginalWidth = originalWidth;
            NewWidth = newWidth;
        }

        public GridViewLength OriginalWidth { get; }
        public GridViewLength NewWidth { get; }
    }
}
