/*
 * Attached property that mirrors a bound ObservableCollection of columns into a RadGridView's
 * Columns. Each mirrored column is tagged "Added" so it can be removed later without touching the
 * grid's other columns. The CollectionChanged handler is stored in a private attached property so
 * it can be unsubscribed when the bound collection is replaced. Later adds, moves, removals and
 * replacements in the collection are replayed on the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.UI.Common.Behaviors
{
	public class RadGridViewColumnsBehavior
	{
		public static readonly DependencyProperty BindableColumnsProperty =
			DependencyProperty.RegisterAttached("BindableColumns",
				typeof(ObservableCollection<GridViewColumn>),
				typeof(RadGridViewColumnsBehavior),
				new UIPropertyMetadata(null, BindableColumnsPropertyChanged));

		/// <summary>
		/// Remembers the handler subscribed to the current collection; without it, the old
		/// collection would keep pushing changes into the grid after being replaced.
		/// </summary>
		private static readonly DependencyProperty ColumnsChangedHandlerProperty =
			DependencyProperty.RegisterAttached("ColumnsChangedHandler",
				typeof(NotifyCollectionChangedEventHandler),
				typeof(RadGridViewColumnsBehavior),
				new PropertyMetadata(null));

		private static void BindableColumnsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			RadGridView dataGrid = source as RadGridView;
			if (e.OldValue is ObservableCollection<GridViewColumn> oldColumns)
			{
				if (source.GetValue(ColumnsChangedHandlerProperty) is NotifyCollectionChangedEventHandler oldHandler)
					oldColumns.CollectionChanged -= oldHandler;
				source.ClearValue(ColumnsChangedHandlerProperty);
				// Drops every tagged column from the grid before the new collection's columns are
				// added, so swapping collections does not duplicate columns.
				dataGrid.Columns.RemoveAll(x => (string)x.Tag == "Added");
			}

			if (!(e.NewValue is ObservableCollection<GridViewColumn> columns))
				return;

			foreach (GridViewColumn col in columns)
			{
				// Every mirrored column gets a minimum width of 100.
				col.Tag = "Added";
				col.MinWidth = 100;
                // A non-RadGridView source makes dataGrid null, and this line then throws.
                dataGrid.Columns.Add(col);
            }

			NotifyCollectionChangedEventHandler handler = (sender, e2) =>
			{
				var args = e2;

				// ObservableCollection.Clear raises Reset with no NewItems, so in that case this
				// branch only removes the tagged columns.
				if (args.Action == NotifyCollectionChangedAction.Reset)
				{
                    dataGrid.Columns.RemoveAll(x => (string)x.Tag == "Added"); //Removes all except the original columns.

					if (args.NewItems != null)
					{
						foreach (GridViewColumn col in args.NewItems)
						{
							col.MinWidth = 100;
							dataGrid.Columns.Add(col);
						}
					}
					return;
				}

				if (args.Action == NotifyCollectionChangedAction.Add)
				{
					if (args.NewItems != null)
					{
						foreach (GridViewColumn col in args.NewItems)
						{
							col.Tag = "Added";
							col.MinWidth = 100;
							dataGrid.Columns.Add(col);
						}
					}
					return;
				}

				if (args.Action == NotifyCollectionChangedAction.Move)
				{
                    // The indexes come from the bound collection, so the move is made from the
                    // moved column's place in the grid, past any XAML columns ahead of it.
                    int oldIndex = dataGrid.Columns.IndexOf(args.OldItems[0] as GridViewColumn);
                    // Example: two XAML columns, then bound A, B, C at grid indexes 2, 3, 4.
                    // Moving A from 0 to 2 gives oldIndex 2 and a target of 2 + 2 - 0 = 4.
                    dataGrid.Columns.Move(oldIndex, oldIndex + args.NewStartingIndex - args.OldStartingIndex);
					return;
				}

				if (args.Action == NotifyCollectionChangedAction.Remove)
				{
					if (args.OldItems != null)
					{
						foreach (GridViewColumn col in args.OldItems)
						{
                            // Removal is by column instance, so the bound collection's indexes
                            // play no part here.
                            dataGrid.Columns.Remove(col);
						}
					}
					return;
				}

				if (args.Action == NotifyCollectionChangedAction.Replace)
				{
                    // Only the first new item is used. It is tagged "Added" (it gets no MinWidth)
                    // and takes the replaced column's place in the grid.
                    var newColumn = args.NewItems[0] as GridViewColumn;
                    newColumn.Tag = "Added";
                    dataGrid.Columns[dataGrid.Columns.IndexOf(args.OldItems[0] as GridViewColumn)] = newColumn;
					return;
				}
			};
			columns.CollectionChanged += handler;
			source.SetValue(ColumnsChangedHandlerProperty, handler);
		}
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
