using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Color = System.Drawing.Color;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge
{
    /// <summary>
    /// Drawing behavior specifically for merge command UI (ModifyTypesList.Merge).
    /// Highlights the region covered by a merge command on the drawing.
    /// </summary>
    public class MergeHighlightDrawingBehavior : DrawingSelectionBehavior
    {
        /// <summary>
        /// Only used to tag highlight entities through their EntityData; it is set before
        /// AddHighlightEntity runs and reset to null by ClearMergeHighlights.
        /// </summary>
        private MergeCommand? _currentHighlightedMerge;
        
        /// <summary>
        /// Tag that ClearMergeHighlights and RefreshMergeHighlightLineWeights match on, so they
        /// only touch TempEntities this class added.
        /// </summary>
        private const string MERGE_HIGHLIGHT_ENTITY_TYPE = "MergeHighlight";
        
        public override void HighlightSelectableEntities()
        {
            // Merge highlighting is handled by specific merge selection logic, not bulk highlighting
        }

        protected override void OnEntitySelected(Entity entity)
        {
            // Merge highlighting is driven by HighlightMerge, not direct entity selection
        }

        protected override void OnEntityDeselected(Entity entity)
        {
            // Merge highlighting is driven by HighlightMerge, not direct entity selection
        }

        /// <summary>
        /// Highlight a merge command by creating a filled region over the selected panels
        /// </summary>
        public void HighlightMerge(MergeCommand mergeCommand)
        {
            if (ActiveDrawing == null || ElevationMetadata == null) return;

            // Clear previous highlights
            ClearMergeHighlights();
            // Assigned after clearing, because ClearMergeHighlights resets it to null;
            // AddHighlightEntity reads it to fill the wrapper's Metadata.
            _currentHighlightedMerge = mergeCommand;

            try
            {
                // Find the panels involved in the merge
                var mergedPanels = GetMergedPanels(mergeCommand);
                // A range with no resolvable panels, or FromPanel greater than ToPanel, leaves the
                // previous highlight cleared and draws nothing.
                if (mergedPanels.Count == 0) return;

                // Calculate the bounding region for all merged panels
                var highlightRegion = CreateMergeHighlightRegion(mergedPanels, mergeCommand);
                if (highlightRegion != null)
                {
                    AddHighlightEntity(highlightRegion);
                    
                    // Calculate and execute panning to the merge highlight region
                    PanToRegion(highlightRegion);
                    ActiveDrawing.Invalidate();
                }
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Error, $"Error highlighting merge: {ex.Message}");
            }

            // Runs on every path past the guard, including early returns skipped by it; repaints
            // after a failure so the cleared highlight disappears.
            ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Clear merge highlighting
        /// </summary>
        public void ClearMergeHighlights()
        {
            if (ActiveDrawing == null) return;

            // Materialised with ToList before removing, since removing from TempEntities while
            // enumerating it would break the enumeration.
            var existingHighlights = ActiveDrawing.TempEntities
                .Where(e => e.EntityData is EntityDataWrapper wrapper && wrapper.Type == MERGE_HIGHLIGHT_ENTITY_TYPE)
                .ToList();

            foreach (var highlight in existingHighlights)
            {
                ActiveDrawing.TempEntities.Remove(highlight);
            }

            _currentHighlightedMerge = null;
            ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Get the list of panels involved in a merge command
        /// Panel29-31 represents panels 29, 30, and 31 (inclusive), NOT four panels
        /// </summary>
        private List<MetaPanel> GetMergedPanels(MergeCommand mergeCommand)
        {
            // Merely mirrors the range; panels missing from the metadata or lacking a Region are
            // skipped, so the result can be shorter than ToPanel - FromPanel + 1.
            if (ElevationMetadata?.Panels == null) return new List<MetaPanel>();

            // MetaPanel object to access their regions
            var mergedPanels = new List<MetaPanel>();
            
            // Panel29-31 means panels from FromPanel to ToPanel (inclusive)
            for (int panelNumber = mergeCommand.FromPanel; panelNumber <= mergeCommand.ToPanel; panelNumber++)
            {
                var panel = ElevationMetadata.Panels.FirstOrDefault(p => p.Number == panelNumber);
                if (panel?.Region != null)
                {
                    mergedPanels.Add(panel);
                }
            }
            
            return mergedPanels;
        }

        /// <summary>
        /// Create a region covering the merged panels using the ACTUAL merged MetaLite region
        /// </summary>
        private Region? CreateMergeHighlightRegion(List<MetaPanel> panels, MergeCommand mergeCommand)
        {
            if (ActiveDrawing == null) return null;

            try
            {
                // First, try to find the actual merged MetaLite in the drawing
                var mergedLite = FindMergedLiteForCommand(mergeCommand);
                // The check is on LiteRegion, but the returned region is
                // DaylightOpeningRegionWithoutStops, which can still be null; the caller treats
                // null as nothing to highlight.
                if (mergedLite?.LiteRegion != null)
                {
                    // Use the actual merged region directly!
                    // No need to clone or recalculate - we already have the exact merged geometry
                    // The highlight will move with the merge if horizontals/verticals are adjusted
                    return mergedLite.DaylightOpeningRegionWithoutStops;
                }
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Error, $"Error creating merge region: {ex.Message}");
                return null;
            }

            // No merged MetaLite found
            // This prevents incorrect highlighting when the merge doesn't exist yet
            return null;
        }
        

        /// <summary>
        /// Find the merged MetaLite in the drawing that corresponds to this merge command
        /// </summary>
        private MetaLite? FindMergedLiteForCommand(MergeCommand mergeCommand)
        {
            if (ActiveDrawing == null) return null;

            // Search through drawing entities for MetaLite with matching panel numbers
            foreach (var entity in ActiveDrawing.Entities)
            {
                // Only LinearPath entities carrying a MetaLite with two or more panel numbers
                // count as merges; the first match in Entities order wins.
                if (entity.EntityData is MetaLite metaLite && 
                    entity is LinearPath && // Only check LinearPath entities
                    metaLite.PanelNumbers != null && 
                    metaLite.PanelNumbers.Count > 1) // Merged lite has multiple panels
                {
                    // Check if this MetaLite spans the correct panels
                    if (IsMergedLiteForCommand(metaLite, mergeCommand))
                    {
                        return metaLite;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Check if a MetaLite corresponds to the given merge command
        /// </summary>
        private bool IsMergedLiteForCommand(MetaLite mergedLite, MergeCommand mergeCommand)
        {
            // A single-panel lite is never a merge, so it can't match even a one-panel range.
            if (mergedLite.PanelNumbers == null || mergedLite.PanelNumbers.Count <= 1)
                return false;

            // Check if the MetaLite spans panels from FromPanel to ToPanel
            var actualPanelSet = mergedLite.PanelNumbers.OrderBy(p => p).ToList();

            var expectedPanelRange = new List<int>();
            for (int panelNumber = mergeCommand.FromPanel; panelNumber <= mergeCommand.ToPanel; panelNumber++)
            {
                expectedPanelRange.Add(panelNumber);
            }

            var expectedPanelSet = expectedPanelRange.OrderBy(p => p).ToList();

            // Exact sequence match: for FromPanel 29 and ToPanel 31 the lite must list exactly 29,
            // 30, 31, with duplicates or extras failing.
            if (!actualPanelSet.SequenceEqual(expectedPanelSet))
                return false;

            // Additional check: verify the horizontal range matches the merge command
            // This helps distinguish between different merge types that might have overlapping panel ranges
            return DoesLiteMatchHorizontalRange(mergedLite, mergeCommand);
        }

        /// <summary>
        /// Check if the MetaLite's horizontal range matches what's expected from the merge command
        /// </summary>
        private bool DoesLiteMatchHorizontalRange(MetaLite mergedLite, MergeCommand mergeCommand)
        {
            // Missing data makes this check pass, so matching then rests on the panel numbers
            // alone.
            if (mergedLite.LiteRegion == null || ElevationMetadata?.Panels == null)
                return true; // Can't verify, assume it matches

            try
            {
                // Get the horizontal boundaries from the first panel
                var firstPanel = ElevationMetadata.Panels.FirstOrDefault(p => p.Number == mergeCommand.FromPanel);
                // Heights are taken from the FromPanel only; other panels in the range are assumed
                // to share its horizontals.
                if (firstPanel?.Horizontals == null) return true;

                // Calculate expected Y range from the merge command
                var expectedBottomY = GetBottomHorizontalHeight(firstPanel, mergeCommand.FromHorizontal);
                var expectedTopY = GetTopHorizontalHeight(firstPanel, mergeCommand.ToHorizontal);

                // Swapped so the comparison holds whichever order FromHorizontal and ToHorizontal
                // were given.
                if (expectedBottomY > expectedTopY)
                {
                    var swap = expectedBottomY;
                    expectedBottomY = expectedTopY;
                    expectedTopY = swap;
                }

                // Get actual Y range from the merged lite
                // Use the daylight opening region without stops (the actual inner area that gets highlighted)
                double actualMinY, actualMaxY;
                
                if (mergedLite.DaylightOpeningRegionWithoutStops != null)
                {
                    actualMinY = mergedLite.DaylightOpeningRegionWithoutStops.GetMinY();
                    actualMaxY = mergedLite.DaylightOpeningRegionWithoutStops.GetMaxY();
                }
                else
                {
                    return true; // Can't verify, assume it matches
                }

                // Check if the merged lite's daylight opening region boundaries match the merge command's expectations
                var tolerance = 0.1; // Allow small tolerance for floating point differences
                
                // Both edges must lie within 0.1 drawing units; e.g. expected 120.0 against actual
                // 120.08 matches, 120.2 does not.
                bool bottomMatches = Math.Abs(expectedBottomY - actualMinY) <= tolerance;
                bool topMatches = Math.Abs(expectedTopY - actualMaxY) <= tolerance;
                
                
                return bottomMatches && topMatches;
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Error, $"Error checking horizontal range: {ex.Message}");
                return true; // Can't verify, assume it matches
            }
        }

        /// <summary>
        /// Get bottom horizontal Y coordinate (top of bottom horizontal)
        /// </summary>
        private double GetBottomHorizontalHeight(MetaPanel? panel, int horizontalIndex)
        {
            // An out-of-range index yields 0, which then only matches a lite whose opening starts
            // at 0.
            if (panel?.Horizontals == null || horizontalIndex < 0 || horizontalIndex >= panel.Horizontals.Count)
                return 0;
                
            var horizontal = panel.Horizontals[horizontalIndex];
            // Example: a horizontal at Y 100 with Profile 2.5 gives 102.5 as the bottom of the
            // opening above it.
            return horizontal.Y + horizontal.Profile; // Top of bottom horizontal (bottom of daylight opening)
        }
        
        /// <summary>
        /// Get top horizontal Y coordinate (bottom of top horizontal)
        /// </summary>
        private double GetTopHorizontalHeight(MetaPanel? panel, int horizontalIndex)
        {
            if (panel?.Horizontals == null)
                return 0;
                
            // Handle -1 for top frame
            if (horizontalIndex == -1 || horizontalIndex >= panel.Horizontals.Count)
                return panel.Horizontals.LastOrDefault()?.Y ?? 0; // Top frame
                
            var horizontal = panel.Horizontals[horizontalIndex];
            return horizontal.Y; // Bottom of top horizontal (top of daylight opening)
        }
        

        /// <summary>
        /// Get the leftmost X coordinate of a panel
        /// </summary>
        private double GetPanelLeftX(MetaPanel panel)
        {
            if (panel.Region == null) return 0;
            
            var points = panel.Region.GetOutline();
            if (points == null) return 0;

            return points.Min(p => p.X);
        }

        /// <summary>
        /// Get the rightmost X coordinate of a panel
        /// </summary>
        private double GetPanelRightX(MetaPanel panel)
        {
            if (panel.Region == null) return 0;
            
            var points = panel.Region.GetOutline();
            if (points == null) return 0;

            return points.Max(p => p.X);
        }

        /// <summary>
        /// Add a highlight entity to the drawing as a filled region
        /// </summary>
        private void AddHighlightEntity(Region highlightRegion)
        {
            if (ActiveDrawing == null) return;

            try
            {
                // Clone the region and modify its properties for highlighting
                var filledRegion = (Region)highlightRegion.Clone();
                // Regenerated with 0.01 tolerance before the colour and data are set, then again
                // before adding, so the clone has current geometry for display.
                filledRegion.Regen(0.01);

                // Apply configurable highlight color with transparency for filled look
                var userSettings = UserSettings?.RoamingUserSettings.GetDrawingSettings();
                // Falls back to gold at alpha 112 of 255 (about 44% opaque) when no drawing
                // settings are available, so panels show through.
                var highlightColor = userSettings?.HighlightColor ?? Color.FromArgb(112, Color.Gold);
                filledRegion.Color = highlightColor;

                // Set metadata to identify this as a merge highlight
                filledRegion.EntityData = new EntityDataWrapper
                {
                    Metadata = _currentHighlightedMerge,
                    Type = MERGE_HIGHLIGHT_ENTITY_TYPE
                };

                filledRegion.Regen(0.01);

                ActiveDrawing.TempEntities.Add(filledRegion);
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Error, $"Error creating filled region: {ex.Message}");
            }
        }

        protected override void OnZoomChanged(object sender, double newZoomFactor)
        {
            // Base handling runs first so its own zoom-dependent updates are done before the
            // highlights are adjusted.
            base.OnZoomChanged(sender, newZoomFactor);

            // Regenerate merge highlight regions with new zoom level
            RefreshMergeHighlightLineWeights();
        }

        /// <summary>
        /// Refresh merge highlight line weights for the current zoom level
        /// This is needed because merge highlights (filled regions) don't re-draw naturally on zoom
        /// </summary>
        private void RefreshMergeHighlightLineWeights()
        {
            if (ActiveDrawing?.TempEntities == null) return;

            var currentZoom = ActiveDrawing.CurrentZoomFactor;

            // Find all merge highlight entities (LinearPath entities with MergeHighlight wrapper)
            var mergeHighlightEntities = ActiveDrawing.TempEntities
                .Where(e => e.EntityData is EntityDataWrapper wrapper &&
                           wrapper.Type == MERGE_HIGHLIGHT_ENTITY_TYPE)
                .OfType<LinearPath>();

            // Update line weight for each highlight entity
            foreach (var entity in mergeHighlightEntities)
            {
                // Same base weight of 3 for every highlight; computed per entity though it depends
                // only on the zoom.
                var adaptiveLineWeight = CalculateAdaptiveLineWeight(3, currentZoom, false);
                entity.LineWeight = (float)adaptiveLineWeight;
            }
        }
        
        /// <summary>
        /// Pan the camera to center on the merge highlight region
        /// Similar to SetupCameraToCenterOnElevation but for merge highlights
        /// </summary>
        public void PanToRegion(Region region)
        {
            if (ActiveDrawing?.ActiveViewport?.Camera == null || region == null) return;

            try
            {
                // Get the bounding box of the region
                var outline = region.GetOutline();
                if (outline == null || outline.Length == 0) return;

                var minX = outline.Min(p => p.X);
                var maxX = outline.Max(p => p.X);
                var minY = outline.Min(p => p.Y);
                var maxY = outline.Max(p => p.Y);

                // Calculate center point of the highlight region
                var centerX = (minX + maxX) / 2.0;
                var centerY = (minY + maxY) / 2.0;
                var centerPoint = new Point3D(centerX, centerY, 0);
                
                // Set the camera target to the center point (keep current zoom level)
                ActiveDrawing.ActiveViewport.Camera.Target = centerPoint;
                
                ActiveDrawing.Invalidate();
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Error, $"Error panning to region: {ex.Message}");
            }
        }
        
        public override void OnDetached()
        {
            // Cleared before base detach so ActiveDrawing is presumably still available to remove
            // the highlights.
            ClearMergeHighlights();
            base.OnDetached();
        }
    }
}
