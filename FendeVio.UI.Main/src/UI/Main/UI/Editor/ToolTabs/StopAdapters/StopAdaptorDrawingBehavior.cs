using System.Drawing;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Prism.Events;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.Editor;
using RegionExtensions = FendeVio.Core.Metadata.Generators.RegionExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters;

internal class StopAdaptorDrawingBehavior : DrawingSelectionBehavior
{
    // Constructor to set default behavior properties
    public StopAdaptorDrawingBehavior()
    {
        DrawingButtons = new List<DrawingSelectionButton>();
    }
    
    public string SelectionType { get; set; }
    public bool IsDelete { get; set; }
    public List<Entity> SelectedEntities { get; set; }
    public Color SelectionColor { get; set; }
    public Color ErasePreviewColor { get; set; }
    public Color EraseColor { get; set; }
    public bool IncludeDoorLites { get; set; }
    
    public StopAdapterType StopAdapterType { get; internal set; }
    
    public override void OnAttached(DrawingViewportLayout? activeDrawing)
    {
        // Call the base method to handle attachments (e.g. Escape key) from the base class
        base.OnAttached(activeDrawing);
        // Each new drawing rebuilds the outlines and labels; OnDetached unsubscribes so a detached
        // behavior no longer reacts.
        EventAggregator?.GetEvent<DrawingFinishedEvent>().Subscribe(HandleDrawingUpdated);
        // Replaced on every attach, so hover results from an earlier drawing are not carried over.
        SelectedEntities = new List<Entity>();
        
        var drawingSettings = UserSettings?.RoamingUserSettings.GetDrawingSettings();
        // These fall back to fixed colors when no user settings or drawing settings are available.
        SelectionColor = drawingSettings?.ClickSelected ?? Color.Green;
        ErasePreviewColor = drawingSettings?.HoverDeselected ?? Color.LightSlateGray;
        EraseColor = drawingSettings?.ClickDeselected ?? Color.White;
    }
    
    protected override void OnZoomChanged(object? sender, double newZoomFactor)
    {
        base.OnZoomChanged(sender, newZoomFactor);
        
        // Refresh line weights for all preview entities with new adaptive scaling
        RefreshStopAdaptorLineWeights();
    }
    
    private void RefreshStopAdaptorLineWeights()
    {
        // Called on zoom changes, which can happen before a drawing is active.
        if (ActiveDrawing?.TempEntities == null) return;
        
        var currentZoom = ActiveDrawing.CurrentZoomFactor;
        
        // Update line weights for all preview entities (not just selected ones)
        foreach (var entity in ActiveDrawing.TempEntities)
        {
            if (entity is LinearPath linearPath)
            {
                // Check if this preview entity is selected (for highlighting)
                var isSelected = SelectedEntities?.Contains(entity) == true;
                // Hover highlights use a base width of 3 and plain outlines 2, the same values
                // used where the entities are created, so a zoom change keeps the difference
                // between them.
                var baseWidth = isSelected ? 3d : 2d;
                
                // Recalculate with new zoom
                var adaptiveWidth = CalculateAdaptiveLineWeight(baseWidth, currentZoom, isSelected);
                linearPath.LineWeight = (float)adaptiveWidth;
            }
        }
    }
    
    public override void OnDetached()
    {
        EventAggregator?.GetEvent<DrawingFinishedEvent>().Unsubscribe(HandleDrawingUpdated);
        // restore the zoom reset on entity updates
        if(ActiveDrawing != null)
            ActiveDrawing.ResetZoomOnEntityUpdate = true;
        base.OnDetached();
    }
    
    private void HandleDrawingUpdated(DrawingFinishedEventArgs e)
    {
      HighlightSelectableEntities();
    }
    
    
    /// <summary>
    /// Adds the name of the stop adapter option as text to the drawing,
    /// centered horizontally on the lite and placed a third of the way up its region
    /// </summary>
    /// <param name="option"></param>
    /// <param name="lite"></param>
    private void AddOptionText(StopAdapterOption option, MetaLite lite)
    {
        if (option != null)
        {
            // The horizontal center includes both glass bites. For example, X = 10, Width = 40 and
            // bites of 1 each give x = 10 + 42 / 2 = 31.
            var x = lite.X + ((lite.Width + lite.LeftGlassBite + lite.RightGlassBite) / 2);
            // Stays null when the lite has no region, and the label then falls back to y = 0
            // through GetValueOrDefault.
            var liteY = lite.LiteRegion?.GetMaxY() - lite.LiteRegion?.GetMinY();
            // A third of the region height, added to the bottom edge. For example, a region
            // spanning 0 to 90 places the text at y = 30.
            var y = liteY / 3;
            var liteTextYLocation = lite.LiteRegion?.GetMinY() + y;
            var liteSurfaceTop = liteTextYLocation.GetValueOrDefault();

            var stopAdapterText = new Text(x, liteSurfaceTop, option.Name, 2);
            stopAdapterText.Color = Color.Red;
            stopAdapterText.Alignment = devDept.Eyeshot.Entities.Text.alignmentType.MiddleCenter;
            // Text must be regenerated before it is added, or it has no geometry to draw.
            stopAdapterText.Regen(new RegenParams(0.01, ActiveDrawing));
            ActiveDrawing?.TempEntities.Add(stopAdapterText);
        }
    }
    
    /// <summary>
    /// Highlights selectable entities in the drawing by adding them to the TempEntities collection.
    /// </summary>
    public override void HighlightSelectableEntities()
    {
        if (ActiveDrawing == null)
        {
            return;
        }

        // Clear only the operation-specific TempEntities collection
        ActiveDrawing.TempEntities.Clear();
        // One operable window can be drawn by several entities that share a lite, and the location
        // label keeps each window outlined and labeled once.
        var addedWindowIds = new HashSet<string>(); // Track window IDs to prevent duplicates

        foreach (var entity in ActiveDrawing.Entities)
        {
            if (entity.EntityData is MetaLite metaLite && entity is LinearPath linearPath)
            {
                // Skip door leaf lites unless door lites are included
                if (!IncludeDoorLites && metaLite.IsDoorLeafLite)
                    continue;
                        
                // Skip Operable Windows - stop adapters shouldn't apply to windows
                if (metaLite.IsOperableWindow)
                    continue;

                StopAdapterOption? option;
                // Outlines are drawn only for glass stop options (put on lite by lite) or in delete
                // mode; otherwise only the option labels appear, and the overlay has no paths to hover.
                if (StopAdapterType == StopAdapterType.Stop || IsDelete)
                {
                    var clonedEntity = (LinearPath)linearPath.Clone();
                    clonedEntity.EntityData = new EntityDataWrapper { Metadata = metaLite, Type = GetType().Name };
                    // The outline color shows the current state: EraseColor when no adapter is
                    // set, SelectionColor when one is.
                    clonedEntity.Color = metaLite.Stops.StopAdapterOption == null ? EraseColor : SelectionColor; 
                    
                    // Set adaptive line weight for clickable lines
                    var currentZoom = ActiveDrawing.CurrentZoomFactor;
                    var adaptiveLineWeight = CalculateAdaptiveLineWeight(2d, currentZoom, false);
                    clonedEntity.LineWeight = (float)adaptiveLineWeight;
                    
                    clonedEntity.Regen(0.01);
                    ActiveDrawing.TempEntities.Add(clonedEntity);
                } 
                
                option = metaLite.Stops.StopAdapterOption;
                // The label is added whatever the mode, so the current adapter stays visible even
                // when no outline is drawn.
                AddOptionText(option, metaLite); // Now adds text either way per singles.. or entire wholesale operations
            }
            else if (entity.EntityData is MetaOperableWindow metaOperableWindow)
            {
                // Use the location label as the unique identifier for the window
                var windowLite = metaOperableWindow.MetaLite;
                // A window without a location label is skipped, and the lites after it in Entities
                // are still outlined and labeled.
                if (windowLite.LocationLabel == null)
                    continue;
                if (!addedWindowIds.Contains(windowLite.LocationLabel))
                {
                    // Track this window ID to prevent duplicates
                    addedWindowIds.Add(windowLite.LocationLabel);

                    // Outline the daylight opening of the window
                    var windowRegion = windowLite.DaylightOpeningRegion;
                    var path = windowRegion?.GetOutline() is { } outlinePoints ? new LinearPath(outlinePoints) : null;
                    StopAdapterOption? option;
                    if (path != null && path.Vertices.Count() > 0)
                    {
                        path.EntityData = new EntityDataWrapper { Metadata = windowLite, Type = GetType().Name };
                        path.Color = windowLite.Stops.StopAdapterOption == null ? EraseColor : SelectionColor;

                        // Set adaptive line weight for clickable lines
                        var currentZoom = ActiveDrawing.CurrentZoomFactor;
                        var adaptiveLineWeight = CalculateAdaptiveLineWeight(2d, currentZoom, false);
                        path.LineWeight = (float)adaptiveLineWeight;

                        path.Regen(0.01);
                        ActiveDrawing.TempEntities.Add(path);
                    }

                    option = windowLite.Stops.StopAdapterOption;
                    AddOptionText(option, windowLite);
                }
            }
        }
    }

    /// <summary>
    /// Draws an overlay for the drawing selection behavior.
    /// </summary>
    /// <param name="renderContext"></param>
    /// <param name="mouseScreenLocation"></param>
    /// <param name="mouseWorldLocation"></param>
    public override void DrawOverlay(devDept.Graphics.RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
    {
        if (ActiveDrawing == null)
        {
            return; // Exit if there's no active drawing
        }

        // Hover highlights are rebuilt on every overlay pass, so the previous frame's clones are
        // dropped here before the new ones are computed.
        SelectedEntities.Clear();
        var entitiesToRemove = new List<Entity>();
        foreach (var entity in ActiveDrawing.TempEntities)
        {
            // Only this behavior's own non-selectable hover clones are removed; the clickable
            // outlines, which stay selectable, and the option labels, which carry no wrapper,
            // survive from frame to frame.
            if (entity.EntityData is EntityDataWrapper { Type: not null } entityDataWrapper && entityDataWrapper.Type == GetType().Name && !entity.Selectable)
            {
                entitiesToRemove.Add(entity);
            }
        }
        foreach (var entity in entitiesToRemove)
        {
            ActiveDrawing.TempEntities.Remove(entity);
        }
        
        // Calculate adaptive selection buffer once for this frame
        var currentZoom = ActiveDrawing.CurrentZoomFactor;
        var selectionBuffer = CalculateAdaptiveSelectionBuffer(currentZoom);

        foreach (var entity in ActiveDrawing.TempEntities)
        {
            if (entity is LinearPath)
            {
                var path = new devDept.Eyeshot.Entities.Region((LinearPath)entity);
                var selectionColor = SelectionColor;
                if (IsDelete)
                {
                    // In delete mode the hover preview uses the erase color, which keeps removal
                    // visibly different from applying.
                    selectionColor = ErasePreviewColor;
                }

                // The buffer grows or shrinks with zoom, so thin outlines stay easy to hit at any
                // zoom level.
                if (IsPointInsideWithBuffer(path, mouseWorldLocation, selectionBuffer))
                {
                    if (SelectionType == "Lite")
                    {
                        var highlightLine = (LinearPath)entity.Clone();
                        highlightLine.EntityData = new EntityDataWrapper { Type = GetType().Name };
                        // Marking the clone non-selectable is what lets the cleanup at the start
                        // of the next pass find and remove it.
                        highlightLine.Selectable = false;
                        
                        // Set adaptive line weight for screen-consistent appearance
                        var adaptiveLineWeight = CalculateAdaptiveLineWeight(3d, currentZoom, true);
                        highlightLine.LineWeight = (float)adaptiveLineWeight;
                        
                        highlightLine.Color = selectionColor;
                        highlightLine.Regen(0.01);
                        SelectedEntities.Add(highlightLine);
                    }

                    if (SelectionType == "Row")
                    {
                        foreach (var rowEntity in ActiveDrawing.TempEntities)
                        {
                            if (rowEntity is not LinearPath) continue;
                            // Rows are matched by RowIndex on the lite found in each entity's
                            // data; entities without a MetaLite never join a row.
                            var metaLite = GetMetaLite(entity.EntityData);
                            var metaLite2 = GetMetaLite(rowEntity.EntityData);

                            if (metaLite != null && metaLite2 != null)
                            {
                                if (metaLite.RowIndex == metaLite2.RowIndex)
                                {
                                    var highlightLine = (LinearPath)rowEntity.Clone();
                                    highlightLine.EntityData = new EntityDataWrapper { Type = GetType().Name };
                                    highlightLine.Selectable = false;
                                    
                                    // Set adaptive line weight for screen-consistent appearance
                                    var adaptiveLineWeight = CalculateAdaptiveLineWeight(3d, currentZoom, true);
                                    highlightLine.LineWeight = (float)adaptiveLineWeight;
                                    
                                    highlightLine.Color = selectionColor;
                                    highlightLine.Regen(0.01);
                                    SelectedEntities.Add(highlightLine);
                                }
                            }
                        }

                        // This always holds inside the enclosing hit test, so the outer loop stops
                        // at the first opening hit and a row is highlighted only once.
                        if (IsPointInsideWithBuffer(path, mouseWorldLocation, selectionBuffer)) break;
                    }
                    if (SelectionType == "Elevation")
                    {
                        // An elevation hover clones every outline in TempEntities, whatever its
                        // row.
                        foreach (var elevationEntity in ActiveDrawing.TempEntities)
                        {
                            if (elevationEntity is LinearPath)
                            {
                                var highlightLine = (LinearPath)elevationEntity.Clone();
                                highlightLine.EntityData = new EntityDataWrapper { Type = GetType().Name };
                                highlightLine.Selectable = false;
                                
                                // Set adaptive line weight for screen-consistent appearance
                                var adaptiveLineWeight = CalculateAdaptiveLineWeight(3d, currentZoom, true);
                                highlightLine.LineWeight = (float)adaptiveLineWeight;
                                
                                highlightLine.Color = selectionColor;
                                highlightLine.Regen(0.01);
                                SelectedEntities.Add(highlightLine);
                            }
                        }

                        // As with rows, this stops after the first hit so the whole elevation is
                        // not added again for each overlapping opening.
                        if (IsPointInsideWithBuffer(path, mouseWorldLocation, selectionBuffer)) break;
                    }
                }
            }
        }
        foreach (var selectedEntity in SelectedEntities)
        {
            // Clones are added only after the loops over TempEntities finish, because adding to
            // the collection while it is being enumerated would throw.
            ActiveDrawing.TempEntities.Add(selectedEntity);
        }
    }
    
    // Get MetaLite from either a wrapped EntityDataWrapper or a direct MetaLite
    private MetaLite? GetMetaLite(object entityData)
    {
        // Handle EntityDataWrapper
        if (entityData is EntityDataWrapper wrapper)
        {
            // Returns null when the wrapper holds something other than a MetaLite, such as the
            // hover clones, which have no Metadata.
            return wrapper.Metadata as MetaLite;
        }
        
        // Handle direct MetaLite
        if (entityData is MetaLite metaLite)
        {
            return metaLite;
        }
        
        return null;
    }

    protected override void OnEntityDeselected(Entity entity) {
        // Intentionally empty: entities are deselected on hover while the stop adapter is being applied,
        // so no unselect event is published here.
    }
    
    protected override void OnEntitySelected(Entity entity)
    {
        if (ActiveDrawing == null)
        {
            return;
        }
        // ActOnSingleEntity is false, so subscribers receive every drawing entity along with the
        // one clicked.
        EventAggregator?.GetEvent<SelectedLiteEvent>()
            .Publish(new SelectedLiteEventArgs
            {
                SelectedEntity = entity,
                Entities = ActiveDrawing.Entities,
                ActOnSingleEntity = false,
                Action = SelectedLiteAction.Select
            });
    }
}
