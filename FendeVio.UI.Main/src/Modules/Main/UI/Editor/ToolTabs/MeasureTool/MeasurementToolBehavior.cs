using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.MeasureTool
{
    /// <summary>
    /// Chained distance measurement: every left click adds a point to the chain and the readout
    /// shows ΔX / ΔY / distance / angle of the current segment, plus a running total for longer chains.
    /// Snaps to model geometry (End / Mid / Center / Nearest / Quad / Point).
    ///
    /// <para>The readout is delivered to the host via <see cref="ReadoutChanged"/>, which the
    /// toolbar button uses to update its inline counter.</para>
    /// </summary>
    public class MeasurementToolBehavior : DrawingSelectionBehavior
    {
        private Snapping Snapping { get; set; } = new Snapping();

        // Committed chain points, in click order.
        private readonly List<Point3D> _points = new List<Point3D>();

        // MOUSE WORLD POSITION. Always use "World" suffix when working with world coordinates.
        private Point3D WorldLocation { get; set; } = new Point3D();

        private bool ActiveCursor { get; set; }

        private readonly Notifier _toaster;

        private static readonly Color OverlayColor = Color.FromArgb(255, 255, 140, 0);

        public MeasurementToolBehavior(Notifier toaster)
        {
            _toaster = toaster;
        }

        /// <summary>
        /// Fires whenever the live readout text changes — null when nothing should be displayed,
        /// otherwise a multi-line string with ΔX / ΔY / dist / angle and (for chains) a Total line.
        /// </summary>
        public Action<string> ReadoutChanged { get; set; }

        public event EventHandler EscapePressed;

        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            base.OnAttached(activeDrawing);

            // Without a drawing there is nothing to hook, so the state reset and handler wiring
            // are skipped; OnDetached checks the drawing again before unhooking.
            if (ActiveDrawing == null) return;

            // A fresh Snapping instance per attach keeps snap state from an earlier session out of
            // the new one.
            Snapping = new Snapping();
            _points.Clear();
            WorldLocation = new Point3D();
            ActiveCursor = true;

            ActiveDrawing.MouseLeave += OnMouseLeave;
            ActiveDrawing.MouseEnter += OnMouseEnter;
            ActiveDrawing.KeyDown += OnKeyDown;
            ActiveDrawing.KeyUp += OnKeyUp;

            // Focus is needed so Escape, C, Ctrl, Z and X reach the KeyDown handler without the
            // user first clicking the drawing.
            ActiveDrawing.Focus();
        }

        public override void OnDetached()
        {
            if (ActiveDrawing != null)
            {
                ActiveDrawing.MouseLeave -= OnMouseLeave;
                ActiveDrawing.MouseEnter -= OnMouseEnter;
                ActiveDrawing.KeyDown -= OnKeyDown;
                ActiveDrawing.KeyUp -= OnKeyUp;
            }

            // Points are cleared on detach as well as on attach, so a tool reused later starts
            // with an empty chain.
            _points.Clear();
            ActiveCursor = false;
            // Publishing null lets the host clear its readout counter when the tool is left.
            PublishReadout(null);

            base.OnDetached();
        }

        public override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only LMB adds points; RMB is left to the viewport's pan/rotate behavior.
            if (e.LeftButton != MouseButtonState.Pressed) return;

            // The cursor position is cloned because DrawOverlay keeps writing X or Y into
            // WorldLocation in place; storing the same instance would let the next frame move a
            // committed point.
            _points.Add((Point3D)WorldLocation.Clone());
            ((Workspace)ActiveDrawing)?.Invalidate();
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            ActiveCursor = false;
            // With under two points the only reading depends on the cursor, which is now outside,
            // so the readout is cleared.
            if (_points.Count < 2)
                PublishReadout(null);
            // For the chain case, leave the most recent finalized reading visible so the user
            // can still read the last segment's dimensions after the cursor leaves.
            else
                PublishReadout(BuildReadoutText(string.Empty));

            ((Workspace)ActiveDrawing)?.Invalidate();
        }

        /// <summary>
        /// Re-arms the cursor so a previously "left" session resumes showing the preview.
        /// </summary>
        private void OnMouseEnter(object sender, EventArgs e)
        {
            ActiveCursor = true;
            ((Workspace)ActiveDrawing)?.Invalidate();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape removes the last point; with no points left it is passed on to the host.
            switch (e.Key)
            {
                case Key.Escape:
                    // Undo removes one point per press; the host only sees Escape once the chain
                    // is empty, so one press never cancels a chain and leaves the tool at once.
                    if (_points.Count > 0)
                    {
                        _points.RemoveAt(_points.Count - 1);
                        ((Workspace)ActiveDrawing)?.Invalidate();
                    }
                    else
                    {
                        EscapePressed?.Invoke(this, e);
                    }

                    break;
                case Key.C:
                    CopyLength();
                    break;
                // Ctrl, Z and X are polled with Keyboard.IsKeyDown in DrawOverlay; a redraw is
                // forced here because no mouse move may follow the key press.
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.Z:
                case Key.X:
                    // Modifier held — refresh the preview so adjustment + color react immediately.
                    ((Workspace)ActiveDrawing)?.Invalidate();
                    break;
            }
        }

        // Without a KeyUp the "align" and snap-color cues would stick after releasing the modifier.
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.Z:
                case Key.X:
                    ((Workspace)ActiveDrawing)?.Invalidate();
                    break;
            }
        }

        public override void HighlightSelectableEntities()
        {
        }

        protected override void OnEntityDeselected(Entity entity)
        {
        }

        protected override void OnEntitySelected(Entity entity)
        {
        }

        public override void DrawOverlay(RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
        {
            if (ActiveDrawing == null) return;

            // WorldLocation is refreshed every frame and then changed by snap and axis lock, so a
            // click always commits the last adjusted position, not the raw mouse point.
            WorldLocation = (Point3D)mouseWorldLocation.Clone();

            var specialCursor = string.Empty;
            var alignedLockX = false;
            var alignedLockY = false;
            var hasActiveSnap = false;

            // Ctrl held: user is placing the point freely, so skip snap / soft align.
            var adjust = ActiveCursor
                         && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));

            // Y/X-LOCK HOLD. Only meaningful once at least one point has been placed.
            var ctrlY = _points.Count > 0 && Keyboard.IsKeyDown(Key.Z);
            var ctrlX = _points.Count > 0 && Keyboard.IsKeyDown(Key.X);

            if (ActiveCursor)
            {
                // OBJECT SNAPPING.
                if (!adjust)
                {
                    var mouseLocation = mouseScreenLocation;
                    // Screen Y runs downward in WPF but the snapping calls take a bottom-up Y, so
                    // the row is flipped against the viewport height; a click at Y=10 in a 600 px
                    // viewport becomes Y=590.
                    mouseLocation.Y = ActiveDrawing.Size.Height - mouseScreenLocation.Y;

                    var entitiesUnderCursor = Snapping.GetEntitiesUnderCursor(mouseLocation, ActiveDrawing);
                    var snapPoints = Snapping.GetSnapPoints(
                        mouseLocation, ActiveDrawing, ElevationMetadata,
                        false, false, entitiesUnderCursor);

                    var snapPoint = Snapping.ResolveSnap(snapPoints, WorldLocation, ActiveDrawing,
                        ElevationMetadata?.ElevationRegion, null, null, 25,
                        entitiesUnderCursor);

                    if (snapPoint != null)
                    {
                        Snapping.DisplaySnappedVertex(snapPoint, ActiveDrawing, OverlayColor);
                        WorldLocation = (Point3D)snapPoint.Clone();
                        specialCursor = SnapTypeLabel(snapPoint.Type);
                        hasActiveSnap = true;
                    }
                }

                // AXIS LOCK / SOFT ALIGN. Only kicks in once we have at least one committed point
                //    to align against.
                if (_points.Count > 0)
                {
                    var last = _points[_points.Count - 1];
                    // Z takes priority over X when both are held; only one axis is ever locked, so
                    // the cursor is never forced onto the last point itself.
                    if (ctrlY)
                    {
                        WorldLocation.Y = last.Y;
                        alignedLockY = true;
                    }
                    else if (ctrlX)
                    {
                        WorldLocation.X = last.X;
                        alignedLockX = true;
                    }
                    else if (!hasActiveSnap && !adjust)
                    {
                        ApplySoftAlign(last, ref alignedLockX, ref alignedLockY);
                    }
                }
            }

            // DRAWING: chain preview lines, stipple preview, endpoint markers, readout.
            renderContext.SetColorWireframe(OverlayColor);
            renderContext.SetLineSize(2, true);
            DrawChainLines(renderContext);

            // Only show the guide line while an axis lock (Z, X or soft align) is active.
            if (alignedLockX || alignedLockY)
            {
                // Guide is anchored to the last committed point
                var anchor = _points.Count > 0 ? _points[_points.Count - 1] : WorldLocation;
                DrawAlignmentGuide(renderContext, anchor, alignedLockX);
            }

            // No points: no readout. Cursor away: only a finished segment is shown.
            if (_points.Count == 0)
            {
                // Also clears a readout left over after Escape removes the last point.
                PublishReadout(null);
            }
            else if (!ActiveCursor)
            {
                // Same rule as on mouse leave, applied every frame so the readout stays steady
                // while the cursor is outside.
                PublishReadout(_points.Count < 2 ? null : BuildReadoutText(string.Empty));
            }
            else
            {
                // The Aligned tag joins any snap label, e.g. "End + Aligned" when Z is held on a
                // snapped end point.
                if (alignedLockX || alignedLockY) specialCursor = AppendSnapLabel(specialCursor, "Aligned");
                PublishReadout(BuildReadoutText(specialCursor));
            }
        }

        /// <summary>
        /// Detect axis-lock candidates near the cursor by projecting both points to screen space
        /// and comparing X / Y deltas against a small threshold.
        /// </summary>
        private void ApplySoftAlign(Point3D last, ref bool alignedLockX, ref bool alignedLockY)
        {
            if (ActiveDrawing == null) return;

            var lastScreen = ActiveDrawing.WorldToScreen(last);
            var curScreen = (Point2D)ActiveDrawing.WorldToScreen(WorldLocation);

            var dx = System.Math.Abs(curScreen.X - lastScreen.X);
            var dy = System.Math.Abs(curScreen.Y - lastScreen.Y);
            // Screen pixels, so the align zone stays the same size on screen at any zoom.
            const double threshold = 60d;

            // The axis nearer to the cursor wins: dx = 30 and dy = 50 locks X (vertical guide); dx
            // = 80 and dy = 40 locks Y. With both over 60 px nothing is aligned. A tie goes to X.
            if (dx <= threshold && dx <= dy)
            {
                WorldLocation.X = last.X;
                alignedLockX = true;
            }
            else if (dy <= threshold)
            {
                WorldLocation.Y = last.Y;
                alignedLockY = true;
            }
        }

        /// <summary>
        /// Draws a stippled guide line across the whole viewport through the anchor, vertical for an
        /// X lock and horizontal otherwise.
        /// </summary>
        private void DrawAlignmentGuide(RenderContextBase renderContext, Point3D origin, bool lockX)
        {
            if (ActiveDrawing == null) return;

            var anchor = ActiveDrawing.WorldToScreen(origin);

            renderContext.SetColorWireframe(OverlayColor);
            renderContext.SetLineSize(1f, true);

            var camera = ActiveDrawing.ActiveViewport?.Camera;
            if (camera != null)
            {
                // The stipple needs the camera; without one the line is drawn solid rather than
                // skipped.
                renderContext.SetLineStipple(1, 0x000F, camera);
                renderContext.EnableLineStipple(true);
            }

            if (lockX)
                renderContext.DrawLine(new Point3D(anchor.X, 0), new Point3D(anchor.X, ActiveDrawing.Size.Height));
            else
                renderContext.DrawLine(new Point3D(0, anchor.Y), new Point3D(ActiveDrawing.Size.Width, anchor.Y));

            if (camera != null)
                renderContext.EnableLineStipple(false);
        }

        /// <summary>
        /// A solid line per consecutive pair of committed points, a stippled rubberband from the last
        /// point to the cursor, and position marks at every chain point and at the cursor.
        /// </summary>
        private void DrawChainLines(RenderContextBase renderContext)
        {
            if (ActiveDrawing == null) return;

            // Draw one connected chain; the segment from the last point to the cursor is dashed.
            for (var i = 0; i < _points.Count; i++)
            {
                var from = ActiveDrawing.WorldToScreen(_points[i]);
                // The last point connects to the cursor, so with one point only the rubberband is
                // drawn.
                var to = i == _points.Count - 1 ? WorldLocation : _points[i + 1];
                var toScreen = ActiveDrawing.WorldToScreen(to);

                if (i == _points.Count - 1)
                {
                    var camera = ActiveDrawing.ActiveViewport?.Camera;
                    if (camera != null)
                    {
                        renderContext.SetLineStipple(1, 0x000F, camera);
                        renderContext.EnableLineStipple(true);
                    }

                    renderContext.DrawLine(from, toScreen);

                    if (camera != null)
                        renderContext.EnableLineStipple(false);
                }
                else
                {
                    renderContext.DrawLine(from, toScreen);
                }

                DrawPositionMark(_points[i], renderContext, 20d);
            }

            // The cursor mark is drawn even with no points, so the snapped or aligned position is
            // visible before the first click.
            DrawPositionMark(WorldLocation, renderContext, 20d);
        }

        /// <summary>
        /// Builds the multi-line readout block: ΔX / ΔY on one line, distance / angle on the next.
        /// After 3+ committed clicks a third line shows the running total of summed segment lengths.
        /// </summary>
        private string BuildReadoutText(string snapLabel)
        {
            if (!TryGetReadoutSegment(out var from, out var to))
                return string.Empty;

            var dx = to.X - from.X;
            var dy = to.Y - from.Y;
            var dist = new Line(from, to).Length();
            // The angle is rounded to whole degrees from the segment vector's Angle in radians;
            // for example, 0.785 rad shows as 45°.
            var angle = System.Math.Round(new Vector3D(from, to).Angle * 180d / System.Math.PI, 0);

            var sb = new StringBuilder();
            sb.Append("ΔX ");
            sb.Append(FormatDelta(dx));
            sb.Append("    ΔY ");
            sb.AppendLine(FormatDelta(dy));

            sb.Append("dist ");
            sb.Append(FormatDistance(dist));
            sb.Append("    ");
            sb.Append(angle);
            sb.Append("°");

            // Total appears from three points on, i.e. two or more committed segments; with two
            // points it would repeat dist.
            if (_points.Count > 2)
            {
                sb.AppendLine();
                sb.Append("Total ");
                sb.Append(FormatDistance(CommittedLength()));
            }

            if (!string.IsNullOrEmpty(snapLabel))
            {
                sb.AppendLine();
                sb.Append(snapLabel);
            }

            return sb.ToString();
        }

        /// <summary>
        /// C key: copies a length to the clipboard — start→cursor with one point, start→end with two,
        /// and the chain total with more.
        /// </summary>
        private void CopyLength()
        {
            if (_points.Count == 0) return;

            double length;
            if (_points.Count == 1)
            {
                if (!TryGetReadoutSegment(out var from, out var to))
                    return;

                length = new Line(from, to).Length();
            }
            else if (_points.Count == 2)
            {
                // With two points this equals the readout's dist, the only segment.
                length = new Line(_points[0], _points[1]).Length();
            }
            else
            {
                // With three or more points the chain total is copied; the live cursor segment is
                // never included.
                length = CommittedLength();
            }

            var text = FormatDistance(length);
            // The clipboard can be held by another process and SetText then throws; the error is
            // turned into a toast so a key press never crashes the viewer.
            try
            {
                Clipboard.SetText(text);
                _toaster.ShowSuccess($"{text} copied to clipboard");
            }
            catch (Exception)
            {
                _toaster.ShowError("Unable to copy to clipboard");
            }
        }

        private bool TryGetReadoutSegment(out Point3D from, out Point3D to)
        {
            if (_points.Count == 0)
            {
                from = new Point3D();
                to = new Point3D();
                return false;
            }

            if (_points.Count == 1)
            {
                from = _points[0];
                to = WorldLocation;
                return true;
            }

            // With two or more points the readout shows the last committed segment, not last point
            // to cursor; the cursor segment is only measured while a single point exists.
            from = _points[_points.Count - 2];
            to = _points[_points.Count - 1];
            return true;
        }

        /// <summary>
        /// Sum of consecutive chain segments using committed points (never the live cursor).
        /// </summary>
        private double CommittedLength()
        {
            // A LinearPath needs at least two vertices; fewer means no segment, so the total is
            // zero.
            if (_points.Count < 2)
                return 0;

            var pts = new LinearPath(_points);
            return pts.Length();
        }

        private string FormatDelta(double value)
        {
            // The absolute value is formatted and the sign added here, so the magnitude is
            // rendered the same way for either direction.
            var formatted = FormatDistance(System.Math.Abs(value));
            return value < 0 ? "-" + formatted : formatted;
        }

        private void PublishReadout(string text)
        {
            ReadoutChanged?.Invoke(text);
        }

        private static string SnapTypeLabel(objectSnapType type)
        {
            switch (type)
            {
                case objectSnapType.End:
                    return "End";
                case objectSnapType.Mid:
                    return "Mid";
                case objectSnapType.Center:
                    return "Center";
                case objectSnapType.Nearest:
                    return "Nearest";
                case objectSnapType.Quad:
                    return "Quad";
                case objectSnapType.Point:
                    return "Point";
                default:
                    // Any other snap type gets no label, so only Aligned or nothing shows.
                    return string.Empty;
            }
        }

        private static string AppendSnapLabel(string current, string extra)
        {
            return string.IsNullOrEmpty(current)
                ? extra
                : $"{current} + {extra}";
        }
    }
}
