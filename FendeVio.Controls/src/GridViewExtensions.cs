using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Controls
{
    public static class GridViewExtensions
    {
        /// <summary>
        /// The given rows of a grid as comma-separated text: one line per item, the visible bound columns in
        /// display order, with a header line of the column headers unless skipHeader.
        /// </summary>
        public static string ToCsv(this RadGridView grid, IEnumerable items, bool skipHeader)
        {
            var columns = grid.Columns.OfType<GridViewBoundColumnBase>().Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            var csv = new StringBuilder();
            if (!skipHeader)
                csv.AppendLine(string.Join(",", columns.Select(c => Quote(c.Header?.ToString() ?? c.UniqueName))));

            foreach (var item in items)
                csv.AppendLine(string.Join(",", columns.Select(c => Quote(System.Convert.ToString(c.GetValueForItem(item), CultureInfo.CurrentCulture)))));

            return csv.ToString();
        }

        private static string Quote(string value)
        {
            value = value ?? string.Empty;
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}
