using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Input;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using RegenParams = devDept.Eyeshot.RegenParams;
using Color = System.Drawing.Color;
using FendeVio.Core.Metadata;
using MeasurementFormatters = ValvoTec.Controls.Input.MeasurementUtils;

namespace FendeVio.Modules.Main.UI.Cad
{
  /// <summary>
  /// Base for drawing-selection tools: subclasses choose what to highlight and react to select or
  /// deselect, while this class handles hover preview, click toggling, zoom-scaled line weights and
  /// cursor coordinate text.
  /// </summary>
  public abstract class DrawingSelectionBehavior
  {
    private bool _isRefreshing = false;

    // Adaptive line weight constants - these control rendering but not selection geometry
    protected const double BASE_LINE_THICKNESS = 2.0; // Standard line thickness at 1.0 zoom level
    protected const double PREVIEW_BASE_LINE_THICKNESS = 3.0; // Preview line thickness at 1.0 zoom level
    protected const double MIN_LINE_THICKNESS = 2.0; // Minimum line thickness (for visibility)
    protected const double MIN_PREVIEW_LINE_THICKNESS = 4.0; // Minimum preview line thickness (for visibility)
    protected const double MAX_LINE_THICKNESS = 25.0; // Maximum line thickness

    // Zoom scaling parameters
    protected const double ZOOM_SCALING_FACTOR = 0.42; // How responsive line weight is to zoom changes
    protected const bool USE_EXPONENTIAL_SCALING = false; // Whether to use exponential scaling for more dramatic effect

    // Zoom level thresholds for clamping
    protected const double MIN_ZOOM_THRESHOLD = 0.2; // Below this, stop scaling down
    protected const double MAX_ZOOM_THRESHOLD = 30.0; // Above this, stop scaling up

    // Selection geometry constants
    protected const double SELECTION_BUFFER_PIXELS = 3.0; // Pixel buffer around entities for easier selection
    protected const bool USE_ADAPTIVE_SELECTION_BUFFER = true; // Whether to scale selection buffer with zoom for consistent clickability
    protected const double SELECTION_BUFFER_SCALING_FACTOR = 1.5; // How much the buffer scales with zoom

    private const string ActiveDrawingNotSetError = "ActiveDrawing is null. Did you call OnAttach first?";

    public abstract void HighlightSelectableEntities();

    protected abstract void OnEntityDeselected(Entity entity);

    protected abstract void OnEntitySelected(Entity entity);

    public IEventAggregator? EventAggregator { get; set; }

    public IAppService? AppService { get; set; }

    public IUserSettingsService? UserSettings { get; set; }

    public ILocalUserSettingsService? LocalUserSettings { get; set; }

    public List<DrawingSelectionButton> DrawingButtons { get; set; }

    public Entity? PreviewEntity { get; set; } = null;

    public Color LastHighlightColor { get; set; }

    public Entity? MatchingEntity { get; set; } = null;

    public Color PreviewSelectionColor { get; set; }

    public Color SelectionColor { get; set; }

    public Color PreviewEraseColor { get; set; }

    public Color EraseColor { get; set; }

    public bool IsFraction { get; set; }

    public ElevationMetadata? ElevationMetadata { get; set; } = null;

    // Track layers hidden while this behavior is attached (layer name -> visible state before hide)
    private readonly Dictionary<string, bool> _hiddenLayerPriorVisibility = new();

    /// <summary>
    /// Override in derived classes to specify which drawing layers should be hidden
    /// for the duration this behavior is attached (restored on detach).
    /// </summary>
    protected virtual IReadOnlyList<string> LayersToHideWhileActive => Array.Empty<string>();

    /// <summary>
    /// Calculates adaptive line weight based on zoom level for consistent visual appearance
    /// </summary>
    /// <param name="baseThickness">Base line thickness at 1.0 zoom</param>
    /// <param name="zoomFactor">Current zoom factor</param>
    /// <param name="isPreviewEntity">True if this is a preview entity that needs higher visibility</param>
    /// <returns>Adaptive line weight that scales with zoom</returns>
    protected double CalculateAdaptiveLineWeight(double baseThickness, double zoomFactor, bool isPreviewEntity = false)
    {
      // Clamp zoom factor to reasonable bounds
      double clampedZoom = Math.Max(MIN_ZOOM_THRESHOLD, Math.Min(MAX_ZOOM_THRESHOLD, zoomFactor));

      // Calculate scaled thickness using simple linear scaling with the zoom factor
      double scaledThickness = baseThickness * clampedZoom * ZOOM_SCALING_FACTOR;

      // Apply minimum threshold for preview entities to ensure they're always visible
      double minThreshold = isPreviewEntity ? MIN_PREVIEW_LINE_THICKNESS : MIN_LINE_THICKNESS;

      // Apply bounds based on entity type
      return Math.Max(minThreshold, Math.Min(MAX_LINE_THICKNESS, scaledThickness));
    }

    /// <summary>
    /// At 1.0 the buffer is 3 pixels. Zoomed out to 0.5 it is 3 × (1 + 0.5 × 1.5) = 5.25. Zoomed in
    /// to 3.0 it is 3 / 3 = 1. The result is always clamped to between 1 and 10 pixels.
    /// </summary>
    protected double CalculateAdaptiveSelectionBuffer(double zoomFactor)
    {
      // Calculate adaptive buffer that scales with zoom
      // When zoomed out (zoomFactor < 1.0), increase buffer for easier selection
      // When zoomed in (zoomFactor > 1.0), decrease buffer for precision

      double adaptiveBuffer = SELECTION_BUFFER_PIXELS;

      // A zoom factor of exactly 1.0 takes neither branch and keeps the base of 3 pixels.
      if (zoomFactor < 1.0)
      {
        // Zoomed out: increase buffer by scaling factor
        adaptiveBuffer = SELECTION_BUFFER_PIXELS * (1.0 + (1.0 - zoomFactor) * SELECTION_BUFFER_SCALING_FACTOR);
      }
      else if (zoomFactor > 1.0)
      {
        // Zoomed in: slightly decrease buffer for precision
        adaptiveBuffer = SELECTION_BUFFER_PIXELS / zoomFactor;
      }

      // Clamp buffer to reasonable limits
      return Math.Max(1.0, Math.Min(10.0, adaptiveBuffer));
    }

    /// <summary>
    /// The buffer is given in pixels and divided by the zoom factor to get world units, so at zoom
    /// 2.0 a 3-pixel buffer becomes 1.5 world units. With no active drawing the divisor falls back
    /// to 1.0.
    /// </summary>
    protected bool IsPointInsideWithBuffer(devDept.Eyeshot.Entities.Region region, Point3D point, double bufferPixels)
    {
      // Check if point is inside the region first
      if (region.IsPointInside(point))
        return true;

      // If not inside, check if it's within the buffer distance
      // We'll do a simple distance-based check by expanding the region
      double bufferWorldUnits = bufferPixels / (ActiveDrawing?.CurrentZoomFactor ?? 1.0);

      try
      {
        // Get region outline and create an expanded version for buffer testing
        var regionOutlinePoints = region.GetOutline();
        if (regionOutlinePoints != null && regionOutlinePoints.Length > 1)
        {
          // Create expanded outline points by offsetting outward from center
          var expandedPoints = new List<Point3D>();

          // For each outline segment, both ends are offset by the buffer along the segment's
          // normal on both sides. All these points are joined into one path, so the result is a
          // point cloud joined in list order rather than a true offset outline.
          for (int i = 0; i < regionOutlinePoints.Length - 1; i++)
          {
            var start = regionOutlinePoints[i];
            var end = regionOutlinePoints[i + 1];

            // Calculate perpendicular vector for expansion
            var direction = new devDept.Geometry.Vector3D(end.X - start.X, end.Y - start.Y, end.Z - start.Z);
            // A zero-length segment (repeated vertex) would give a zero perpendicular that cannot
            // be normalized, so it is skipped.
            if (direction.Length > 0)
            {
              // Create perpendicular vector (rotated 90 degrees)
              var perpendicular = new devDept.Geometry.Vector3D(-direction.Y, direction.X, 0);
              // The perpendicular is built only from X and Y, so the buffer is applied in the XY
              // plane and Z offsets stay zero.
              perpendicular.Normalize();

              // Create expanded points by offsetting outward
              var offsetStart = new Point3D(
                  start.X + perpendicular.X * bufferWorldUnits,
                  start.Y + perpendicular.Y * bufferWorldUnits,
                  start.Z + perpendicular.Z * bufferWorldUnits
              );

              var offsetEnd = new Point3D(
                  end.X + perpendicular.X * bufferWorldUnits,
                  end.Y + perpendicular.Y * bufferWorldUnits,
                  end.Z + perpendicular.Z * bufferWorldUnits
              );

              // Add the expanded start and end points
              expandedPoints.Add(offsetStart);
              expandedPoints.Add(offsetEnd);

              // Also add points on the opposite side
              var oppositeOffsetStart = new Point3D(
                  start.X - perpendicular.X * bufferWorldUnits,
                  start.Y - perpendicular.Y * bufferWorldUnits,
                  start.Z - perpendicular.Z * bufferWorldUnits
              );

              var oppositeOffsetEnd = new Point3D(
                  end.X - perpendicular.X * bufferWorldUnits,
                  end.Y - perpendicular.Y * bufferWorldUnits,
                  end.Z - perpendicular.Z * bufferWorldUnits
              );

              // The opposite-side points are added end first, so each segment contributes its
              // points in the order start, end, end, start. This walks out along one side and back
              // along the other.
              expandedPoints.Add(oppositeOffsetEnd);
              expandedPoints.Add(oppositeOffsetStart);
            }
          }

          // Create expanded region if we have points
          if (expandedPoints.Count > 0)
          {
            // Close the expanded outline
            expandedPoints.Add(expandedPoints[0]);

            // After closing, the count is always at least five, because any added segment
            // contributes four points. This check only matters if that changes.
            if (expandedPoints.Count > 2)
            {
              var expandedRegion = new devDept.Eyeshot.Entities.Region(new LinearPath(expandedPoints.ToArray()));
              return expandedRegion.IsPointInside(point);
            }
          }
        }
      }
      catch (Exception)
      {
        // If outline-based expansion fails, fall back to the plain inside check
        return region.IsPointInside(point);
      }

      // This is reached when the outline has fewer than two points or every segment had zero
      // length. In that case there is no buffer, and the earlier inside check has already failed.
      return false;
    }

    /// <summary>
    /// This is the plain average of the outline vertices, not the area centroid. If the outline
    /// repeats its first point, that point is counted twice. An empty or failing outline gives the
    /// origin.
    /// </summary>
    private Point3D CalculateRegionCenter(devDept.Eyeshot.Entities.Region region)
    {
      try
      {
        var outline = region.GetOutline();

        if (outline == null || outline.Length == 0)
        {
          return new Point3D(0, 0, 0);
        }

        var sumX = 0.0;
        var sumY = 0.0;
        var sumZ = 0.0;
        var count = outline.Length;

        for (var i = 0; i < count; i++)
        {
          sumX += outline[i].X;
          sumY += outline[i].Y;
          sumZ += outline[i].Z;
        }

        return new Point3D(sumX / count, sumY / count, sumZ / count);
      }
      catch (Exception)
      {
        // If everything fails, return origin
        return new Point3D(0, 0, 0);
      }
    }

    /// <summary>
    /// Among the LinearPaths whose buffered region contains the point, this returns the one whose
    /// vertex average is nearest. This matters where buffers of neighbouring members overlap. It
    /// returns null when nothing matches, and entities whose region cannot be built are skipped.
    /// </summary>
    protected Entity? FindClosestEntityInBuffer(List<Entity> entities, Point3D point, double bufferPixels)
    {
      Entity? closestEntity = null;
      var closestDistance = double.MaxValue;

      foreach (var entity in entities)
      {
        if (entity is not LinearPath linearPath)
          continue;

        try
        {
          var region = new devDept.Eyeshot.Entities.Region(linearPath);
          if (IsPointInsideWithBuffer(region, point, bufferPixels))
          {
            var distance = point.DistanceTo(CalculateRegionCenter(region));
            if (distance < closestDistance)
            {
              closestDistance = distance;
              closestEntity = entity;
            }
          }
        }
        catch (Exception)
        {
          // ignored - just skip this entity instead of crashing
          // if region creation fails
        }
      }

      return closestEntity;
    }

    public DrawingViewportLayout? ActiveDrawing { get; set; }

    /// <summary>
    /// Setup order matters. Colours are loaded before LastHighlightColor copies SelectionColor, and
    /// layers are hidden before HighlightSelectableEntities fills TempEntities. A null drawing
    /// leaves nothing subscribed.
    /// </summary>
    public virtual void OnAttached(DrawingViewportLayout activeDrawing)
    {
      ActiveDrawing = activeDrawing;

      if (ActiveDrawing == null)
        return;

      if (LocalUserSettings != null)
      {
        // The stored value counts as fractional only when it equals "Fraction". Any other stored
        // value means decimal.
        string setting = (string)LocalUserSettings.LoadLocalSetting("fractionSetting", "Fraction")!;
        IsFraction = setting == "Fraction";
      }

      LastHighlightColor = SelectionColor;
      ActiveDrawing!.MouseDown += OnMouseDown!;
      ActiveDrawing!.MouseMove += OnMouseMove!;
      EventAggregator?.GetEvent<FractionDecimalChangedEvent>().Subscribe(UpdateFraction);
      EventAggregator?.GetEvent<ActiveElevationMetadataChangedEvent>().Subscribe(OnElevationMetadataChanged);
      ActiveDrawing!.ZoomChanged += OnZoomChanged;

      RefreshSelectionSettings();

      if (AppService != null)
      {
        ElevationMetadata = AppService.CurrentElevationMetadata;
      }

      // Hide layers while this behavior is active
      HideLayersWhileActive();
      HighlightSelectableEntities();
    }

    /// <summary>
    /// Hides configured layers and remembers their prior visibility for restoration.
    /// </summary>
    private void HideLayersWhileActive()
    {
      // The map is cleared first, so a repeated attach records visibility only as it is now.
      _hiddenLayerPriorVisibility.Clear();

      if (ActiveDrawing == null)
        return;

      foreach (var layerName in LayersToHideWhileActive)
      {
        try
        {
          if (!ActiveDrawing.Layers.Contains(layerName))
            continue;

          var layer = ActiveDrawing.Layers[layerName];
          // The prior state is recorded before hiding, so detach restores the user's own
          // visibility rather than forcing layers visible.
          _hiddenLayerPriorVisibility[layerName] = layer.Visible;
          layer.Visible = false;
        }
        catch (Exception)
        {
          // ignored - skip layers we can't toggle
        }
      }

      if (_hiddenLayerPriorVisibility.Count > 0)
        ActiveDrawing.Invalidate();
    }

    /// <summary>
    /// Restores layers that were hidden while this behavior was attached.
    /// </summary>
    private void RestoreHiddenLayers()
    {
      // Without a drawing there is nothing to restore. The record is still cleared so it cannot
      // carry over into a later attach.
      if (ActiveDrawing == null)
      {
        _hiddenLayerPriorVisibility.Clear();
        return;
      }

      foreach (var kvp in _hiddenLayerPriorVisibility)
      {
        try
        {
          if (ActiveDrawing.Layers.Contains(kvp.Key))
          {
            ActiveDrawing.Layers[kvp.Key].Visible = kvp.Value;
          }
        }
        catch (Exception)
        {
          // ignored - skip layers we can't toggle
        }
      }

      if (_hiddenLayerPriorVisibility.Count > 0)
        ActiveDrawing.Invalidate();

      _hiddenLayerPriorVisibility.Clear();
    }

    private void OnElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
    {
      ElevationMetadata = args.ElevationMetadata;
    }

    private void UpdateFraction(bool b)
    {
      IsFraction = b;
    }

    /// <summary>
    /// Line weights are recalculated from the new zoom, then the view is redrawn so they appear at
    /// once.
    /// </summary>
    protected virtual void OnZoomChanged(object? sender, double newZoomFactor)
    {
      RefreshAllVisualElements();
      ActiveDrawing?.Invalidate();
    }

    private void UpdateHighlightedEntityLineWeights(double zoomFactor)
    {
      if (ActiveDrawing?.TempEntities == null)
        return;

      // Calculate adaptive line weight using standard base thickness for highlighted entities
      var adaptiveLineWeight = CalculateAdaptiveLineWeight(BASE_LINE_THICKNESS, zoomFactor);

      // Update line weight for temp entities (these are the highlighted entities from behaviors)
      foreach (var entity in ActiveDrawing.TempEntities)
      {
        if (entity is LinearPath linearPath)
        {
          linearPath.LineWeight = (float)adaptiveLineWeight;
        }
      }
    }

    public virtual void DrawOverlay(devDept.Graphics.RenderContextBase renderContext, Point mouseScreenLocation,
      Point3D mouseWorldLocation)
    {
      // Overridden by derived behaviors to render themselves
    }

    public void RefreshSelectionSettings()
    {
      var roamingDrawingSettings = UserSettings?.RoamingUserSettings.GetDrawingSettings();
      // These are the default colours used when no user settings service or drawing settings are
      // available.
      SelectionColor = roamingDrawingSettings?.ClickSelected ?? Color.Green;
      PreviewSelectionColor = roamingDrawingSettings?.HoverSelected ?? Color.LightGreen;
      PreviewEraseColor = roamingDrawingSettings?.HoverDeselected ?? Color.LightSlateGray;
      EraseColor = roamingDrawingSettings?.ClickDeselected ?? Color.White;
    }

    /// <summary>
    /// Colours are re-read on every mouse move, so changes to roaming settings take effect without
    /// reattaching.
    /// </summary>
    public void OnMouseMove(object sender, EventArgs e)
    {
      RefreshSelectionSettings();
    }

    /// <summary>
    /// Only one preview clone exists at a time. It is rebuilt when the mouse moves onto a different
    /// highlighted entity and removed when the mouse is over none. The preview itself is skipped so
    /// it never matches against itself.
    /// </summary>
    public void HighlightOnMouseover(Point3D mouseWorldLocation)
    {
      if (ActiveDrawing is null)
        return;

      var entityUnderMouse = false;

      // Calculate adaptive selection buffer based on current zoom level
      var currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
      var adaptiveSelectionBuffer = CalculateAdaptiveSelectionBuffer(currentZoomFactor);

      foreach (var entity in ActiveDrawing.TempEntities)
      {
        // The preview is a non-selectable clone lying on top of its source. Without this skip, it
        // could be tested as a hover target.
        if (PreviewEntity is not null && entity == PreviewEntity) continue;

        if (entity is not LinearPath linearPath) continue;

        var region = new devDept.Eyeshot.Entities.Region(linearPath);
        if (IsPointInsideWithBuffer(region, mouseWorldLocation, adaptiveSelectionBuffer) && region.Selectable)
        {
          entityUnderMouse = true;
          // Comparing by X and Y vertices catches a different entity instance with the same
          // footprint as the current match. This keeps the existing preview instead of rebuilding
          // it on every move.
          if (MatchingEntity is null || MatchingEntity != entity)
          {
            var vertsMatch = false;
            if (MatchingEntity is { Vertices.Length: var count } && count == entity.Vertices.Length)
            {
              vertsMatch = true;
              for (var i = 0; i < MatchingEntity.Vertices.Length; i++)
              {
                if (MatchingEntity.Vertices[i].X != entity.Vertices[i].X ||
                    MatchingEntity.Vertices[i].Y != entity.Vertices[i].Y)
                  vertsMatch = false;
              }
            }

            if (vertsMatch == false)
            {
              MatchingEntity = entity;
              // The old preview is removed before the new clone is added, so at most one preview
              // sits in TempEntities. Removing null when there is no preview leaves the list
              // unchanged.
              ActiveDrawing.TempEntities.Remove(PreviewEntity);
              PreviewEntity = null;
              // The clone's colour shows what a click would do: the erase colour if the entity is
              // already selected, otherwise the selection colour.
              var linPath = (LinearPath)entity.Clone();

              if (entity.Selected)
              {
                linPath.Color = PreviewEraseColor;
              }
              else
              {
                linPath.Color = PreviewSelectionColor;
              }

              linPath.EntityData = new EntityDataWrapper { Type = GetType().Name };
              // The preview is made non-selectable so that a click toggles the entity underneath
              // it and not the clone.
              linPath.Selectable = false;
              var adaptiveLineWeight = CalculateAdaptiveLineWeight(PREVIEW_BASE_LINE_THICKNESS, currentZoomFactor, isPreviewEntity: true);
              linPath.LineWeight = (float)adaptiveLineWeight;
              linPath.Regen(new RegenParams(0.01, ActiveDrawing));

              PreviewEntity = linPath;
              ActiveDrawing.TempEntities.Add(PreviewEntity);

              // The loop must stop here because TempEntities was just changed inside the foreach.
              // Continuing would enumerate a modified collection.
              break; // don't iterate after mouse match, no more need
            }
          }
          // if we match the current preview entity's location, ensure line weight is up to date
          else if (PreviewEntity != null && MatchingEntity == entity && !_isRefreshing)
          {
            // Use dedicated method to refresh preview entity line weight
            RefreshPreviewEntityLineWeight();
          }
        }
      }

      // Reaching this point with no hit clears both the preview and the match. The next hover over
      // the same entity then rebuilds the preview.
      if (entityUnderMouse) return;
      ActiveDrawing.TempEntities.Remove(PreviewEntity);
      MatchingEntity = null;
      PreviewEntity = null;
    }

    /// <summary>
    /// Calculates the distance from a point to a line segment
    /// </summary>
    /// <param name="point">The point to measure from</param>
    /// <param name="lineStart">Start point of the line segment</param>
    /// <param name="lineEnd">End point of the line segment</param>
    /// <returns>The distance from the point to the line segment</returns>
    private double DistancePointToLine(Point3D point, Point3D lineStart, Point3D lineEnd)
    {
      // Vector from lineStart to lineEnd
      Point3D lineVec = lineEnd - lineStart;
      // Vector from lineStart to point
      Point3D pointVec = point - lineStart;

      // Length squared of the line segment
      double lineLengthSquared = (lineVec.X * lineVec.X) + (lineVec.Y * lineVec.Y) + (lineVec.Z * lineVec.Z);

      // Handle case where line segment is actually a point
      if (lineLengthSquared == 0)
        return point.DistanceTo(lineStart);

      // Calculate projection of point onto the line (clamped to segment)
      double t = Math.Max(0, Math.Min(1, (pointVec.X * lineVec.X + pointVec.Y * lineVec.Y + pointVec.Z * lineVec.Z) / lineLengthSquared));

      // Calculate the closest point on the line segment
      Point3D projection = lineStart + (t * lineVec);

      // Return distance to the closest point
      return point.DistanceTo(projection);
    }

    public void HighlightVerticals(List<int>? entitiesToIgnore = null, bool highlightDoorJambs = false)
    {
      if (ElevationMetadata is null)
        throw new InvalidOperationException("ElevationMetadata not set. It must be set before highlighting.");

      if (ActiveDrawing is null)
        throw new InvalidOperationException(ActiveDrawingNotSetError);

      // Everything in TempEntities is cleared, including any preview and earlier highlights,
      // before the verticals are added again.
      ActiveDrawing.TempEntities.Clear();

      // Scale highlighted entities by zoom factor for consistent appearance
      var currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
      var adaptiveLineWeight = CalculateAdaptiveLineWeight(BASE_LINE_THICKNESS, currentZoomFactor);

      foreach (var vertical in ElevationMetadata.Verticals)
      {
        // Verticals whose VerticalNumber is in the ignore list are left out of the highlight
        // entirely.
        if (entitiesToIgnore is not null && entitiesToIgnore.FindIndex(x => x == vertical.VerticalNumber) >= 0)
          continue;

        if (vertical.Region is { })
        {
          var outline = new LinearPath(vertical.Region.GetOutline());
          outline.Regen(new RegenParams(0.01, ActiveDrawing));

          // Verticals without an entrance are always shown. Entrance verticals (door jambs) are
          // shown only when requested. Both branches build identical highlights.
          if (vertical.Entrance == null && outline is {})
          {
            ActiveDrawing.TempEntities.Add(outline);
            outline.EntityData = new EntityDataWrapper { Metadata = vertical, Type = GetType().Name };
            outline.LineWeight = (float)adaptiveLineWeight;
            outline.Color = EraseColor;
          }

          if (vertical.Entrance != null && highlightDoorJambs)
          {
            ActiveDrawing.TempEntities.Add(outline);
            outline.EntityData = new EntityDataWrapper { Metadata = vertical, Type = GetType().Name };
            outline.LineWeight = (float)adaptiveLineWeight;
            outline.Color = EraseColor;
          }
        }
      }

      ActiveDrawing.Invalidate();
    }

    public void HighlightPanels()
    {
      if (ActiveDrawing is null)
        throw new InvalidOperationException(ActiveDrawingNotSetError);

      if (ElevationMetadata is null)
        throw new InvalidOperationException("ElevationMetadata not set. It must be set before highlighting.");

      // Unlike HighlightVerticals, this does not clear TempEntities first, so earlier highlights
      // remain. A panel with no region throws instead of being skipped.
      foreach (var metaPanel in ElevationMetadata.Panels)
      {
        if (metaPanel.Region is null)
          throw new NullReferenceException("Panel region is null. It must be set before highlighting.");

        var outline = new LinearPath(metaPanel.Region.GetOutline());
        outline.Regen(new RegenParams(0.01, ActiveDrawing));
        if (metaPanel.Entrance == null && outline is { })
        {
          ActiveDrawing.TempEntities.Add(outline);
          outline.EntityData = new EntityDataWrapper { Metadata = metaPanel, Type = GetType().Name };

          // Scale highlighted entities by zoom factor for consistent appearance
          var currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
          var adaptiveLineWeight = CalculateAdaptiveLineWeight(BASE_LINE_THICKNESS, currentZoomFactor);

          outline.LineWeight = (float)adaptiveLineWeight;
          outline.Color = EraseColor;
        }
      }

      ActiveDrawing.Invalidate();
    }

    public void HighlightHorizontals(List<AssemblySelection>? skipHorizontals = null)
    {
      if (ActiveDrawing is null)
        throw new InvalidOperationException(ActiveDrawingNotSetError);

      if (ElevationMetadata is null)
        throw new InvalidOperationException("ElevationMetadata not set. It must be set before highlighting.");

      // Horizontals sharing a group id form one run, so each run is highlighted once even when
      // several panels list it. The id is recorded before the skip check, so a skipped run is not
      // picked up again from a later panel.
      HashSet<string> addedRuns = new();

      foreach (var metaPanel in ElevationMetadata.Panels)
      {
        foreach (var horizontal in metaPanel.Horizontals)
        {
          // A horizontal without a group id cannot be de-duplicated, so it is treated as invalid
          // metadata.
          if (horizontal.HorizontalGroupId is null)
            throw new InvalidOperationException(
              $"Exepcted a horizontalGroupId to be set on horizontal in panel {metaPanel.Number} for horizontal at height {horizontal.Y}");

          if (addedRuns.Contains(horizontal.HorizontalGroupId))
            continue;

          addedRuns.Add(horizontal.HorizontalGroupId);

          // check if this panel number is in the skip list to not highlight it
          var skipItem = skipHorizontals?.FirstOrDefault(s => s.ParentCommandId == horizontal.ParentCommandId && s.PanelNumber == metaPanel.Number);
          if (skipHorizontals is not null && skipItem != null)
            continue;

          if (horizontal.BackMemberRun is not null)
          {
            var outline = new LinearPath(horizontal.BackMemberRun.GetOutline());
            outline.Regen(new RegenParams(0.01, ActiveDrawing));

            ActiveDrawing.TempEntities.Add(outline);
            outline.EntityData = new EntityDataWrapper { Metadata = horizontal, Type = GetType().Name };

            // Scale highlighted entities by zoom factor for consistent appearance
            var currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
            var adaptiveLineWeight = CalculateAdaptiveLineWeight(BASE_LINE_THICKNESS, currentZoomFactor);

            outline.LineWeight = (float)adaptiveLineWeight;
            outline.Color = EraseColor;
          }
        }
      }

      ActiveDrawing.Invalidate();
    }

    /// <summary>
    /// Forces a redraw of highlights while preserving selection colors. This will
    /// ensure that the if the zoom factor has changed, the highlighted area stays
    /// synced with the element it highlights.
    /// </summary>
    public void RedrawHighlights()
    {
      var selectedEntities = new List<Entity>();
      // Selected entities are removed and added back, which moves them to the end of TempEntities.
      // They are collected first because the list cannot be changed while it is being enumerated.
      if (ActiveDrawing == null) return;
      foreach (var ent in ActiveDrawing.TempEntities)
      {
        if (ent.Selected)
        {
          selectedEntities.Add(ent);
        }
      }

      foreach (var selectedEntity in selectedEntities)
      {
        ActiveDrawing.TempEntities.Remove(selectedEntity);
        ActiveDrawing.TempEntities.Add(selectedEntity);
      }
    }

    public void ToggleDrawingButtonHighlight(string? buttonName)
    {
      foreach (var button in DrawingButtons)
      {
        if (buttonName is not null && button.Name == buttonName)
        {
          button.IsChecked = true;
        }
        else
        {
          button.IsChecked = false;
        }
      }
    }

    /// <summary>
    /// DrawingButtons is cleared even when no drawing is attached. Layers are restored before
    /// highlights are removed, and ActiveDrawing is cleared last because both steps need it.
    /// </summary>
    public virtual void OnDetached()
    {
      DrawingButtons?.Clear();

      if (ActiveDrawing == null)
        return;

      ActiveDrawing.MouseDown -= OnMouseDown!;
      ActiveDrawing.MouseMove -= OnMouseMove!;
      EventAggregator?.GetEvent<FractionDecimalChangedEvent>().Unsubscribe(UpdateFraction);
      EventAggregator?.GetEvent<ActiveElevationMetadataChangedEvent>().Unsubscribe(OnElevationMetadataChanged);
      if (ActiveDrawing != null)
      {
        ActiveDrawing.ZoomChanged -= OnZoomChanged;
      }

      // Restore any layers hidden when the behavior was attached
      RestoreHiddenLayers();
      RemoveHighlightedEntities();

      ActiveDrawing = null;
    }

    /// <summary>
    /// This throws when nothing is attached, which is why OnDetached returns early for a null
    /// drawing.
    /// </summary>
    public virtual void RemoveHighlightedEntities()
    {
      if (ActiveDrawing == null)
        throw new InvalidOperationException(ActiveDrawingNotSetError);

      ActiveDrawing.TempEntities.Clear();
      ActiveDrawing.Invalidate();
    }

    /// <summary>
    /// On left click, every regular entity is deselected, then the nearest buffered highlight is
    /// toggled. A toggled-off entity turns white rather than EraseColor.
    /// </summary>
    public virtual void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (ActiveDrawing == null)
        throw new InvalidOperationException(ActiveDrawingNotSetError);

      if (e.LeftButton != MouseButtonState.Pressed)
        return;

      foreach (var entity in ActiveDrawing.Entities)
      {
        entity.Selected = false;
      }

      // The mouse position is rounded to whole pixels and projected onto the XY plane, so it can
      // be compared with the region outlines.
      var location = new Point(
        Convert.ToInt32(ActiveDrawing.GetMousePosition(e).X),
        Convert.ToInt32(ActiveDrawing.GetMousePosition(e).Y));
      ActiveDrawing.ScreenToPlane(location, Plane.XY, out var worldLocation);

      // Calculate adaptive selection buffer based on current zoom level
      var currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
      var adaptiveSelectionBuffer = CalculateAdaptiveSelectionBuffer(currentZoomFactor);

      // ToList takes a snapshot, so TempEntities changes made in OnEntitySelected or
      // OnEntityDeselected do not disturb the search.
      var closestEntity = FindClosestEntityInBuffer(ActiveDrawing.TempEntities.ToList(), worldLocation, adaptiveSelectionBuffer);
      if (closestEntity is not null && closestEntity.Selectable)
      {
        closestEntity.Selected = !closestEntity.Selected;
        closestEntity.Color = closestEntity.Selected ? SelectionColor : Color.White;

        if (closestEntity.Selected)
        {
          OnEntitySelected(closestEntity);
        }
        else
        {
          OnEntityDeselected(closestEntity);
        }
      }

      ActiveDrawing.Invalidate();
    }

    /// <summary>
    /// Refreshes the line weights of highlighted entities when zoom changes
    /// </summary>
    protected void RefreshHighlightedEntityLineWeights()
    {
      if (ActiveDrawing?.TempEntities == null)
        return;

      var currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
      UpdateHighlightedEntityLineWeights(currentZoomFactor);
    }

    protected void RefreshPreviewEntityLineWeight()
    {
      if (PreviewEntity == null || PreviewEntity is not LinearPath previewEntity || ActiveDrawing is null)
        return;

      var currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
      var adaptiveLineWeight = CalculateAdaptiveLineWeight(PREVIEW_BASE_LINE_THICKNESS, currentZoomFactor, isPreviewEntity: true);
      previewEntity.LineWeight = (float)adaptiveLineWeight;
    }

    /// <summary>
    /// Refreshes both highlighted entities and preview entity line weights
    /// </summary>
    protected void RefreshAllVisualElements()
    {
      // _isRefreshing guards against re-entry, and the finally block resets it even if an update
      // throws.
      if (_isRefreshing)
        return;

      _isRefreshing = true;
      try
      {
        RefreshHighlightedEntityLineWeights();
        RefreshPreviewEntityLineWeight();
      }
      finally
      {
        _isRefreshing = false;
      }
    }

    /// <summary>
    /// Nothing is drawn until a job vendor is known, because the vendor decides whether units are
    /// metric.
    /// </summary>
    public void DrawPositionMarkWithText(Point3D worldLocation, devDept.Graphics.RenderContextBase renderContext)
    {
      var vendor = AppService?.Job?.Vendor;
      if (vendor == null)
        return;

      renderContext.SetLineSize(4, true, false);

      DrawPositionMark(worldLocation, renderContext);
      DrawWorldPositionNextToCursor(worldLocation, IsFraction, vendor.IsMetric, renderContext.CurrentWireColor, worldLocation);
    }

    /// <summary>
    /// This draws at the right edge of the viewport, at Y 0, with bottom-left alignment.
    /// </summary>
    public void DrawTextInBottomRight(string text)
    {
      ActiveDrawing?.DrawTextOutlined(
        (int)ActiveDrawing.ActiveViewport.ActualWidth,
        0,
        text,
        new Font("Tahoma", 14),
        Color.Red,
        Color.Black, 2.0f, ContentAlignment.BottomLeft);
    }

    /// <summary>
    /// By default, the text is drawn 25 pixels to the right of the point and dropDistance pixels
    /// above it. Pass isAlreadyWorldToScreen when end is already in screen coordinates.
    /// </summary>
    public void DrawTextNextToCursor(string text, bool fixedText, Point3D end, int dropDistance = 60, Color? color = null, bool isAlreadyWorldToScreen = false)
    {
      if (ActiveDrawing == null)
        return;

      color ??= Color.Red;

      var screenEnd = end;
      if (!isAlreadyWorldToScreen)
      {
        screenEnd = ActiveDrawing.WorldToScreen(end);
      }

      var adjustedScreenY = (int)screenEnd.Y - dropDistance;
      ActiveDrawing.DrawTextOutlined(
        (int)screenEnd.X + 25,
        adjustedScreenY,
        text,
        new Font("Tahoma", 14),
        color.Value,
        Color.Black, 2.0f, ContentAlignment.BottomLeft);
    }

    public void DrawWorldPositionNextToCursor(Point3D worldLocation, bool isFraction, bool isMetric, Color textColor,
      Point3D? snappedLocation = null)
    {
      if (ActiveDrawing == null)
        return;

      var screenEnd = ActiveDrawing.WorldToScreen(worldLocation);

      string distanceX;
      string distanceY;
      // When a snapped location is given, the text shows its coordinates, but the label still
      // follows the raw cursor position.
      var valueX = snappedLocation == null ? worldLocation.X : snappedLocation.X;
      var valueY = snappedLocation == null ? worldLocation.Y : snappedLocation.Y;
      if (isMetric)
      {
        // Metric values are rounded to one decimal, half away from zero, so 12.25 becomes 12.3.
        // Imperial values are passed to the formatter unrounded.
        distanceX = MeasurementFormatters.FormatMetricMeasurement(Math.Round(valueX, 1, MidpointRounding.AwayFromZero));
        distanceY = MeasurementFormatters.FormatMetricMeasurement(Math.Round(valueY, 1, MidpointRounding.AwayFromZero));
      }
      else
      {
        var fractionalText = isFraction ? "Fractional" : "Decimal";
        distanceX = MeasurementFormatters.FormatImperialMeasurement(valueX, fractionalText);
        distanceY = MeasurementFormatters.FormatImperialMeasurement(valueY, fractionalText);
      }

      ActiveDrawing?.DrawTextOutlined(
        (int)screenEnd.X + 25,
        (int)screenEnd.Y + 25,
        $"X = {distanceX}, Y = {distanceY}",
        new Font("Tahoma", 14),
        textColor,
        Color.Black, 2.0f, ContentAlignment.BottomLeft);
    }

    public void DrawWorldYNextToCursor(Point3D worldLocation, bool isFraction, bool isMetric, Color textColor,
      Point3D? snappedLocation = null)
    {
      if (ActiveDrawing == null)
        return;

      string distanceY;
      var value = snappedLocation == null ? worldLocation.Y : snappedLocation.Y;
      if (isMetric)
      {
        distanceY = MeasurementFormatters.FormatMetricMeasurement(Math.Round(value, 1, MidpointRounding.AwayFromZero));
      }
      else
      {
        var fractionalText = isFraction ? "Fractional" : "Decimal";
        distanceY = MeasurementFormatters.FormatImperialMeasurement(value, fractionalText);
      }

      var screenEnd = ActiveDrawing.WorldToScreen(worldLocation);
      ActiveDrawing.DrawTextOutlined(
        (int)screenEnd.X + 25,
        (int)screenEnd.Y + 25,
        $"Y = {distanceY}",
        new Font("Tahoma", 14),
        textColor,
        Color.Black, 2.0f, ContentAlignment.BottomLeft);
    }

    /// <summary>
    /// The cross arms follow the screen directions of world X and Y, so the mark stays aligned
    /// under any view rotation. Each arm extends crossSide pixels either side of the point.
    /// </summary>
    public void DrawPositionMark(Point3D current, devDept.Graphics.RenderContextBase renderContext, double crossSide = 20.0)
    {
      if (ActiveDrawing == null)
        return;

      var origin = ActiveDrawing.WorldToScreen(current);
      var direction = ActiveDrawing.WorldToScreen(current.X - 1, current.Y, 0);
      var dirVect = devDept.Geometry.Vector2D.Subtract(direction, (Point2D)origin);
      dirVect.Normalize();
      direction = origin + dirVect * crossSide;

      var area = (Point2D)origin - dirVect * crossSide;
      renderContext.DrawLine(direction, area);

      direction = ActiveDrawing.WorldToScreen(current.X, current.Y - 1, 0);
      var dirVect1 = devDept.Geometry.Vector2D.Subtract(direction, (Point2D)origin);
      dirVect1.Normalize();
      direction = (Point2D)origin + (dirVect1 * crossSide);

      area = (Point2D)origin - dirVect1 * crossSide;
      renderContext.DrawLine(direction, area);
    }

    /// <summary>
    /// This is treated as imperial when no vendor is known.
    /// </summary>
    protected string FormatDistance(double inches)
    {
      var userUnitsAreMetric = AppService?.Job?.Vendor?.IsMetric ?? false;
      if (userUnitsAreMetric)
      {
        return MeasurementFormatters.FormatMetricMeasurement(Math.Round(inches, 1, MidpointRounding.AwayFromZero));
      }

      return MeasurementFormatters.FormatImperialMeasurement(inches, IsFraction ? "Fractional" : "Decimal");
    }
  }
}
