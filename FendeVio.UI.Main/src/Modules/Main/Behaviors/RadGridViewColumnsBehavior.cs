using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.Behaviors
{
    /// <summary>
    /// Attached property that mirrors a bound column collection into a RadGridView, because the
    /// grid's Columns property cannot be bound directly.
    /// </summary>
    class RadGridViewColumnsBehavior
    {

        public static readonly DependencyProperty BindableColumnsProperty = DependencyProperty.RegisterAttached("BindableColumns",typeof(ObservableCollection<GridViewColumn>), typeof(RadGridViewColumnsBehavior), new UIPropertyMetadata(null, BindableColumnsPropertyChanged));

        private static readonly DependencyProperty ColumnsChangedHandlerProperty = DependencyProperty.RegisterAttached("ColumnsChangedHandler", typeof(NotifyCollectionChangedEventHandler), typeof(RadGridViewColumnsBehavior), new PropertyMetadata(null));
        
        private static void BindableColumnsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // This assumes the property is attached to a RadGridView. On any other element,
            // dataGrid is null and adding the first column throws.
            var dataGrid = source as RadGridView;
            var newColumnsCollection = e.NewValue as ObservableCollection<GridViewColumn>;
            var oldColumnsCollection = e.OldValue as ObservableCollection<GridViewColumn>;

            if (oldColumnsCollection != null)
            {
                var oldHandler = source.GetValue(ColumnsChangedHandlerProperty) as NotifyCollectionChangedEventHandler;
                if (oldHandler != null)
                {
                    oldColumnsCollection.CollectionChanged -= oldHandler;
                }
                source.ClearValue(ColumnsChangedHandlerProperty);
                dataGrid.Columns.RemoveAll(x => (string)x.Tag == "Added");
            }

            if (newColumnsCollection == null)
            {
                return;
            }


            // Columns get the "Added" tag so that a Reset removes only these and leaves columns
            // declared on the grid itself.
            foreach (var x in newColumnsCollection)
            {
                x.Tag = "Added"; 
                // Setting MinWidth on grid view columns prevents the headers from overflowing onto each other
                // when the window/grid area size is too small.
                x.MinWidth = 100;
                dataGrid.Columns.Add(x);
            }

            // since the GridView.Columns property is readonly, we need to add each column to the GridView whenever the binding collection is altered.
            NotifyCollectionChangedEventHandler handler = (sender, e2) =>
            {
                // The handler is unsubscribed when the bound collection is replaced, so the grid
                // stays linked to this collection only while it is bound.
                var args = e2;

                if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    // removing all the columns (or those columns added via the RadGridViewBehavior - not any added by the user or built in block)
                    dataGrid.Columns.RemoveAll(x => (string)x.Tag == "Added");

                    // Reset events usually carry no NewItems, so after a Clear the bound columns
                    // are simply removed.
                    if (args.NewItems != null)
                    {
                        foreach (GridViewColumn addedColumn in args.NewItems)
                        {
                            
                            // Columns added here are not tagged "Added", so a later Reset will not
                            // remove them.
                            addedColumn.MinWidth = 100;
                            dataGrid.Columns.Add(addedColumn);
                        }
                    }
                }
                else if (args.Action == NotifyCollectionChangedAction.Add)
                {
                    if (args.NewItems != null)
                    {
                        foreach (GridViewColumn newColumn in args.NewItems)
                        {
                            newColumn.Tag = "Added";
                            // Setting MinWidth on grid view columns prevents the headers from overflowing onto each other
                            // when the window/grid area size is too small.
                            newColumn.MinWidth = 100;
                            dataGrid.Columns.Add(newColumn);
                        }
                    }
                }
                else if (args.Action == NotifyCollectionChangedAction.Move)
                {
                    // Indexes come from the bound collection, so the move is made from the moved
                    // column's place in the grid, past any other columns ahead of it.
                    var oldIndex = dataGrid.Columns.IndexOf(args.OldItems[0] as GridViewColumn);
                    dataGrid.Columns.Move(oldIndex, oldIndex + args.NewStartingIndex - args.OldStartingIndex);
                }
                else if (args.Action == NotifyCollectionChangedAction.Remove)
                {
                    if (args.OldItems != null)
                    {
                        foreach (GridViewColumn oldColumn in args.OldItems)
                        {
                            dataGrid.Columns.Remove(oldColumn);
                        }
                    }
                }
                else if (args.Action == NotifyCollectionChangedAction.Replace)
                {
                    // Only the first new item is applied, tagged "Added", at the replaced column's
                    // place in the grid.
                    var replacement = args.NewItems[0] as GridViewColumn;
                    replacement.Tag = "Added";
                    dataGrid.Columns[dataGrid.Columns.IndexOf(args.OldItems[0] as GridViewColumn)] = replacement;
                }
            };
            newColumnsCollection.CollectionChanged += handler;
            source.SetValue(ColumnsChangedHandlerProperty, handler);
        }

        /// <summary>
        /// Standard attached-property accessors, needed for XAML to set BindableColumns.
        /// </summary>
        public static void SetBindableColumns(DependencyObject element, ObservableCollection<GridViewColumn> value)
        {
            element.SetValue(BindableColumnsProperty, value);
        }
        public static ObservableCollection<GridViewColumn> GetBindableColumns(DependencyObject element)
        {
            return (ObservableCollection<GridViewColumn>)element.GetValue(BindableColumnsProperty);
        }


    }
}
