// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): only the members this tree calls.
// Grouping: the stand-in grid does not group its items, so it has no groups and none is expanded.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>The data of a group row's expand or collapse.</summary>
    public class GroupRowEventArgs : RoutedEventArgs
    {
    }

    public partial class GridViewDataControl
    {
        /// <summary>Raised when a group row is expanded or collapsed (never, as the stand-in does not group).</summary>
        public event System.EventHandler<GroupRowEventArgs> GroupRowIsExpandedChanged;

        /// <summary>Whether the given group's row is expanded.</summary>
        public bool IsExpanded(object group) => false;
    }

    public partial class DataItemCollection
    {
        /// <summary>The groups of the items (none: the stand-in does not group).</summary>
        public IEnumerable<object> Groups => Enumerable.Empty<object>();
    }
}
