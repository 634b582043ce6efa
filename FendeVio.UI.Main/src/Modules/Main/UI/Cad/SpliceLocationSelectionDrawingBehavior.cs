/*
 * Lets the user pick splice locations on an elevation by clicking snap points placed at the head
 * and/or sill of each vertical and panel. HighlightSelectableEntities outlines the selectable
 * head/sill areas in TempEntities and rebuilds SnapPoints, carrying selection over by
 * RelativeLocation. On every repaint, DrawOverlay paints the points, refreshes the head and sill
 * dimension chains for selected points, and stores the point under the cursor in currentSnapPoint.
 * OnMouseDown toggles that point and its head/sill twin. Each change is reported through
 * SelectedLocationsChanged, and zoom changes rescale the outline line weights.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Cad
{
    /// <summary>
    /// Drawing behavior whose selection state lives in the IsSelected flags of SnapPoints rather
    /// than in Eyeshot's entity selection.
    /// </summary>
    public class SpliceLocationSelectionDrawingBehavior : DrawingSelectionBehavior
    {
        /// <summary>
        /// A world point tagged with the location it stands for; a head point and a sill point can
        /// share one RelativeLocation, and the selection code keeps such twins in step.
        /// </summary>
        public class SnapPoint : Point3D
        {
            internal RelativeLocation RelativeLocation { get; private set; }
            internal bool IsSelected { get; set; }
            internal bool IsHead { get; set; }

            /// <summary>
            /// Copies only the coordinates of point3D into the new point.
            /// </summary>
            public SnapPoint(Point3D point3D, RelativeLocation relativeLocation, bool isHead=false) : base(point3D.X, point3D.Y, point3D.Z)
            {
                RelativeLocation = relativeLocation;
                IsHead = isHead;
            }
        }

        /// <summary>
        /// Written by DrawOverlay on each repaint and read by OnMouseDown; null when no snap point
        /// lies within 20 px of the cursor.
        /// </summary>
        private SnapPoint currentSnapPoint;
        /// <summary>
        /// Distance of a dimension chain from the average Y of its points: added for the head
        /// chain, negated for the sill chain, so head dimensions sit above and sill dimensions
        /// below.
        /// </summary>
        private const double DIM_LINE_OFFSET = 15;

        /// <summary>
        /// headSill sets HighlightHeadSills, which chooses whole horizontal row outlines (true) or
        /// unspliced receptor fragment outlines (false) as the highlight.
        /// </summary>
        public SpliceLocationSelectionDrawingBehavior(bool headSill=false )
        {
            this.HighlightHeadSills = headSill;
        }
        /// <summary>
        /// HighlightSelectableEntities replaces this with a new list, so selection flags survive
        /// only through its reapply step.
        /// </summary>
        public List<SnapPoint> SnapPoints { get; set; } = new();

        /// <summary>
        /// Head and sill chains are kept in separate renderers so either can be updated or cleared
        /// on its own.
        /// </summary>
        private readonly DimensionChainRenderer _headDimensions = new();
        private readonly DimensionChainRenderer _sillDimensions = new();

        protected override IReadOnlyList<string> LayersToHideWhileActive { get; } = new List<string>
        {
            "WBP_ElevationDescription",
        };

        public bool HighlightHeadSills { get; set; }

        public event EventHandler<SelectedLocationsChangedArgs> SelectedLocationsChanged;

        public bool ShowSnapPointsAtHead
        {
            get;
            set;
        }

        public bool ShowSnapPointsAtSill { get; set; }

        /// <summary>
        /// Base selection changes re-raise SelectedLocationsChanged with the current snap point
        /// selection.
        /// </summary>
        protected override void OnEntitySelected(Entity entity)
        {
            OnSelectedLocationsChanged();
        }

        protected override void OnEntityDeselected(Entity entity)
        {
            OnSelectedLocationsChanged();
        }

        private void OnSelectedLocationsChanged()
        {
            // Distinct collapses a selected head point and its selected sill twin into one entry,
            // as far as RelativeLocation's equality treats them as equal.
            var selectedRelativeLocations = SnapPoints.Where(sp => sp.IsSelected).Select(v => v.RelativeLocation).Distinct().ToList();

            SelectedLocationsChanged?.Invoke(this, new SelectedLocationsChangedArgs(selectedRelativeLocations));
        }

        /// <summary>
        /// Rebuilds the highlight outlines and the snap points for the active elevation; called
        /// again whenever the head/sill flags or the elevation change.
        /// </summary>
        public override void HighlightSelectableEntities()
        {
            // Without an elevation or its metadata nothing is cleared or rebuilt, so earlier
            // outlines and points stay as they are.
            if (AppService?.ActiveElevation == null || ElevationMetadata == null)
            {
                return;
            }

            // Clearing first keeps repeated calls from stacking outlines in TempEntities.
            ActiveDrawing?.TempEntities.Clear();

            _headDimensions.Reset();
            _sillDimensions.Reset();

            if (ShowSnapPointsAtHead)
            {
                if (HighlightHeadSills)
                {
                    // Only rows holding at least one head assembly are outlined; each row's
                    // RowOutline is recolored and reweighted and then added.
                    var horizontalRows = ElevationMetadata.HorizontalRows.Where(r => r.Horizontals.Any(h=>h.Assembly.Type==AssemblyType.Head));
                    if (horizontalRows == null)
                    {
                        return;
                    }

                    foreach (var horizontalRow in horizontalRows)
                    {
                        var linearPath = horizontalRow.RowOutline;
                        linearPath.Color = SelectionColor;

                        // Calculate adaptive line weight
                        double zoomFactor = ActiveDrawing.CurrentZoomFactor;
                        // Same base weight of 2.0 that RefreshSpliceLocationLineWeights uses, so
                        // outlines keep a consistent weight when the zoom changes later.
                        double adaptiveLineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor);
                        linearPath.LineWeight = (float)adaptiveLineWeight;

                        linearPath.Regen();

#pragma warning disable CS0618 // Type or member is obsolete
                        ActiveDrawing?.TempEntities.Add(linearPath);
#pragma warning restore CS0618 // Type or member is obsolete
                    }
                }
                else
                {
                    // Receptor mode: one outline per unspliced fragment of each receptor run;
                    // nothing is drawn when the elevation has no head receptor.
                    var receptor = ElevationMetadata.HeadReceptor;
                    if (receptor != null)
                    {
                        foreach (var run in receptor.ReceptorRuns)
                        {
                            foreach (MetaHorizontalFragment fragment in run.ReceptorFragmentsUnspliced)
                            {
                                LinearPath outline = new LinearPath(fragment.Region.GetOutline());
                                outline.Color = SelectionColor;

                                // Calculate adaptive line weight
                                double zoomFactor = ActiveDrawing.CurrentZoomFactor;
                                double adaptiveLineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor);
                                outline.LineWeight = (float)adaptiveLineWeight;
                                outline.Regen();

                                ActiveDrawing?.TempEntities.Add(outline);
                            }
                        }
                    }
                }
            }

            // Mirrors the head branch for sill rows or the sill receptor; both branches run when
            // head and sill are shown together.
            if (ShowSnapPointsAtSill)
            {
                if (HighlightHeadSills)
                {
                    var horizontalRows = ElevationMetadata.HorizontalRows.Where(r => r.Horizontals.Any(h => h.Assembly.Type == AssemblyType.Sill));
                    if (horizontalRows == null)
                    {
                        return;
                    }

                    foreach (var horizontalRow in horizontalRows)
                    {
                        var linearPath = horizontalRow.RowOutline;
                        linearPath.Color = SelectionColor;

                        // Calculate adaptive line weight
                        double zoomFactor = ActiveDrawing.CurrentZoomFactor;
                        double adaptiveLineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor);
                        linearPath.LineWeight = (float)adaptiveLineWeight;
                        linearPath.Regen();

#pragma warning disable CS0618 // Type or member is obsolete
                        ActiveDrawing?.TempEntities.Add(linearPath);
#pragma warning restore CS0618 // Type or member is obsolete
                    }
                }
                else
                {
                    var receptor = ElevationMetadata.SillReceptor;
                    if (receptor != null)
                    {
                        foreach (var run in receptor.ReceptorRuns)
                        {
                            foreach (MetaHorizontalFragment fragment in run.ReceptorFragmentsUnspliced)
                            {
                                LinearPath outline = new LinearPath(fragment.Region.GetOutline());

                                outline.Color = SelectionColor;

                                // Calculate adaptive line weight
                                double zoomFactor = ActiveDrawing.CurrentZoomFactor;
                                double adaptiveLineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor);
                                outline.LineWeight = (float)adaptiveLineWeight;
                                outline.Regen();

                                ActiveDrawing?.TempEntities.Add(outline);
                            }
                        }
                    }
                }
            }

            // The selection is captured before SnapPoints is replaced, since the new points start
            // unselected.
            var selectedRelativeLocations = SnapPoints.Where(sp => sp.IsSelected).Select(v => v.RelativeLocation).ToList();

            SnapPoints = new();

            // Each vertical gets a centre point (t 0.5), a left-edge point (t 0) unless its number
            // is 0, and a right-edge point (t 1) unless its number is Count - 1. Each of these is
            // added once for the sill (vertical.Y) and once for the head (TopY), as enabled. For
            // example, X 100 and Profile 50 give points at 100, 125 and 150. With three verticals
            // numbered 0 to 2 and both ends shown, this yields 4 + 6 + 4 = 14 points.
            foreach (var vertical in ElevationMetadata.Verticals)
            {
                var centerX = vertical.X + (vertical.Profile / 2.0);
                if (ShowSnapPointsAtSill)
                {
                    AddSnapPoint(vertical.VerticalNumber, centerX, vertical.Y, 0.5, RelativeLocationTarget.Vertical, SnapPoints);
                }
                if (ShowSnapPointsAtHead)
                {
                    AddSnapPoint(vertical.VerticalNumber, centerX, vertical.TopY, 0.5, RelativeLocationTarget.Vertical, SnapPoints, isHead:true);
                }

                if (vertical.VerticalNumber != 0)
                {
                    if (ShowSnapPointsAtSill)
                    {
                        AddSnapPoint(vertical.VerticalNumber, vertical.X, vertical.Y, 0, RelativeLocationTarget.Vertical, SnapPoints);
                    }

                    if (ShowSnapPointsAtHead)
                    {
                        AddSnapPoint(vertical.VerticalNumber, vertical.X, vertical.TopY, 0, RelativeLocationTarget.Vertical, SnapPoints,isHead:true);
                    }
                }

                if (vertical.VerticalNumber != ElevationMetadata.Verticals.Count - 1)
                {
                    if (ShowSnapPointsAtSill)
                    {
                        AddSnapPoint(vertical.VerticalNumber, vertical.X + (vertical.Profile), vertical.Y, 1, RelativeLocationTarget.Vertical, SnapPoints);
                    }

                    if (ShowSnapPointsAtHead)
                    {
                        AddSnapPoint(vertical.VerticalNumber, vertical.X + (vertical.Profile), vertical.TopY, 1, RelativeLocationTarget.Vertical, SnapPoints,isHead:true);
                    }
                }

            }

            // Panels only get centre points (t 0.5), keyed by panel number with the Panel target.
            foreach (var panel in ElevationMetadata.Panels)
            {
                var centerX = panel.X + (panel.Width / 2.0);
                if (ShowSnapPointsAtSill)
                {
                    AddSnapPoint(panel.Number, centerX, panel.Y, 0.5, RelativeLocationTarget.Panel, SnapPoints);
                }
                if (ShowSnapPointsAtHead)
                {
                    AddSnapPoint(panel.Number, centerX, panel.TopY, 0.5, RelativeLocationTarget.Panel, SnapPoints,isHead:true);
                }
            }

            // Each new point whose RelativeLocation matches a previously selected one is marked
            // again; locations that no longer exist drop out without an event being raised.
            foreach (var relativeLocation in selectedRelativeLocations)
            {
                foreach (var snapPoint in SnapPoints.Where(sp => sp.RelativeLocation == relativeLocation))
                {
                    snapPoint.IsSelected = true;
                }
            }

            // Invalidate triggers a repaint, which redraws the overlay and the dimension chains.
            ActiveDrawing?.Invalidate();
        }

        /// <summary>
        /// Creates a point at (centerX, y) keyed by target, number and t and appends it;
        /// verticalNumber carries the panel number when target is Panel.
        /// </summary>
        public static void AddSnapPoint(int verticalNumber, double centerX, double y, double t, RelativeLocationTarget target, List<SnapPoint> snapPoints,bool isHead=false)
        {
            var point = new SnapPoint(
                    new Point3D(centerX, y),
                    new RelativeLocation(target, verticalNumber, t),
                    isHead);
            snapPoints.Add(point);
        }

        /// <summary>
        /// Acts only on currentSnapPoint as found at the last overlay draw; a click away from any
        /// point does nothing.
        /// </summary>
        public override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var p = ActiveDrawing.GetMousePosition(e);
            Vector3D mousePosition = RenderContextUtility.ConvertPoint(p);

            if (currentSnapPoint != null)
            {
                // Toggles the clicked point, then copies its new state onto the first other point
                // with the same location, so head and sill twins change together.
                currentSnapPoint.IsSelected = !currentSnapPoint.IsSelected;

                var firstOrDefault = SnapPoints.FirstOrDefault(sp => sp != currentSnapPoint && sp.RelativeLocation == currentSnapPoint.RelativeLocation);
                if (firstOrDefault != null)
                {
                    firstOrDefault.IsSelected = currentSnapPoint.IsSelected;
                }
                OnSelectedLocationsChanged();
            }
        }

        /// <summary>
        /// Clears every flag, repaints and raises the event even when nothing was selected.
        /// </summary>
        public void DeselectAll()
        {
            foreach (var snapPoint in SnapPoints)
            {
                snapPoint.IsSelected = false;
            }

            ActiveDrawing?.Invalidate();

            OnSelectedLocationsChanged();
        }

        /// <summary>
        /// Paints all snap points, updates the dimension chains, then highlights the point nearest
        /// the cursor together with its twin.
        /// </summary>
        public override void DrawOverlay(RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
        {
            if (ActiveDrawing == null)
            {
                return;
            }

            // XOR drawing is turned off so the wireframe colors are drawn as set.
            renderContext.EnableXOR(false);
            renderContext.SetColorWireframe(Color.White);

            if (AppService.ActiveElevation != null )
            {

                if (SnapPoints == null)
                {
                    return;
                }

                renderContext.SetLineSize(2);

                foreach (var snapPoint in SnapPoints)
                {
                    
                    // Selected points draw lime green and unselected points red, all at line size
                    // 2.
                    if (snapPoint.IsSelected)
                    {
                        renderContext.SetColorWireframe(Color.LimeGreen);

                    }
                    else
                    {
                        renderContext.SetColorWireframe(Color.Red);
                    }
                    DrawSnapPoint(snapPoint, ActiveDrawing);
                }

                // Color and line size return to white and 1 so later drawing starts from the
                // defaults.
                renderContext.SetColorWireframe(Color.White);
                renderContext.SetLineSize(1);

                // The dimension chains are refreshed on every repaint, so they follow selection
                // changes without a separate hook.
                UpdateDimensions();
            }

            // This is refreshed on every overlay draw and read by OnMouseDown, so a click acts on
            // the point nearest the cursor at the last repaint, and only within 20 px of it.
            currentSnapPoint = FindClosestPoint(SnapPoints, mouseScreenLocation, ActiveDrawing, maxSnapDistance: 20);

            if (currentSnapPoint != null)
            {
                DisplaySnappedVertex(currentSnapPoint, renderContext, ActiveDrawing);

                // The twin is the point with the same location but a different Y; a head and sill
                // pair at equal height finds no twin.
                var other=SnapPoints.FirstOrDefault(sp => sp.Y != currentSnapPoint.Y && sp.RelativeLocation == currentSnapPoint.RelativeLocation);

                if (other != null)
                {
                    DisplaySnappedVertex(other, renderContext, ActiveDrawing);
                }
            }
        }

        internal void ShowHeadReceptorSpliceLocations()
        {
            
        }

        /// <summary>
        /// Rebuilds the head and sill dimension chains from the X positions of the selected points,
        /// or clears a chain when it has no selected points.
        /// </summary>
        private void UpdateDimensions()
        {
            if (ActiveDrawing == null || ElevationMetadata == null || SnapPoints == null)
            {
                return;
            }

            // Get caulk gap positions
            var caulkLeft = ElevationMetadata.CaulkJoints?.Left ?? 0;
            var caulkRight = ElevationMetadata.CaulkJoints?.Right ?? 0;
            // Both caulk positions join every chain: FrameWidth 3000 with caulk 10 on each side
            // gives 10 and 2990. Without CaulkJoints they are 0 and FrameWidth.
            double[] caulkGaps = { caulkLeft, ElevationMetadata.FrameWidth - caulkRight };

            // Update head dimensions for selected head splice points
            var headPoints = SnapPoints.Where(p => p.IsSelected && p.IsHead).ToList();
            if (headPoints.Count > 0)
            {
                // The chain runs through the selected head X values plus the caulk gaps, placed
                // relative to the average Y of those points.
                var headDimensionPoints = headPoints.Select(p => p.X).Concat(caulkGaps);
                _headDimensions.Update(ActiveDrawing, headDimensionPoints, headPoints.Average(p => p.Y), DIM_LINE_OFFSET, Color.HotPink, FormatDistance);
            }
            else
            {
                _headDimensions.Clear(ActiveDrawing);
            }

            // Update sill dimensions for selected sill splice points
            var sillPoints = SnapPoints.Where(p => p.IsSelected && !p.IsHead).ToList();
            if (sillPoints.Count > 0)
            {
                var sillDimensionPoints = sillPoints.Select(p => p.X).Concat(caulkGaps);
                // A negative offset places the sill chain below the sill points.
                _sillDimensions.Update(ActiveDrawing, sillDimensionPoints, sillPoints.Average(p => p.Y), -DIM_LINE_OFFSET, Color.HotPink, FormatDistance);
            }
            else
            {
                _sillDimensions.Clear(ActiveDrawing);
            }
        }

        /// <summary>
        /// Edge points (t 0 or 1) draw as squares and centre points (t 0.5) as triangles; any other
        /// t draws nothing.
        /// </summary>
        public static void DrawSnapPoint(
            SnapPoint snapPoint,
            DrawingViewportLayout activeDrawing)
        {
            // The screen position is truncated to whole pixels for the square and triangle
            // helpers.
            Point3D screenVertex = activeDrawing.WorldToScreen(new Point3D(snapPoint.X, snapPoint.Y));

            var t = snapPoint.RelativeLocation.T;
            if (t == 0 || t == 1)
                activeDrawing.DrawSquare(
                    new System.Drawing.Point((int)screenVertex.X, (int)screenVertex.Y));
            else if (t == 0.5)
            {
                activeDrawing.DrawTriangle(
                    new System.Drawing.Point((int)screenVertex.X, (int)screenVertex.Y));
            }
        }

        /// <summary>
        /// Linear scan for the point whose screen position is nearest the mouse. With
        /// maxSnapDistance set, only strictly closer points count, so a point exactly 20 px away is
        /// ignored and the first point wins ties. Null means any distance, so the nearest point is
        /// returned whenever the list is non-empty.
        /// </summary>
        public static SnapPoint FindClosestPoint(List<SnapPoint> snapPoints, System.Drawing.Point mouseLocation, DrawingViewportLayout activeDrawing, double? maxSnapDistance = null)
        {
            if (snapPoints.Count == 0)
            {
                return null;
            }

            double maxDistance = maxSnapDistance ?? double.MaxValue;
            int? closestPointIndex = null;

            for (int count = 0; count < snapPoints.Count; count++)
            {
                SnapPoint snapPoint = snapPoints[count];

                Point3D screenPoint = activeDrawing.WorldToScreen(snapPoint);

                // Mouse Y is flipped against the viewport height to match the vertical orientation
                // of WorldToScreen's result; e.g. height 600 and mouse Y 100 give 500.
                Point2D mouse = new Point2D(mouseLocation.X, activeDrawing.Size.Height - mouseLocation.Y);

                var distance = Point2D.Distance(screenPoint, mouse);

                if (distance < maxDistance)
                {
                    closestPointIndex = count;
                    maxDistance = distance; // Set new minimum distance
                }
            }

            if (closestPointIndex.HasValue)
            {
                return snapPoints[closestPointIndex.Value];
            }

            return null;
        }

        /// <summary>
        /// Redraws one point thicker (line size 3), green when selected and cyan otherwise, with
        /// depth testing off so it shows over other geometry, then restores white and size 1.
        /// </summary>
        public static void DisplaySnappedVertex(SnapPoint snap, RenderContextBase renderContext, DrawingViewportLayout activeDrawing)
        {
            if (snap == null)
            {
                return;
            }

            renderContext.SetLineSize(3);
            if (snap.IsSelected)
            {
                renderContext.SetColorWireframe(Color.Green);
            }
            else
            {
                renderContext.SetColorWireframe(Color.Cyan);
            }

            renderContext.SetState(devDept.Graphics.depthStencilStateType.DepthTestOff, false);

            DrawSnapPoint(snap, activeDrawing);
            renderContext.SetColorWireframe(Color.White);
            renderContext.SetLineSize(1);
        }

        /// <summary>
        /// After base attachment the viewport's action mode is set to none.
        /// </summary>
        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            base.OnAttached(activeDrawing);
            activeDrawing.ActionMode = actionType.None;

        }

        /// <summary>
        /// Line weights are recomputed for the new zoom without rebuilding outlines or snap points.
        /// </summary>
        protected override void OnZoomChanged(object sender, double newZoomFactor)
        {
            base.OnZoomChanged(sender, newZoomFactor);
            RefreshSpliceLocationLineWeights();
        }

        /// <summary>
        /// Every LinearPath in TempEntities gets the zoom-adapted weight, whichever code added it.
        /// </summary>
        private void RefreshSpliceLocationLineWeights()
        {
            if (ActiveDrawing?.TempEntities == null) return;

            double zoomFactor = ActiveDrawing.CurrentZoomFactor;

            foreach (Entity entity in ActiveDrawing.TempEntities)
            {
                if (entity is LinearPath lp)
                {
                    double adaptiveLineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor);
                    lp.LineWeight = (float)adaptiveLineWeight;
                }
            }
        }

        /// <summary>
        /// Called when is detached from the current viewport
        /// </summary>
        public override void OnDetached()
        {
            // With no drawing attached, this returns before base.OnDetached is reached.
            if (ActiveDrawing == null)
                return;

            ActiveDrawing.ActionMode = actionType.None;

            base.OnDetached();
        }
    }
}
