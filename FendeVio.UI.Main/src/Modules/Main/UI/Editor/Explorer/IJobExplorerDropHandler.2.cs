/*
 * Declares how a dragged explorer elevation item moves to just before or just after the item it
 * was dropped on.
 */
namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public interface IJobExplorerDropHandler
    {
        void MoveAfter(ExplorerElevationListItem draggedItem, ExplorerElevationListItem itemDroppedOn);

        void MoveBefore(ExplorerElevationListItem draggedItem, ExplorerElevationListItem itemDroppedOn);
    }
}
