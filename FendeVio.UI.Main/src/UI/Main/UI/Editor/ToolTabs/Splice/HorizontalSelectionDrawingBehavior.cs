/*
 * Lets the user select horizontal rows of an elevation drawing and toggle snap points placed at
 * vertical edges and centres and at panel centres. HighlightSelectableEntities rebuilds the row
 * outlines and snap points from ElevationMetadata and puts the outlines into
 * ActiveDrawing.TempEntities. Row selection made through the buttons or by clicking is reported as
 * indexes into RowRegions through SelectedHorizontalRowsChanged. SetSelectedRows reports it only
 * when it falls back to SelectAllRows. DrawOverlay either paints the snap points and records the
 * one under the cursor, which OnMouseDown then toggles, or paints a single dashed line at
 * Position. Every method needs an attached ActiveDrawing: some throw without it, others return
 * silently.
 */
using FluentValidation;
using PdfSharp;
using Prism.Commands;
using FendeVio.Core.Metadata;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;
using System.Linq;
using System.Windows.Input;
using FendeVio.Core.Metadata;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Splice
{
    public class HorizontalSelectionDrawingBehavior : DrawingSelectionBehavior
    {
        protected override IReadOnlyList<string> LayersToHideWhileActive { get; } = new[]
            {
                "WBP_ElevationDescription",
            };
        /// <summary>
        /// Snap point nearest the cursor, found by the last DrawOverlay pass that ran with
        /// ShowSnapPointsAtSill set. OnMouseDown toggles it, and HighlightSelectableEntities clears
        /// it along with SnapPoints.
        /// </summary>
        private SpliceLocationSelectionDrawingBehavior.SnapPoint currentSnapPoint;
        /// <summary>
        /// UpdateDimensions passes this distance negated as the offsetY of the dimension chain.
        /// </summary>
        private const double DIM_LINE_OFFSET = 15;
        
        private readonly DimensionChainRenderer _dimensions = new DimensionChainRenderer();
        /// <summary>
        /// Row outlines in the order of ElevationMetadata.HorizontalRows, with rows lacking an
        /// outline skipped. A region's position in this list is the index used by SetSelectedRows
        /// and SelectedHorizontalRowsChanged, so it can differ from the row's own RowIndex.
        /// </summary>
        public List<LinearPath> RowRegions { get; set; } = new List<LinearPath>();
        public List<SpliceLocationSelectionDrawingBehavior.SnapPoint> SnapPoints { get; set; } = new List<SpliceLocationSelectionDrawingBehavior.SnapPoint>();
        public HorizontalSelectionDrawingBehavior(ElevationWrapper elevation) : base()
        {
            // These captions are the same strings later passed to ToggleDrawingButtonHighlight, so
            // the two must be renamed together.
            DrawingButtons = new List<DrawingSelectionButton>
            {
                new DrawingSelectionButton("All Rows", SelectAllCommand),
                new DrawingSelectionButton("None", RemoveAllCommand),
            };
        }
        public event EventHandler<SelectedLocationsChangedArgs> SelectedLocationsChanged;
        public bool ShowSnapPointsAtSill { get; set; } = false;
        /// <summary>
        /// World X of the dashed line that DrawOverlay draws when ShowSnapPointsAtSill is false.
        /// </summary>
        public double Position { get; set; } = 0;
        DelegateCommand _selectAllCommand;
        public DelegateCommand SelectAllCommand => _selectAllCommand ?? (_selectAllCommand = new DelegateCommand(SelectAllRows));
        /// <summary>
        /// Marks and colours every selectable LinearPath in a snapshot of TempEntities. It then
        /// highlights the "All Rows" button and raises SelectedHorizontalRowsChanged with the
        /// resulting RowRegions indexes.
        /// </summary>
        public void SelectAllRows()
        {
            if (ActiveDrawing == null)
            {
                throw new Exception("ActiveDrawing was unexpectedly null");
            }
            var tempEntities = ActiveDrawing.TempEntities.ToList();
            foreach (var tempEntity in tempEntities)
            {
                var isLinearPath = tempEntity is LinearPath;
                if (isLinearPath && tempEntity.Selectable)
                {
                    var region = new devDept.Eyeshot.Entities.Region((LinearPath)tempEntity);
                    tempEntity.Selected = true;
                    tempEntity.Color = SelectionColor;
                }
            }
            ToggleDrawingButtonHighlight("All Rows");
            OnSelectedRowsChanged();
            ActiveDrawing.Invalidate();
        }
        DelegateCommand _removeAllCommand;
        public DelegateCommand RemoveAllCommand => _removeAllCommand ?? (_removeAllCommand = new DelegateCommand(RemoveAllRows));
        /// <summary>
        /// Mirror of SelectAllRows: it deselects the outlines and resets them to white, the colour
        /// HighlightSelectableEntities gives unselected rows.
        /// </summary>
        void RemoveAllRows()
        {
            if (ActiveDrawing == null)
            {
                throw new Exception("ActiveDrawing was unexpectedly null");
            }
            var tempEntities = ActiveDrawing.TempEntities.ToList();
            foreach (var tempEntity in tempEntities)
            {
                var isLinearPath = tempEntity is LinearPath;
                if (isLinearPath && tempEntity.Selectable)
                {
                    var region = new devDept.Eyeshot.Entities.Region((LinearPath)tempEntity);
                    tempEntity.Selected = false;
                    tempEntity.Color = System.Drawing.Color.White;
                }
            }
            ToggleDrawingButtonHighlight("None");
            OnSelectedRowsChanged();
            ActiveDrawing.Invalidate();
        }
        /// <summary>
        /// Only acts when the list holds at least four points; with fewer, neither output list
        /// changes. The first two points are split by Y, and equal Y puts the second point on top.
        /// For example, (0,5),(0,2),… adds (0,5) to topPoints and (0,2) to bottomPoints.
        /// </summary>
        public void GetTopBottomOfFirstTwoPointsInList(List<Point3D> points, List<Point3D> topPoints, List<Point3D> bottomPoints)
        {
            if (points.Count() >= 4)
            {
                var firstPoint = points.First();
                var secondPoint = points.Skip(1).First();
                if (firstPoint.Y > secondPoint.Y)
                {
                    topPoints.Add(firstPoint);
                    bottomPoints.Add(secondPoint);
                }
                else
                {
                    topPoints.Add(secondPoint);
                    bottomPoints.Add(firstPoint);
                }
            }
        }
        public override void HighlightSelectableEntities()
        {
            if (ActiveDrawing == null)
            {
                throw new Exception("ActiveDrawing was unexpectedly null");
            }
            // Temp entities, RowRegions and SnapPoints are all rebuilt from scratch.
            ActiveDrawing.TempEntities.Clear();
            RowRegions.Clear();
            SnapPoints.Clear();
            // Cleared because the old snap points were just discarded, so a later click cannot
            // toggle a point that is no longer drawn.
            currentSnapPoint = null;
            _dimensions.Reset();

            // Rows are only read when ElevationMetadata is set.
            if (ElevationMetadata != null)
            foreach (var horRow in ElevationMetadata.HorizontalRows)
            {
                var rowOutline = horRow.RowOutline;
                if (rowOutline != null)
                {
                    // Tags the outline with its row's RowIndex and this behavior's runtime type
                    // name.
                    rowOutline.EntityData = new EntityDataWrapper()
                    {
                        Metadata = horRow.RowIndex,
                        Type = GetType().Name
                    };

                    // The weight is scaled by the current zoom from a base of 2.
                    // RefreshHorizontalRowLineWeights repeats this with the same base after zoom
                    // changes, so both places must change together.
                    double zoom = ActiveDrawing.CurrentZoomFactor;
                    double finalLinePixels = CalculateAdaptiveLineWeight(2, zoom);
                    rowOutline.LineWeight = (float)finalLinePixels;
                    rowOutline.Color = System.Drawing.Color.White;
                    // Regenerates the outline with a 0.01 tolerance after its properties change.
                    rowOutline.Regen(0.01);
                    RowRegions.Add(rowOutline);
                }
            }
            // Snap points are not temp entities; they exist only in SnapPoints and are painted in
            // DrawOverlay.
            AddSnapPoints();
            ActiveDrawing.TempEntities.AddRange(RowRegions);
            // Every rebuilt outline starts white and unselected, so "None" is the matching button.
            ToggleDrawingButtonHighlight("None");

            ActiveDrawing.Invalidate();
        }
        /// <summary>
        /// Each vertical gets a centre point (fraction 0.5). It gets a left-edge point (0) unless
        /// its VerticalNumber is 0, and a right-edge point (1) unless it is Count-1. Each panel
        /// gets only a centre point. With three verticals numbered 0 to 2 this gives 2 + 3 + 2 = 7
        /// vertical points.
        /// </summary>
        public void AddSnapPoints()
        {
            if (ElevationMetadata == null)
                return;

            // Every snap point shares this Y. As a result, the fallback line in DrawOverlay starts
            // at the same height, -10.
            var snapHeightInches = -10d;
            //Vertical Snap Points
            foreach(var vert in ElevationMetadata.Verticals)
            {
                var columnCenterX = vert.X + vert.Profile / 2d;
                SpliceLocationSelectionDrawingBehavior.AddSnapPoint(
                    vert.VerticalNumber,
                    columnCenterX,
                    snapHeightInches,
                    0.5,
                    RelativeLocationTarget.Vertical,
                    SnapPoints,
                    false);

                if(vert.VerticalNumber != 0)
                {
                    SpliceLocationSelectionDrawingBehavior.AddSnapPoint(
                        vert.VerticalNumber,
                        vert.X,
                        snapHeightInches,
                        0,
                        RelativeLocationTarget.Vertical,
                        SnapPoints,
                        false);
                }
                if(vert.VerticalNumber != ElevationMetadata.Verticals.Count-1)
                {
                    SpliceLocationSelectionDrawingBehavior.AddSnapPoint(
                        vert.VerticalNumber,
                        vert.X + vert.Profile,
                        snapHeightInches,
                        1,
                        RelativeLocationTarget.Vertical,
                        SnapPoints,
                        false);
                }
            }
            
            //Panel Snap Points
            foreach(var panel in ElevationMetadata.Panels)
            {
                var panelCenterX = panel.X + panel.Width / 2d;
                SpliceLocationSelectionDrawingBehavior.AddSnapPoint(
                    panel.Number,
                    panelCenterX,
                    snapHeightInches,
                    0.5,
                    RelativeLocationTarget.Panel,
                    SnapPoints,
                    false);    
            }
        }
        public override void DrawOverlay(
            RenderContextBase renderContext,
            Point mouseScreenLocation,
            Point3D mouseWorldLocation)
        {
            if (ActiveDrawing == null || ElevationMetadata == null)
                return;

            // Turns off XOR drawing and sets a 2-unit line size before painting.
            renderContext.EnableXOR(false);
            renderContext.SetLineSize(2.0f, true, false);

            if (ShowSnapPointsAtSill)
            {
                // A selected point gets a hot pink dashed line and is then drawn lime green; an
                // unselected point is drawn red. The colour is set just before DrawSnapPoint, so
                // it applies to the point itself.
                foreach(var snapPoint in SnapPoints)
                {
                    if (snapPoint.IsSelected)
                    {
                        var endPoint = ActiveDrawing.WorldToScreen(
                            new Point3D(
                                snapPoint.X, 
                                snapPoint.Y - 10));
                        var secondPoint = ActiveDrawing.WorldToScreen(
                            new Point3D(
                                snapPoint.X, 
                                ElevationMetadata.FrameHeight + 10));

                        renderContext.SetColorWireframe(System.Drawing.Color.HotPink, false);
                        Point3D headPoint = new Point3D(endPoint.X, secondPoint.Y);
                        var length = endPoint.DistanceTo(headPoint);
                        var halfLength = length / 2;

                        // Vertical line from 10" below sill to 10" above the top line
                        var startPoint = endPoint.Clone() as Point3D;
                        Point3D dashEnd;
                        // Screen-space dashes: a 6-unit gap, then a 10-unit dash, and the next gap
                        // starts where that dash ended. For example, from Y 100 to 130 it draws
                        // 106–116 and 122–132, then stops at 132, so the last dash can pass the
                        // target.
                        for (; startPoint.Y < secondPoint.Y; startPoint = dashEnd)
                        {
                            startPoint.Y += 6;
                            dashEnd = new Point3D(startPoint.X, startPoint.Y + 10);
                            renderContext.DrawLine(startPoint, dashEnd);
                        }

                        renderContext.SetColorWireframe(System.Drawing.Color.LimeGreen, false);
                    }
                    else
                    {
                        renderContext.SetColorWireframe(System.Drawing.Color.Red, false);
                    }
                    SpliceLocationSelectionDrawingBehavior.DrawSnapPoint(snapPoint, ActiveDrawing);
                }
                // The search uses screen coordinates with a 20-unit radius. The result is the
                // point OnMouseDown toggles on the next click.
                currentSnapPoint =
                    SpliceLocationSelectionDrawingBehavior.FindClosestPoint(
                        SnapPoints,
                        mouseScreenLocation,
                        ActiveDrawing,
                        maxSnapDistance: 20);
                if (currentSnapPoint != null)
                {
                    SpliceLocationSelectionDrawingBehavior.DisplaySnappedVertex(currentSnapPoint, renderContext, ActiveDrawing);
                    // Also highlights the first other point with the same RelativeLocation and a
                    // different Y.
                    var counterpart =
                        SnapPoints.FirstOrDefault(sp => sp.Y != currentSnapPoint.Y && sp.RelativeLocation == currentSnapPoint.RelativeLocation);
                    if (counterpart != null)
                    {
                        SpliceLocationSelectionDrawingBehavior.DisplaySnappedVertex(counterpart, renderContext, ActiveDrawing);
                    }
                }

                // The dimension chain is recomputed on every overlay pass while snap points are
                // shown.
                UpdateDimensions();
                return;
            }
            // In this branch no snap point dimensions apply, so the chain is cleared. The line is
            // drawn in whatever wireframe colour is current.
            _dimensions.Clear(ActiveDrawing);
            var endPoint2 = ActiveDrawing.WorldToScreen(
                            new Point3D(
                                Position, -10));
            var secondPoint2 = ActiveDrawing.WorldToScreen(
                new Point3D(
                    Position, 
                    ElevationMetadata.FrameHeight + 10));
            Point3D headPoint2 = new Point3D(endPoint2.X,secondPoint2.Y);
            var length2 = endPoint2.DistanceTo(headPoint2);
            var halfLength2 = length2 / 2;

            var startPoint2 = endPoint2.Clone() as Point3D;
            Point3D dashEnd2;
            for (; startPoint2.Y < secondPoint2.Y; startPoint2 = dashEnd2)
            {
                startPoint2.Y += 6;
                dashEnd2 = new Point3D(
                    startPoint2.X, 
                    startPoint2.Y + 10);
                renderContext.DrawLine(startPoint2, dashEnd2);
            }
        }

        /// <summary>
        /// Feeds the renderer the X of each selected snap point plus two band edges. The left edge
        /// is the left caulk joint and the right edge is FrameWidth minus the right caulk; with no
        /// CaulkJoints they are 0 and FrameWidth. For example, FrameWidth 120 with caulks of 0.5
        /// and selected X values 40 and 80 gives positions 40, 80, 0.5 and 119.5 at the selected
        /// points' average Y.
        /// </summary>
        private void UpdateDimensions()
        {
            if (ActiveDrawing == null || ElevationMetadata == null)
            {
                return;
            }

            List<SpliceLocationSelectionDrawingBehavior.SnapPoint> selected =
                this.SnapPoints?.Where(p => p.IsSelected).ToList() ?? new List<SpliceLocationSelectionDrawingBehavior.SnapPoint>();

            // With nothing selected, the band edges alone are not dimensioned.
            if (selected.Count == 0)
            {
                _dimensions.Clear(ActiveDrawing);
                return;
            }

            double leftCaulk = ElevationMetadata.CaulkJoints?.Left ?? 0;
            double rightCaulk = ElevationMetadata.CaulkJoints?.Right ?? 0;

            double[] bandXs =
            {
                leftCaulk,
                ElevationMetadata.FrameWidth - rightCaulk
            };

            _dimensions.Update(
                ActiveDrawing,
                xPositions: selected.Select(p => p.X).Concat(bandXs),
                pointY: selected.Average(p => p.Y),
                offsetY: -DIM_LINE_OFFSET,
                color: System.Drawing.Color.HotPink,
                formatDistance: FormatDistance,
                textHeight: 2.5);
        }
        /// <summary>
        /// Toggles the hovered snap point, then sets every other point sharing its RelativeLocation
        /// to the same state and raises SelectedLocationsChanged. Row selection is then left to the
        /// base handler. Afterwards, the button highlight is derived from how many temp entities
        /// are selected.
        /// </summary>
        public override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ActiveDrawing == null)
                return;

            if (currentSnapPoint != null)
            {
                currentSnapPoint.IsSelected = !currentSnapPoint.IsSelected;
                var counterpart =
                        SnapPoints.FirstOrDefault(sp =>
                                sp != currentSnapPoint && sp.RelativeLocation == currentSnapPoint.RelativeLocation);
                if (counterpart != null)
                {
                    counterpart.IsSelected = currentSnapPoint.IsSelected;
                }
                OnSelectedLocationsChanged();
            }
            base.OnMouseDown(sender, e);
            var tempEntities = ActiveDrawing.TempEntities.ToList();
            // HighlightSelectableEntities puts only row outlines into TempEntities, so this counts
            // rows. When there are no rows, the zero check wins and "None" is highlighted.
            var allRowsCount = tempEntities.Count();
            var selectedRowsCount = tempEntities.Where(te => te.Selected).Count();
            if(selectedRowsCount == 0)
            {
                ToggleDrawingButtonHighlight("None");
            }
            else if(selectedRowsCount == allRowsCount)
            {
                ToggleDrawingButtonHighlight("All Rows");
            }
            else
            {
                ToggleDrawingButtonHighlight(null);
            }
        }

        /// <summary>
        /// A -1 anywhere in the list selects all rows. Otherwise it removes indexes at or beyond
        /// RowRegions.Count from the caller's list, resets every outline, and selects the rest. For
        /// example, with three rows, [0, 2, 5] becomes [0, 2]. This path does not raise
        /// SelectedHorizontalRowsChanged or change the button highlight.
        /// </summary>
        public void SetSelectedRows(List<int> selectedRowIndexes)
        {
            if (ActiveDrawing == null)
            {
                return;
            }

            int rowCount = RowRegions.Count();
            if (
                (selectedRowIndexes.Count == 1 && selectedRowIndexes.FirstOrDefault() == -1) ||
                selectedRowIndexes.Any(i => i == -1)
                )
            {
                SelectAllRows();
            }
            else
            {
                selectedRowIndexes.RemoveAll(i => i >= rowCount);    // out of range
                foreach (var region in RowRegions)
                {
                    Entity regionEntity = region;
                    regionEntity.Selected = false;
                    regionEntity.Color = System.Drawing.Color.White;
                }

                foreach (var i in selectedRowIndexes)
                {
                    if (ActiveDrawing != null && RowRegions.Count > i)
                    {
                        Entity regionEntity = RowRegions[i];
                        regionEntity.Selected = true;
                        regionEntity.Color = SelectionColor;
                    }
                }
            }

            var tempEntities = ActiveDrawing.TempEntities;
            ActiveDrawing.Invalidate();
        }
        /// <summary>
        /// Maps each selected LinearPath in TempEntities to its position in RowRegions. The indexes
        /// follow TempEntities order, and List.IndexOf gives -1 for a path that is not in
        /// RowRegions.
        /// </summary>
        void OnSelectedRowsChanged()
        {
            if (ActiveDrawing == null)
            {
                throw new InvalidOperationException("ActiveDrawing was null. Did you attach first?");
            }
            List<Entity> tempEntities = ActiveDrawing.TempEntities.Where(e => e.Selected).ToList();
            var selectedRowsIndexes = new List<int>();
            foreach (var tempEntity in tempEntities)
            {
                if (tempEntity is LinearPath)
                {
                    LinearPath regionEntity = tempEntity as LinearPath;
                    var index = RowRegions.IndexOf(regionEntity);
                    selectedRowsIndexes.Add(index);
                }
            }
            SelectedHorizontalRowsChanged?.Invoke(this, new SelectedHorizontalRowsChangedArgs(selectedRowsIndexes));
        }
        /// <summary>
        /// Only row outlines trigger a notification; other entity types are ignored.
        /// </summary>
        protected override void OnEntityDeselected(Entity entity)
        {
            if (entity is LinearPath)
            {
                OnSelectedRowsChanged();
            }
        }
        protected override void OnEntitySelected(Entity entity)
        {
            if (entity is LinearPath)
            {
                OnSelectedRowsChanged();
            }
        }

        protected override void OnZoomChanged(object sender, double newZoomFactor)
        {
            base.OnZoomChanged(sender, newZoomFactor);
            RefreshHorizontalRowLineWeights();
        }
        /// <summary>
        /// Applies the zoom-scaled weight to every LinearPath in TempEntities, using the same base
        /// of 2 as HighlightSelectableEntities.
        /// </summary>
        private void RefreshHorizontalRowLineWeights()
        {
            if (ActiveDrawing?.TempEntities == null) return;

            double zoom = ActiveDrawing.CurrentZoomFactor;
            foreach (var entity in ActiveDrawing.TempEntities)
            {
                if (entity is LinearPath lp)
                {
                    double finalLinePixels = CalculateAdaptiveLineWeight(2, zoom);
                    lp.LineWeight = (float)finalLinePixels;
                }
            }
        }
        public event EventHandler<SelectedHorizontalRowsChangedArgs> SelectedHorizontalRowsChanged;
        /// <summary>
        /// Reports distinct RelativeLocations, so a point and its counterpart, which share a
        /// location, appear once.
        /// </summary>
        private void OnSelectedLocationsChanged()
        {
            var selected = SnapPoints.Where(sp => sp.IsSelected).Select(v => v.RelativeLocation).Distinct().ToList();
            SelectedLocationsChanged?.Invoke(this, new SelectedLocationsChangedArgs(selected));
        }
    }

    /// <summary>
    /// Carries the selected row indexes, which are positions in RowRegions.
    /// </summary>
    public class SelectedHorizontalRowsChangedArgs: EventArgs
    {
        public SelectedHorizontalRowsChangedArgs(IList<int> selectedHorizontalRows)
        {
            SelectedHorizontalRows = selectedHorizontalRows;
        }
        public IList<int> SelectedHorizontalRows { get; }
    }
}
