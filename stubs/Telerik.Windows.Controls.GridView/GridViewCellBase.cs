// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): only the members this tree calls.
namespace Telerik.Windows.Controls.GridView
{
    /// <summary>What every grid cell has: the row it sits in.</summary>
    public class GridViewCellBase : System.Windows.Controls.ContentControl
    {
        public GridViewRow ParentRow { get; set; }
    }
}
