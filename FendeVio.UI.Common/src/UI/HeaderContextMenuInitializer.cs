/*
 * Builds a right-click menu on a RadGridView's header row with one checkable item per column,
 * bound to that column's visibility. It then restores each column's saved visibility, position and
 * width, and saves those settings to two JSON files in the application data folder. Each file
 * holds one entry per view name, and columns inside an entry are keyed by the text MenuHeaderText
 * returns. File contents are cached in static lists shared by every grid in the process, and each
 * save rewrites the whole file from that cache, keeping other views' entries. A load of the same
 * file should come before a save, because a save discards the cache when the last load found no
 * file or none has run yet, leaving only the saved view in the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Newtonsoft.Json;
using FendeVio.UI.Common.Helpers;
using FendeVio.UI.Common.Utils;
using FendeVio.Models.Shared;
using Telerik.Windows.Data;
using System.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace FendeVio.UI.Common.UI
{
    public static class HeaderContextMenuInitializer
    {
        /// <summary>
        /// Cache of every view's visibility entry; LoadVisibility replaces it from disk, and
        /// SaveGridColumnsVisibilities edits it and serializes it.
        /// </summary>
        private static List<GridViewVisibility> _gridViewVisibilities = new List<GridViewVisibility>();
        /// <summary>
        /// Cache of every view's order entry, handled by LoadOrder and SaveGridColumnsOrder the
        /// same way.
        /// </summary>
        private static List<GridViewOrder> _gridViewColumnsOrder = new List<GridViewOrder>();
        /// <summary>
        /// True at start and whenever LoadVisibility finds no file; while it is true, the next
        /// visibility save clears the cache before adding its view.
        /// </summary>
        private static bool _isFirstRun = true;
        /// <summary>
        /// Same rule as _isFirstRun, but for the order file and its cache.
        /// </summary>
        private static bool _isFirstRunOrder = true;

        public static string FolderPathForFiles = SystemUtilities.GetExpandedApplicationDataFolder();
        /// <summary>
        /// Full file paths, built once when the type initializes; they are public and writable, so
        /// the files can be pointed elsewhere.
        /// </summary>
        public static string GridViewVisibilities = SystemUtilities.GetExpandedApplicationDataFolder() + @"\GridViewVisibilities.json";
        public static string GridViewColumnsOrder = SystemUtilities.GetExpandedApplicationDataFolder() + @"\GridViewColumnsOrder.json";
        /// <summary>
        /// Width threshold: saving stores only widths above it, while restoring applies widths at
        /// or above it.
        /// </summary>
        private const int MINIMUM_COLUMN_WIDTH = 3;

        /// <summary>
        /// Attaches the menu, then applies saved visibility first and order and width second; it
        /// needs the grid's header row to exist already.
        /// </summary>
        public static void Initialize(RadGridView gridView, string viewName)
        {
            if (gridView == null)
            {
                throw new ArgumentNullException(nameof(gridView));
            }

            GridViewHeaderRow? header = gridView.ChildrenOfType<GridViewHeaderRow>().FirstOrDefault();

            // With no header row in the grid's visual tree there is nothing to attach the menu to,
            // and the saved layout is not applied either.
            if (header == null)
            {
                return;
            }

            RadContextMenu contextMenu = new RadContextMenu();

            foreach (GridViewColumn? column in gridView.Columns)
            {
                // Dummy columns get no menu item, and every load and save below skips them.
                if (column is DummyGridColumn)
                    continue;

                RadMenuItem menuItem = new RadMenuItem();

                menuItem.Header = MenuHeaderText(column);
                menuItem.IsCheckable = true;
                menuItem.IsChecked = column.IsVisible;

                RadMenuItem menuItemCopy = menuItem;

                // The two-way binding means checking an item shows its column and unchecking hides
                // it, and the check mark follows when code changes IsVisible.
                Binding? binding = new Binding("IsVisible") { Mode = BindingMode.TwoWay, Source = column };
                menuItemCopy.SetBinding(RadMenuItem.IsCheckedProperty, binding);

                contextMenu.Items.Add(menuItemCopy);
            }

            // track column visibility
            List<GridViewVisibilityRows>? loadGridViewVisibilityRows = LoadVisibility(viewName);

            // Null when the file is missing or has no entry for viewName; visibility then stays as
            // it is.
            if (loadGridViewVisibilityRows != null)
            {
                foreach (GridViewColumn? gridViewColumn in gridView.Columns)
                {
                    if (gridViewColumn is DummyGridColumn)
                        continue;

                    // Columns are matched by the header text the menu shows (a TextBlock's text,
                    // the UniqueName for other element headers), so two columns with equal text
                    // share one saved entry; columns absent from the file keep their current
                    // visibility.
                    if (loadGridViewVisibilityRows.FirstOrDefault(x => x.ColumnName == (MenuHeaderText(gridViewColumn)?.ToString() ?? string.Empty)) != null)
                    {
                        gridViewColumn.IsVisible = loadGridViewVisibilityRows.FirstOrDefault(x =>
                            x.ColumnName == (MenuHeaderText(gridViewColumn)?.ToString() ?? string.Empty))?.IsVisible ?? false;
                    }
                }
            }

            // track column order
            List<GridViewColumnsOrderRow>? loadGridViewColumnsOrderRower = LoadOrder(viewName);

            if (loadGridViewColumnsOrderRower != null)
            {
                // Rows arrive sorted by Order, and each matched column takes the next index, so
                // gaps close: saved orders 0, 2, 5 with all columns present become display indexes
                // 0, 1, 2. A row whose column is gone matches nothing and does not advance i.
                int i = 0;				
				// Placed columns are skipped, so rows with the same header text map in turn: the
				// first saved "Name" row goes to the first "Name" column, and the second row to
				// the next one.
				var processed = new HashSet<GridViewColumn>();
                
                foreach (GridViewColumnsOrderRow rower in loadGridViewColumnsOrderRower)
                {
                    foreach (GridViewColumn? gridViewColumn in gridView.Columns)
                    {
                        if (gridViewColumn is DummyGridColumn)
                            continue;						
						
						if (!processed.Contains(gridViewColumn) && rower.ColumnName == (MenuHeaderText(gridViewColumn)?.ToString() ?? string.Empty))
						{
							// Keeps the index below the grid's column count, which includes dummy
							// columns.
							if (i < gridView.Columns.Count)
							{
								gridViewColumn.DisplayIndex = i;
							}

							// Saved widths under 3 are ignored, and the column keeps its current
							// width.
							if (rower.Width >= MINIMUM_COLUMN_WIDTH)
							{
								gridViewColumn.Width = rower.Width;
							}

							processed.Add(gridViewColumn);
							i++;
							break;
						}
                    }
                }
            }

            RadContextMenu.SetContextMenu(header, contextMenu);
        }

        /// <summary>
        /// Returns the key used for menu captions and for saved entries. A TextBlock header with
        /// non-empty text gives that text, any other element header gives UniqueName (empty when
        /// null), and any other header, such as a string, is returned as is, which may be null.
        /// </summary>
        private static object MenuHeaderText(GridViewColumn column)
        {
            if (column.Header is TextBlock textBlock && !string.IsNullOrEmpty(textBlock.Text))
            {
                return textBlock.Text;
            }

            if (column.Header is FrameworkElement)
            {
                return column.UniqueName ?? string.Empty;
            }

            return column.Header;
        }

        /// <summary>
        /// Reads the whole file into the shared cache and returns the rows of the entry named
        /// viewName, or null when the file is missing or has no such entry. If the file
        /// deserializes to null, the earlier cache is kept and searched.
        /// </summary>
        private static List<GridViewVisibilityRows>? LoadVisibility(string viewName)
        {
            if (File.Exists(GridViewVisibilities))
            {
                _isFirstRun = false;
                using (var reader = new StreamReader(GridViewVisibilities))
                {
                    List<GridViewVisibility>? visibility = JsonConvert.DeserializeObject<List<GridViewVisibility>>(reader.ReadToEnd());

                    if (visibility != null)
                    {
                        _gridViewVisibilities = visibility;
                    }
                }

                return _gridViewVisibilities.FirstOrDefault(x => x.GridViewName == viewName)?.VisibilityRows;
            }
            _isFirstRun = true;
            return null;
        }

        /// <summary>
        /// Records each column's visibility under viewName, adding rows for columns not seen before
        /// and updating rows that match, then rewrites the file with every cached view.
        /// </summary>
        public static void SaveGridColumnsVisibilities(RadGridView gridView, string viewName)
        {
            if (_isFirstRun)
            {
                _gridViewVisibilities = new List<GridViewVisibility>();
                _isFirstRun = false;
            }

            GridViewVisibility? gridViewVisibility;
            if (!_gridViewVisibilities.Exists(x => x.GridViewName == viewName))
            {
                gridViewVisibility = new GridViewVisibility();
                gridViewVisibility.GridViewName = viewName;
                gridViewVisibility.VisibilityRows = new List<GridViewVisibilityRows>();
            }
            else
            {
                gridViewVisibility = _gridViewVisibilities.FirstOrDefault(x => x.GridViewName == viewName);
            }

            foreach (GridViewColumn column in gridView.Columns)
            {
                if (column is DummyGridColumn)
                    continue;

                // On this pass the view is not yet in the cache, so every column goes into the new
                // entry, with headerless columns under an empty name.
                if (!_gridViewVisibilities.Exists(x => x.GridViewName == viewName))
                {
                    if (column.Header != null)
                    {
                        gridViewVisibility?.VisibilityRows.Add(new GridViewVisibilityRows { ColumnName = MenuHeaderText(column).ToString(), IsVisible = column.IsVisible });
                    }
                    else
                    {
                        gridViewVisibility?.VisibilityRows.Add(new GridViewVisibilityRows { ColumnName = string.Empty, IsVisible = column.IsVisible });
                    }
                }
                else
                {
                    if (column.Header != null)
                    {
                        // An existing entry gets a new row only for header text it lacks;
                        // otherwise the first row with that text is updated.
                        if (gridViewVisibility?.VisibilityRows.FirstOrDefault(x => x.ColumnName == MenuHeaderText(column).ToString()) == null)
                        {
                            gridViewVisibility?.VisibilityRows.Add(new GridViewVisibilityRows { ColumnName = MenuHeaderText(column).ToString(), IsVisible = column.IsVisible });
                        }
                        else
                        {
                            if (gridViewVisibility.VisibilityRows.Any())
                            {
                                gridViewVisibility.VisibilityRows.First(x => x.ColumnName == MenuHeaderText(column).ToString()).IsVisible = column.IsVisible;
                            }
                        }
                    }
                    else
                    {
                        // Headerless columns update the first row saved under an empty name.
                        if (gridViewVisibility != null && gridViewVisibility.VisibilityRows.Any())
                        {
                            gridViewVisibility.VisibilityRows.First(x => x.ColumnName == string.Empty).IsVisible = column.IsVisible;
                        }
                    }
                }
            }

            // A new entry joins the cache only after all of its columns are recorded.
            if (!_gridViewVisibilities.Exists(x => x.GridViewName == viewName))
            {
                if (gridViewVisibility != null)
                {
                    _gridViewVisibilities.Add(gridViewVisibility);
                }
            }

            // File.CreateText creates or truncates the file, so its content becomes exactly the
            // serialized cache.
            using (StreamWriter file = File.CreateText(GridViewVisibilities))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(file, _gridViewVisibilities);

            }
        }

        /// <summary>
        /// Caches the order file the same way LoadVisibility does; unknown JSON members are
        /// ignored, and the view's rows come back sorted ascending by Order.
        /// </summary>
        private static List<GridViewColumnsOrderRow>? LoadOrder(string viewName)
        {
            if (File.Exists(GridViewColumnsOrder))
            {
                _isFirstRunOrder = false;
                using (var reader = new StreamReader(GridViewColumnsOrder))
                {
                    List<GridViewOrder>? gridViewColumnsOrder = JsonConvert.DeserializeObject<List<GridViewOrder>>(reader.ReadToEnd(),
                        new JsonSerializerSettings
                        {
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        });

                    if (gridViewColumnsOrder != null)
                    {
                        _gridViewColumnsOrder = gridViewColumnsOrder;
                    }
                }

                return _gridViewColumnsOrder.FirstOrDefault(x => x.GridViewName == viewName)?.OrderRows.OrderBy(x => x.Order)
                    .ToList();
            }
            _isFirstRunOrder = true;
            return null;
        }

        /// <summary>
        /// Records each placed column's display index and width under viewName and rewrites the
        /// order file with every cached view; rows for columns no longer in the grid stay in the
        /// entry.
        /// </summary>
        public static void SaveGridColumnsOrder(RadGridView gridView, string viewName)
        {
            if (_isFirstRunOrder)
            {
                _gridViewColumnsOrder = new List<GridViewOrder>();
                _isFirstRunOrder = false;
            }

            GridViewOrder? gridViewOrder;
            if (!_gridViewColumnsOrder.Exists(x => x.GridViewName == viewName))
            {
                gridViewOrder = new GridViewOrder();
                gridViewOrder.GridViewName = viewName;
                gridViewOrder.OrderRows = new List<GridViewColumnsOrderRow>();
            }
            else
            {
                gridViewOrder = _gridViewColumnsOrder.First(x => x.GridViewName == viewName);
            }

            foreach (GridViewColumn column in gridView.Columns)
            {
                if (column is DummyGridColumn)
                    continue;
					
				// A column whose DisplayIndex is -1 gets no row and leaves any existing row
				// unchanged.
				if (column.DisplayIndex == -1)
				{
					continue;
				}

                if (!_gridViewColumnsOrder.Exists(x => x.GridViewName == viewName))
                {
                    GridViewColumnsOrderRow row = new GridViewColumnsOrderRow();
                    row.ColumnName = MenuHeaderText(column)?.ToString() ?? string.Empty;
                    row.Order = column.DisplayIndex;

                    // Only widths above 3 are stored; a new row with a smaller width keeps the
                    // width it was created with.
                    if ((double)column.Width.Value > MINIMUM_COLUMN_WIDTH)
                    {
                        row.Width = (double)column.Width.Value;
                    }

                    gridViewOrder.OrderRows.Add(row);
                }
                else
                {
                    if (column.Header != null)
                    {
                        GridViewColumnsOrderRow? row = gridViewOrder.OrderRows.FirstOrDefault(x => x.ColumnName == MenuHeaderText(column).ToString());
                        if (row == null)
                        {
                            row = new GridViewColumnsOrderRow();
                            row.ColumnName = MenuHeaderText(column)?.ToString() ?? string.Empty;
                            gridViewOrder.OrderRows.Add(row);
                        }
                        row.Order = column.DisplayIndex;
                        if ((double)column.Width.Value > MINIMUM_COLUMN_WIDTH)
                        {
                            row.Width = (double)column.Width.Value;
                        }
                    }
                    else
                    {
                        // Repeat the same logic for special GridViewColumns without any title
                        GridViewColumnsOrderRow? row = gridViewOrder.OrderRows.FirstOrDefault(x => x.ColumnName == string.Empty);
                        // Unlike the visibility save, no row is added here for a headerless column
                        // that the entry lacks.
                        if (row != null)
                        {
                            row.Order = column.DisplayIndex;
                            if ((double)column.Width.Value > MINIMUM_COLUMN_WIDTH)
                            {
                                row.Width = (double)column.Width.Value;
                            }
                        }
                    }
                }
            }

            if (!_gridViewColumnsOrder.Exists(x => x.GridViewName == viewName))
            {
                _gridViewColumnsOrder.Add(gridViewOrder);
            }

            // The whole file is replaced with the cache, so other views' order entries are kept.
            using (StreamWriter file = File.CreateText(GridViewColumnsOrder))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(file, _gridViewColumnsOrder);
            }
        }
    }
}
