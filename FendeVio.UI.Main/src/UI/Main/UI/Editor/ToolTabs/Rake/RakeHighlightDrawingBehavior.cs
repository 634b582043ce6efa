/*
 * Highlights one rake of the active elevation in the CAD drawing. HighlightRake looks up the
 * rake's metadata by Id, adds a tinted clone of its region to the drawing's temporary entities,
 * and centres the camera on it. Every highlight entity is tagged with a shared type string, so
 * clearing, zoom refresh and detach can find those entities among other temp entities and remove
 * only them. The inherited selection hooks do nothing, so the behavior draws but reacts to no
 * picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Models.Commands;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Region = devDept.Eyeshot.Entities.Region;
using System.Drawing;
using Color = System.Drawing.Color;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Rake
{
    public class RakeHighlightDrawingBehavior : DrawingSelectionBehavior
    {
        #region Private Members

        /// <summary>
        /// Rake whose highlight is shown. AddHighlightEntity stores it as the tag's metadata, so it
        /// must be set before that call.
        /// </summary>
        private NewRakeCommand? _currentHighlightedRake;
        /// <summary>
        /// Tag written into EntityDataWrapper.Type. It is the only thing that tells these entities
        /// apart from other temp entities.
        /// </summary>
        private const string RAKE_HIGHLIGHT_ENTITY_TYPE = "RakeHighlight";

        #endregion

        #region DrawingSelectionBehavior Implementation

        /// <inheritdoc />
        public override void HighlightSelectableEntities()
        {
            // No action needed for rake highlighting
        }

        /// <inheritdoc />
        protected override void OnEntitySelected(Entity entity)
        {
            // No action needed for rake highlighting
        }

        /// <inheritdoc />
        protected override void OnEntityDeselected(Entity entity)
        {
            // No action needed for rake highlighting
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Highlights a rake by finding its corresponding region and adding a highlight entity
        /// </summary>
        public void HighlightRake(NewRakeCommand? rakeCommand)
        {
            // Returns before clearing, so an existing highlight stays when there is no drawing or
            // no elevation metadata.
            if (ActiveDrawing == null || ElevationMetadata == null) return;

            // Clear existing highlights first
            ClearRakeHighlights();

            // Set the current highlighted rake (can be null to clear)
            _currentHighlightedRake = rakeCommand;

            // ClearRakeHighlights above sets the field to null, so the assignment just before this
            // block has to come after the clear or the new rake would be lost.
            try
            {
                // Only proceed with adding highlight if rakeCommand is not null
                if (rakeCommand != null)
                {
                    // No rake with a matching Id, or a rake without a region, draws nothing. The
                    // field still holds the requested rake.
                    var rakeMetadata = ElevationMetadata.Rakes.FirstOrDefault(
                        mr => mr.Id == rakeCommand.Id);
                    if (rakeMetadata?.Region != null)
                    {
                        AddHighlightEntity(rakeMetadata.Region);
                        PanToRegion(rakeMetadata.Region);
                        ActiveDrawing.Invalidate();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Error, $"Error highlighting rake: {ex.Message}");
            }

            // Passing null ends here: the old highlight is gone and the view is redrawn with none.
            ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Clears all rake-specific highlight entities
        /// </summary>
        public void ClearRakeHighlights()
        {
            try
            {
                if (ActiveDrawing == null) return;

                // Remove only rake highlight entities from TempEntities
                var highlightEntitiesToRemove = ActiveDrawing.TempEntities
                    .Where(e => e.EntityData is EntityDataWrapper wrapper &&
                               wrapper.Type == RAKE_HIGHLIGHT_ENTITY_TYPE)
                    .ToList();

                // The matches are copied to a list first, so removing them does not change the
                // sequence being enumerated.
                foreach (var entity in highlightEntitiesToRemove)
                {
                    ActiveDrawing.TempEntities.Remove(entity);
                }

                _currentHighlightedRake = null;
                ActiveDrawing.Invalidate();
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Error, $"Error clearing rake highlights: {ex.Message}");
            }
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Adds a filled highlight entity to TempEntities for the specified region, using the region's own DrawingView
        /// </summary>
        private void AddHighlightEntity(Region highlightRegion)
        {
            // Uses the region from the metadata as a template only. The clone is what gets
            // coloured and added, so the metadata region keeps its own colour and data.
            if (ActiveDrawing == null) return;

            try
            {
                // Clone and regen to generate fill boundaries and hatch
                var clonedRegion = (Region)highlightRegion.Clone();
                // Tolerance is 1.5 screen pixels in model units. At a pixel size of 0.2 the regen
                // tolerance is 0.3.
                clonedRegion.Regen(ActiveDrawing.ActiveViewport.PixelSize * 1.5);

                // Apply highlight styling with transparency
                var settings = UserSettings?.RoamingUserSettings.GetDrawingSettings();
                // With no user setting, the fallback is gold at alpha 112 out of 255, about 44%
                // opaque, so geometry under the highlight stays visible.
                var color = settings?.HighlightColor ?? Color.FromArgb(112, Color.Gold);
                clonedRegion.Color = color;

                // Set entity data type for selection handling
                clonedRegion.EntityData = new EntityDataWrapper { Metadata = _currentHighlightedRake!, Type = RAKE_HIGHLIGHT_ENTITY_TYPE };

                // Regen again to ensure highlight fill is applied
                clonedRegion.Regen(ActiveDrawing.ActiveViewport.PixelSize * 1.5);

                // Add to TempEntities so it's non-interactive
                ActiveDrawing.TempEntities.Add(clonedRegion);
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Error, $"Error creating filled region: {ex.Message}");
            }
        }

        #endregion

        #region Zoom-Responsive Line Weight Management

        /// <summary>
        /// The base handler runs first, then highlight line weights are recalculated for the new
        /// zoom.
        /// </summary>
        protected override void OnZoomChanged(object sender, double newZoomFactor)
        {
            base.OnZoomChanged(sender, newZoomFactor);
            RefreshRakeHighlightLineWeights();
        }

        private void RefreshRakeHighlightLineWeights()
        {
            if (ActiveDrawing?.TempEntities == null) return;

            // The zoom factor is passed as the pixel size argument of CalculateAdaptiveLineWeight,
            // with a base weight of 3.0.
            var currentPixelSize = ActiveDrawing.CurrentZoomFactor;

            // Find and update highlight entities in TempEntities  
            var highlightEntities = ActiveDrawing.TempEntities
                .Where(e => e.EntityData is EntityDataWrapper wrapper &&
                           wrapper.Type == RAKE_HIGHLIGHT_ENTITY_TYPE)
                .OfType<LinearPath>();

            // Only tagged entities that are LinearPath instances get a new weight. Other tagged
            // entities are left unchanged.
            foreach (var entity in highlightEntities)
            {
                var newWeight = CalculateAdaptiveLineWeight(3.0, currentPixelSize, false);
                entity.LineWeight = (float)newWeight;
            }
        }

        #endregion

        /// <summary>
        /// Moves the camera target to the centre of the region's outline bounding box. Zoom and
        /// view direction are not changed.
        /// </summary>
        public void PanToRegion(Region region)
        {
            if (ActiveDrawing?.ActiveViewport?.Camera == null || region is null)
                return;

            try
            {
                var outline = region.GetOutline();
                if (outline == null || outline.Length == 0) return;

                var minX = outline.Min(p => p.X);
                var maxX = outline.Max(p => p.X);
                var minY = outline.Min(p => p.Y);
                var maxY = outline.Max(p => p.Y);

                // For an outline spanning X 0..10 and Y 2..6, the target is (5, 4, 0).
                double regionCenterX = (minX + maxX) / 2;
                double regionCenterY = (minY + maxY) / 2;
                var targetPoint = new Point3D(regionCenterX, regionCenterY, 0.0);

                ActiveDrawing.ActiveViewport.Camera.Target = targetPoint;
                ActiveDrawing.Invalidate();
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Error, $"Error panning to region: {ex.Message}");
            }

        }

        /// <summary>
        /// Highlights are cleared before the base detach, so no tagged temp entity stays in the
        /// drawing after the behavior is removed.
        /// </summary>
        public override void OnDetached()
        {
            ClearRakeHighlights();
            base.OnDetached();
        }

    }
}
