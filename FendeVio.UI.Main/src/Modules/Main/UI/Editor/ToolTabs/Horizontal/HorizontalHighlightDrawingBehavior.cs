using System.Drawing;

using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Cad;

using Region = devDept.Eyeshot.Entities.Region;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Horizontal
{
    /// <summary>
    /// Specialized drawing behavior for highlighting horizontal members when hovering over horizontal table items
    /// </summary>
    public class HorizontalHighlightDrawingBehavior : DrawingSelectionBehavior
    {
        #region Fields

        /// <summary>
        /// Remembered so each highlight entity's EntityData points back at the wrapper it was made
        /// for.
        /// </summary>
        private HorizontalPositionWrapper _currentHighlightedHorizontal;
        /// <summary>
        /// Tag that marks this behavior's temp entities, so clearing and reweighting touch only
        /// these and leave other temp entities alone.
        /// </summary>
        private const string HORIZONTAL_HIGHLIGHT_ENTITY_TYPE = "HorizontalHighlight";

        #endregion

        #region Abstract Method Implementations (Not Used)

        public override void HighlightSelectableEntities()
        {
            // Not used in this specialized behavior
        }

        protected override void OnEntitySelected(Entity entity)
        {
            // Not used in this specialized behavior
        }

        protected override void OnEntityDeselected(Entity entity)
        {
            // Not used in this specialized behavior
        }

        #endregion

        #region Drawing Integration Methods

        /// <summary>
        /// Highlights horizontal members based on the horizontal wrapper type
        /// </summary>
        /// <param name="horizontalWrapper">Horizontal wrapper (regular or spaced horizontal)</param>
        public void HighlightHorizontal(HorizontalPositionWrapper horizontalWrapper)
        {
            if (ActiveDrawing == null || ElevationMetadata == null)
                return;

            // Previous highlights are cleared first so that hovering over another row replaces the
            // highlight instead of adding to it.
            ClearHorizontalHighlights();
            _currentHighlightedHorizontal = horizontalWrapper;

            try
            {
                var matchingMetaHorizontals = FindMatchingMetaHorizontals(horizontalWrapper).Distinct().ToList();

                // When nothing matches, the old highlight is already gone, so the drawing ends up
                // with no highlight.
                if (!matchingMetaHorizontals.Any())
                    return;

                // Collect all highlight regions from the matching horizontals
                var allHighlightRegions = new List<Region>();
                foreach (var metaHorizontal in matchingMetaHorizontals)
                {
                    // Only the back member run is highlighted; horizontals without one are
                    // skipped.
                    if (metaHorizontal.BackMemberRun != null)
                    {
                        allHighlightRegions.Add(metaHorizontal.BackMemberRun.Region);
                    }
                }

                if (allHighlightRegions.Count > 0)
                {
                    // Create highlight entities for all regions
                    foreach (var highlightRegion in allHighlightRegions.Distinct())
                    {
                        AddHighlightEntity(highlightRegion);
                    }

                    // Pan to the region closest to the drawing center
                    Point3D panTarget = FindPointClosestToDrawingCenter(allHighlightRegions);
                    // Null only when there is no camera; empty regions fall back to the origin, so
                    // the view may pan there.
                    if (panTarget != null)
                    {
                        PanToPoint(panTarget);
                    }

                    ActiveDrawing.Invalidate();
                }
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Default, $"Error highlighting horizontal: {ex.Message}");
            }

            // Runs on every path after the early checks, so cleared highlights are redrawn even
            // when nothing matched or an error occurred.
            ActiveDrawing.Invalidate();
        }
        /// <summary>
        /// Clears horizontal highlighting
        /// </summary>
        public void ClearHorizontalHighlights()
        {
            if (ActiveDrawing == null)
                return;

            // Collected into a list first because removing from TempEntities while enumerating it
            // would throw.
            var highlightEntities = ActiveDrawing.TempEntities.Where(e =>
                e.EntityData is EntityDataWrapper wrapper &&
                wrapper.Type == HORIZONTAL_HIGHLIGHT_ENTITY_TYPE).ToList();

            foreach (var entity in highlightEntities)
            {
                ActiveDrawing.TempEntities.Remove(entity);
            }

            _currentHighlightedHorizontal = null;
            ActiveDrawing.Invalidate();
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Finds matching MetaHorizontal instances based on the horizontal command wrapper
        /// </summary>
        /// <param name="horizontalWrapper">Horizontal wrapper to match</param>
        /// <returns>List of matching MetaHorizontal instances</returns>
        private List<MetaHorizontal> FindMatchingMetaHorizontals(HorizontalPositionWrapper horizontalWrapper)
        {
            // Missing metadata or panels give an empty list, so the caller draws nothing.
            if (ElevationMetadata?.Panels == null)
                return [];

            List<MetaHorizontal> matchingMetaHorizontals = [];

            // First, try to find matches by command wrapper ID (for regular horizontals)
            if (horizontalWrapper.Model is HorizontalCommand regularCommand)
            {
                // Get all MetaHorizontal instances from all panels that match this command ID
                // Use Distinct() to ensure no duplicates are returned
                var matches = ElevationMetadata.Panels
                    .SelectMany(p => p.Horizontals)
                    .Where(h => h.ParentCommandId == regularCommand.Id)
                    .Distinct()
                    .ToList();

                matchingMetaHorizontals.AddRange(matches);
            }
            else if (horizontalWrapper.Model is SpacedHorizontalCommand spacedCommand)
            {
                // Get all MetaHorizontal instances from all panels that match this command ID
                // Use Distinct() to ensure no duplicates are returned
                var matches = ElevationMetadata.Panels
                    .SelectMany(p => p.Horizontals)
                    .Where(h => h.ParentCommandId == spacedCommand.Id)
                    .Distinct()
                    .ToList();

                matchingMetaHorizontals.AddRange(matches);
            }

            return matchingMetaHorizontals;
        }

        /// <summary>
        /// Adds a highlight entity to the drawing's temporary entities
        /// </summary>
        /// <param name="highlightRegion">Region to highlight</param>
        private void AddHighlightEntity(Region highlightRegion)
        {
            if (ActiveDrawing == null)
                return;

            try
            {
                // Clone the original region
                var filledRegion = (Region)highlightRegion.Clone();
                filledRegion.Regen(EyeshotConstants.REGION_ENGINE_TOLERANCE);

                // Color from user settings (semi-transparent accent for horizontal members)
                var drawingSettings = UserSettings?.RoamingUserSettings.GetDrawingSettings();
                // Falls back to Gold at alpha 112 of 255, about 44% opaque, when no highlight
                // color is set in the settings.
                Color filledColor = drawingSettings?.HighlightColor ?? Color.FromArgb(112, Color.Gold);
                filledRegion.Color = filledColor;

                // Mark as our highlight entity
                filledRegion.EntityData = new EntityDataWrapper
                {
                    Metadata = _currentHighlightedHorizontal,
                    Type = HORIZONTAL_HIGHLIGHT_ENTITY_TYPE
                };

                // Regenerated again after the color and data changes, before the entity goes into
                // TempEntities.
                filledRegion.Regen(EyeshotConstants.REGION_ENGINE_TOLERANCE);

                // Add to temporary entities
                ActiveDrawing.TempEntities.Add(filledRegion);
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Default, $"Error creating filled region: {ex.Message}");
            }
        }

        protected override void OnZoomChanged(object sender, double newZoomFactor)
        {
            base.OnZoomChanged(sender, newZoomFactor);
            RefreshHorizontalHighlightLineWeights();
        }

        private void RefreshHorizontalHighlightLineWeights()
        {
            if (ActiveDrawing?.TempEntities == null)
                return;

            var zoomFactor = ActiveDrawing.CurrentZoomFactor;
            // Only LinearPath entities are reweighted; the region highlights added here are not
            // LinearPaths, so they are skipped.
            foreach (var path in ActiveDrawing.TempEntities.OfType<LinearPath>().Where(e =>
                e.EntityData is EntityDataWrapper wrapper &&
                wrapper.Type == HORIZONTAL_HIGHLIGHT_ENTITY_TYPE))
            {
                var weight = CalculateAdaptiveLineWeight(3, zoomFactor, false);
                path.LineWeight = (float)weight;
            }
        }

        /// <summary>
        /// Finds the point closest to the drawing center from a collection of regions
        /// </summary>
        /// <param name="regions">Collection of regions to evaluate</param>
        /// <returns>Point closest to drawing center, or null if no valid points found</returns>
        private Point3D FindPointClosestToDrawingCenter(IEnumerable<Region> regions)
        {
            if (ActiveDrawing?.ActiveViewport?.Camera == null || !regions.Any())
                return null;

            try
            {
                // The camera target is treated as the view center when choosing the nearest
                // highlight.
                var drawingCenter = ActiveDrawing.ActiveViewport.Camera.Target;
                Point3D closestPoint = null;
                double closestDistance = double.MaxValue;

                foreach (var region in regions)
                {
                    if (region == null) continue;

                    // Calculate center of the region
                    var regionCenter = CalculateRegionCenter(region);

                    double distance = regionCenter.DistanceTo(drawingCenter);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestPoint = regionCenter;
                    }
                }

                return closestPoint;
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Default, $"Error finding point closest to drawing center: {ex.Message}");
                // Fallback to first region's center if calculation fails
                var firstRegion = regions.FirstOrDefault();
                // On error the first region's center is used; CalculateRegionCenter never throws
                // and gives the origin if the outline can't be read.
                return firstRegion != null ? CalculateRegionCenter(firstRegion) : null;
            }
        }

        /// <summary>
        /// Calculates the center point of a region
        /// </summary>
        /// <param name="region">Region to calculate center for</param>
        /// <returns>Center point of the region</returns>
        private Point3D CalculateRegionCenter(Region region)
        {
            try
            {
                // Get the region's outline points
                var points = region.GetOutline();
                if (points != null && points.Length > 0)
                {
                    // Calculate the center of the bounding box
                    double minX = points.Min(p => p.X);
                    double maxX = points.Max(p => p.X);
                    double minY = points.Min(p => p.Y);
                    double maxY = points.Max(p => p.Y);
                    double minZ = points.Min(p => p.Z);
                    double maxZ = points.Max(p => p.Z);

                    return new Point3D(
                        (minX + maxX) / 2,
                        (minY + maxY) / 2,
                        (minZ + maxZ) / 2
                    );
                }
            }
            catch (Exception)
            {
            }

            // Ultimate fallback to origin
            return new Point3D(0, 0, 0);
        }

        /// <summary>
        /// Pans the drawing view to a specific point using Eyeshot's Camera.Target property
        /// </summary>
        /// <param name="point">Point to pan to</param>
        public void PanToPoint(Point3D point)
        {
            if (ActiveDrawing?.ActiveViewport?.Camera == null)
                return;

            try
            {
                // Use Eyeshot Camera.Target property for proper view centering
                ActiveDrawing.ActiveViewport.Camera.Target = point;
                ActiveDrawing.Invalidate();
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Default, $"Error panning to point: {ex.Message}");
            }
        }

        #endregion

        #region Cleanup

        public override void OnDetached()
        {
            // Highlights are removed before detaching, while ActiveDrawing is still set, so no
            // tagged entities are left behind.
            ClearHorizontalHighlights();
            base.OnDetached();
        }
        #endregion
    }
}
