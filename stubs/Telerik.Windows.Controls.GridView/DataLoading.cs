// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): only the members this tree calls.
// DataLoading is raised by nobody here (the stand-in grid has no child grids); ParentRow stays null.
using System;

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewDataLoadingEventArgs : EventArgs { }

    public partial class GridViewDataControl
    {
        public event EventHandler<GridViewDataLoadingEventArgs> DataLoading;

        /// <summary>The row a child grid sits under; null for a top-level grid.</summary>
        public GridViewRow ParentRow { get; set; }
    }
}
