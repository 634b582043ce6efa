// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): the editing, validation, deleting and
// selection events, pending commands and keyboard provider the v15 dialogs call. No editing engine: the
// events are raised by whoever edits the items; pending commands are run as plain actions on the list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    public enum GridViewEditAction { Commit, Cancel }

    public enum GridViewEditOperationType { None, Edit, Insert }

    public class GridViewAddingNewEventArgs : CancelEventArgs
    {
        public object NewObject { get; set; }
    }

    public class GridViewSearchPanel : Control { }

    /// <summary>The grid's items as Telerik shows them: the WPF items plus the row being inserted.</summary>
    public partial class DataItemCollection : IList, INotifyCollectionChanged
    {
        private readonly ItemCollection _items;

        internal DataItemCollection(ItemCollection items)
        {
            _items = items;
        }

        public object this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public bool IsReadOnly => ((IList)_items).IsReadOnly;

        public bool IsFixedSize => ((IList)_items).IsFixedSize;

        public object SyncRoot => ((ICollection)_items).SyncRoot;

        public bool IsSynchronized => false;

        public int Add(object value) => _items.Add(value);

        public void Clear() => _items.Clear();

        public bool Contains(object value) => _items.Contains(value);

        public void Insert(int index, object value) => _items.Insert(index, value);

        public void Remove(object value) => _items.Remove(value);

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public void CopyTo(Array array, int index) => _items.CopyTo(array, index);

        public int Count => _items.Count;

        public int ItemCount => _items.Count;

        public object CurrentAddItem { get; internal set; }

        public int IndexOf(object item) => _items.IndexOf(item);

        public void Refresh() => _items.Refresh();

        public IEnumerator GetEnumerator() => ((IEnumerable)_items).GetEnumerator();

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add => ((INotifyCollectionChanged)_items).CollectionChanged += value;
            remove => ((INotifyCollectionChanged)_items).CollectionChanged -= value;
        }

        /// <summary>The number of items before filtering (the source's items).</summary>
        public int TotalItemCount => _items.SourceCollection?.Cast<object>().Count() ?? _items.Count;
    }

    public interface IKeyboardCommandProvider
    {
        IEnumerable<ICommand> ProvideCommandsForKey(Key key);
    }

    public class DefaultKeyboardCommandProvider : IKeyboardCommandProvider
    {
        private readonly GridViewDataControl _parentGrid;

        public DefaultKeyboardCommandProvider(GridViewDataControl grid)
        {
            _parentGrid = grid;
        }

        /// <summary>
        /// The default provider returns no commands for any key here, unlike Telerik's, which maps
        /// keys such as Enter, Delete and Insert to grid commands.
        /// </summary>
        public virtual IEnumerable<ICommand> ProvideCommandsForKey(Key key) => new List<ICommand>();
    }

    // The grid hides ItemsControl.Items with its own DataItemCollection; XAML content goes to the columns.
    [System.Windows.Markup.ContentProperty("Columns")]
    public partial class GridViewDataControl
    {
        private DataItemCollection _dataItems;

        public static readonly DependencyProperty ShowSearchPanelProperty =
            DependencyProperty.Register(nameof(ShowSearchPanel), typeof(bool), typeof(GridViewDataControl));

        public bool ShowSearchPanel
        {
            get => (bool)GetValue(ShowSearchPanelProperty);
            set => SetValue(ShowSearchPanelProperty, value);
        }

        public new DataItemCollection Items => _dataItems ?? (_dataItems = new DataItemCollection(base.Items));

        /// <summary>
        /// CurrentColumn and CurrentCell change only when a caller sets them here; Telerik moves
        /// them as the current cell changes.
        /// </summary>
        public GridViewColumn CurrentColumn { get; set; }

        public GridViewCell CurrentCell { get; set; }

        public object CurrentItem => SelectedItem;

        public IKeyboardCommandProvider KeyboardCommandProvider { get; set; }

        public IList<ICommand> PendingCommands { get; } = new List<ICommand>();

        /// <summary>Runs the pending commands on this grid, in order, and clears them.</summary>
        public void ExecutePendingCommand()
        {
            var commands = PendingCommands.ToList();
            PendingCommands.Clear();
            foreach (var command in commands)
            {
                if (command.CanExecute(this))
                {
                    command.Execute(this);
                }
            }
        }

        public void ScrollIntoViewAsync(object item) => ScrollIntoView(item);

        /// <summary>
        /// Scrolls at once and never calls scrollFinishedCallback, unlike Telerik, which calls it
        /// when the scrolling is done.
        /// </summary>
        public void ScrollIntoViewAsync(object item, Action<FrameworkElement> scrollFinishedCallback) => ScrollIntoView(item);

        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public event EventHandler<GridViewAddingNewEventArgs> AddingNewDataItem;

        public event EventHandler<GridViewRowValidatingEventArgs> RowValidating;

        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded;

        public event EventHandler<GridViewDeletingEventArgs> Deleting;

        public event EventHandler<GridViewDeletedEventArgs> Deleted;

        public event EventHandler<GridViewCellValidatingEventArgs> CellValidating;

        public event EventHandler<EventArgs> DataLoaded;

        public event EventHandler<FilterOperatorsLoadingEventArgs> FilterOperatorsLoading;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs(e.RemovedItems.Cast<object>().ToList(), e.AddedItems.Cast<object>().ToList()));
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            DataLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Removes the items from the bound list, with the Deleting and Deleted events around it.</summary>
        internal void DeleteItems(IList<object> items)
        {
            var deleting = new GridViewDeletingEventArgs(items);
            Deleting?.Invoke(this, deleting);
            if (deleting.Cancel)
            {
                return;
            }
            if (ItemsSource is IList list)
            {
                foreach (var item in items)
                {
                    list.Remove(item);
                }
            }
            Deleted?.Invoke(this, new GridViewDeletedEventArgs(items));
        }

        /// <summary>Asks for a new item (AddingNewDataItem) and adds it to the bound list.</summary>
        public void BeginInsert()
        {
            var adding = new GridViewAddingNewEventArgs();
            AddingNewDataItem?.Invoke(this, adding);
            if (adding.Cancel || adding.NewObject == null)
            {
                return;
            }
            Items.CurrentAddItem = adding.NewObject;
            if (ItemsSource is IList list)
            {
                list.Add(adding.NewObject);
            }
            SelectedItem = adding.NewObject;
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadRowItem : ContentControl
    {
        public object Item => Content;
    }

    public class GridViewCellValidationResult
    {
        public string PropertyName { get; set; }

        public string ErrorMessage { get; set; }
    }

    public class GridViewRowValidatingEventArgs : CancelEventArgs
    {
        public GridViewRowValidatingEventArgs(RadRowItem row, GridViewEditOperationType editOperationType, IDictionary<string, object> oldValues)
        {
            Row = row;
            EditOperationType = editOperationType;
            OldValues = oldValues ?? new Dictionary<string, object>();
        }

        public RadRowItem Row { get; }

        public GridViewEditOperationType EditOperationType { get; }

        public IDictionary<string, object> OldValues { get; }

        public bool IsValid { get; set; } = true;

        public ObservableCollection<GridViewCellValidationResult> ValidationResults { get; } = new ObservableCollection<GridViewCellValidationResult>();
    }

    public class GridViewRowEditEndedEventArgs : EventArgs
    {
        public GridViewRowEditEndedEventArgs(GridViewRow row, GridViewEditAction editAction, GridViewEditOperationType editOperationType, IDictionary<string, object> oldValues)
        {
            Row = row;
            EditAction = editAction;
            EditOperationType = editOperationType;
            OldValues = oldValues ?? new Dictionary<string, object>();
        }

        public GridViewRow Row { get; }

        public object NewData => Row?.Item;

        public object EditedItem => Row?.Item;

        public GridViewEditAction EditAction { get; }

        public GridViewEditOperationType EditOperationType { get; }

        public IDictionary<string, object> OldValues { get; }
    }

    public class GridViewDeletingEventArgs : CancelEventArgs
    {
        public GridViewDeletingEventArgs(IEnumerable<object> items)
        {
            Items = items;
        }

        public IEnumerable<object> Items { get; }
    }

    public class GridViewDeletedEventArgs : EventArgs
    {
        public GridViewDeletedEventArgs(IEnumerable<object> items)
        {
            Items = items;
        }

        public IEnumerable<object> Items { get; }
    }

    public class GridViewCellValidatingEventArgs : CancelEventArgs
    {
        public GridViewCellValidatingEventArgs(GridViewCell cell, object oldValue, object newValue)
        {
            Cell = cell;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public GridViewCell Cell { get; }

        public GridViewRow Row => Cell?.ParentOfType<GridViewRow>();

        public GridViewColumn Column => Cell?.Column;

        public object OldValue { get; }

        public object NewValue { get; }

        public bool IsValid { get; set; } = true;

        public string ErrorMessage { get; set; }
    }

    public class FilterOperatorsLoadingEventArgs : EventArgs
    {
        public FilterOperatorsLoadingEventArgs(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; }

        public FilterOperator DefaultOperator1 { get; set; }

        /// <summary>The operators the column's filter offers (the stand-in offers every one).</summary>
        public ICollection<FilterOperator> AvailableOperators { get; } = new List<FilterOperator>((FilterOperator[])Enum.GetValues(typeof(FilterOperator)));
    }

    /// <summary>The grid commands the dialogs queue: insert a row, commit the edit, delete the selection.</summary>
    public static class RadGridViewCommands
    {
        public static readonly ICommand BeginInsert = new GridCommand(g => g.BeginInsert());

        public static readonly ICommand CommitEdit = new GridCommand(g => g.CommitEdit());

        public static readonly ICommand Delete = new GridCommand(g => g.DeleteItems(g.SelectedItems.Cast<object>().ToList()));

        private sealed class GridCommand : ICommand
        {
            private readonly Action<GridViewDataControl> _action;

            public GridCommand(Action<GridViewDataControl> action)
            {
                _action = action;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => parameter is GridViewDataControl;

            public void Execute(object parameter) => _action((GridViewDataControl)parameter);
        }

        public static readonly ICommand CancelRowEdit = new GridCommand(g => g.CancelEdit());

        /// <summary>Searches the grid's rows for the text (routed to the grid; the stand-in grid has no search panel).</summary>
        public static readonly RoutedUICommand SearchByText = new RoutedUICommand("Search by text", nameof(SearchByText), typeof(RadGridViewCommands));
    }
}
