// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls, Telerik.Windows.DragDrop.Behaviors): only the
// members this tree calls. Plain: nothing drags; the behaviour's steps do nothing unless overridden.
namespace Telerik.Windows.DragDrop.Behaviors
{
    /// <summary>The state of one drag over a list: whether it stays in its list, and where it would land.</summary>
    public class DragDropState
    {
        public bool IsSameControl { get; set; }
        public int InsertIndex { get; set; }
    }

    public class ListBoxDragDropBehavior
    {
        public virtual bool CanDrop(DragDropState state) => true;
        public virtual void Drop(DragDropState state) { }
        public virtual void DragDropCompleted(DragDropState state) { }
    }
}
