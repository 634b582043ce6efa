// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Docking): the pane member the editor's tool tabs call.
namespace Telerik.Windows.Controls
{
    public partial class RadPane
    {
        /// <summary>Whether the pane is the active one: in the stand-in, its tab is the selected one.</summary>
        public bool IsActive
        {
            get => IsSelected;
            set => IsSelected = value;
        }
    }
}
