using devDept.Eyeshot.Entities;
using System.Collections.Generic;

namespace FendeVio.Modules.Main.UI.Cad;

/// <summary>
/// Drawing interaction behaviors for the CAD view.
/// </summary>
public interface IDrawingBehaviorsService
{
    /// <summary>
    /// Replaces the current behaviors with this one, unlike AddBehavior, which keeps them.
    /// </summary>
    void UseSelectionBehavior(DrawingSelectionBehavior behavior);
    void AddBehavior(DrawingSelectionBehavior behavior);
    void RemoveBehavior(DrawingSelectionBehavior behavior);
    void RemoveAll();
    bool Contains(DrawingSelectionBehavior behavior);
    /// <summary>
    /// Refreshes the toolbar buttons to match the active behaviors.
    /// </summary>
    void UpdateDrawingButtons();
    /// <summary>
    /// Highlights the specified regions in the drawing
    /// </summary>
    /// <param name="regions">Regions to highlight</param>
    /// <param name="highlightType">Type of highlight</param>
    void HighlightRegions(IEnumerable<Region> regions, string highlightType);
    
    /// <summary>
    /// Clears highlights of the specified type from the drawing
    /// </summary>
    /// <param name="highlightType">Type of highlight to clear</param>
    void ClearHighlights(string highlightType);
}
