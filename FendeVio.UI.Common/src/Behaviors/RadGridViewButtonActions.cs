using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValvoTec.Controls.Icons;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Common.Behaviors
{
	/// <summary>
	/// Adds custom control panel items to a RadGridView via a single attached
	/// property, and wires single-click handlers on buttons that would otherwise force
	/// consumers to use code-behind (Export, Clear Filters).
	///
	/// Usage:
	///     <Telerik:RadGridView ... behaviors:RadGridViewButtonActions.ControlPanelButtons="Export, ExpandCollapse" />
	///
	/// The Export flag adds a CSV export button, the ExpandCollapse flag adds a
	/// grouping options dropdown. A Clear Filters button is always added.
	/// </summary>
	public class RadGridViewButtonActions
	{
		/// <summary>
		/// Flags value that picks which optional buttons are added. The Clear Filters button is
		/// added whatever the value.
		/// </summary>
		public static readonly DependencyProperty ControlPanelButtonsProperty =
			DependencyProperty.RegisterAttached(
				"ControlPanelButtons",
				typeof(GridControlPanelButtons),
				typeof(RadGridViewButtonActions),
				new PropertyMetadata(GridControlPanelButtons.None, OnControlPanelButtonsChanged));

		/// <summary>
		/// Private marker that stops a second Loaded event, for example after the grid is
		/// re-templated or re-parented, from adding the buttons again.
		/// </summary>
		private static readonly DependencyProperty IsControlPanelInjectedProperty =
			DependencyProperty.RegisterAttached(
				"IsControlPanelInjected",
				typeof(bool),
				typeof(RadGridViewButtonActions),
				new PropertyMetadata(false));

		public static GridControlPanelButtons GetControlPanelButtons(DependencyObject obj)
		{
			return (GridControlPanelButtons)obj.GetValue(ControlPanelButtonsProperty);
		}

		public static void SetControlPanelButtons(DependencyObject obj, GridControlPanelButtons value)
		{
			obj.SetValue(ControlPanelButtonsProperty, value);
		}

		/// <summary>
		/// Only a RadGridView is handled. A change after the grid has loaded adds another Loaded
		/// handler, but the marker keeps the buttons from being added twice.
		/// </summary>
		private static void OnControlPanelButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is RadGridView gridView)
			{
				// Wait for Loaded so the items are added to the grid's existing panel.
				gridView.Loaded += GridView_Loaded;
			}
		}

		/// <summary>
		/// The flags are read when the grid loads, not when the property changes, so only the value
		/// at load time counts.
		/// </summary>
		private static void GridView_Loaded(object sender, RoutedEventArgs e)
		{
			if (!(sender is RadGridView gridView))
			{
				return;
			}

			if ((bool)gridView.GetValue(IsControlPanelInjectedProperty))
			{
				return;
			}
			gridView.SetValue(IsControlPanelInjectedProperty, true);
			// The handler is detached after the first run. The marker above still covers handlers
			// that were added more than once.
			gridView.Loaded -= GridView_Loaded;

			var flags = GetControlPanelButtons(gridView);

			// Collect the items we want to insert, in priority order. Export and
			// Expand/Collapse (Grouping) go to the FRONT of the strip.
			List<ControlPanelItem> frontItems = new List<ControlPanelItem>();
			ControlPanelItem exportItem = null;

			if ((flags & GridControlPanelButtons.Export) == GridControlPanelButtons.Export)
			{
				exportItem = BuildExportCsvPanelItem();
				frontItems.Add(exportItem);
			}

			if ((flags & GridControlPanelButtons.ExpandCollapse) == GridControlPanelButtons.ExpandCollapse)
			{
				frontItems.Add(BuildGroupingPanelItem(gridView));
			}

			// Inserting at index i keeps the chosen order at the front of the strip: Export at 0,
			// then Grouping at 1.
			for (int i = 0; i < frontItems.Count; i++)
			{
				gridView.ControlPanelItems.Insert(i, frontItems[i]);
			}

			// Clear Filters goes to the END, so it always sits at the right edge.
			ControlPanelItem clearFiltersItem = BuildClearFiltersPanelItem();
			gridView.ControlPanelItems.Add(clearFiltersItem);

			// Wire the single-click behavior on our custom items. We locate the
			// button once the DataTemplate has materialized it in the visual tree.
			if (exportItem != null)
			{
				// The Grouping item keeps its normal dropdown. Only the content-less Export and
				// Clear Filters items are turned into single-click buttons.
				WireSingleClickAction(gridView, exportItem, () => ExportGridToCsv(gridView));
			}

			WireSingleClickAction(gridView, clearFiltersItem, () => ClearAllFilters(gridView));
		}

		// --- Default grouping buttons -------------------------------------

		private static ControlPanelItem BuildGroupingPanelItem(RadGridView gridView)
		{
			// A dropdown panel with expand, collapse and remove-grouping buttons.
			StackPanel panel = new StackPanel { Margin = new Thickness(5) };

			Button expandAll = new Button
			{
				Content = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					Children =
					{
						new RadGlyph { Glyph = "\uE037", FontSize = 16, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center },
						new TextBlock { Text = "Expand All Groups", VerticalAlignment = VerticalAlignment.Center }
					}
				},
				HorizontalContentAlignment = HorizontalAlignment.Left,
				Padding = new Thickness(8, 6, 8, 6),
				Margin = new Thickness(0, 0, 0, 5)
			};
			// The grouping buttons act on the grid that was captured here, so one panel always
			// serves one grid.
			expandAll.Click += (s, args) => gridView.ExpandAllGroups();

			Button collapseAll = new Button
			{
				Content = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					Children =
					{
						new RadGlyph { Glyph = "\uE039", FontSize = 16, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center },
						new TextBlock { Text = "Collapse All Groups", VerticalAlignment = VerticalAlignment.Center }
					}
				},
				HorizontalContentAlignment = HorizontalAlignment.Left,
				Padding = new Thickness(8, 6, 8, 6),
				Margin = new Thickness(0, 0, 0, 5)
			};
			collapseAll.Click += (s, args) => gridView.CollapseAllGroups();

			Button clearGroups = new Button
			{
				Content = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					Children =
					{
						new RadGlyph { Glyph = "\uE10C", FontSize = 16, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center },
						new TextBlock { Text = "Remove All Groupings", VerticalAlignment = VerticalAlignment.Center }
					}
				},
				HorizontalContentAlignment = HorizontalAlignment.Left,
				Padding = new Thickness(8, 6, 8, 6)
			};
			// Clearing the group descriptors removes all groupings. Expand and collapse then have
			// nothing left to act on.
			clearGroups.Click += (s, args) => gridView.GroupDescriptors.Clear();

			panel.Children.Add(expandAll);
			panel.Children.Add(collapseAll);
			panel.Children.Add(clearGroups);

			return new ControlPanelItem
			{
				ButtonTooltip = "Grouping Options",
				ButtonContent = new RadGlyph { Glyph = "\uE022", FontSize = 16 },
				Content = panel
			};
		}

		// --- Default custom buttons (Export CSV + Clear Filters) ---------

		/// <summary>
		/// Builds the Export CSV panel item with an icon button and no dropdown content.
		/// </summary>
		private static ControlPanelItem BuildExportCsvPanelItem()
		{
			// With no Content set, the dropdown would open empty. WireSingleClickAction suppresses
			// that and runs the export instead.
			return new ControlPanelItem
			{
				ButtonTooltip = "Export the grid as it is displayed to CSV.",
				ButtonContent = new PathIcon
				{
					Kind = PathIconKind.TableExport,
					Margin = new Thickness(0, 0, 2, 2)
				}
			};
		}

		/// <summary>
		/// Builds the Clear Filters panel item with a text button and no dropdown content.
		/// </summary>
		private static ControlPanelItem BuildClearFiltersPanelItem()
		{
			return new ControlPanelItem
			{
				ButtonContent = new TextBlock
				{
					Text = "Clear Filters",
					FontSize = 12,
					FontWeight = FontWeights.DemiBold,
					Margin = new Thickness(0),
					Padding = new Thickness(0)
				}
			};
		}

		// --- Dropdown → single-click promotion ----------------------------

		/// <summary>
		/// After the grid is loaded, locates the materialized dropdown button for our
		/// custom panel items and replaces its behavior with a single-click action.
		/// This is intentionally a visual-tree walk rather than a data-template
		/// override so behaviors compose cleanly and don't require a custom template.
		/// </summary>
		private static void WireSingleClickAction(RadGridView gridView, ControlPanelItem item, Action action)
		{
			// Dispatch at Loaded priority to avoid running before the template is
			// materialized.
			gridView.Dispatcher.BeginInvoke(new Action(() =>
			{
				// If the button cannot be found, for example because the template never created
				// it, the item stays a plain empty dropdown and nothing is wired.
				RadDropDownButton button = FindControlPanelButton(gridView, item);
				if (button == null)
				{
					return;
				}

				// Hide the dropdown glyph so the button reads as a plain command.
				button.DropDownIndicatorVisibility = Visibility.Collapsed;

				// Intercept the click: run our action.
				button.Click += (s, e) =>
				{
					action();
				};

				// Close the dropdown whenever it opens.
				button.DropDownOpened += (s, e) =>
				{
					// Closing the dropdown at once keeps the empty popup from showing each time
					// the button is clicked.
					button.IsOpen = false;
				};
			}), System.Windows.Threading.DispatcherPriority.Loaded);
		}

		/// <summary>
		/// Depth-first visual-tree search for the <see cref="RadDropDownButton"/>
		/// whose DataContext is the given control-panel item.
		/// </summary>
		private static RadDropDownButton FindControlPanelButton(DependencyObject root, object item)
		{
			// The first button whose DataContext is this item is returned, so the match depends on
			// the panel template binding each button to its item.
			int count = VisualTreeHelper.GetChildrenCount(root);
			for (int i = 0; i < count; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(root, i);
				if (child is RadDropDownButton btn && btn.DataContext == item)
				{
					return btn;
				}
				RadDropDownButton nested = FindControlPanelButton(child, item);
				if (nested != null)
				{
					return nested;
				}
			}
			return null;
		}

		// --- Action helpers -----------------------------------------------

		/// <summary>
		/// Clears filter text for every column that uses CustomGridViewDataColumn.FilterText
		/// (so its TextBox stays in sync) and empties its matching filter descriptor, and
		/// clears the filters of all other columns while keeping their first filter operator.
		/// Then fires <see cref="IClearFiltersHandler.OnClearFilters"/> on any ancestor that
		/// implements the interface so Page ViewModels can run Clear + LoadGridData in one step.
		/// </summary>
		private static void ClearAllFilters(RadGridView gridView)
		{
			// The descriptors are copied before notifications are suspended, so the custom-column
			// branch can look them up by the column's UniqueName.
			List<FilterDescriptor> existingFilters = gridView.FilterDescriptors
				.OfType<FilterDescriptor>()
				.ToList();

			// Notifications are suspended so the grid refilters once at resume instead of once per
			// column.
			gridView.FilterDescriptors.SuspendNotifications();

			foreach (Telerik.Windows.Controls.GridViewColumn column in gridView.Columns)
			{
				try
				{
					if (column is CustomGridViewDataColumn customCol)
					{
						customCol.FilterText = string.Empty;

						// Only the first descriptor with this member is blanked. Its Value is set
						// to an empty string and the descriptor is kept, not removed.
						FilterDescriptor matching = existingFilters.FirstOrDefault(x => x?.Member != null && x.Member == column.UniqueName);
						if (matching != null)
						{
							matching.Value = string.Empty;
						}
					}
					else
					{
						// Preserve the first condition's operator while clearing the column's filters
						IFieldFilterDescriptor? fieldFilter = column.ColumnFilterDescriptor?.FieldFilter;
						// The operator is read before ClearFilters, which resets it. It is written
						// back afterwards so the column's filter menu keeps the chosen comparison.
						FilterOperator? filterOperator = fieldFilter?.Filter1?.Operator;

						column.ClearFilters();

						if (fieldFilter?.Filter1 != null && filterOperator.HasValue)
						{
							fieldFilter.Filter1.Operator = filterOperator.Value;
						}
					}
				}
				catch
				{
					// Guard against partially-initialized columns that would throw on ClearFilters.
				}
			}

			// This must run even when a column threw an error, which is why each column is handled
			// in its own try.
			gridView.FilterDescriptors.ResumeNotifications();

			// Notify any ancestor view/view-model that subscribed via IClearFiltersHandler.
			IClearFiltersHandler handler = FindAncestor<IClearFiltersHandler>(gridView);
			handler?.OnClearFilters();
		}

		/// <summary>
		/// The search starts at the grid itself, so a grid that implements the interface handles
		/// its own event. It climbs the visual tree only and returns null if no ancestor matches.
		/// </summary>
		private static T FindAncestor<T>(DependencyObject start) where T : class
		{
			DependencyObject current = start;
			while (current != null)
			{
				if (current is T match)
				{
					return match;
				}
				current = VisualTreeHelper.GetParent(current);
			}
			return null;
		}

		/// <summary>Exports the grid as CSV using RadGridView's built-in Export.</summary>
		private static void ExportGridToCsv(RadGridView gridView)
		{
			// Example: a grid named "Bids" exported on 3 March gives "Bids_03-03-yyyy" with the
			// year filled in. An unnamed grid gives "GridExport_…".
			string gridName = string.IsNullOrWhiteSpace(gridView.Name) ? "GridExport" : gridView.Name;
			string datePart = DateTime.Now.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture);
			string defaultFileName = $"{gridName}_{datePart}";

			SaveFileDialog dialog = new SaveFileDialog
			{
				DefaultExt = "csv",
				Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
				FilterIndex = 1,
				FileName = defaultFileName
			};

			if (dialog.ShowDialog() != true)
			{
				return;
			}

			// The stream is disposed before Explorer is opened, so the file has been flushed and
			// released when it is shown.
			using (Stream stream = dialog.OpenFile())
			{
				GridViewExportOptions options = new GridViewExportOptions
				{
					Format = ExportFormat.CSV,
					ShowColumnFooters = gridView.ShowColumnFooters,
					ShowColumnHeaders = true,
					ShowGroupFooters = gridView.ShowGroupFooters,
					Encoding = Encoding.UTF8
				};
				// Export writes the rows as the grid shows them, with its current filtering,
				// sorting and grouping. Footers are included only if the grid shows them.
				gridView.Export(stream, options);
			}

			RevealFileInExplorer(dialog.FileName);
		}

		/// <summary>
		/// Opens a Windows Explorer window with the exported file pre-selected so
		/// the user has an immediate path to the new file. Silently no-ops if the
		/// file path is empty or Explorer cannot be launched.
		/// </summary>
		private static void RevealFileInExplorer(string filePath)
		{
			// If the file was not created, nothing happens and no error is shown.
			if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
			{
				return;
			}

			try
			{
				ProcessStartInfo psi = new ProcessStartInfo
				{
					FileName = "explorer.exe",
					Arguments = $"/select,\"{filePath}\"",
					UseShellExecute = true
				};
				Process.Start(psi);
			}
			catch
			{
				// Swallow; the file has been saved and the user can
				// navigate to it themselves.
			}
		}

	}
}
