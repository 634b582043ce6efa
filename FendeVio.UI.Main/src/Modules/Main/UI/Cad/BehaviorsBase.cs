/*
 * Adds a floor-plan behavior that outlines each vertical of the current elevation as a white
 * temporary path and lets the user select those outlines, plus two event-argument types that carry
 * selection results. HighlightSelectableEntities rebuilds the outlines from ElevationMetadata.
 * Base-class selection callbacks, the All/None buttons and SelectVerticalsFromList then set each
 * outline's Selected flag and color. Every selection change ends in OnSelectedVerticalsChanged,
 * which recounts the selected outlines in ActiveDrawing.TempEntities, updates the button highlight
 * and raises SelectedVerticalsChanged with vertical numbers. The behavior must be attached first
 * so ActiveDrawing is set: without it the highlight and recount paths throw, while the bulk
 * selection methods just return.
 */
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Drawing;
using System.Linq;
using Prism.Commands;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models.Commands;
using devDept.Geometry;
using devDept.Graphics;
using Point3D = devDept.Geometry.Point3D;
using System;

namespace FendeVio.Modules.Main.UI.Cad;

/// <summary>
/// Event payload wrapping a list of RelativeLocation values; the constructor stores the given list
/// reference as is.
/// </summary>
public class SelectedLocationsChangedArgs : EventArgs
{
    public SelectedLocationsChangedArgs(IList<RelativeLocation> locations)
    {
        Locations = locations;
    }

    public IList<RelativeLocation> Locations { get; }
}

/// <summary>
/// Payload for SelectedVerticalsChanged, holding the VerticalNumber of each selected outline in
/// TempEntities order.
/// </summary>
public class SelectedVerticalsChangedArgs : EventArgs
{
    public SelectedVerticalsChangedArgs(IList<int> verticalNumbers)
    {
        VerticalNumbers = verticalNumbers;
    }

    public IList<int> VerticalNumbers { get; }
}

/// <summary>
///     This class helps users select verticals from a Floor Plan.
/// </summary>
public class VerticalSelectionDrawingBehavior : DrawingSelectionBehavior
{
    /// <summary>
    /// Button labels that also serve as the keys passed to ToggleDrawingButtonHighlight.
    /// </summary>
    private const string ALL = "All";
    private const string NONE = "None";
    private DelegateCommand _removeAllCommand;
    private DelegateCommand _selectAllCommand;

    public VerticalSelectionDrawingBehavior()
    {
        // The commands behind these buttons are created lazily on first access and then reused.
        DrawingButtons = new List<DrawingSelectionButton>
        {
            new(ALL, SelectAllCommand),
            new(NONE, RemoveAllCommand)
        };
    }

    /// <summary>
    ///     Subscribe to this event if you need to know when a drawer entity has been selected or deselected.
    /// </summary>
    public event EventHandler<SelectedVerticalsChangedArgs> SelectedVerticalsChanged;

    /// <summary>
    /// Any single selection change triggers a full recount of the selected outlines rather than an
    /// incremental update.
    /// </summary>
    protected override void OnEntitySelected(Entity entity)
    {
        OnSelectedVerticalsChanged();
    }

    protected override void OnEntityDeselected(Entity entity)
    {
        OnSelectedVerticalsChanged();
    }

    public override void DrawOverlay(RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, 
        Point3D mouseWorldLocation)
    {
        
        // The overlay only adds the hover highlight at the mouse's world position.
        HighlightOnMouseover(mouseWorldLocation);

    }

    /// <summary>
    ///     Call this method on OnEntitySelected or OnEntityDeselected to refresh and raise the SelectedVerticalsChanged event.
    /// </summary>
    private void OnSelectedVerticalsChanged()
    {
        // This throws instead of returning, so the selection callbacks require an attached
        // drawing.
        if (ActiveDrawing == null)
            throw new InvalidOperationException("ActiveDrawing was null. Did you attach first?");

        // Only temp entities whose EntityData is a MetaVertical are counted. For example, with 5
        // outlines, 0 selected highlights None, 5 highlights All, and 3 passes null to clear both.
        // With no outlines at all, the zero check matches first, so None is highlighted.
        var selectedVerticals = ActiveDrawing.TempEntities
            .Where(e => e.EntityData is MetaVertical && e.Selected)
            .Select(v => v.EntityData)
            .Cast<MetaVertical>()
            .ToList();

        // Check for the two buttons here:
        if (selectedVerticals.Count == 0)
            ToggleDrawingButtonHighlight(NONE);
        else if (selectedVerticals.Count ==
                 ActiveDrawing.TempEntities.Count(e => e.EntityData is MetaVertical))
            ToggleDrawingButtonHighlight(ALL);
        else
            ToggleDrawingButtonHighlight(null);

        var selectedIds = selectedVerticals.Select(v => v.VerticalNumber).ToList();
        
        // Raised on every call, even when the selection did not actually change.
        SelectedVerticalsChanged?.Invoke(this,
            new SelectedVerticalsChangedArgs(selectedIds));
        
    }

    public override void HighlightSelectableEntities()
    {
        if (AppService == null) throw new InvalidOperationException("AppService was null. Did you attach first?");
        if (ActiveDrawing == null) throw new InvalidOperationException("ActiveDrawing was null. Did you attach first?");
        // Returning here happens before the clear, so any existing outlines stay on screen.
        if (AppService.JobDataCache == null) return;

        // Clear out existing highlights
        ActiveDrawing.TempEntities.Clear();

        // Past this point TempEntities is already empty, so these early returns leave no outlines
        // and skip Invalidate.
        if (AppService.ActiveElevation == null) return;
        if (ElevationMetadata is null) return;

        // For each Vertical in the elevation, show a white outline on the component.
        foreach (var vertical in ElevationMetadata.Verticals)
        {

            var MetaVertical = vertical;

            // A vertical without a Region gets no outline and therefore can never be selected.
            if (MetaVertical.Region != null)
            {
                var path = new LinearPath(MetaVertical.Region.GetOutline());
                path.EntityData = MetaVertical;
                
                // Set initial line weight for new highlights
                var currentZoom = ActiveDrawing.CurrentZoomFactor;
                // RefreshVerticalLineWeights uses the same base thickness of 2.0, so new outlines
                // match those refreshed after a zoom change.
                var adaptiveLineWeight = CalculateAdaptiveLineWeight(baseThickness: 2.0, currentZoom);
                path.LineWeight = (float)adaptiveLineWeight;
                
                path.Color = Color.White;
                // Builds the path's geometry at a 0.01 tolerance before it is added to
                // TempEntities.
                path.Regen(0.01);
                ActiveDrawing.TempEntities.Add(path);
            }
        }

        ActiveDrawing.Invalidate();
    }

    /// <summary>
    ///     Clears the ActiveDrawing.TempEntities (highlights), calls "HighlightSelectableEntities", and raises the
    ///     SelectedVerticalsChanged event.
    /// </summary>
    public void DeselectAll()
    {
        // Rebuilding creates fresh white, unselected paths, which is how the selection is cleared;
        // the recount then reports an empty list.
        HighlightSelectableEntities();
        OnSelectedVerticalsChanged();
    }

    public void SelectAllVerticals()
    {
        if (ActiveDrawing == null) return;
        // The loop works on a copy because it removes items from TempEntities.
        var tmpEntities = ActiveDrawing.TempEntities.ToList();
        foreach (var e in tmpEntities)
            if (e.EntityData is MetaVertical v)
            {
                e.Color = SelectionColor;
                e.Selected = true;
            }
            else
            {
                // Any temp entity that is not a vertical outline is dropped, so only outlines are
                // left afterwards.
                ActiveDrawing.TempEntities.Remove(e);
            }

        ActiveDrawing.Invalidate();
        OnSelectedVerticalsChanged();
    }

    private void RemoveAll()
    {
        if (ActiveDrawing == null) return;
        // Only selected entities are reset to white; unlike the select methods, non-vertical temp
        // entities are kept.
        var selectedEntities = ActiveDrawing.TempEntities.Where(e => e.Selected).ToList();
        foreach (var e in selectedEntities)
        {
            e.Selected = false;
            e.Color = Color.White;
        }

        ActiveDrawing.Invalidate();
        OnSelectedVerticalsChanged();
    }

    /// <summary>
    ///     Given a list of verticals, selects all of the entities in ActiveDrawing.TempEntities that match.
    /// </summary>
    public void SelectVerticalsFromList(List<int> selectedVerticals)
    {
        if (ActiveDrawing == null) return;
        var tmpEntities = ActiveDrawing.TempEntities.ToList();
        foreach (var e in tmpEntities)
        {
            var MetaVertical = e.EntityData as MetaVertical;
            if (MetaVertical != null)
            {
                // For example, a list of [2, 4] over outlines 1 to 4 selects 2 and 4 and resets 1
                // and 3 to white.
                if (selectedVerticals.Contains(MetaVertical.VerticalNumber))
                {
                    e.Color = SelectionColor;
                    e.Selected = true;
                }
                else
                {
                    e.Color = Color.White;
                    e.Selected = false;
                }
            }
            else
            {
                ActiveDrawing.TempEntities.Remove(e);
            }
        }

        ActiveDrawing.Invalidate();
        OnSelectedVerticalsChanged();
    }

    public override void OnAttached(DrawingViewportLayout activeDrawing)
    {
        base.OnAttached(activeDrawing);
    }

    protected override void OnZoomChanged(object sender, double newZoomFactor)
    {
        base.OnZoomChanged(sender, newZoomFactor);
        
        // Refresh line weights for any existing highlighted regions
        RefreshVerticalLineWeights();
    }
    
    /// <summary>
    /// Refreshes line weights for all highlighted regions after a zoom change
    /// </summary>
    private void RefreshVerticalLineWeights()
    {
        // This check is null-tolerant, unlike the attach checks, because zoom events may arrive
        // when no drawing is present.
        if (ActiveDrawing?.TempEntities == null) return;
        
        var currentZoom = ActiveDrawing.CurrentZoomFactor;
        foreach (var entity in ActiveDrawing.TempEntities)
        {
            // Every LinearPath gets the new weight, whatever its EntityData holds.
            if (entity is LinearPath linearPath)
            {
                var adaptiveWeight = CalculateAdaptiveLineWeight(baseThickness: 2.0, currentZoom);
                linearPath.LineWeight = (float)adaptiveWeight;
         
            }
        }
    }
    
    public override void OnDetached()
    {
        base.OnDetached();
    }

    #region Commands

    /// <summary>
    /// Cached with ??=, so the instance wired into DrawingButtons by the constructor is the same
    /// one exposed here.
    /// </summary>
    public DelegateCommand SelectAllCommand => _selectAllCommand ??= new DelegateCommand(SelectAllVerticals);
    public DelegateCommand RemoveAllCommand => _removeAllCommand ??= new DelegateCommand(RemoveAll);

    #endregion
}
