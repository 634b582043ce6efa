using System.Collections.Generic;

namespace FendeVio.Models.Shared
{
    /// <summary>
    /// The saved column visibility of one grid (GridViewVisibilities.json holds a list of these).
    /// </summary>
    public class GridViewVisibility
    {
        public string GridViewName { get; set; }

        public List<GridViewVisibilityRows> VisibilityRows { get; set; } = new List<GridViewVisibilityRows>();
    }

    /// <summary>
    /// Whether one column, keyed by its header text, is shown.
    /// </summary>
    public class GridViewVisibilityRows
    {
        public string ColumnName { get; set; }

        public bool IsVisible { get; set; }
    }

    /// <summary>
    /// The saved column order and widths of one grid (GridViewColumnsOrder.json holds a list of these).
    /// </summary>
    public class GridViewOrder
    {
        public string GridViewName { get; set; }

        public List<GridViewColumnsOrderRow> OrderRows { get; set; } = new List<GridViewColumnsOrderRow>();
    }

    /// <summary>
    /// The position and width of one column, keyed by its header text. A width of 0 means none was
    /// saved.
    /// </summary>
    public class GridViewColumnsOrderRow
    {
        public string ColumnName { get; set; }

        public int Order { get; set; }

        public double Width { get; set; }
    }
}
