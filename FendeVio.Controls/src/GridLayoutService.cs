/*
 * Saves a RadGridView's column widths, visibility, display order and column sort descriptors to a
 * JSON file for each grid under the user's local settings folder, and puts them back later. Saving
 * builds a GridLayout from the live grid and writes it through the file service. Loading reads and
 * parses that file, then applies widths and visibility, then sorting, then column order. Both
 * public entry points catch every exception, show it in a message box and log it, so callers get
 * only a Boolean or nothing. A file that fails to be read, parsed or applied is deleted, so the
 * next load finds no file and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;
using System.ComponentModel;
using Newtonsoft.Json;
using log4net;
using System.Globalization;
using FendeVio.Services;

namespace FendeVio.Controls
{
    public class GridLayoutService
    {
        private readonly IFileService fileService;
        private readonly ILog logger;

        public GridLayoutService(IFileService fileService)
        {
            logger = LogManager.GetLogger("GridLayoutService");
            this.fileService = fileService;
        }

        /// <summary>
        /// Creates the Grid Layouts folder first so the first save for a user has somewhere to
        /// write. Any failure, including one from the path itself, ends in a message box and a log
        /// entry instead of reaching the caller.
        /// </summary>
        public void SaveLayoutFor(RadGridView grid, String gridName)
        {
            try
            {
                String layoutFile = GetGridLayoutFilePath(gridName);
                fileService.EnsureDirectoryExists(Path.GetDirectoryName(layoutFile));
                SaveLayout(grid, layoutFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Saving Grid Layout");
                logger.Error(ex.ToString());
            }
        }

		/* loading the actual widths of columns from the file retaining the settings which the user retains
        * returns true if loaded from config
        */
		public Boolean LoadLayoutFor(RadGridView grid, String fileBasename)
        {
            try
            {
                String layoutFile = GetGridLayoutFilePath(fileBasename);
                // Returns false without touching the grid when no saved file exists, and true only
                // after the file was read, parsed and applied.
                if (File.Exists(layoutFile))
                {
                    return LoadLayoutFromFile(grid, layoutFile);
                }
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Loading Grid Layout");
                logger.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Builds &lt;local settings&gt;/Grid Layouts/&lt;gridName&gt;.json with the name used as
        /// given, so two grids given the same name share one file.
        /// </summary>
        private string GetGridLayoutFilePath(string gridName)
        {
            return Path.Combine(fileService.GetLocalUserSettingsLocation(), "Grid Layouts", gridName + ".json");
        }

        /* Creates a JSON file that stores the customized positions and widths of the grid columns
        * so that we can reload them later.
        */
        void SaveLayout(RadGridView radGridView, string filename)
        {
            // Columns are captured before sort descriptors, and the file is written only after
            // both are collected, so a failure while reading the grid leaves any earlier file
            // untouched.
            var layout = new GridLayout();

            SaveColumnProperties(radGridView, layout);
            SaveSortDescriptors(radGridView, layout);

            SaveLayoutToJsonFile(filename, layout);
        }

        private static void SaveColumnProperties(RadGridView radGridView, GridLayout layout)
        {
            foreach (var column in radGridView.Columns)
            {
                // Columns are stored in collection order, and each one's DisplayIndex is kept
                // separately so the on-screen order can be rebuilt on load.
                layout.Columns.Add(new GridColumnLayout(column));
            }
        }

        private static void SaveSortDescriptors(RadGridView radGridView, GridLayout layout)
        {
            // Only ColumnSortDescriptor entries are kept, identified by their column's UniqueName;
            // any other descriptor type in the grid is skipped.
            layout.SortBy = new List<LayoutSortDescriptor>();

            foreach (var sorter in radGridView.SortDescriptors.OfType<ColumnSortDescriptor>())
            {
                var lsd = new LayoutSortDescriptor() { Member = sorter.Column.UniqueName, SortDirection = sorter.SortDirection };
                layout.SortBy.Add(lsd);
            }
        }

        void SaveLayoutToJsonFile(string filename, GridLayout layout)
        {
            string strLayout = JsonConvert.SerializeObject(layout);
            fileService.WriteAllText(filename, strLayout);
        }

        public class GridColumnLayout
        {
            /// <summary>
            /// The parameterless constructor lets JsonConvert create instances while reading a
            /// saved file.
            /// </summary>
            public GridColumnLayout()
            {
            }

            public GridColumnLayout(GridViewColumn column)
            {
                Name = column.UniqueName;
                IsVisible = column.IsVisible;
                // Only the numeric part of the column width is stored.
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
            public LayoutSortDescriptor()
            {
            }

            public string Member { get; set; }
            public ListSortDirection SortDirection { get; set; }
        }

        public class LayoutGroupDescriptor
        {
            public LayoutGroupDescriptor()
            {
            }

            public string Expression { get; set; }
        }

        /* stores information about the grid including the column information
        */
        public class GridLayout
        {
            /// <summary>
            /// SortBy stays null unless set, so files without it load with no sorting applied.
            /// Columns starts as an empty list so SaveColumnProperties can add to it straight away.
            /// </summary>
            public List<LayoutSortDescriptor> SortBy { get; set; }
            public List<GridColumnLayout> Columns { get; set; } = new List<GridColumnLayout>();
        }
        /* Load grid layout from a JSON file
         * @param filename to load
         * @return Success?
        */
        bool LoadLayoutFromFile(RadGridView radGridView, string filename)
        {
            // Any exception from reading, parsing or applying is caught here, before
            // LoadLayoutFor's handler sees it. A bad file therefore shows no message box, is
            // deleted and yields false.
            try
            {
                string layoutString = fileService.ReadAllText(filename);

                // The invariant culture keeps culture-sensitive parsing independent of the user's
                // regional settings.
                GridLayout gridLayout = JsonConvert.DeserializeObject<GridLayout>(layoutString, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });

                ApplyLayout(radGridView, gridLayout);

                return true;
            }
            catch (Exception)
            {
                // if the file is bad delete it so that new code can auto-run
                fileService.Delete(filename);
                return false;
            }
        }

        /* Set the layout from the gridLayout object
         * 
        */
        void ApplyLayout(RadGridView radGridView, GridLayout gridLayout)
        {
            // A copied list of the grid's columns is used for the name check, so saved entries
            // whose name matches no grid column are skipped instead of failing the lookup.
            var gridColumns = new List<GridViewColumn>(radGridView.Columns);
            foreach (var columnLayout in gridLayout.Columns)
            {
                if (gridColumns.Any(c => c.UniqueName == columnLayout.Name))
                {
                    SetColumnLayout(radGridView.Columns, columnLayout);
                }
            }
            SortColumns(radGridView, gridLayout);

            // Reordering runs only when the file and the grid hold the same set of column names.
            // Otherwise widths, visibility and sorting still apply, but the grid keeps its current
            // order.
            if (!allLayoutAndGridColumnsMatch(gridLayout, radGridView.Columns))
            {
                return; // because we do not want to run reorder on the columns if the glyout and underlying tables
                // between accounts don't match. will through indexing errors
            }
            ReorderColumns(gridLayout, radGridView.Columns);
        }


        private void SortColumns(RadGridView radGridView, GridLayout gridLayout)
        {
            var gridColumns = new List<GridViewColumn>(radGridView.Columns);
            // A file without SortBy leaves the grid's sorting as it is. Saved descriptors are
            // added in saved order to any the grid already holds, skipping columns that no longer
            // exist.
            if (gridLayout.SortBy == null)
            {
                return;
            }
            foreach (var sort in gridLayout.SortBy)
            {
                var sortDescriptor = new ColumnSortDescriptor();

                if (gridColumns.Any(c => c.UniqueName == sort.Member))
                {
                    sortDescriptor.Column = radGridView.Columns[sort.Member];
                    sortDescriptor.SortDirection = sort.SortDirection;
                    radGridView.SortDescriptors.Add(sortDescriptor);
                }
            }
        }

        private void SetColumnLayout(GridViewColumnCollection columns, GridColumnLayout columnLayout)
        {
            var gridCol = columns[columnLayout.Name];
            // The width is applied only when it is above 1 and at most 1500: for example, 120 is
            // applied, while 0 or 2000 keeps the current width. Visibility is applied in every
            // case.
            if (!(columnLayout.Width <= 1) && !(columnLayout.Width > 1500))
            {      // basic checks on column widths, because this seems to flip out when saving and comming back otherwise
                gridCol.Width = columnLayout.Width;
            }
            gridCol.IsVisible = columnLayout.IsVisible;
        }

        private bool allLayoutAndGridColumnsMatch(GridLayout gridLayout, GridViewColumnCollection columns)
        {
            // Equal counts plus every saved name being present mean the two sets of names match,
            // provided the names are unique.
            if (gridLayout.Columns.Count != columns.Count)
            {
                return false;
            }

            var gridColumns = new List<GridViewColumn>(columns);
            foreach (var columnLayout in gridLayout.Columns)
            {
                if (!gridColumns.Any(c => c.UniqueName == columnLayout.Name))
                {
                    return false;
                }
            }
            return true;
        }

        private void ReorderColumns(GridLayout gridLayout, GridViewColumnCollection gridColumns)
        {
            if (gridColumns.Count != gridLayout.Columns.Count)
                return;

            // Sorting by saved DisplayIndex handles columns from left to right: for example, saved
            // indexes A=2, B=0, C=1 are handled as B, C, A.
            gridLayout.Columns.Sort(delegate (GridColumnLayout c1, GridColumnLayout c2) {
                return c1.DisplayIndex.CompareTo(c2.DisplayIndex);
            });

            foreach (var columnLayout in gridLayout.Columns)
            {
                var oldIndex = gridColumns[columnLayout.Name].DisplayIndex;
                var newIndex = columnLayout.DisplayIndex;

                // A move happens only when the position differs and the target is at least 0 and
                // below Count - 1. The current DisplayIndex is looked up on each pass because
                // earlier moves shift it.
                if (oldIndex != newIndex && newIndex >= 0 && newIndex < gridColumns.Count - 1)
                {
                    gridColumns.Move(oldIndex, newIndex);
                }
            }
        }
    }

}
