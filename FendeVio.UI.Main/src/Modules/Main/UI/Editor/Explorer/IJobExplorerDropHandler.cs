using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.Explorer;

/// <summary>
/// Hook that lets the job-explorer composite (or a parent) react after
/// the treeview has already moved items in-memory. Kept as a separate
/// service (rather than an event) so the parent can be DI-injected once and
/// the behavior stays swappable in tests.
/// </summary>
public interface IJobExplorerDropHandler
{
    /// <summary>
    /// Runs after the tree has already moved the item in memory, so it only needs to persist or
    /// mirror the new order.
    /// </summary>
    void MoveAfter(
        ExplorerElevationListItem draggedItem,
        ExplorerElevationListItem itemDroppedOn
    );

    /// <summary>
    /// Mirrors MoveAfter, placing draggedItem before itemDroppedOn.
    /// </summary>
    void MoveBefore(
        ExplorerElevationListItem draggedItem,
        ExplorerElevationListItem itemDroppedOn
    );
}
