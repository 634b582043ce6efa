using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Prism.Commands;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class PanelSelectionBehavior : DrawingSelectionBehavior
    {
        private List<PanelSelectionState> SelectedPanels;

        public ObservableCollection<int> SelectedPanelNumbers;

        public event EventHandler<PanelSelectionEventArgs>? SelectedEntitiesChanged;

        private DelegateCommand _selectOddCommand;
        public bool IsInitializing { get; set; }
        public bool SingleSelect { get; set; }
        private DelegateCommand _selectEvenCommand;
        private DelegateCommand _selectAllCommand;
        private DelegateCommand _removeAllCommand;
        
        // Drag selection functionality
        private bool _isDragSelecting = false;
        private Point3D _dragStartPoint = new Point3D();
        private Point3D _dragCurrentPoint = new Point3D();
        private HashSet<int> _panelsToggledInCurrentDrag = new HashSet<int>(); // Track panels that entered the drag rectangle
        private HashSet<int> _panelsCurrentlyInDragRectangle = new HashSet<int>(); // Track panels currently in the drag rectangle
        private bool _dragPointsInitialized = false; // Track if drag points have been properly initialized
        private System.Drawing.Point _dragStartScreenPoint; // Screen coordinates for drag start
        private System.Drawing.Point _dragCurrentScreenPoint; // Screen coordinates for drag current
        /// <summary>
        /// Straight-line pixel distance from the press point. For example, a move of 3 right and 4
        /// down is exactly 5.0 and starts a drag; 3 and 3 (about 4.24) does not.
        /// </summary>
        private const double MIN_DRAG_DISTANCE = 5.0; // Minimum pixel distance to qualify as a drag
        private devDept.Eyeshot.Entities.Region? _dragFillRegion = null; // Filled rectangle region during drag
        private int? _dragStartedInPanelNumber = null; // Track which panel the drag started in (to exclude from toggles)


        public PanelSelectionBehavior()
        {
            DrawingButtons = new List<DrawingSelectionButton>();
            SelectedPanelNumbers = new ObservableCollection<int>();
            // Buttons appear in this order; each label matches the name the command passes to
            // ToggleDrawingButtonHighlight.
            DrawingButtons.Add(new DrawingSelectionButton("All", SelectAllCommand));
            DrawingButtons.Add(new DrawingSelectionButton("Odd", SelectOddCommand));
            DrawingButtons.Add(new DrawingSelectionButton("Even", SelectEvenCommand));
            DrawingButtons.Add(new DrawingSelectionButton("None", RemoveAllCommand));
        }

        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            DebugTracer.Write(DebugCategory.MetaPanel, $"PanelSelectionBehavior.OnAttached called at {DateTime.Now:HH:mm:ss.fff}");
            
            // base.OnAttached runs first because ElevationMetadata and ActiveDrawing are read only
            // after it.
            base.OnAttached(activeDrawing);
            if (ElevationMetadata is null)
            {
                throw new InvalidOperationException("Cannot attach the drawing behavior without a valid drawing.");
            }

            // A null drawing returns without subscribing or drawing, leaving SelectedPanels null;
            // the bulk commands then throw until RefreshPanelStates runs.
            if (activeDrawing is null)
                return;

            // Setup selection options
            RefreshSelectionSettings();

            // Observer control
            if (ActiveDrawing is not null)
            {
                // Mouse down comes through the OnMouseDown override, but move and up are event
                // subscriptions that OnDetached must remove.
                ActiveDrawing.MouseUp += OnMouseUp;
                ActiveDrawing.MouseMove += OnMouseMoveForDragSelection;
            }

            // Initial redraw
            RefreshPanelStates(ElevationMetadata.Panels);
            Redraw(null);
        }

        public override void DrawOverlay(devDept.Graphics.RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, devDept.Geometry.Point3D mouseWorldLocation)
        {
            if (_isDragSelecting)
            {
                // Draw selection rectangle at the end of the overlay pipeline
                // This ensures it's drawn after entities so it appears on top
                DrawDragSelectionRectangle(renderContext);
                
                // Process drag selection continuously during the drag operation
                ProcessDragSelection();
            }
            else
            {
                // Highlight the entity under the mouse
                HighlightOnMouseover(mouseWorldLocation);
            }
        }
        
        
        /// <summary>
        /// Draws a semi-transparent rectangle showing the current drag selection area.
        /// This method is called continuously during drag operations to update the visual indicator.
        /// </summary>
        /// <param name="renderContext">The render context for drawing</param>
        private void DrawDragSelectionRectangle(devDept.Graphics.RenderContextBase renderContext)
        {
            if (!_isDragSelecting || ActiveDrawing == null)
                return;
            
            // Only draw if we have valid start and current points
            if (!_dragPointsInitialized)
            {
                DebugTracer.Write(DebugCategory.MetaPanel, "Drag points not initialized, skipping rectangle draw");
                return;
            }
            
            // First, draw the filled rectangle region
            DrawDragFillRegion(renderContext);
            
            // Next, draw the outline border
            DrawDragOutlineBorder(renderContext);
            
            // Finally, refresh the filled rectangle region
            DrawDragFillRegion(renderContext);
        }
        
        /// <summary>
        /// Draws the filled rectangle region during drag selection.
        /// </summary>
        private void DrawDragFillRegion(devDept.Graphics.RenderContextBase renderContext)
        {
            // Called twice per repaint: the second call removes the region the first call added
            // and adds a fresh one, so the fill sits last in TempEntities.
            try
            {
                // Remove existing fill region if it exists (to update position/size)
                if (_dragFillRegion != null && ActiveDrawing.TempEntities.Contains(_dragFillRegion))
                {
                    ActiveDrawing.TempEntities.Remove(_dragFillRegion);
                    _dragFillRegion = null;
                }
                
                // Calculate rectangle bounds
                double left = Math.Min(_dragStartPoint.X, _dragCurrentPoint.X);
                double right = Math.Max(_dragStartPoint.X, _dragCurrentPoint.X);
                double bottom = Math.Min(_dragStartPoint.Y, _dragCurrentPoint.Y);
                double top = Math.Max(_dragStartPoint.Y, _dragCurrentPoint.Y);
                
                // Only create if rectangle has meaningful size
                double width = Math.Abs(right - left);
                double height = Math.Abs(top - bottom);
                
                // A rectangle under 0.1 world units on either side is not drawn. Any region from
                // an earlier repaint was already removed above, so the fill simply disappears.
                if (width >= 0.1 && height >= 0.1)
                {
                    // Create polygon region (filled rectangle)
                    devDept.Eyeshot.Entities.Region fillRegion = devDept.Eyeshot.Entities.Region.CreatePolygon(new[]
                    {
                        new devDept.Geometry.Point2D(left, top),
                        new devDept.Geometry.Point2D(right, top),
                        new devDept.Geometry.Point2D(right, bottom),
                        new devDept.Geometry.Point2D(left, bottom)
                    });
                    
                    // Set color - semi-transparent light blue (alpha 60)
                    fillRegion.Color = System.Drawing.Color.FromArgb(60, 173, 216, 230);
                    
                    // Regenerate and make visible
                    fillRegion.Regen(0.01);
                    fillRegion.Visible = true;
                    // Not selectable, so clicks during or after a drag land on the panels beneath
                    // rather than on the fill.
                    fillRegion.Selectable = false; // Don't allow selection of temp drag region
                    
                    // Add to TempEntities
                    ActiveDrawing.TempEntities.Add(fillRegion);
                    
                    // Store in local field for later removal
                    _dragFillRegion = fillRegion;
                }
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.MetaPanel, $"Failed to create filled rectangle region: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Draws the outline border of the rectangle directly on the render context.
        /// </summary>
        private void DrawDragOutlineBorder(devDept.Graphics.RenderContextBase renderContext)
        {
            // Calculate rectangle corners in world coordinates
            double left = Math.Min(_dragStartPoint.X, _dragCurrentPoint.X);
            double right = Math.Max(_dragStartPoint.X, _dragCurrentPoint.X);
            double bottom = Math.Min(_dragStartPoint.Y, _dragCurrentPoint.Y);
            double top = Math.Max(_dragStartPoint.Y, _dragCurrentPoint.Y);
            
            // Create rectangle corners
            Point3D bottomLeft = new Point3D(left, top, 0);
            Point3D bottomRight = new Point3D(right, top, 0);
            Point3D topRight = new Point3D(right, bottom, 0);
            Point3D topLeft = new Point3D(left, bottom, 0);
            
            // Convert world coordinates to screen coordinates for direct rendering
            // This ensures the rectangle is drawn after entities (appears on top)
            Point3D screenBl = ActiveDrawing.WorldToScreen(bottomLeft);
            Point3D screenBr = ActiveDrawing.WorldToScreen(bottomRight);
            Point3D screenTr = ActiveDrawing.WorldToScreen(topRight);
            Point3D screenTl = ActiveDrawing.WorldToScreen(topLeft);
            
            // Convert Point3D screen coordinates to Point2D for DrawLine
            Point2D screenBl2D = new Point2D(screenBl.X, screenBl.Y);
            Point2D screenBr2D = new Point2D(screenBr.X, screenBr.Y);
            Point2D screenTr2D = new Point2D(screenTr.X, screenTr.Y);
            Point2D screenTl2D = new Point2D(screenTl.X, screenTl.Y);
            
            // Set wireframe color (blue border) and draw border lines directly on render context
            renderContext.SetColorWireframe(System.Drawing.Color.FromArgb(150, 0, 120, 215), false);
            renderContext.SetLineSize(2, true, false);
            
            renderContext.DrawLine(screenBl2D, screenBr2D);
            renderContext.DrawLine(screenBr2D, screenTr2D);
            renderContext.DrawLine(screenTr2D, screenTl2D);
            renderContext.DrawLine(screenTl2D, screenBl2D);
        }
        
        /// <summary>
        /// Determines which panels intersect the drag rectangle and toggles their selection state.
        /// Called continuously during drag operations.
        /// </summary>
        private void ProcessDragSelection()
        {
            // Safety checks
            if (SelectedPanels == null || ActiveDrawing?.TempEntities == null)
                return;
            
            // Only process if points are properly initialized
            if (!_dragPointsInitialized)
            {
                DebugTracer.Write(DebugCategory.MetaPanel, "ProcessDragSelection: Drag points not initialized, skipping");
                return;
            }
            
            // Validate drag points have reasonable values (not all zeros)
            if (_dragStartPoint.X == 0 && _dragStartPoint.Y == 0 && _dragStartPoint.Z == 0)
            {
                DebugTracer.Write(DebugCategory.MetaPanel, "ProcessDragSelection: Drag start point appears uninitialized (0,0,0), skipping");
                return;
            }
            
            // Add debugging for drag coordinates
            DebugTracer.Write(DebugCategory.MetaPanel, () => $"ProcessDragSelection: _dragStartPoint = ({_dragStartPoint.X:F2}, {_dragStartPoint.Y:F2}, {_dragStartPoint.Z:F2})");
            DebugTracer.Write(DebugCategory.MetaPanel, () => $"ProcessDragSelection: _dragCurrentPoint = ({_dragCurrentPoint.X:F2}, {_dragCurrentPoint.Y:F2}, {_dragCurrentPoint.Z:F2})");
            
            // Calculate drag rectangle bounds
            double dragLeft = Math.Min(_dragStartPoint.X, _dragCurrentPoint.X);
            double dragRight = Math.Max(_dragStartPoint.X, _dragCurrentPoint.X);
            double dragBottom = Math.Min(_dragStartPoint.Y, _dragCurrentPoint.Y);
            double dragTop = Math.Max(_dragStartPoint.Y, _dragCurrentPoint.Y);
            
            DebugTracer.Write(DebugCategory.MetaPanel, () => $"ProcessDragSelection - Drag bounds: Left={dragLeft:F2}, Right={dragRight:F2}, Bottom={dragBottom:F2}, Top={dragTop:F2}");
            
            // Track which panels are currently in the drag rectangle
            HashSet<int> panelsNowInRectangle = new HashSet<int>();
            
            // Check each panel for intersection with the drag rectangle
            foreach (var panelSelection in SelectedPanels)
            {
                var panel = panelSelection.Panel;
                
                // Skip processing the panel we started the drag in (it's already been toggled by the click)
                if (_dragStartedInPanelNumber.HasValue && panel.Number == _dragStartedInPanelNumber.Value)
                {
                    DebugTracer.Write(DebugCategory.MetaPanel, () => $"Skipping panel {panel.Number} - drag started in this panel (already toggled by click)");
                    continue;
                }
                
                // Check if panel entity intersects the drag rectangle
                if (DoesPanelIntersectDragRectangle(panel, dragLeft, dragRight, dragBottom, dragTop))
                {
                    panelsNowInRectangle.Add(panel.Number);
                    
                    // If this panel just entered the rectangle (wasn't there before), toggle it
                    // Use _panelsCurrentlyInDragRectangle (this drag's state) not _panelsToggledInCurrentDrag
                    if (!_panelsCurrentlyInDragRectangle.Contains(panel.Number))
                    {
                        // Toggle the panel (regardless of whether it was toggled before)
                        panelSelection.IsSelected = !panelSelection.IsSelected;
                        _panelsToggledInCurrentDrag.Add(panel.Number);
                        
                        // Update the visual state
                        UpdatePanelEntityVisualState(panel, panelSelection.IsSelected);
                        
                        DebugTracer.Write(DebugCategory.MetaPanel, () => $"Panel {panel.Number} ENTERED drag rectangle - toggled to: {panelSelection.IsSelected}");
                    }
                }
            }
            
            // Handle panels that were in the rectangle before but are no longer there (reverse the toggling)
            // Use _panelsCurrentlyInDragRectangle (this drag's state) to detect exits
            var panelsThatExited = new List<int>(_panelsCurrentlyInDragRectangle);
            foreach (var panelNumber in panelsThatExited)
            {
                // Skip the panel we started the drag in (it doesn't track toggles)
                if (_dragStartedInPanelNumber.HasValue && panelNumber == _dragStartedInPanelNumber.Value)
                {
                    continue;
                }
                
                if (!panelsNowInRectangle.Contains(panelNumber))
                {
                    // Panel exited the rectangle, reverse the toggle if we had toggled it
                    var panelSelection = SelectedPanels.FirstOrDefault(p => p.Panel.Number == panelNumber);
                    // Every panel in this set was toggled when it entered, so reversing on exit
                    // restores the state it had before this drag touched it.
                    if (panelSelection != null) // Toggle for each entry, so always reverse on exit
                    {
                        // Reverse the toggle (toggle back to original state)
                        panelSelection.IsSelected = !panelSelection.IsSelected;
                        
                        // Update visual state
                        UpdatePanelEntityVisualState(panelSelection.Panel, panelSelection.IsSelected);
                        
                        DebugTracer.Write(DebugCategory.MetaPanel, () => $"Panel {panelNumber} EXITED drag rectangle - toggled to: {panelSelection.IsSelected}");
                    }
                }
            }
            
            // Update tracking set for current state
            _panelsCurrentlyInDragRectangle = panelsNowInRectangle;
        }
        
        /// <summary>
        /// Gets the panel number at a specific world point.
        /// Returns null if no panel is at that point.
        /// </summary>
        private int? GetPanelNumberAtPoint(Point3D point)
        {
            if (SelectedPanels == null || ActiveDrawing?.TempEntities == null)
                return null;
            
            // Find panel entities and check if point is inside them
            foreach (var entity in ActiveDrawing.TempEntities)
            {
                if (entity.EntityData is not EntityDataWrapper wrapper || wrapper.Metadata is not MetaPanel panel || wrapper.IsCheckbox)
                    continue;
                
                // Check if this is a LinearPath (panel outline) and if the point is inside it
                if (entity is LinearPath panelPath)
                {
                    try
                    {
                        // Use Region.IsPointInside for accurate hit detection
                        var region = new devDept.Eyeshot.Entities.Region(panelPath);
                        if (region.IsPointInside(point))
                        {
                            DebugTracer.Write(DebugCategory.MetaPanel, 
                                () => $"GetPanelNumberAtPoint: Point ({point.X:F2}, {point.Y:F2}) is inside panel {panel.Number}");
                            return panel.Number;
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugTracer.Write(DebugCategory.MetaPanel, 
                            () => $"GetPanelNumberAtPoint: Error checking panel {panel.Number}: {ex.Message}");
                        // Fallback to bounding box check
                        if (point.X >= panel.X && point.X <= panel.X + panel.Width &&
                            point.Y >= panel.Y && point.Y <= panel.TopY)
                        {
                            return panel.Number;
                        }
                    }
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Checks if a panel's entity intersects with the specified drag rectangle.
        /// </summary>
        private bool DoesPanelIntersectDragRectangle(MetaPanel panel, double dragLeft, double dragRight, double dragBottom, double dragTop)
        {
            if (ActiveDrawing?.TempEntities == null)
                return false;

            // First try to find the actual panel LinearPath entity to use its exact bounds
            foreach (var entity in ActiveDrawing.TempEntities)
            {
                if (entity.EntityData is EntityDataWrapper wrapper && 
                    wrapper.Metadata is MetaPanel entityPanel &&
                    entityPanel.Number == panel.Number &&
                    !wrapper.IsCheckbox &&
                    entity is LinearPath panelPath)
                {
                    try
                    {
                        // The panel is a rectangle LinearPath; use the metadata bounds of its panel
                        double actualLeft = entityPanel.X;
                        double actualRight = entityPanel.X + entityPanel.Width;
                        double actualBottom = entityPanel.Y;
                        double actualTop = entityPanel.TopY;
                        
                        bool actualIntersects = !(dragRight < actualLeft || dragLeft > actualRight || 
                                                 dragTop < actualBottom || dragBottom > actualTop);
                        
                        DebugTracer.Write(DebugCategory.MetaPanel, 
                            () => $"Panel {panel.Number} ACTUAL bounds: Left={actualLeft:F2}, Right={actualRight:F2}, Bottom={actualBottom:F2}, Top={actualTop:F2} - Intersects: {actualIntersects}");
                        
                        return actualIntersects;
                    }
                    catch (Exception ex)
                    {
                        DebugTracer.Write(DebugCategory.MetaPanel, 
                            () => $"DoesPanelIntersectDragRectangle: Error getting actual bounds for panel {panel.Number}: {ex.Message}");
                    }
                }
            }
            
            // Fallback to metadata calculations if entity bounds not available
            // Get panel bounds from metadata
            double panelLeft = panel.X;
            double panelRight = panel.X + panel.Width;
            double panelBottom = panel.Y;
            double panelTop = panel.TopY;
            
            // Check for intersection using AABB (Axis-Aligned Bounding Box) intersection
            // Two rectangles don't intersect if one is completely to the left, right, above, or below the other
            bool intersects = !(dragRight < panelLeft || dragLeft > panelRight || 
                               dragTop < panelBottom || dragBottom > panelTop);
            
            DebugTracer.Write(DebugCategory.MetaPanel, 
                () => $"Panel {panel.Number} METADATA bounds: Left={panelLeft:F2}, Right={panelRight:F2}, Bottom={panelBottom:F2}, Top={panelTop:F2} - Intersects: {intersects}");
            
            return intersects;
        }
        
        /// <summary>
        /// Updates the visual state (color and checkbox visibility) of a specific panel.
        /// </summary>
        private void UpdatePanelEntityVisualState(MetaPanel panel, bool isSelected)
        {
            if (ActiveDrawing?.TempEntities == null)
                return;
            
            DebugTracer.Write(DebugCategory.MetaPanel, () => $"UpdatePanelEntityVisualState: Panel {panel.Number} being set to {isSelected}");
            
            // Find the panel entity and its associated checkboxes
            foreach (var entity in ActiveDrawing.TempEntities)
            {
                if (entity.EntityData is EntityDataWrapper wrapper && wrapper.Metadata is MetaPanel entityPanel && 
                    entityPanel.Number == panel.Number && !wrapper.IsCheckbox)
                {
                    // Found the panel entity - update its selected state and color using Selection Color
                    entity.Selected = isSelected;
                    entity.Color = isSelected ? SelectionColor : System.Drawing.Color.White;
                    
                    DebugTracer.Write(DebugCategory.MetaPanel, () => $"UpdatePanelEntityVisualState: Panel {panel.Number} entity.Selected set to {entity.Selected}, color set to {entity.Color.Name}");
                    
                    // Update SelectedPanelNumbers collection
                    if (isSelected && !SelectedPanelNumbers.Contains(panel.Number))
                    {
                        SelectedPanelNumbers.Add(panel.Number);
                        DebugTracer.Write(DebugCategory.MetaPanel, () => $"UpdatePanelEntityVisualState: Added panel {panel.Number} to SelectedPanelNumbers");
                    }
                    else if (!isSelected && SelectedPanelNumbers.Contains(panel.Number))
                    {
                        SelectedPanelNumbers.Remove(panel.Number);
                        DebugTracer.Write(DebugCategory.MetaPanel, () => $"UpdatePanelEntityVisualState: Removed panel {panel.Number} from SelectedPanelNumbers");
                    }
                    
                    // Find and update associated checkboxes
                    var checkboxes = FindCheckboxesByPanelNumber(panel.Number);
                    SetCheckboxVisibility(checkboxes, isSelected);
                    
                    DebugTracer.Write(DebugCategory.MetaPanel, () => $"UpdatePanelEntityVisualState: Set {checkboxes.Count} checkboxes to visible={isSelected} for panel {panel.Number}");
                    
                    break;
                }
            }
        }

        public void RefreshPanelStates(List<MetaPanel> metaPanels)
        {
            // The first call builds one state per panel with nothing selected. Later calls only
            // swap the Panel reference by index, keeping each IsSelected. This requires metaPanels
            // to have at least as many items as before, in the same order; extra items are ignored
            // and a shorter list throws.
            if (SelectedPanels is null)
            {
                SelectedPanels = metaPanels
                    .Select(p => new PanelSelectionState(p)).ToList();
            }
            else
            {
                for (int i = 0; i < SelectedPanels.Count; i++)
                {
                    SelectedPanels[i].Panel = metaPanels[i];
                }
            }
        }

        public override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DebugTracer.Write(DebugCategory.MetaPanel, () => $"PanelSelectionBehavior.OnMouseDown called at {DateTime.Now:HH:mm:ss.fff}");
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            if (ActiveDrawing is null)
                return;

            // Get start point for drag
            System.Windows.Point mousePos = ActiveDrawing.GetMousePosition(e);
            System.Drawing.Point screenPoint = new System.Drawing.Point(
                Convert.ToInt32(mousePos.X),
                Convert.ToInt32(mousePos.Y));
            
            ActiveDrawing.ScreenToPlane(screenPoint, devDept.Geometry.Plane.XY, out Point3D worldPoint);
            worldPoint.Z = 0; // Ensure Z is 0 for 2D selection
            _dragStartPoint = worldPoint;
            _dragCurrentPoint = worldPoint; // Initialize current to same as start
            
            // Store screen coordinates for distance calculation
            _dragStartScreenPoint = screenPoint;
            _dragCurrentScreenPoint = screenPoint;
            
            // Mark drag points as initialized
            _dragPointsInitialized = true;
            
            // Determine which panel (if any) the drag started in - this panel will be excluded from toggles
            _dragStartedInPanelNumber = GetPanelNumberAtPoint(worldPoint);
            if (_dragStartedInPanelNumber.HasValue)
            {
                DebugTracer.Write(DebugCategory.MetaPanel, () => $"OnMouseDown: Drag started in panel {_dragStartedInPanelNumber.Value}");
            }
            
            DebugTracer.Write(DebugCategory.MetaPanel, () => $"OnMouseDown: Drag selection initialized at world point: ({worldPoint.X:F2}, {worldPoint.Y:F2})");
            DebugTracer.Write(DebugCategory.MetaPanel, () => $"OnMouseDown: Drag selection initialized at screen point: ({screenPoint.X}, {screenPoint.Y})");
            DebugTracer.Write(DebugCategory.MetaPanel, () => $"OnMouseDown: _dragStartPoint set to: ({_dragStartPoint.X:F2}, {_dragStartPoint.Y:F2}, {_dragStartPoint.Z:F2})");
            DebugTracer.Write(DebugCategory.MetaPanel, () => $"OnMouseDown: _dragCurrentPoint set to: ({_dragCurrentPoint.X:F2}, {_dragCurrentPoint.Y:F2}, {_dragCurrentPoint.Z:F2})");

            // Check if click is on a panel
            bool panelClicked = false;
            if (SelectedPanels is not null)
            {
                foreach (var panelSelection in SelectedPanels)
                {
                    var panel = panelSelection.Panel;

                    // Check if click point intersects with panel
                    if (panel.X < worldPoint.X &&
                        panel.Y < worldPoint.Y &&
                        panel.X + panel.Width > worldPoint.X &&
                        panel.TopY > worldPoint.Y)
                    {
                        // In single-select mode the clicked panel is always left selected, never
                        // toggled off, and every other panel is cleared first, so at most one
                        // panel is selected afterwards.
                        if (SingleSelect)
                        {
                            // Gate gripper panels: one partable panel at a time.
                            // Selecting this panel deselects all others so the remove-side
                            // can cleanly identify which panel to strike through.
                            foreach (var other in SelectedPanels)
                            {
                                if (other.Panel.Number != panel.Number && other.IsSelected)
                                {
                                    other.IsSelected = false;
                                    UpdatePanelEntityVisualState(other.Panel, false);
                                }
                            }
                            panelSelection.IsSelected = true;
                            UpdatePanelEntityVisualState(panel, true);
                            panelClicked = true;

                            // Single-select raises the event on the click itself, because
                            // OnMouseMoveForDragSelection returns early and no drag ever ends with
                            // OnMouseUp to raise it.
                            SelectedEntitiesChanged?.Invoke(this,
                                new PanelSelectionEventArgs(SelectedPanelNumbers.ToList()));

                            DebugTracer.Write(DebugCategory.MetaPanel, () =>
                                $"Click: Panel {panel.Number} selected as the single remove target");
                            break;
                        }

                        // Normal (multi-select) behaviour — toggle this panel
                        panelSelection.IsSelected = !panelSelection.IsSelected;
                        panelClicked = true;

                        // Update visual state
                        UpdatePanelEntityVisualState(panel, panelSelection.IsSelected);

                        DebugTracer.Write(DebugCategory.MetaPanel, () => $"Click: Panel {panel.Number} selection toggled to: {panelSelection.IsSelected}");
                        break;
                    }
                }
            }
            
            // If no panel was clicked, let base behavior handle other entities (checkboxes, etc.)
            if (!panelClicked)
            {
                DebugTracer.Write(DebugCategory.MetaPanel, "No panel clicked, calling base.OnMouseDown for other entity handling");
                base.OnMouseDown(sender, e);
            }
            else
            {
                DebugTracer.Write(DebugCategory.MetaPanel, "Panel click handled, skipping base.OnMouseDown to prevent double-toggle");
            }
            
            // Don't reset drag state here - drag selection will continue until mouse up
        }

        private void OnMouseMoveForDragSelection(object sender, EventArgs e)
        {
            // Gate gripper behaviors select a single panel with no drag — bail
            // out before doing any Eyeshot work that can throw mid-event.
            if (SingleSelect) return;

            if (ActiveDrawing is null)
                return;

            // Check if we should start drag selection (mouse button is held and we've moved enough)
            if (!_isDragSelecting)
            {
                if (e is MouseEventArgs mouseArgs && mouseArgs.LeftButton == MouseButtonState.Pressed)
                {
                    // Calculate current mouse position
                    var currentScreenPoint = new System.Drawing.Point(
                        Convert.ToInt32(ActiveDrawing.GetMousePosition(mouseArgs).X),
                        Convert.ToInt32(ActiveDrawing.GetMousePosition(mouseArgs).Y));
                    
                    // Calculate distance from drag start to current position
                    double deltaX = currentScreenPoint.X - _dragStartScreenPoint.X;
                    double deltaY = currentScreenPoint.Y - _dragStartScreenPoint.Y;
                    double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                    
                    // Only start drag selection if we've moved more than the minimum distance
                    if (distance >= MIN_DRAG_DISTANCE)
                    {
                        _isDragSelecting = true;
                        // Clear tracking sets for new drag
                        _panelsToggledInCurrentDrag.Clear();
                        _panelsCurrentlyInDragRectangle.Clear();
                        DebugTracer.Write(DebugCategory.MetaPanel, () => $"Drag selection started - distance moved: {distance:F1} pixels");
                        DebugTracer.Write(DebugCategory.MetaPanel, () => $"MouseMove - Screen: ({currentScreenPoint.X}, {currentScreenPoint.Y}), Start was: ({_dragStartScreenPoint.X}, {_dragStartScreenPoint.Y})");
                    }
                }
            }

            // Update drag coordinates if currently in drag selection mode
            if (_isDragSelecting)
            {
                {
                    if (e is MouseEventArgs mouseArgs)
                    {
                        // Get current drag point in world coordinates
                        System.Drawing.Point currentScreenPoint = new System.Drawing.Point(
                            Convert.ToInt32(ActiveDrawing.GetMousePosition(mouseArgs).X),
                            Convert.ToInt32(ActiveDrawing.GetMousePosition(mouseArgs).Y));
                        
                        ActiveDrawing.ScreenToPlane(currentScreenPoint, devDept.Geometry.Plane.XY, out Point3D worldPoint);
                        worldPoint.Z = 0;
                        _dragCurrentScreenPoint = currentScreenPoint;
                        _dragCurrentPoint = worldPoint;
                        
                        // Continuous update: Redraw triggers overlay which draws drag indicator and handles selection
                        ActiveDrawing.Invalidate();
                    }
                }
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a drag that actually started (moved past the threshold) does anything here; a
            // plain click release is ignored.
            if (e.LeftButton == MouseButtonState.Released && _isDragSelecting)
            {
                // Complete the drag selection (no need to process - already done continuously)
                DebugTracer.Write(DebugCategory.MetaPanel, "Drag selection completed");
                
                // Stop continuous updates
                _isDragSelecting = false;
                // Cleared before the points are zeroed so no repaint in between treats the reset
                // points as a live drag.
                _dragPointsInitialized = false; // Mark points as invalid
                
                // Remove filled rectangle region temp entity
                if (_dragFillRegion != null)
                {
                    if (ActiveDrawing?.TempEntities.Contains(_dragFillRegion) == true)
                    {
                        ActiveDrawing.TempEntities.Remove(_dragFillRegion);
                        _dragFillRegion = null;
                    }
                }
                
                // Clear the tracking sets
                _panelsToggledInCurrentDrag.Clear();
                _panelsCurrentlyInDragRectangle.Clear();
                
                // Clear the drag start panel tracking
                _dragStartedInPanelNumber = null;
                
                // Trigger the selection changed event
                SelectedEntitiesChanged?.Invoke(this,
                    new PanelSelectionEventArgs(SelectedPanelNumbers.ToList()));
                
                // Reset the drag coordinates
                _dragStartPoint = new Point3D();
                _dragCurrentPoint = new Point3D();
                ActiveDrawing?.Invalidate();
            }
        }

        public void Redraw(string? buttonPressed = null)
        {
            if (ActiveDrawing is null)
                return;

            if (SelectedPanels is null)
                return;

            // Remove old temp entities
            ActiveDrawing.TempEntities.Clear();
            // Rebuilt from scratch below, so it ends holding exactly the panels whose IsSelected
            // is true and whose outline is well formed.
            SelectedPanelNumbers.Clear();
            // Create selectable panels
            foreach (var panelSelection in SelectedPanels)
            {
                MetaPanel panel = panelSelection.Panel;
                if (panel.Region is null)
                {
                    throw new NullReferenceException($"Expected MetaPanel to have a region but it was null.");
                }
                // Create panel outline
                var panelOutline = new LinearPath((panel.Region).GetOutline());

                panelOutline.Regen(0.01);
                
                // A malformed outline is skipped before any marker is made, so that panel gets no
                // entities at all and cannot be clicked via its outline or shown as selected.
                if (ActiveDrawing.IsEntityGeometryMalformed(panelOutline))
                    continue;
                ActiveDrawing.TempEntities.Add(panelOutline);

                // Create entity metadata for this panel outline
                panelOutline.EntityData = new EntityDataWrapper()
                {
                    Metadata = panel,
                    Type = GetType().Name
                };
                
                // Apply adaptive line weight based on the current zoom level
                double currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
                double baseLineWeight = 2.0; // Target line weight when zoomed in
                double adjustedLineWeight = CalculateAdaptiveLineWeight(baseLineWeight, currentZoomFactor, false);
                panelOutline.LineWeight = (float)adjustedLineWeight;

                // Create yarn removal point indicator circle
                double entityX = panel.X + panel.Width / 2;
                double entityY = panel.Y +
                                 (panel.TopY - panel.Y) / 3;
                Point2D center = new Point2D(entityX, entityY);
                // Fixed radius in world units, so the marker does not scale with the panel size.
                var circleRegion = devDept.Eyeshot.Entities.Region.CreateCircle(devDept.Geometry.Plane.XY, center, 2.5);
                circleRegion.Color = EraseColor;
                circleRegion.Regen(0.01);
                circleRegion.Selectable = false; // Prevent selection interference

                // Assign metadata for point removal
                circleRegion.EntityData = new EntityDataWrapper()
                {
                    Metadata = panel,
                    Type = GetType().Name,
                    IsCheckbox = true, // Mark as selectable checkbox entity
                    ParentPanelEntity = panelOutline, // Reference to parent PANEL entity for proper association
                    AssociatedPanelNumber = panel.Number // More efficient association using panel number
                };

                // Create yarn removal "X" symbol (simple X drawn in middle of circle)
                Point2D upperLeft = new Point2D(entityX - 1.10, entityY + 0.40);
                Point2D lowerLeft = new Point2D(entityX - 1.70, entityY - MIN_ZOOM_THRESHOLD);
                Point2D midpoint = new Point2D(entityX - 0.45, entityY - 1.45);
                Point2D upperRight = new Point2D(entityX + 1.70, entityY + 0.70);
                Point2D lowerRight = new Point2D(entityX + 1.10, entityY + 1.30);
                Point2D middlepoint = new Point2D(entityX - 0.45, entityY - 0.25);
                var squiggleRegion = devDept.Eyeshot.Entities.Region.CreatePolygon(new Point2D[]
                    { upperLeft, lowerLeft, midpoint, upperRight, lowerRight, middlepoint });
                squiggleRegion.Color = SelectionColor;
                squiggleRegion.Regen(0.0001);
                squiggleRegion.Selectable = false; // Prevent selection interference

                // Assign metadata for yarn removal squiggle
                squiggleRegion.EntityData = new EntityDataWrapper()
                {
                    Metadata = panel,
                    Type = GetType().Name,
                    IsCheckbox = true, // Mark as selectable checkbox entity
                    ParentPanelEntity = panelOutline, // Reference to parent PANEL entity for proper association
                    AssociatedPanelNumber = panel.Number // More efficient association using panel number
                };

                // Both marker entities are added whether or not the panel is selected, and only
                // their visibility differs. This lets later toggles show or hide them by panel
                // number without rebuilding.
                if (panelSelection.IsSelected)
                {
                    panelOutline.Color = SelectionColor;
                    SelectedPanelNumbers.Add(panelSelection.Panel.Number);
                    circleRegion.Visible = true;
                    squiggleRegion.Visible = true;
                    ActiveDrawing.TempEntities.Add(circleRegion);
                    ActiveDrawing.TempEntities.Add(squiggleRegion);
                    // Selects the outline through the same path the base uses, so its markers
                    // become visible and its state and colour match.
                    OnEntitySelected(panelOutline);
                }
                else
                {
                    // remove from the selected panels list if deselected
                    if (SelectedPanelNumbers.Contains(panelSelection.Panel.Number))
                    {
                        SelectedPanelNumbers.Remove(panelSelection.Panel.Number);
                    }
                    panelOutline.Color = System.Drawing.Color.White;
                    circleRegion.Visible = false; 
                    squiggleRegion.Visible = false;
                    ActiveDrawing.TempEntities.Add(circleRegion);
                    ActiveDrawing.TempEntities.Add(squiggleRegion);
                }
            }

            // Raised once after the whole list is rebuilt, not once per panel.
            SelectedEntitiesChanged?.Invoke(this,
                new PanelSelectionEventArgs(SelectedPanelNumbers.ToList()));
            ToggleDrawingButtonHighlight(buttonPressed);
            // Runs after the entities are added and the event is raised, so entities are removed
            // only after all panels were built.
            ActiveDrawing.RemoveMalformedTempEntities("PanelRedraw");
            ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Finds checkbox entities that belong to the specified panel entity
        /// Uses direct reference instead of proximity searching
        /// </summary>
        private List<devDept.Eyeshot.Entities.Entity> FindAssociatedCheckboxes(devDept.Eyeshot.Entities.Entity panelEntity)
        {
            if (ActiveDrawing?.TempEntities == null)
                return new List<devDept.Eyeshot.Entities.Entity>();

            var checkboxes = new List<devDept.Eyeshot.Entities.Entity>();

            foreach (var entity in ActiveDrawing.TempEntities)
            {
                if (entity.EntityData is EntityDataWrapper checkboxWrapper && 
                    checkboxWrapper.IsCheckbox &&
                    checkboxWrapper.ParentPanelEntity != null &&
                    checkboxWrapper.ParentPanelEntity == panelEntity) // Direct reference comparison
                {
                    checkboxes.Add(entity);
                }
            }

            return checkboxes;
        }
        
        /// <summary>
        /// Finds checkbox entities associated with a specific panel number (more efficient than entity comparison)
        /// </summary>
        private List<devDept.Eyeshot.Entities.Entity> FindCheckboxesByPanelNumber(int panelNumber)
        {
            if (ActiveDrawing?.TempEntities == null)
                return new List<devDept.Eyeshot.Entities.Entity>();

            var checkboxes = new List<devDept.Eyeshot.Entities.Entity>();

            foreach (var entity in ActiveDrawing.TempEntities)
            {
                if (entity.EntityData is EntityDataWrapper checkboxWrapper && 
                    checkboxWrapper.IsCheckbox &&
                    checkboxWrapper.AssociatedPanelNumber.HasValue &&
                    checkboxWrapper.AssociatedPanelNumber.Value == panelNumber)
                {
                    checkboxes.Add(entity);
                }
            }

            return checkboxes;
        }

        /// <summary>
        /// Sets checkbox visibility for all checkboxes in the list
        /// </summary>
        private void SetCheckboxVisibility(List<devDept.Eyeshot.Entities.Entity> checkboxes, bool visible)
        {
            foreach (var checkbox in checkboxes)
            {
                checkbox.Visible = visible;                
            }
        }

        /// <summary>
        /// Updates checkbox visibility to match panel selection states
        /// </summary>
        private void UpdateAllCheckboxVisibility()
        {
            if (SelectedPanels == null || ActiveDrawing?.TempEntities == null)
                return;

            // Clear the selected panel numbers and rebuild it based on current selection
            SelectedPanelNumbers.Clear();

            foreach (var panelSelection in SelectedPanels)
            {
                // Use efficient panel number association instead of proximity searching
                var checkboxes = FindCheckboxesByPanelNumber(panelSelection.Panel.Number);
                SetCheckboxVisibility(checkboxes, panelSelection.IsSelected);
                
                // Update panel selection state and add to selected numbers if selected
                foreach (var entity in ActiveDrawing.TempEntities)
                {
                    if (entity.EntityData is EntityDataWrapper wrapper && 
                        wrapper.Metadata is MetaPanel panel &&
                        panel.Number == panelSelection.Panel.Number &&
                        !wrapper.IsCheckbox)
                    {
                        // Update Eyeshot selected state for toolbar tracking using Selection Color
                        entity.Selected = panelSelection.IsSelected;
                        entity.Color = panelSelection.IsSelected ? SelectionColor : System.Drawing.Color.White;
                        
                        // A panel with more than one outline entity would otherwise be added
                        // twice.
                        if (panelSelection.IsSelected && !SelectedPanelNumbers.Contains(panel.Number))
                        {
                            SelectedPanelNumbers.Add(panel.Number);
                        }
                    }
                }
            }

            SelectedEntitiesChanged?.Invoke(this,
                new PanelSelectionEventArgs(SelectedPanelNumbers.ToList()));
        }




        /// <summary>
        /// When a panel entity is deselected, also hide its associated checkboxes
        /// </summary>
        protected override void OnEntityDeselected(devDept.Eyeshot.Entities.Entity entity)
        {
            // Hide associated checkboxes
            var associatedCheckboxes = FindAssociatedCheckboxes(entity);
            SetCheckboxVisibility(associatedCheckboxes, false);
            
            // Also update selected state and color back to white
            entity.Selected = false;
            entity.Color = System.Drawing.Color.White;
            
            // Also update the PanelSelectionState in SelectedPanels so toolbar button state is correct
            if (entity.EntityData is EntityDataWrapper wrapper && wrapper.Metadata is MetaPanel panel && SelectedPanels != null)
            {
                var panelState = SelectedPanels.FirstOrDefault(p => p.Panel.Number == panel.Number);
                if (panelState != null)
                {
                    panelState.IsSelected = false;
                }
                
                // Remove from SelectedPanelNumbers list
                if (SelectedPanelNumbers.Contains(panel.Number))
                {
                    SelectedPanelNumbers.Remove(panel.Number);
                }
            }
            
            // Re-render with new selection state
            ActiveDrawing?.Invalidate();
        }

        /// <summary>
        /// When a panel entity is selected, also show its associated checkboxes
        /// </summary>
        protected override void OnEntitySelected(devDept.Eyeshot.Entities.Entity entity)
        {
            // Show associated checkboxes
            var associatedCheckboxes = FindAssociatedCheckboxes(entity);
            SetCheckboxVisibility(associatedCheckboxes, true);
            
            // Also update selected state and color using Selection Color
            entity.Selected = true;
            entity.Color = SelectionColor;
            
            // Also update the PanelSelectionState in SelectedPanels so toolbar button state is correct
            if (entity.EntityData is EntityDataWrapper wrapper && wrapper.Metadata is MetaPanel panel && SelectedPanels != null)
            {
                var panelState = SelectedPanels.FirstOrDefault(p => p.Panel.Number == panel.Number);
                if (panelState != null)
                {
                    panelState.IsSelected = true;
                }
                
                // Add to SelectedPanelNumbers list
                if (!SelectedPanelNumbers.Contains(panel.Number))
                {
                    SelectedPanelNumbers.Add(panel.Number);
                }
            }
            
            // Re-render with new selection state
            ActiveDrawing?.Invalidate();
        }

        /// <summary>
        /// Selects specific panels by their numbers
        /// </summary>
        /// <param name="panelNumbers">List of panel numbers to select. If null, all panels will be selected.</param>
        public void SelectPanels(IEnumerable<int>? panelNumbers)
        {
            if (panelNumbers is null)
            {
                // SelectAll already raises the event; Redraw then rebuilds the entities and raises
                // it again.
                SelectAll();
                Redraw();
                return;
            }

            foreach (var number in panelNumbers)
            {
                SelectPanelByNumber(number);
            }
            // The selection is only stored by SelectPanelByNumber, so this Redraw is what shows it
            // and raises the event.
            Redraw();
        }

        /// <summary>
        /// Selects a panel by its number
        /// </summary>
        /// <param name="number">The panel number to select</param>
        private void SelectPanelByNumber(int number)
        {
            if (SelectedPanels is null)
            {
                throw new InvalidOperationException("Cannot call this function while SelectedPanels is null.");
            }

            foreach (var panelSelection in SelectedPanels)
            {
                // Panel numbers are not assumed unique; every panel with this number is selected.
                if (panelSelection.Panel.Number == number)
                {
                    panelSelection.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Selects all panels
        /// </summary>
        public void SelectAll()
        {
            if (SelectedPanels is null)
            {
                throw new InvalidOperationException("Cannot call this function while SelectedPanels is null.");
            }

            foreach (var panelSelection in SelectedPanels)
            {
                panelSelection.IsSelected = true;
            }

            // Update checkbox visibility to match the new selection state
            UpdateAllCheckboxVisibility();
            
            // Update toolbar button highlighting
            ToggleDrawingButtonHighlight("All");
            
            // Force redraw to show all entities with selection colors
            ActiveDrawing?.Invalidate();
        }

        /// <summary>
        /// Selects all even-numbered panels
        /// </summary>
        private void SelectEven()
        {
            if (SelectedPanels is null)
            {
                throw new InvalidOperationException("Cannot call this function while SelectedPanels is null.");
            }

            foreach (var panelSelection in SelectedPanels)
            {
                var panel = panelSelection.Panel;
                // Replaces the whole selection rather than adding to it; odd panels become
                // unselected.
                panelSelection.IsSelected = panel.Number % 2 == 0;
            }

            // Update checkbox visibility to match the new selection state
            UpdateAllCheckboxVisibility();
            
            // Update toolbar button highlighting
            ToggleDrawingButtonHighlight("Even");
            
            // Force redraw to show all entities with selection colors
            ActiveDrawing?.Invalidate();
        }

        /// <summary>
        /// Selects all odd-numbered panels
        /// </summary>
        private void SelectOdd()
        {
            if (SelectedPanels is null)
            {
                throw new InvalidOperationException("Cannot call this function while SelectedPanels is null.");
            }

            foreach (var panelSelection in SelectedPanels)
            {
                // In C# the remainder of a negative odd number is -1, so only positive odd numbers
                // satisfy this test.
                panelSelection.IsSelected = panelSelection.Panel.Number % 2 == 1;
            }

            // Update checkbox visibility to match the new selection state
            UpdateAllCheckboxVisibility();
            
            // Update toolbar button highlighting
            ToggleDrawingButtonHighlight("Odd");
            
            // Force redraw to show all entities with selection colors
            ActiveDrawing?.Invalidate();
        }

        /// <summary>
        /// Deselects all panels
        /// </summary>
        private void SelectNone()
        {
            if (SelectedPanels is null)
            {
                throw new InvalidOperationException("Cannot call this function while SelectedPanels is null.");
            }

            foreach (var panelSelection in SelectedPanels)
            {
                panelSelection.IsSelected = false;
            }

            // Update checkbox visibility to match the new selection state
            UpdateAllCheckboxVisibility();
            
            // Update toolbar button highlighting
            ToggleDrawingButtonHighlight("None");
            
            // Force redraw to show all entities with selection colors
            ActiveDrawing?.Invalidate();
        }

        /// <summary>
        /// Empty on purpose to replace the base behaviour; this class colours panels itself in
        /// Redraw and the update methods.
        /// </summary>
        public override void HighlightSelectableEntities()
        {
        }

        public override void OnDetached()
        {
            // Unsubscribed before base.OnDetached so ActiveDrawing still refers to the viewport
            // the handlers were added to.
            if (ActiveDrawing is not null)
            {
                ActiveDrawing.MouseUp -= OnMouseUp;
                ActiveDrawing.MouseMove -= OnMouseMoveForDragSelection;
            }
            
            // Clear drag state
            _isDragSelecting = false;
            _dragPointsInitialized = false; // Reset the drag initialization flag
            // Removes the fill only if the viewport still holds it; otherwise the reference is
            // kept.
            if (_dragFillRegion != null)
            {
                if (ActiveDrawing?.TempEntities.Contains(_dragFillRegion) == true)
                {
                    ActiveDrawing.TempEntities.Remove(_dragFillRegion);
                    _dragFillRegion = null;
                }
            }
            _panelsToggledInCurrentDrag.Clear();
            _panelsCurrentlyInDragRectangle.Clear();
            _dragStartedInPanelNumber = null;
            // Zeroed points are what ProcessDragSelection reads as no drag.
            _dragStartPoint = new Point3D();
            _dragCurrentPoint = new Point3D();
            
            base.OnDetached();
        }
        
        /// <summary>
        /// Refreshes line weights for all panel entities based on current zoom level
        /// </summary>
        public void RefreshPanelLineWeights()
        {
            if (ActiveDrawing?.TempEntities == null)
                return;
                
            double currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
            double baseLineWeight = 2.0;
            double adjustedLineWeight = CalculateAdaptiveLineWeight(baseLineWeight, currentZoomFactor, false);
            
            // Applies to every LinearPath in TempEntities, and here all of them are panel outlines
            // added by Redraw.
            foreach (var entity in ActiveDrawing.TempEntities)
            {
                if (entity is LinearPath panelPath)
                {
                    panelPath.LineWeight = (float)adjustedLineWeight;
                }
            }
        }
        
        /// <summary>
        /// Override zoom change handler to update panel line weights
        /// </summary>
        protected override void OnZoomChanged(object sender, double newZoomFactor)
        {
            // Call base implementation first
            base.OnZoomChanged(sender, newZoomFactor);
            
            // Update panel line weights to match current zoom level
            RefreshPanelLineWeights();
        }

        public DelegateCommand SelectAllCommand
        {
            get
            {
                // Created on first use and reused, so each button keeps the same command instance.
                return _selectAllCommand ??=
                    new DelegateCommand(SelectAll);
            }
        }

        public DelegateCommand SelectOddCommand
        {
            get
            {
                return _selectOddCommand ??=
                    new DelegateCommand(() => SelectOdd());
            }
        }

        public DelegateCommand SelectEvenCommand
        {
            get
            {
                return _selectEvenCommand ??=
                    new DelegateCommand(() => SelectEven());
            }
        }

        public DelegateCommand RemoveAllCommand
        {
            get
            {
                return _removeAllCommand ??=
                    new DelegateCommand(() => SelectNone());
            }
        }

        /// <summary>
        /// One per panel, in the order given to RefreshPanelStates; IsSelected is the stored
        /// selection that Redraw renders.
        /// </summary>
        private class PanelSelectionState
        {
            public PanelSelectionState(MetaPanel panel)
            {
                Panel = panel;
            }

            public MetaPanel Panel { get; set; }

            public bool IsSelected { get; set; }
        }
    }
}
