// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): only the members this tree calls.
// The stand-in grid has no editing engine, so a row does not enter edit mode and has no edit to commit.
namespace Telerik.Windows.Controls.GridView
{
    public partial class GridViewRow
    {
        public bool BeginEdit() => false;

        public bool CommitEdit() => true;
    }
}
