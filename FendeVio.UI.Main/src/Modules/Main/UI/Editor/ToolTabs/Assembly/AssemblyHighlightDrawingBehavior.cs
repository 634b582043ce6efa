using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Core.Metadata;
using FendeVio.Modules.Main.UI.Cad;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DebugCategory = FendeVio.Core.Infrastructure.Diagnostics.DebugCategory;
using DebugTracer = FendeVio.Core.Infrastructure.Diagnostics.DebugTracer;
using Region = devDept.Eyeshot.Entities.Region;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly;

/// <summary>
/// Drawing behavior for assembly selection highlighting in the Eyeshot drawing viewer
/// </summary>
public class AssemblyHighlightDrawingBehavior : DrawingSelectionBehavior {
    /// <summary>
    /// Snapshot of the last list passed in, or null when cleared or before any call; each highlight
    /// region shares this same list as its metadata.
    /// </summary>
    private List<object>? _currentHighlightedElements = null;
    /// <summary>
    /// Tag stored on each highlight copy so removal and line-weight refresh touch only these temp
    /// entities and leave others alone.
    /// </summary>
    private const string ASSEMBLY_HIGHLIGHT_ENTITY_TYPE = "AssemblyHighlight";

    public AssemblyHighlightDrawingBehavior() {
        // Override base class to disable selection buttons for assembly highlighting
        DrawingButtons = new List<DrawingSelectionButton>();
    }

    /// <summary>
    /// Highlights selected assembly elements by converting them to Eyeshot entities and panning to center
    /// Each Eyeshot entity uses EntityData with MetaColumn/MetaHorizontal metadata pointing to the original element
    /// </summary>
    /// <param name="elements">List of metadata elements (MetaColumn/MetaHorizontal) to highlight</param>
    public void HighlightAssemblyElements(List<object> elements) {
        // Without a drawing or elevation metadata, existing highlights are left untouched.
        if (ActiveDrawing == null || ElevationMetadata == null) return;

        // Clear previous assembly highlights
        ClearAssemblyHighlights();
        // Clearing sets this to null first, so it is reassigned afterward; the copy keeps later
        // changes to the caller's list out of the stored metadata.
        _currentHighlightedElements = elements?.ToList();

        // A null or empty list acts as a clear: old highlights are gone and nothing new is drawn.
        if (elements == null || elements.Count == 0) return;

        try {
            // Find the corresponding Eyeshot entities for the selected elements
            var entitiesToHighlight = new List<Region>();

            foreach (var element in elements) {
                // Elements of any other type are skipped without error, as are columns or beams
                // with no region.
                if (element is MetaVertical column) {
                    if (column.Region != null) entitiesToHighlight.Add(column.Region);
                }
                else if (element is MetaHorizontal beam) {
                    if (beam.BackMemberRun != null) entitiesToHighlight.Add(beam.BackMemberRun.Region);
                }
            }

            if (entitiesToHighlight.Count > 0) {
                // Add highlight entities to temp entities (non-clearable)
                foreach (var entity in entitiesToHighlight.Distinct()) {
                    AddHighlightEntity(entity);
                }

                // Find the point closest to the current drawing center
                var closestPoint = FindPointClosestToDrawingCenter(entitiesToHighlight);

                // Pan to show the selected elements with the closest point in view
                if (closestPoint != null) {
                    PanToPoint(closestPoint);
                }
                
                ActiveDrawing.Invalidate();
            }
        }
        catch (Exception) {
        }
        
        // Runs even if highlighting threw, so a partial set of highlights still repaints.
        ActiveDrawing.Invalidate();
    }

    /// <summary>
    /// Clears all assembly highlighting from the drawing
    /// </summary>
    public void ClearAssemblyHighlights() {
        if (ActiveDrawing == null) return;

        // Remove highlight entities
        RemoveHighlightedEntities();
        // Cleared after removal so the next highlight call starts from null metadata.
        _currentHighlightedElements = null;

        // Force redraw
        ActiveDrawing.Invalidate();
    }

    /// <summary>
    /// Adds a highlight entity for a matching region using CAD-style approach for better visibility
    /// </summary>
    private void AddHighlightEntity(Region region) {
        if (ActiveDrawing == null) return;

        try {
            // Create a yellow copy of the region (region already has geometry, no explode needed)
            var highlightRegion = (Region)region.Clone();
            highlightRegion.Regen(.01);
            
            var settings = UserSettings?.RoamingUserSettings.GetDrawingSettings();
            // With no user setting, the default is gold at alpha 112 of 255, roughly 44% opaque,
            // so the outline underneath stays visible.
            var highlightColor = settings?.HighlightColor ?? Color.FromArgb(112, Color.Gold);
            highlightRegion.Color = highlightColor;
            highlightRegion.EntityData = new EntityDataWrapper {
                Metadata = _currentHighlightedElements,
                Type = ASSEMBLY_HIGHLIGHT_ENTITY_TYPE
            };
            // Regenerated again after color and data are set, before it joins the temp entities.
            highlightRegion.Regen(.01);

            // Add highlight entity to temp entities (non-clearable)
            ActiveDrawing.TempEntities.Add(highlightRegion);
        }
        catch (Exception ex) {
            DebugTracer.Write(DebugCategory.Error, "Error creating filled region: " + ex.Message);
        }
    }

    /// <summary>
    /// Finds the point closest to the current drawing center from all highlighted entities
    /// </summary>
    /// <param name="regions">List of regions to examine</param>
    /// <returns>The point closest to the drawing center</returns>
    private Point3D FindPointClosestToDrawingCenter(List<Region> regions) {
        if (ActiveDrawing == null || regions.Count == 0) return null;

        var target = ActiveDrawing.ActiveViewport.Camera.Target;
        Region closestRegion = null;
        var closestDistance = double.MaxValue; // Start with maximum value

        foreach (var region in regions) {
            // Compares region area centroids, not nearest edges, to the camera target.
            region.GetArea(out Point3D ctr);
            var area = ctr.DistanceTo(target);
            if (area < closestDistance) {
                closestDistance = area;
                closestRegion = region;
            }
        }

        // Centroid is recomputed for the winner instead of being cached in the loop.
        if (closestRegion != null) {
            closestRegion.GetArea(out Point3D ctr);
            return ctr;
        }

        return null;
    }

    /// <summary>
    /// Pans the drawing view to center on the specified point
    /// </summary>
    /// <param name="point">Point to pan to</param>
    private void PanToPoint(Point3D point) {
        if (ActiveDrawing?.ActiveViewport?.Camera != null) {
            // Moving only the target shifts the view without changing zoom.
            ActiveDrawing.ActiveViewport.Camera.Target = point;
            ActiveDrawing.Invalidate(); 
        }
    }

    /// <summary>
    /// Removes all assembly highlight entities from the drawing
    /// </summary>
    private void RemoveHighlightedEntities() {
        if (ActiveDrawing == null) return;

        // Remove all temp entities that are assembly highlights
        foreach (var entity in ActiveDrawing.TempEntities.Where(e => 
            e.EntityData is EntityDataWrapper { Type: ASSEMBLY_HIGHLIGHT_ENTITY_TYPE }).ToList()) {
            ActiveDrawing.TempEntities.Remove(entity);
        }
    }

    protected override void OnZoomChanged(object sender, double newZoomFactor) {
        base.OnZoomChanged(sender, newZoomFactor);
        // Base handling runs first, then highlight line weights follow the new zoom.
        RefreshAssemblyHighlightLineWeights();
    }

    private void RefreshAssemblyHighlightLineWeights() {
        if (!(ActiveDrawing?.TempEntities is { } tempEntities)) {
            return;
        }

        var zoom = ActiveDrawing.CurrentZoomFactor;
        foreach (var entity in tempEntities
            .Where(e => e.EntityData is EntityDataWrapper { Type: ASSEMBLY_HIGHLIGHT_ENTITY_TYPE })
            .OfType<LinearPath>()) {
            var newWeight = CalculateAdaptiveLineWeight(baseThickness: 2.0, zoom);
            entity.LineWeight = (float)newWeight;
        }
    }

    // Override base class methods to do nothing (no selectable buttons)
    public override void HighlightSelectableEntities() { 
        // Do nothing - no selection highlighting for assembly behavior
    }

    protected override void OnEntitySelected(Entity entity) {
        // Do nothing - no selection behavior for assembly highlighting
    }

    protected override void OnEntityDeselected(Entity entity) {
        // Do nothing - no selection behavior for assembly highlighting
    }

    // Clean up when detaching
    public override void OnDetached() {
        // Highlights are removed while the drawing is still attached, before the base class
        // detaches.
        ClearAssemblyHighlights();
        base.OnDetached();
    }
}
