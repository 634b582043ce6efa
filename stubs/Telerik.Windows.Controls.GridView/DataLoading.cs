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

        /// <summary>The child tables the XAML declares; kept, no child grid is built from them.</summary>
        public System.Collections.ObjectModel.Collection<Telerik.Windows.Controls.GridViewTableDefinition> ChildTableDefinitions { get; } = new();
    }
}

namespace Telerik.Windows.Controls
{
    public class GridViewTableDefinition
    {
        public Telerik.Windows.Data.TableRelation Relation { get; set; }
    }
}
