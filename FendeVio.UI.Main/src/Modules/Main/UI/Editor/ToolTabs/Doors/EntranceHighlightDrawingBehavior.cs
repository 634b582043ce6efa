/*
 * Highlights one entrance's daylight opening in the active drawing. HighlightEntrance finds the
 * matching MetaEntrance in the elevation metadata, clones its DaylightOpeningRegion into a
 * coloured temporary entity tagged with a fixed type string, and moves the camera target to the
 * region's centre. Those tagged temporary entities are the shared state: ClearEntranceHighlights,
 * the zoom handler and OnDetached find them again by that tag, not by reference. The selection
 * hooks inherited from DrawingSelectionBehavior are left empty, so clicking entities in the
 * drawing does not drive this behaviour.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Linq;
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Modules.Main.UI.Entrances;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Doors
{
  public class EntranceHighlightDrawingBehavior : DrawingSelectionBehavior
  {
    /// <summary>
    /// The entrance last passed to HighlightEntrance; it is stored as the Metadata of the highlight
    /// copy and reset to null whenever highlights are cleared.
    /// </summary>
    private EntranceToolTabWrapper _currentHighlightedEntrance;
    /// <summary>
    /// Tag written to EntityDataWrapper.Type; it is the only way highlight entities are told apart
    /// from other entries in the shared TempEntities list.
    /// </summary>
    private const string ENTRANCE_HIGHLIGHT_ENTITY_TYPE = "EntranceHighlight";

    public override void HighlightSelectableEntities()
    {
      // This behavior doesn't highlight selectable entities like others
    }

    protected override void OnEntitySelected(Entity entity)
    {
      // Not used in this behavior
    }

    protected override void OnEntityDeselected(Entity entity)
    {
      // Not used in this behavior  
    }

    /// <summary>
    /// Replaces any existing highlight with one for the given entrance. It returns quietly when
    /// there is no drawing, no metadata, or no matching entrance with a daylight region, and it
    /// traces exceptions as warnings instead of rethrowing them.
    /// </summary>
    public void HighlightEntrance(EntranceToolTabWrapper entranceWrapper)
    {
      if (ActiveDrawing == null || ElevationMetadata == null)
        return;

      // Clearing also sets _currentHighlightedEntrance to null, so the assignment must come after
      // it; in the reverse order AddHighlightEntity would tag the copy with null metadata.
      ClearEntranceHighlights();
      _currentHighlightedEntrance = entranceWrapper;

      try
      {
        var metaEntrance = FindMetaEntrance(entranceWrapper);
        if (metaEntrance?.DaylightOpeningRegion == null)
          return;

        var highlightRegion = metaEntrance.DaylightOpeningRegion;

        if (highlightRegion != null)
        {
          AddHighlightEntity(highlightRegion);
          PanToRegion(highlightRegion);
          ActiveDrawing.Invalidate();
        }
      }
      catch (Exception ex)
      {
        DebugTracer.Write(DebugCategory.Warning, $"Error highlighting entrance: {ex.Message}");
      }

      // Reached after success or after a caught exception, so the view is repainted even when
      // highlighting failed part way.
      ActiveDrawing.Invalidate();
    }

    /// <summary>
    /// Removes every temporary entity that carries the highlight tag. The matches are copied with
    /// ToList first, because removing items while enumerating TempEntities itself would change the
    /// collection being iterated.
    /// </summary>
    public void ClearEntranceHighlights()
    {
      if (ActiveDrawing == null) return;

      var highlightEntities = ActiveDrawing.TempEntities
          .Where(e => e.EntityData is EntityDataWrapper wrapper &&
                     wrapper.Type == ENTRANCE_HIGHLIGHT_ENTITY_TYPE)
          .ToList();

      foreach (var entity in highlightEntities)
      {
        ActiveDrawing.TempEntities.Remove(entity);
      }

      _currentHighlightedEntrance = null;
      ActiveDrawing.Invalidate();
    }

    /// <summary>
    /// A MetaEntrance matches only when its start panel, end panel and Id all equal those of the
    /// wrapper's command and model. The first match is returned, or null when none matches or the
    /// metadata has no entrance list.
    /// </summary>
    private MetaEntrance FindMetaEntrance(EntranceToolTabWrapper entranceWrapper)
    {
      if (ElevationMetadata?.Entrances == null)
        return null;

      // Find the matching MetaEntrance based on the command and model
      return ElevationMetadata.Entrances.FirstOrDefault(e =>
          e.Command.StartPanel == entranceWrapper.Command.StartPanel &&
          e.Command.EndPanel == entranceWrapper.Command.EndPanel &&
          e.Id == entranceWrapper.Model.Id);
    }

    /// <summary>
    /// Works on a clone so that colouring and tagging never alter the region held in the metadata.
    /// </summary>
    private void AddHighlightEntity(Region highlightRegion)
    {


      if (ActiveDrawing == null)
        return;

      try
      {
        // Create a copy of the daylight opening region for highlighting
        var highlightCopy = (Region)highlightRegion.Clone();
        highlightCopy.Regen(0.01);

        // Set highlight appearance using settings
        var drawingSettings = UserSettings?.RoamingUserSettings.GetDrawingSettings();
        // Falls back to gold with alpha 112 of 255, about 44% opaque, when there are no user
        // settings or no highlight colour.
        var highlightColor = drawingSettings?.HighlightColor ?? System.Drawing.Color.FromArgb(112, System.Drawing.Color.Gold);
        highlightCopy.Color = highlightColor;


        highlightCopy.EntityData = new EntityDataWrapper()
        {
          Metadata = _currentHighlightedEntrance,
          Type = ENTRANCE_HIGHLIGHT_ENTITY_TYPE
        };

        // Regenerate entity
        highlightCopy.Regen(0.01);

        // Add to temp entities
        ActiveDrawing.TempEntities.Add(highlightCopy);
      }
      catch (Exception)
      {
      }
    }

    protected override void OnZoomChanged(object sender, double newZoomFactor)
    {
      // Call base implementation first
      base.OnZoomChanged(sender, newZoomFactor);

      // Adjust highlight line weights based on new zoom factor
      RefreshEntranceHighlightLineWeights();
    }

    /// <summary>
    /// Recomputes the weight from a base of 3 and the current zoom factor for each tagged entity
    /// that is a LinearPath; tagged entities of other types are left as they are.
    /// </summary>
    private void RefreshEntranceHighlightLineWeights()
    {
      if (ActiveDrawing?.TempEntities == null)
        return;

      double currentZoomFactor = ActiveDrawing.CurrentZoomFactor;

      // Find and adjust highlight entities
      var highlightEntities = ActiveDrawing.TempEntities
          .Where(e => e.EntityData is EntityDataWrapper wrapper &&
                     wrapper.Type == ENTRANCE_HIGHLIGHT_ENTITY_TYPE)
          .OfType<LinearPath>();

      foreach (var highlightEntity in highlightEntities)
      {
        double adaptiveLineWeight = CalculateAdaptiveLineWeight(3, currentZoomFactor, false);
        highlightEntity.LineWeight = (float)adaptiveLineWeight;
      }
    }

    /// <summary>
    /// Centres the camera on the region without changing the zoom. The target becomes the midpoint
    /// of the outline's bounding box at z = 0; for example, x from 0 to 2000 and y from 0 to 1000
    /// gives a target of (1000, 500, 0).
    /// </summary>
    public void PanToRegion(devDept.Eyeshot.Entities.Region region)
    {

      if (ActiveDrawing?.ActiveViewport?.Camera == null || region == null) return;

      try
      {

        var points = region.GetOutline();
        if (points == null || points.Length == 0) return;

        double minX = points.Min(p => p.X);
        double maxX = points.Max(p => p.X);
        double minY = points.Min(p => p.Y);
        double maxY = points.Max(p => p.Y);


        double centerX = (minX + maxX) / 2;
        double centerY = (minY + maxY) / 2;


        var newTarget = new devDept.Geometry.Point3D(centerX, centerY, 0);


        ActiveDrawing.ActiveViewport.Camera.Target = newTarget;

        ActiveDrawing.Invalidate();
      }
      catch (Exception ex)
      {
        DebugTracer.Write(DebugCategory.Warning, $"Error panning to region: {ex.Message}");
      }
    }

    /// <summary>
    /// Clears the highlights before the base detach so the tagged entities leave the drawing this
    /// behaviour was attached to.
    /// </summary>
    public override void OnDetached()
    {
      ClearEntranceHighlights();
      base.OnDetached();
    }
  }
}
