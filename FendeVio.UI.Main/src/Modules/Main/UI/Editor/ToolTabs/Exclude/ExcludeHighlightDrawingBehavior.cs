using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Cad;
using Region = devDept.Eyeshot.Entities.Region;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude
{
    /// <summary>
    /// Simple drawing behavior that adds temporary highlight entities without modifying existing entities
    /// </summary>
    public class ExcludeHighlightDrawingBehavior : DrawingSelectionBehavior
    {
        /// <summary>
        /// Held only so highlight entities can carry it as their metadata; reset to null when
        /// highlights are cleared.
        /// </summary>
        private ExcludeWrapper _currentHighlightedExclude;

        public ExcludeHighlightDrawingBehavior()
        {
            // No drawing buttons needed for exclude highlighting
            DrawingButtons = new List<DrawingSelectionButton>();
        }

        /// <summary>
        /// Highlights a specific exclude item by adding a temporary highlight entity
        /// </summary>
        public void HighlightExclude(ExcludeWrapper excludeWrapper)
        {
            // Both the drawing and the elevation metadata are needed to find and draw regions;
            // without them the call does nothing and leaves any earlier highlight in place.
            if (ActiveDrawing == null || ElevationMetadata == null) return;

            // Clear any existing highlights
            ClearExcludeHighlights();
            
            // Must be set before AddHighlightEntity runs, since each highlight region copies this
            // value into its entity data.
            _currentHighlightedExclude = excludeWrapper;

            try
            {
                // Determine what type of element to highlight based on the exclude wrapper
                var regionsToHighlight = new List<Region>();
                
                // Type strings must match those written by the add view model's Save; an unknown
                // type highlights nothing.
                if (excludeWrapper.Model.Type == "MetaVertical")
                {
                    // A vertical matches on both parent command id and vertical number, so equal
                    // numbers under different parent commands stay apart.
                    var verticals = FindMatchingVerticals(excludeWrapper);
                    foreach (var vertical in verticals)
                    {
                        if (vertical.Region != null)
                            regionsToHighlight.Add(vertical.Region);
                    }
                }
                else if (excludeWrapper.Model.Type == "MetaHorizontal")
                {
                    // Horizontals match on their start panel number, not on the saved row, so
                    // every horizontal starting in that panel is highlighted.
                    var horizontals = FindMatchingHorizontals(excludeWrapper);
                    foreach (var horizontal in horizontals)
                    {
                        if (horizontal.BackMemberRun != null)
                            regionsToHighlight.Add(horizontal.BackMemberRun.Region);
                    }
                }
                else if (excludeWrapper.Model.Type == "ReceptorRun")
                {
                    // Receptor runs match on exact X and Y equality; any drift in the stored
                    // coordinates means no match.
                    var receptors = FindMatchingReceptors(excludeWrapper);
                    foreach (var receptor in receptors)
                    {
                        // For receptors, highlight ALL fragment regions that belong to this run
                        foreach (var fragment in receptor.ReceptorFragments)
                        {
                            if (fragment.Region != null)
                                regionsToHighlight.Add(fragment.Region);
                        }
                    }
                }

                // With nothing to highlight, the view is neither panned nor changed beyond the
                // final invalidate.
                if (regionsToHighlight.Count > 0)
                {
                    // Filter out duplicate regions to avoid highlighting the same fragment twice
                    var uniqueRegions = regionsToHighlight.Distinct().ToList();
                    
                    // Add highlight entities for all unique matching regions
                    foreach (var region in uniqueRegions)
                    {
                        AddHighlightEntity(region);
                    }
                    
                    // Pan to the closest element to the current drawing center
                    var closestPoint = FindPointClosestToDrawingCenter(regionsToHighlight);
                    if (closestPoint != null)
                    {
                        PanToPoint(closestPoint);
                    }
                    
                    ActiveDrawing.Invalidate();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so a bad exclude never breaks the tool panel.
                DebugTracer.Write(DebugCategory.Critical, $"Error highlighting exclude: {ex.Message}");
            }

            ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Clears all exclude highlights
        /// </summary>
        public void ClearExcludeHighlights()
        {
            if (ActiveDrawing == null) return;

            RemoveHighlightedEntities();
            _currentHighlightedExclude = null;
            ActiveDrawing.Invalidate();
        }

        private List<MetaVertical> FindMatchingVerticals(ExcludeWrapper excludeWrapper)
        {
            if (ElevationMetadata == null) return new List<MetaVertical>();
            
            return ElevationMetadata.Verticals
                .Where(v => v.ParentCommandId == excludeWrapper.Model.ParentCommandId &&
                           v.VerticalNumber == excludeWrapper.Model.Number)
                .ToList();
        }

        private List<MetaHorizontal> FindMatchingHorizontals(ExcludeWrapper excludeWrapper)
        {
            if (ElevationMetadata == null) return new List<MetaHorizontal>();
            
            return ElevationMetadata.Panels
                .SelectMany(p => p.Horizontals)
                .Where(h => h.ParentCommandId == excludeWrapper.Model.ParentCommandId &&
                           h.StartPanel?.Number == excludeWrapper.Model.Number)
                .ToList();
        }

        private List<ReceptorRun> FindMatchingReceptors(ExcludeWrapper excludeWrapper)
        {
            if (ElevationMetadata == null) return new List<ReceptorRun>();
            
            // Look in both head and sill receptors
            var receptors = new List<ReceptorRun>();
            
            if (ElevationMetadata.HeadReceptor?.ReceptorRuns != null)
            {
                receptors.AddRange(ElevationMetadata.HeadReceptor.ReceptorRuns
                    .Where(r => r.X == excludeWrapper.Model.X && r.Y == excludeWrapper.Model.Y));
            }
            
            if (ElevationMetadata.SillReceptor?.ReceptorRuns != null)
            {
                receptors.AddRange(ElevationMetadata.SillReceptor.ReceptorRuns
                    .Where(r => r.X == excludeWrapper.Model.X && r.Y == excludeWrapper.Model.Y));
            }

            return receptors;
        }

        private void AddHighlightEntity(Region region)
        {
            if (ActiveDrawing == null) return;

            try
            {
                // Works on a clone so the drawing's own region keeps its color and data.
                Region highlightRegion = (Region)region.Clone();
                highlightRegion.Regen(0.01);
                
                var drawingSettings = UserSettings?.RoamingUserSettings?.GetDrawingSettings();
                Color highlightColor = drawingSettings?.HighlightColor ?? Color.FromArgb(112, Color.Gold); //by default very transparent Gold
                highlightRegion.Color = highlightColor;

                // The Type tag is what RemoveHighlightedEntities and the zoom refresh look for;
                // entities without it are never removed by this class.
                highlightRegion.EntityData = new EntityDataWrapper
                {
                    Metadata = _currentHighlightedExclude,
                    Type = GetType().Name
                };
                highlightRegion.Selectable = false; // Don't interfere with normal selection
                
                highlightRegion.Regen(0.01);

                // Add the highlight entity to temporary entities
                ActiveDrawing.TempEntities.Add(highlightRegion);
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Critical, $"Error creating exclude highlight region: {ex.Message}");
                
                // For Region objects, just use the outline approach for reliability
                var outlinePoints = region.GetOutline();
                if (outlinePoints != null && outlinePoints.Length > 0)
                {
                    var linearPath = new LinearPath(outlinePoints);
                    // No Metadata here, but the same Type tag, so the fallback outline is still
                    // cleared and rescaled.
                    linearPath.EntityData = new EntityDataWrapper { Type = GetType().Name };
                    linearPath.Color = Color.Gold;
                    linearPath.Selectable = false;
                    
                    // Apply adaptive line weight
                    double currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
                    double adaptiveLineWeight = CalculateAdaptiveLineWeight(2.0, currentZoomFactor);
                    linearPath.LineWeight = (float)adaptiveLineWeight;
                    
                    linearPath.Regen(0.01);
                    ActiveDrawing.TempEntities.Add(linearPath);
                }
            }
        }

        /// <summary>
        /// Finds the point (centroid) that is closest to the current drawing center
        /// For multiple regions, uses the closest region to drawing center
        /// </summary>
        private Point3D FindPointClosestToDrawingCenter(List<Region> regions)
        {
            // Returns null for an empty list so the caller skips panning.
            if (ActiveDrawing == null || regions.Count == 0) return null;
            
            var drawingCenter = ActiveDrawing.ActiveViewport.Camera.Target;
            
            // For multiple regions, find the one whose centroid is closest to drawing center
            Region closestRegion = null;
            // Starting at MaxValue means the first region always wins the first comparison.
            double minDistance = double.MaxValue;
            
            foreach (var region in regions)
            {
                // Get centroid from the region using GetArea method
                region.GetArea(out var centroid);
                
                var distance = centroid.DistanceTo(drawingCenter);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestRegion = region;
                }
            }
            
            // Return the centroid of the closest region
            if (closestRegion != null)
            {
                // Centroid is computed again rather than kept from the loop; both calls give the
                // same point.
                closestRegion.GetArea(out var centroid);
                return centroid;
            }
            
            return null;
        }

        /// <summary>
        /// Pans the drawing view to center on the specified point
        /// </summary>
        private void PanToPoint(Point3D point)
        {
            if (ActiveDrawing?.ActiveViewport?.Camera != null)
            {
                // Set camera target to the point
                ActiveDrawing.ActiveViewport.Camera.Target = point;
                ActiveDrawing.Invalidate();
            }
        }

        private void RemoveHighlightedEntities()
        {
            if (ActiveDrawing == null) return;

            // Remove entities marked as exclude highlights
            var entitiesToRemove = ActiveDrawing.TempEntities
                .Where(e => e.EntityData is EntityDataWrapper wrapper && 
                           wrapper.Type == GetType().Name)
                .ToList();

            foreach (var entity in entitiesToRemove)
            {
                ActiveDrawing.TempEntities.Remove(entity);
            }
        }

        protected override void OnZoomChanged(object sender, double newZoomFactor)
        {
            // Refresh exclude highlight line weights when zoom changes
            base.OnZoomChanged(sender, newZoomFactor);
            // Only LinearPath outlines are rescaled; filled highlight regions have no line weight
            // to adjust.
            RefreshExcludeHighlightLineWeights();
        }

        /// <summary>
        /// Refreshes the line weights of exclude highlight entities when zoom changes
        /// </summary>
        private void RefreshExcludeHighlightLineWeights()
        {
            if (ActiveDrawing?.TempEntities == null) return;

            double currentZoomFactor = ActiveDrawing.CurrentZoomFactor;

            // Update exclude highlight entities
            foreach (var entity in ActiveDrawing.TempEntities)
            {
                if (entity is LinearPath linearPath && 
                    entity.EntityData is EntityDataWrapper wrapper && 
                    wrapper.Type == GetType().Name)
                {
                    // The base weight of 2.0 must match the one used when the outline was created,
                    // or zooming changes its thickness.
                    double adaptiveLineWeight = CalculateAdaptiveLineWeight(2.0, currentZoomFactor);
                    linearPath.LineWeight = (float)adaptiveLineWeight;
                }
            }
        }


        // Minimal implementations to satisfy DrawingSelectionBehavior abstract requirements
        public override void HighlightSelectableEntities()
        {
            // Exclude tool doesn't need to highlight all selectable entities
        }


        protected override void OnEntitySelected(Entity entity)
        {
            // Exclude tool doesn't need special selection handling
        }

        protected override void OnEntityDeselected(Entity entity)
        {
            // Exclude tool doesn't need special deselection handling
        }
    }
}
