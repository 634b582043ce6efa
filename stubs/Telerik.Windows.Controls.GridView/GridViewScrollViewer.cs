// Stand-in for Telerik UI for WPF: only the members this tree calls.
using System.Windows.Controls;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>The grid's own scroll viewer (callers tell its ScrollChanged from those of cells).</summary>
    public class GridViewScrollViewer : ScrollViewer
    {
    }
}
