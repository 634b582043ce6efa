/*
 * Drives merge selection on an Eyeshot drawing: selectable lite outlines are drawn as white closed
 * temp paths, each carrying the lite's MetaLite so it can be filtered later. Selecting a lite
 * records its metadata, and on the first pick narrows the highlights to that lite's row;
 * deselecting removes it, and once nothing is selected the full highlight set is rebuilt. Every
 * change to the selection is published through SelectedLitesChanged as a copy of the list, and
 * zoom changes rescale the weight of the highlight paths.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Graphics;
using FendeVio.Core.Metadata;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class MergeSelectionDrawingBehavior : DrawingSelectionBehavior
    {
        public event EventHandler<LiteSelectionChangedEventArgs>
            SelectedLitesChanged; // Event to notify ViewModel of lite selections

        private readonly List<MetaLite> _selectedEntities = new(); // Keep track of selected lite entities
        private bool _isRowHighlighted;
        /// <summary>
        /// Read only while building highlights, so a change shows after the next
        /// HighlightSelectableEntities call; when set, only lites listing more than one panel
        /// number are offered.
        /// </summary>
        public bool DeletionMode;

        public MergeSelectionDrawingBehavior()
        {
        }

        /// <summary>
        /// Highlight selectable lites in white
        /// </summary>
        public override void HighlightSelectableEntities()
        {
            if (ActiveDrawing == null) return;

            // Clear existing temp entities
            ActiveDrawing.TempEntities.Clear();

            // Highlight lite paths
            foreach (var entity in ActiveDrawing.Entities)
            {
                if (entity.EntityData is MetaLite metaLite)
                {
                    if (entity is not LinearPath originalPath) continue;
                    // A MetaLite whose PanelNumbers is null fails the property pattern, so in
                    // deletion mode it is not highlighted.
                    if (!DeletionMode || (metaLite is { PanelNumbers.Count: > 1 }))
                    {
                        // Clone the original path for the highlight
                        var highlightVertices = new List<Point3D>();
                        highlightVertices.AddRange(originalPath.Vertices);
                        // Repeating the first vertex closes the outline, e.g. four corners become
                        // five vertices; this indexing expects the path to have at least one
                        // vertex.
                        highlightVertices.Add(originalPath.Vertices[0]); // Close the loop

                        // The metadata copy is what lets UnhighlightOtherRows keep or drop this
                        // temp path by RowIndex.
                        var highlightPath = new LinearPath(highlightVertices)
                        {
                            EntityData = entity.EntityData // Copy the metadata
                        };

                        // Calculate zoom-aware line weight
                        var zoomFactor = ActiveDrawing.CurrentZoomFactor;
                        var zoomAwareWeight =
                            CalculateAdaptiveLineWeight(2, zoomFactor, false); // 2.0f baseline weight for highlighting

                        highlightPath.LineWeight = (float)zoomAwareWeight;
                        highlightPath.Color = Color.White;
                        highlightPath.Regen(1f / 100);
                        ActiveDrawing.TempEntities.Add(highlightPath); // Add highlight as a temp entity
                    }
                }
            }

            ActiveDrawing.Invalidate(); // Refresh the drawing
        }

        public override void DrawOverlay(RenderContextBase renderContext, Point mouseScreenLocation,
            Point3D mouseWorldLocation)
        {
            // Handle mouseover highlighting logic
            HighlightOnMouseover(mouseWorldLocation);
        }

        protected override void OnEntityDeselected(Entity entity)
        {
            if (entity.EntityData is MetaLite metaLite)
            {
                _selectedEntities.Remove(metaLite);
                // ToList gives listeners a snapshot, so later adds and removes here do not change
                // a list they already received.
                SelectedLitesChanged?.Invoke(this,
                    new LiteSelectionChangedEventArgs(_selectedEntities.ToList()));
            }

            // Checked even for non-lite entities; when the last lite is gone all highlights return
            // and the row flag resets so the next pick narrows again.
            if (_selectedEntities.Count == 0)
            {
                HighlightSelectableEntities();
                _isRowHighlighted = false;
            }
        }

        protected override void OnEntitySelected(Entity entity)
        {
            if (entity.EntityData is MetaLite metaLite)
            {
                // Only the first pick after an empty selection filters rows, so later picks from
                // another row are added without changing the highlights.
                if (!_isRowHighlighted)
                    UnhighlightOtherRows(metaLite.RowIndex);
                _selectedEntities.Add(metaLite);
                SelectedLitesChanged?.Invoke(this,
                    new LiteSelectionChangedEventArgs(_selectedEntities.ToList()));
            }
        }

        protected override void OnZoomChanged(object sender, double newZoomFactor)
        {
            base.OnZoomChanged(sender, newZoomFactor); // Call the base implementation
            RefreshMergeSelectionLineWeights();
        }

        private void RefreshMergeSelectionLineWeights()
        {
            if (ActiveDrawing?.TempEntities == null)
                return;

            var zoomFactor = ActiveDrawing.CurrentZoomFactor;

            foreach (var entity in ActiveDrawing.TempEntities)
                if (entity is LinearPath tempPath)
                {
                    // Same baseline of 2 as in HighlightSelectableEntities, so a zoom keeps the
                    // highlight weight consistent with a fresh build.
                    var zoomAwareWeight = CalculateAdaptiveLineWeight(2, zoomFactor, false);
                    tempPath.LineWeight = (float)zoomAwareWeight;
                }
        }

        private void UnhighlightOtherRows(int highlightedRow)
        {
            _isRowHighlighted = true;
            // Temp entities without MetaLite data are dropped along with those of other rows.
            var finalTempEntityList = new TempEntityList();
            foreach (var entity in ActiveDrawing.TempEntities)
            {
                if (entity.EntityData is not MetaLite metaData) continue;
                if (metaData.RowIndex == highlightedRow)
                    finalTempEntityList.Add(entity);
            }

            ActiveDrawing.TempEntities.Clear();
            ActiveDrawing.TempEntities = finalTempEntityList;
        }
    }

    public class PanelSelectionEventArgs : EventArgs
    {
        public PanelSelectionEventArgs(List<int> selectedPanels)
        {
            SelectedPanels = selectedPanels;
        }

        public List<int> SelectedPanels { get; }
    }
}
