/*
 * Saves and restores a RadGridView's column layout (width, visibility, display order) plus its
 * grouping and sorting as a JSON file, keyed by one logical grid name that serves as both the
 * file's base name and the update catalog key. Saving captures the grid into a GridLayout, stamps
 * it with the catalog's latest version for that name, and writes it through the file service.
 * Loading parses the file, lets GridLayoutUpdateApplier fold in a newer catalog update, and
 * rewrites the file once if anything changed. It then pushes columns, groups and sorts back onto
 * the grid. A file that fails at any step of loading is deleted and false is returned.
 */
using Newtonsoft.Json;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

using CalvaVex.MVVM.IO;

using FendeVio.Core.Infrastructure;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace FendeVio.UI.Common.UI
{
    public class GridLayoutService
    {
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;
        private readonly IGridLayoutUpdateCatalog _updateCatalog;
        private readonly log4net.ILog logger = LogManager.GetLogger("GridLayoutService");

        private const string IsPinned = "IsPinned";

        public GridLayoutService(IFileService fileService, IErrorLogger errorLogger)
            : this(fileService, errorLogger, new GridLayoutUpdateCatalog())
        {
        }

        /// <summary>
        /// The public constructor passes in the compiled-in GridLayoutUpdateCatalog; this one lets
        /// a different catalog be supplied, and that catalog decides which stored layouts get
        /// migrated on load.
        /// </summary>
        internal GridLayoutService(IFileService fileService, IErrorLogger errorLogger, IGridLayoutUpdateCatalog updateCatalog)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;
            _updateCatalog = updateCatalog;
        }
        /// <summary>
        ///  Save the current columns configuration when their width or position changes
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="gridName"></param>
        public void SubscribeToLayoutChanges(RadGridView grid, string gridName)
        {
            // Each call adds another pair of handlers and none are removed here, so every width
            // change or column move writes the whole layout again.
            grid.ColumnWidthChanged += (s, e) => SaveLayoutFor(grid, gridName);
            grid.ColumnReordered += (s, e) => SaveLayoutFor(grid, gridName);
        }

        /// <summary>
        /// The directory is created first because on the first save for a grid its Grid Layouts
        /// folder may not exist yet.
        /// </summary>
        public void SaveLayoutFor(RadGridView grid, string gridName)
        {
            string logicalName = gridName;
            //path of the file to save the layout into
            string filePath = GetGridLayoutFilePath(gridName);

            _fileService.EnsureDirectoryExists(Path.GetDirectoryName(filePath));

            //Save the layout
            SaveLayout(grid, filePath, logicalName);
        }

        /// <summary>
        /// Returns true only when the file exists and is applied. A missing file returns false
        /// without logging. Failures inside LoadLayoutFromFile are caught there, so this catch
        /// mostly sees errors from building the path.
        /// </summary>
        public bool LoadLayoutFor(RadGridView grid, string fileBasename)
        {
            try
            {
                string logicalName = fileBasename;
                string filePath = GetGridLayoutFilePath(fileBasename);

                if (File.Exists(filePath))
                {
                    return LoadLayoutFromFile(grid, filePath, logicalName);
                }
            }

            catch (Exception ex)
            {
                logger.Error("Error loading grid layout.", ex);
            }

            return false;
        }

        /// <summary>
        /// For example, "EntrancesListView" becomes the expanded application data folder, then
        /// "Grid Layouts", then "EntrancesListView.json". The name is used unchanged, so it must be
        /// a valid file name.
        /// </summary>
        private string GetGridLayoutFilePath(string gridName)
        {
            return Path.Combine(Utils.SystemUtilities.GetExpandedApplicationDataFolder(),
                @"Grid Layouts\",
                $"{gridName}.json");

        }
        /// <summary>
        /// Stamping with the catalog's current version marks a freshly captured layout as already
        /// up to date. Without the stamp, the next load would re-apply the latest update and move a
        /// column the user had placed deliberately.
        /// </summary>
        private void SaveLayout(RadGridView radGridView, string filename, string logicalName)
        {
            GridLayout gridLayout = new GridLayout();
            
            SaveColumnProperties(radGridView, gridLayout);
            SaveGroupDescriptors(radGridView, gridLayout);
            SaveSortDescriptors(radGridView, gridLayout);
            GridLayoutUpdateApplier.StampCurrent(gridLayout, _updateCatalog, logicalName);
            
            SaveLayoutToJsonFile(filename, gridLayout);
        }
        
        private static void SaveColumnProperties(RadGridView radGridView, GridLayout layout)
        {
            foreach (GridViewColumn column in radGridView.Columns)
            {
                layout.Columns.Add(new GridColumnLayout(column));
            }
        }
        
        /// <summary>
        /// An entry is added for every group descriptor, even one that is not a column group over a
        /// bound column with a unique name. Such entries keep a null Member and SortDirection.
        /// </summary>
        private static void SaveGroupDescriptors(RadGridView radGridView, GridLayout layout)
        {
            layout.GroupBy = new List<LayoutGroupDescriptor>();

            foreach (IGroupDescriptor group in radGridView.GroupDescriptors)
            {
                LayoutGroupDescriptor layoutDescriptor = new LayoutGroupDescriptor();
                ColumnGroupDescriptor columnDescriptor = group as ColumnGroupDescriptor;
                if (columnDescriptor?.Column is GridViewBoundColumnBase boundColumn && boundColumn.UniqueName != null)
                {
                    layoutDescriptor.Member = boundColumn.UniqueName;
                    layoutDescriptor.SortDirection = columnDescriptor.SortDirection;
                }
                layout.GroupBy.Add(layoutDescriptor);
            }
        }
        private static void SaveSortDescriptors(RadGridView radGridView, GridLayout layout)
        {
            layout.SortBy = new List<LayoutSortDescriptor>();

            // Only column sort descriptors are kept; any other kind of sort descriptor on the grid
            // is not saved.
            foreach (ColumnSortDescriptor sortDescriptor in radGridView.SortDescriptors.OfType<ColumnSortDescriptor>())
            {
                LayoutSortDescriptor layoutDescriptor = new LayoutSortDescriptor();
                layoutDescriptor.Member = sortDescriptor.Column.UniqueName;
                layoutDescriptor.SortDirection = sortDescriptor.SortDirection;
                layout.SortBy.Add(layoutDescriptor);
            }
        }
        
        private void SaveLayoutToJsonFile(string filename, GridLayout layout)
        {
            string json = JsonConvert.SerializeObject(layout);
            // Saves can come in quick bursts from the width and reorder events, and they go
            // through WriteAllTextThrottled. The migration rewrite in LoadLayoutFromFile uses
            // WriteAllText instead.
            _fileService.WriteAllTextThrottled(filename, json);
        }
        private bool LoadLayoutFromFile(RadGridView radGridView, string filename, string logicalName)
        {
            try
            {
                // The invariant culture keeps numbers such as Width parsing the same whatever the
                // user's locale. An empty file yields a null layout, and the next call then throws
                // into the catch below.
                GridLayout gridLayout = JsonConvert.DeserializeObject<GridLayout>(
                    _fileService.ReadAllText(filename),
                    new JsonSerializerSettings
                    {
                        Culture = CultureInfo.InvariantCulture
                    });

                // The file is rewritten as soon as an update is applied, so the advanced
                // AppliedUpdateVersion persists even if the user never touches the grid. On the
                // next load ApplyPending then returns false.
                if (GridLayoutUpdateApplier.ApplyPending(gridLayout, _updateCatalog, logicalName))
                {
                    _fileService.WriteAllText(filename, JsonConvert.SerializeObject(gridLayout));
                }

                ApplyLayout(radGridView, gridLayout);
                return true;
            }
            catch (Exception)
            {
                //error loading file delete it
                _fileService.Delete(filename);

                // Any exception while reading, parsing, migrating or applying ends here. Because
                // the file is deleted, the next save starts a new layout instead of failing again
                // on the same content.
                return false;
            }
        }

        private void ApplyLayout(RadGridView radGridView, GridLayout gridLayout)
        {
            List<GridViewColumn> gridViewColumns = new List<GridViewColumn>(radGridView.Columns);
            foreach (GridColumnLayout columnLayout in gridLayout.Columns)
            {
                // Saved columns the grid no longer has are skipped, and grid columns missing from
                // the file keep their current settings.
                if (gridViewColumns.Any(c => c.UniqueName == columnLayout.Name))
                {
                    SetColumnLayout(radGridView.Columns, columnLayout);
                }
            }

            GroupColumns(radGridView, gridLayout);
            SortColumns(radGridView, gridLayout);
            allLayoutAndGridColumnsMatch(gridLayout, radGridView.Columns);
        }

        private void GroupColumns(RadGridView radGridView, GridLayout gridLayout)
        {
            // A file with no GroupBy leaves the grid's current grouping alone, while an empty list
            // clears it. Sorting below behaves differently: it clears first in both cases.
            if (gridLayout.GroupBy == null) return;
            radGridView.GroupDescriptors.Clear();

            foreach (LayoutGroupDescriptor layout in gridLayout.GroupBy)
            {
                ColumnGroupDescriptor descriptor = new ColumnGroupDescriptor();
                // Columns are looked up by unique name; if no column matches, no group descriptor
                // is added.
                descriptor.Column = radGridView.Columns[layout.Member];

                if (descriptor.Column != null)
                {
                    descriptor.SortDirection = layout.SortDirection;
                    radGridView.GroupDescriptors.Add(descriptor);
                }
            }
        }
        private void SortColumns(RadGridView radGridView, GridLayout gridLayout)
        {
            #region metric manager related
            List<GridViewColumn> gridViewColumns = new List<GridViewColumn>(radGridView.Columns);
            #endregion

            // Notifications are suspended so that clearing and re-adding raises one change. Every
            // exit must resume them, which is why the early return calls ResumeNotifications as
            // well.
            radGridView.SortDescriptors.SuspendNotifications();
            radGridView.SortDescriptors.Clear();

            if (gridLayout.SortBy == null)
            {
                radGridView.SortDescriptors.ResumeNotifications();
                return;
            }

            // Only the first occurrence of a member is kept, so a duplicated entry cannot sort the
            // same column twice. Saved order is kept as sort priority.
            List<string> addedMembers = new List<string>();

            foreach (LayoutSortDescriptor sort in gridLayout.SortBy)
            {
                if (!addedMembers.Contains(sort.Member))
                {
                    addedMembers.Add(sort.Member);
                    if (sort != null)
                    {
                        ColumnSortDescriptor descriptor = new ColumnSortDescriptor();

                        //check to see if the saved sorted column is still a member of the column
                        if (gridViewColumns.Any(c => c.UniqueName == sort.Member))
                        {
                            // The Any check above makes sure this lookup finds a column that still
                            // exists before it is assigned.
                            descriptor.Column = radGridView.Columns[sort.Member];
                            descriptor.SortDirection = sort.SortDirection;
                            radGridView.SortDescriptors.Add(descriptor);
                        }
                    }
                }
            }

            radGridView.SortDescriptors.ResumeNotifications();
        }

        private void SetColumnLayout(GridViewColumnCollection columns, GridColumnLayout columnLayout)
        {
            // Columns are looked up by unique name, the same key GridColumnLayout stores as Name.
            GridViewColumn column = columns[columnLayout.Name];

            //column not found (no longer exist do nothing for now)
            if (column == null) return;
            //sanity check, ensure column width is not too small or too large
            if (!(columnLayout.Width <= 1 || columnLayout.Width > 1500))
            {
                // Only widths greater than 1 and up to 1500 are applied. A saved 0, which the
                // update applier gives columns it adds, or 2000 keeps the grid's current width.
                column.Width = columnLayout.Width;
            }

            column.IsVisible = columnLayout.IsVisible;

            //just a check in case the user displayed a new columns between last save and now
            if (columnLayout.DisplayIndex >= 0)
            {
                if (columnLayout.DisplayIndex >= columns.Count)
                {
                    // The index is clamped to the last position; for example, a saved index of 12
                    // with 10 columns becomes 9. Negative indexes are ignored.
                    column.DisplayIndex = columns.Count - 1;
                }
                else
                {
                    column.DisplayIndex = columnLayout.DisplayIndex;
                }
            }
        }

        /// <summary>
        /// True only when the counts are equal and every saved name exists among the grid's
        /// columns.
        /// </summary>
        private bool allLayoutAndGridColumnsMatch(GridLayout gridLayout, GridViewColumnCollection columns)
        {
            if (gridLayout.Columns.Count != columns.Count)
            {
                return false;
            }
            else
            {
                #region metric manager related
                List<GridViewColumn> gridViewColumns = new List<GridViewColumn>(columns);
                #endregion

                foreach (GridColumnLayout columnLayout in gridLayout.Columns)
                {
                    if (!gridViewColumns.Any(c => c.UniqueName == columnLayout.Name))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
        private void ReorderColumns(GridLayout gridLayout, GridViewColumnCollection gridColumns)
        {
        }

        /// <summary>
        /// Json.NET uses the parameterless constructor when reading a file. The other constructor
        /// captures a live column when saving.
        /// </summary>
        public class GridColumnLayout
        {
            public GridColumnLayout()
            {
            }

            public GridColumnLayout(GridViewColumn column)
            {
                Name = column.UniqueName;
                IsVisible = column.IsVisible;
                // Stores the numeric part of the column's GridViewLength only; its unit type is
                // not saved.
                Width = column.Width.Value;
                DisplayIndex = column.DisplayIndex;
            }

            public string Name { get; set; }
            public bool IsVisible { get; set; }

            public double Width { get; set; }

            public int DisplayIndex { get; set; }
        }

        public class LayoutSortDescriptor
        {
            public string Member { get; set; }
            public ListSortDirection SortDirection { get; set; }
        }

        public class LayoutGroupDescriptor
        {
            public string Member { get; set; }
            /// <summary>
            /// Nullable because entries saved for non-column group descriptors carry no direction.
            /// </summary>
            public ListSortDirection? SortDirection { get; set; }
        }
        public class GridLayout
        {
            /// <summary>
            /// Get/Set Group By
            /// </summary>
            public List<LayoutGroupDescriptor> GroupBy { get; set; }

            /// <summary>
            /// Get/Set Sort By
            /// </summary>
            public List<LayoutSortDescriptor> SortBy { get; set; }

            /// <summary>
            /// Starts as an empty list so SaveColumnProperties can add to it directly. A file that
            /// holds an explicit null replaces it, and GridLayoutUpdateApplier.Apply replaces a
            /// null list before moving columns.
            /// </summary>
            public List<GridColumnLayout> Columns { get; set; } = new List<GridColumnLayout>();

            /// <summary>
            /// The highest UpdateVersion already folded into the saved column order.
            /// Null on layouts saved before the version system existed.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public int? AppliedUpdateVersion { get; set; }
        }
    }
}
