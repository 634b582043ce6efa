/*
 * Saves and restores a Telerik RadGridView layout (column widths, visibility, order, grouping and
 * sorting) as JSON through an injected IFileService. SaveLayout snapshots each grid column into a
 * GridColumnLayout, copies the group and sort descriptors into plain lists, and serializes the
 * resulting GridLayout. LoadLayout reads and deserializes that file, applies width and visibility
 * to columns still present by name, and appends the stored group and sort descriptors. It reorders
 * columns only when the stored and current column sets match. The four small classes at the end
 * are the serialized shape, so renaming their properties changes the JSON names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;
using FendeVio.Services;

namespace FendeVio.UI.Utilities
{
    [ComVisible(false)]
    public class GridLayoutService
    {
        private readonly IFileService fileService;

        public GridLayoutService(IFileService fileService)
        {
            this.fileService = fileService;
        }

        public void SaveLayout(RadGridView radGridView, string filename)
        {
            var layout = new GridLayout();

            SaveColumnProperties(radGridView, layout);

            // Widths of 10 or less, or 1000 or more, count as out of range. For example, widths 5
            // and 1200 skip saving, while widths 5 and 150 save both columns, including the 5. An
            // empty grid also returns here, because TrueForAll is true on an empty list, so the
            // file is not written.
            if (layout.Columns.TrueForAll(c => (c.Width <= 10) || (c.Width >= 1000)))
            {
                // don't save the layout when every column width is out of range.
                return;
            }

            SaveGroupDescriptors(radGridView, layout);
            SaveSortDescriptors(radGridView, layout);
            SaveLayoutToJsonFile(filename, layout);
        }

        private static void SaveColumnProperties(RadGridView radGridView, GridLayout layout)
        {
            foreach (var c in radGridView.Columns)
            {
                layout.Columns.Add(new GridColumnLayout(c));
            }
        }

        private static void SaveGroupDescriptors(RadGridView radGridView, GridLayout layout)
        {
            // A new list is assigned even when there are no descriptors, so the JSON holds an
            // empty array rather than null.
            layout.GroupBy = new List<LayoutGroupDescriptor>();

            foreach (GroupDescriptor descriptor in radGridView.GroupDescriptors)
            {
                var layoutDescriptor = new LayoutGroupDescriptor();
                layoutDescriptor.Expression = descriptor.Expression;
                layout.GroupBy.Add(layoutDescriptor);
            }
        }

        private static void SaveSortDescriptors(RadGridView radGridView, GridLayout layout)
        {
            layout.SortBy = new List<LayoutSortDescriptor>();

            foreach (SortDescriptor descriptor in radGridView.SortDescriptors)
            {
                var layoutDescriptor = new LayoutSortDescriptor();
                layoutDescriptor.PropertyName = descriptor.PropertyName;
                layoutDescriptor.Direction = descriptor.Direction;
                layout.SortBy.Add(layoutDescriptor);
            }
        }

        private void SaveLayoutToJsonFile(string filename, GridLayout layout)
        {
            var fileContents = JsonConvert.SerializeObject(layout);
            fileService.WriteAllText(filename, fileContents);
        }

        public void LoadLayout(RadGridView radGridView, string filename)
        {
            // JSON text of "null" yields a null layout, which then throws at layout.Columns below.
            var layout = JsonConvert.DeserializeObject<GridLayout>(
                fileService.ReadAllText(filename),
                new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture });
            var columns = radGridView.Columns;

            // Set column properties
            foreach (var columnLayout in layout.Columns)
            {
                // Stored columns that are no longer in the grid are skipped, and grid columns with
                // no stored entry keep their current settings.
                if (!columns.Contains(columnLayout.Name))
                {
                    continue;
                }

                SetColumnLayout(columns, columnLayout);
            }

            // Descriptors are added to whatever the grid already holds, and existing ones are not
            // cleared first.
            GroupColumns(radGridView, layout);
            SortColumns(radGridView, layout);

            // Reordering moves columns to their stored indexes, which only lines up when both
            // sides hold the same columns. For example, a 5-column layout loaded into a 6-column
            // grid gets its widths but not its order.
            if (!allLayoutAndGridColumnsMatch(layout, columns))
            {
                // Columns don't match. Do not attempt to re-order columns.
                return;
            }

            ReorderColumns(layout, columns);
        }

        private void GroupColumns(RadGridView radGridView, GridLayout gridLayout)
        {
            // GroupBy is null when the JSON has no GroupBy value, and nothing is added then.
            if (gridLayout.GroupBy == null)
            {
                return;
            }

            foreach (var layoutDescriptor in gridLayout.GroupBy)
            {
                var descriptor = new GroupDescriptor();
                descriptor.Expression = layoutDescriptor.Expression;
                radGridView.GroupDescriptors.Add(descriptor);
            }
        }

        private void SortColumns(RadGridView radGridView, GridLayout gridLayout)
        {
            if (gridLayout.SortBy == null)
            {
                return;
            }

            foreach (var layoutDescriptor in gridLayout.SortBy)
            {
                var descriptor = new SortDescriptor();
                descriptor.PropertyName = layoutDescriptor.PropertyName;
                descriptor.Direction = layoutDescriptor.Direction;
                radGridView.SortDescriptors.Add(descriptor);
            }
        }

        private void SetColumnLayout(GridViewColumnCollection columns, GridColumnLayout columnLayout)
        {
            // LoadLayout checks Contains before calling this method, so the lookup by name finds a
            // column.
            GridViewDataColumn gridColumn = columns[columnLayout.Name];
            gridColumn.Width = columnLayout.Width;
            gridColumn.IsVisible = columnLayout.IsVisible;
        }

        private bool allLayoutAndGridColumnsMatch(GridLayout gridLayout, GridViewColumnCollection columns)
        {
            // ensure column count match
            if (gridLayout.Columns.Count != columns.Count)
            {
                return false;
            }

            foreach (var columnLayout in gridLayout.Columns)
            {
                if (!columns.Contains(columnLayout.Name))
                {
                    // if column layout column is not found in grid column list, return false.
                    return false;
                }
            }

            return true;
        }

        private void ReorderColumns(GridLayout gridLayout, GridViewColumnCollection gridColumns)
        {
            // Sort our layout columns list by the Index property (Index intended to be 0-based)
            gridLayout.Columns.Sort((c1, c2) => c1.Index.CompareTo(c2.Index));

            foreach (var columnLayout in gridLayout.Columns)
            {
                // The current index is read on each pass because earlier moves shift positions.
                int currentIndex = gridColumns[columnLayout.Name].Index;
                int index = columnLayout.Index;

                if (currentIndex != index)
                {
                    gridColumns.Move(currentIndex, index);
                }
            }
        }
    }

    [ComVisible(false)]
    public class GridColumnLayout
    {
        /// <summary>
        /// A parameterless constructor lets Json.NET create instances while deserializing.
        /// </summary>
        public GridColumnLayout()
        {
        }

        /// <summary>
        /// Captures the values LoadLayout restores, and Index is the column's position at save
        /// time.
        /// </summary>
        public GridColumnLayout(GridViewColumn column)
        {
            Name = column.Name;
            IsVisible = column.IsVisible;
            Width = column.Width;
            Index = column.Index;
        }

        public string Name { get; set; }

        public bool IsVisible { get; set; }

        public int Width { get; set; }

        public int Index { get; set; }
    }

    [ComVisible(false)]
    public class LayoutSortDescriptor
    {
        public string PropertyName { get; set; }

        /// <summary>
        /// Without a StringEnumConverter, Json.NET writes this enum as its integer value.
        /// </summary>
        public ListSortDirection Direction { get; set; }
    }

    [ComVisible(false)]
    public class LayoutGroupDescriptor
    {
        public string Expression { get; set; }
    }

    [ComVisible(false)]
    public class GridLayout
    {
        public GridLayout()
        {
        }

        public List<LayoutGroupDescriptor> GroupBy { get; set; }

        public List<LayoutSortDescriptor> SortBy { get; set; }

        /// <summary>
        /// If the JSON omits Columns, this empty list is kept, so LoadLayout sets no columns and,
        /// for a non-empty grid, skips reordering.
        /// </summary>
        public List<GridColumnLayout> Columns { get; set; } = new List<GridColumnLayout>();
    }
}
