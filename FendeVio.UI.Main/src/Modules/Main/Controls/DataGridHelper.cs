/*
 * Returns the generated container for a DataGrid row or cell by index, or null when none can be
 * made. GetCell goes through GetRow and then a depth-first visual search for the row's cells
 * presenter. Each step retries once after scrolling when virtualization has not produced the
 * container yet.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace FendeVio.Modules.Main.Controls
{
    /// <summary>
    /// Finds the row and cell containers of a DataGrid by index, bringing a virtualized row into view
    /// first when its container does not exist yet.
    /// </summary>
    public static class DataGridHelper
    {
        public static DataGridRow GetRow(DataGrid grid, int index)
        {
            // Any index on an empty grid also lands here and returns null.
            if (index < 0 || index >= grid.Items.Count)
                return null;

            var row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                // Forcing a layout pass and scrolling the item into view lets the generator
                // realize the row; a second miss still returns null.
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[index]);
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        public static DataGridCell GetCell(DataGrid grid, int rowIndex, int columnIndex)
        {
            var row = GetRow(grid, rowIndex);
            if (row == null)
                return null;

            var presenter = FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                grid.ScrollIntoView(row, grid.Columns[columnIndex]);
                presenter = FindVisualChild<DataGridCellsPresenter>(row);
            }

            return (DataGridCell)presenter?.ItemContainerGenerator.ContainerFromIndex(columnIndex);
        }

        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Pre-order depth-first search: a match deep in the first branch wins over a later
            // sibling.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;
                var descendant = FindVisualChild<T>(child);
                if (descendant != null)
                    return descendant;
            }
            return null;
        }
    }
}
