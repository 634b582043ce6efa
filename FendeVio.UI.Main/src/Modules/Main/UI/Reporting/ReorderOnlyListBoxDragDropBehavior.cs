using Telerik.Windows.DragDrop.Behaviors;

namespace FendeVio.Modules.Main.UI.Reporting
{
    /// <summary>
    /// List box drag and drop that allows only reordering within the same control; drops from other
    /// controls are refused.
    /// </summary>
    public class ReorderOnlyListBoxDragDropBehavior : ListBoxDragDropBehavior
    {
        // Return true only if the drop target is the same control (reordering)
        public override bool CanDrop(Telerik.Windows.DragDrop.Behaviors.DragDropState state)
        {
            return state.IsSameControl;
        }
    }
}
