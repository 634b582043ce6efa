/*
 * Telerik list-box drag-drop behavior for the job explorer. It refuses drops at insert index 0,
 * and after every drag it tells the JobExplorerViewModel in Context that the elevation order
 * changed.
 */
using Telerik.Windows.DragDrop.Behaviors;


namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class JobExplorerDragDropBehavior : ListBoxDragDropBehavior
    {
        public override void Drop(DragDropState state)
        {
            // A drop at index 0 is ignored, so nothing can be placed ahead of the first item.
            if (state.InsertIndex == 0)
            {
                return;
            }

            base.Drop(state);
        }
        public object Context { get; set; }

        public override void DragDropCompleted(DragDropState state)
        {
            var vm = Context as JobExplorerViewModel;
            // Context must be set to the explorer view model; if it is another type or null, the
            // notification is skipped.
            vm?.OnElevationOrderChanged();

            base.DragDropCompleted(state);
        }
    }
}
