using devDept.Eyeshot.Entities;

namespace FendeVio.Modules.Main.UI.Cad;

public interface IDrawingBehaviorsService
{
    /// <summary>
    /// Clears the captured behaviors before adding this one, unlike AddBehavior.
    /// </summary>
    void UseSelectionBehavior(DrawingSelectionBehavior behavior);

    /// <summary>
    /// Adds another captured behavior. Unlike UseSelectionBehavior, does not clear first, so stacking
    /// behaviors compose (e.g. region highlight + enlarged label readout on different controls).
    /// </summary>
    void AddBehavior(DrawingSelectionBehavior behavior);

    /// <summary>
    /// Removes a behavior this service added (identity match); no-op if absent. The deactivating window passes what
    /// it added, so it never evicts a behavior some other consumer owns.
    /// </summary>
    void RemoveBehavior(DrawingSelectionBehavior behavior);

    /// <summary>
    /// Removes every captured behavior. A consumer clears its configuration on deactivate via this,
    /// so it never evicts a window opening behind it.
    /// </summary>
    void RemoveAll();
    /// <summary>
    /// Matches by identity, the same test RemoveBehavior uses.
    /// </summary>
    bool Contains(DrawingSelectionBehavior behavior);
    /// <summary>
    /// Call after the behavior set changes so the drawing buttons reflect the current behaviors.
    /// </summary>
    void UpdateDrawingButtons();

    /// <summary>
    /// Causes any region displayed in the drawing with a matching highlight type authored in the Layer Editor to be highlighted,
    /// using the QTY and To-Side determination that are part of its data, then exports the result immediately to the underlying drawing file
    /// </summary>
    void HighlightRegions(IEnumerable<Region> regions, string highlightType);

    /// <summary>
    /// Clears every region highlight of a specified type.
    /// </summary>
    /// <param name="highlightType"></param>
    void ClearHighlights(string highlightType);
}
