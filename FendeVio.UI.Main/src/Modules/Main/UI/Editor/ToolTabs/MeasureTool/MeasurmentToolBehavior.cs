/*
 * Two-point distance and angle measuring tool for a CAD drawing viewport. Once attached it hooks
 * mouse and key events on the drawing. Each DrawOverlay pass works out the cursor's world
 * position, snapping it to a nearby point when one is close, and stores it in WorldLocation.
 * OnMouseDown reads that value, so clicks land on whatever was last drawn. PointsClicked moves
 * through 0, 1 and 2 as Start and End are picked, and Escape walks it back; at 0, Escape raises
 * EscapePressed and detaches the tool. _userSettingsService is not set by the constructor and must
 * be assigned before OnAttached or OnMouseEnter runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FendeVio.Modules.Main.UI.Cad;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System.Drawing;
using Point = System.Drawing.Point;
using FendeVio.Modules.Main.Services;
using Newtonsoft.Json;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Util;
using FendeVio.Core.Metadata;
using System.Windows.Controls;
using FendeVio.Modules.Main.Utils;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Rake;
using Prism.Events;
using Fract = FendeVio.Core.Metadata.Fract;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.MeasureTool
{
    public class MeasurmentToolBehavior : DrawingSelectionBehavior
    {
        /// <summary>
        /// Read in OnAttached and OnMouseEnter to reload the fraction/decimal setting, so it must
        /// be assigned before either runs.
        /// </summary>
        public ILocalUserSettingsService _userSettingsService;
        private readonly Notifier _toaster;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Controls only the X/Y coordinate label near the cursor, and is reloaded from local
        /// settings.
        /// </summary>
        public bool IsFraction { get; private set; }
        /// <summary>
        /// Controls only the length text; it starts from the constructor argument and then follows
        /// FractionDecimalChangedEvent.
        /// </summary>
        bool _isFraction { get; set; }
        /// <summary>
        /// Clicks set only X and Y on Start and End, so Z keeps whatever value the point already
        /// had.
        /// </summary>
        public Point3D Start { get; set; } = new Point3D();
        public Point3D End { get; set; } = new Point3D();
        /// <summary>
        /// When true, the full text goes to the bottom-right corner and only the measurement sits
        /// by the cursor. When false, everything is drawn by the cursor. The V key toggles it.
        /// </summary>
        public bool ScreenFixText { get; set; } = true;

        public event EventHandler<SubmitRakeArgs> SubmitMeasurment;
        public event EventHandler<SubmitRakeArgs> UpdateMouseData;
        /// <summary>
        /// Raised by StepBack when Escape is pressed with no points picked, just before the tool
        /// detaches.
        /// </summary>
        public event EventHandler EscapePressed;

        public MeasurmentToolBehavior(Notifier toaster, bool isFraction, IEventAggregator eventAggregator)
        {
            _toaster = toaster;
            _isFraction = isFraction;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Resets click and snap state and reads the display setting before hooking events. A null
        /// drawing leaves the tool unhooked.
        /// </summary>
        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            ActiveDrawing = activeDrawing;
            if (activeDrawing == null)
                return;

            this.PointsClicked = 0;
            this.WorldLocation = new Point3D();
            this.SnapPoints = new List<SnapPoint>();
            this.Snapping = new Snapping();
            // A missing setting defaults to "Fraction"; any other stored value means decimal
            // display.
            IsFraction = (string)_userSettingsService.LoadLocalSetting("fractionSetting", "Fraction") == "Fraction" ? true : false;

            Activate();
        }


        /// <summary>
        /// Handlers are added with +=, so each Activate has to be matched by exactly one Deactivate
        /// or events will fire more than once.
        /// </summary>
        public void Activate()
        {
            if (ActiveDrawing == null)
                return;

            ActiveDrawing.Selection.Color = System.Drawing.Color.Green;
            ActiveDrawing.MouseDown += OnMouseDown;
            ActiveDrawing.MouseLeave += OnMouseLeave;
            ActiveDrawing.MouseEnter += OnMouseEnter;
            ActiveDrawing.KeyDown += OnKeyDown;
            ActiveDrawing.KeyUp += OnKeyUp;

            // Only _isFraction follows this event; IsFraction is updated only from local settings.
            _eventAggregator.GetEvent<FractionDecimalChangedEvent>().Subscribe(UpdateFraction);

            PointsClicked = 0;
            ActiveCursor = true;
        }

        private void UpdateFraction(bool b)
        {
            _isFraction = b;
        }

        public bool ActiveCursor { get; set; }
        public int PointsClicked { get; set; }
        public double Length { get; set; }
        private Snapping Snapping { get; set; }
        public bool DisableSnapping { get; set; }
        public bool UseRadians { get; set; }
        private List<SnapPoint> SnapPoints { get; set; }
        private SnapPoint SnapPoint { get; set; }
        public Point3D WorldLocation { get; set; }
        public bool IsSnapping { get; private set; } = false;

        /// <summary>
        /// Click 1 stores Start and click 2 stores End. Later clicks change nothing because the
        /// count stays at 2. For example, with WorldLocation snapped to (10, 5), the first click
        /// sets Start to (10, 5).
        /// </summary>
        public override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            double x = WorldLocation.X;
            double y = WorldLocation.Y;

            if (PointsClicked == 0)
            {
                Start.X = x;
                Start.Y = y;
            }
            else if (PointsClicked == 1)
            {
                End.X = x;
                End.Y = y;
            }

            if (PointsClicked < 2)
                PointsClicked++;

            if (ActiveDrawing != null)
                ActiveDrawing.Invalidate();

        }

        /// <summary>
        /// Clearing ActiveCursor hides the rubber-band line, cursor mark and coordinate label until
        /// the mouse comes back.
        /// </summary>
        public void OnMouseLeave(object sender, EventArgs e)
        {
            ActiveCursor = false;
            if (ActiveDrawing != null)
                ActiveDrawing.Invalidate();
        }

        public void OnMouseEnter(object sender, EventArgs e)
        {
            // Reloads the setting on each entry so a change made elsewhere shows up in the
            // coordinate label.
            IsFraction = (string)_userSettingsService.LoadLocalSetting("fractionSetting", "Fraction") == "Fraction" ? true : false;
            ActiveCursor = true;
            if (ActiveDrawing != null)
                ActiveDrawing.Invalidate();

        }

        /// <summary>
        /// LeftCtrl turns snapping off only while it is held; OnKeyUp turns it back on. V and D
        /// toggle the text layout and the angle unit.
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                StepBack(e);
                return;
            }
            if (e.Key.Equals(Key.LeftCtrl))
            {
                DisableSnapping = true; return;
            }
            if (e.Key.Equals(Key.C))
            {
                CopyLength();
                return;
            }
            if (e.Key.Equals(Key.V))
            {
                if (ScreenFixText)
                {
                    ScreenFixText = false;
                    return;
                }
                ScreenFixText = true;
                return;
            }
            if (e.Key.Equals(Key.D))
            {
                if (UseRadians)
                {
                    UseRadians = false;
                    return;
                }
                UseRadians = true;
                return;
            }
        }

        /// <summary>
        /// Copies the last Length computed by DrawOverlay as a plain decimal string, even in
        /// fraction mode. With no points picked, this is the previous value or 0.
        /// </summary>
        private void CopyLength()
        {
            _toaster.ShowSuccess(string.Format("{0} Copied to ClipBoard", Length));
            System.Windows.Forms.Clipboard.SetText(Length.ToString());
        }
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e == null) return;
            if (e.Key.Equals(Key.LeftCtrl))
            {
                DisableSnapping = false; return;
            }
        }

        /// <summary>
        /// With 2 points, dropping End returns the tool to the live rubber band from Start. With 1
        /// point, everything is cleared. With 0 points, the tool raises EscapePressed and detaches.
        /// </summary>
        public void StepBack(KeyEventArgs e)
        {
            if (ActiveDrawing == null)
                return;

            if (e == null)
                return;
            if (this.PointsClicked == 2)
            {
                PointsClicked = 1;
                End = new Point3D();
                return;
            }
            if (this.PointsClicked == 1)
            {
                PointsClicked = 0;
                Start = new Point3D();
                End = new Point3D();
                SnapPoint = null;
                PointsClicked = 0;
                ActiveDrawing.Invalidate();
                return;
            }

            EscapePressed?.Invoke(this, e);

            Deactivate();
        }

        /// <summary>
        /// Entity selection is not part of this tool; these base overrides throw if they are ever
        /// called.
        /// </summary>
        public override void HighlightSelectableEntities()
        {
            throw new NotSupportedException();
        }

        protected override void OnEntityDeselected(Entity entity)
        {
            throw new NotSupportedException();
        }

        protected override void OnEntitySelected(Entity entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reverses Activate and resets the click count. Start and End keep their values until the
        /// next clicks overwrite them.
        /// </summary>
        internal void Deactivate()
        {
            if (ActiveDrawing == null)
                return;

            _eventAggregator.GetEvent<FractionDecimalChangedEvent>().Unsubscribe(UpdateFraction);
            ActiveDrawing.MouseDown -= OnMouseDown;
            ActiveDrawing.MouseLeave -= OnMouseLeave;
            ActiveDrawing.MouseEnter -= OnMouseEnter;
            ActiveDrawing.KeyDown -= OnKeyDown;
            ActiveDrawing.KeyUp -= OnKeyUp;

            PointsClicked = 0;
            ActiveCursor = false;
            ActiveDrawing.Invalidate();

        }

        /// <summary>
        /// Runs on every overlay redraw. It updates WorldLocation, snapping and Length, and draws
        /// the marks and text for the current number of picked points.
        /// </summary>
        public override void DrawOverlay(RenderContextBase renderContext, Point mouseScreenLocation, Point3D mouseWorldLocation)
        {
            if (ActiveDrawing == null)
                return;

            IsSnapping = false;
            // The Y coordinate is flipped against the viewport height before the snap lookup. For
            // example, with a height of 600, a y of 100 becomes 500.
            mouseScreenLocation.Y = ActiveDrawing.Size.Height - mouseScreenLocation.Y;
            Point3D mScreenLocation = new Point3D(mouseScreenLocation.X, mouseScreenLocation.Y);
            WorldLocation = mouseWorldLocation;

            renderContext.EnableXOR(true);

            SnapPoint = null;

            // Every candidate is marked, but only the first one from OrderedByDistance is
            // considered for snapping.
            SnapPoints = Snapping.GetSnapPoints(mouseScreenLocation, ActiveDrawing, ElevationMetadata);
            if (SnapPoints != null && SnapPoints.Count > 0)
            {
                foreach (SnapPoint pt in SnapPoints)
                {
                    Snapping.DisplaySnappedVertex(pt, ActiveDrawing);
                }

                List<SnapPoint> sortByDistance = Snapping.OrderedByDistance(SnapPoints, WorldLocation, ActiveDrawing);
                SnapPoint = sortByDistance[0];

                if (SnapPoint != null)
                {
                    Point3D snapPointScreenPos = ActiveDrawing.WorldToScreen(SnapPoint);
                    Point3D mouseScreenPos = ActiveDrawing.WorldToScreen(WorldLocation);
                    double distance = snapPointScreenPos.DistanceTo(mouseScreenPos);
                    // A snap is used only within 50 screen pixels. At 30 px the cursor jumps to
                    // the point; at 60 px it does not. Holding Ctrl still shows the red mark but
                    // keeps the raw cursor position.
                    if (distance <= 50)
                    {
                        Snapping.DisplaySnappedVertex(SnapPoint, ActiveDrawing, Color.Red);
                        if (!this.DisableSnapping)
                        {
                            WorldLocation = SnapPoint;
                            IsSnapping = true;
                        }
                    }
                }
            }

            renderContext.SetLineSize(4, true, false);
            renderContext.SetColorWireframe(Color.Red, false);

            var metadata = AppService.JobDataCache.Elevations[AppService.ActiveElevation.Id].Metadata;
            
            // With one point picked, the line, Length and angle follow the live cursor, so the
            // values change on every redraw.
            if (PointsClicked == 1)
            {
                Point3D s = ActiveDrawing.WorldToScreen(new Point3D(Start.X, Start.Y));
                if (ActiveCursor)
                {

                    renderContext.DrawLine(new Point2D(s.X, s.Y), new Point2D(ActiveDrawing.WorldToScreen(WorldLocation).X, ActiveDrawing.WorldToScreen(WorldLocation).Y));
                }
                DrawPositionMark(new Point3D(Start.X, Start.Y), renderContext, 20);

                
                Length = Math.Round(new Point3D(Start.X, Start.Y).DistanceTo(WorldLocation), 6);
                string lengthTextOutput = string.Format("Length: {0}", Math.Round(Length, 6));
                if (_isFraction)
                {
                    lengthTextOutput = "Length: " + Fract.MakeFraction(Length, false, 64);
                }

                // Degrees are rounded to whole numbers, while radians keep 6 decimals. For
                // example, 0.785398 rad is shown as 45°.
                double angle = new Vector3D(Start, WorldLocation).Angle;
                if (UseRadians)
                {
                    lengthTextOutput += string.Format("\r\nAngle: {0} rad", Math.Round(angle, 6));
                }
                else
                {
                    double angleToDegrees = Math.Round(angle * 180 / System.Math.PI, 0);
                    lengthTextOutput += string.Format("\r\nAngle: {0}°", angleToDegrees);
                }

                if (ScreenFixText)
                {
                    DrawTextInBottomRight(lengthTextOutput + "\r\nEsc = Undo\r\nHold LeftCtrl = Disable Magnet");
                    DrawTextNextToCursor(lengthTextOutput, ScreenFixText, WorldLocation);
                }
                else
                {
                    DrawTextNextToCursor(lengthTextOutput + "\r\nEsc = Undo\r\nHold LeftCtrl = Disable Magnet", ScreenFixText, WorldLocation);
                }
            }
            // With both points fixed, the line and text no longer follow the mouse, and the label
            // is anchored at End.
            if (PointsClicked == 2)
            {
                Point3D s = ActiveDrawing.WorldToScreen(Start);
                Point3D e = ActiveDrawing.WorldToScreen(End);
                DrawPositionMark(Start, renderContext, 20);
                DrawPositionMark(End, renderContext, 20);
                renderContext.DrawLine(new Point2D(s.X, s.Y), new Point2D(e.X, e.Y));


                Length = Math.Round(Start.DistanceTo(End), 6);
                string lengthTextOutput = string.Format("Length: {0}", Math.Round(Length, 6));

                if (_isFraction)
                {
                    string x = Fract.MakeFraction(Length, false, 64);
                    lengthTextOutput = "Length: " + x;
                }

                double angle = new Vector3D(Start, End).Angle;
                if (UseRadians)
                {
                    lengthTextOutput += string.Format("\r\nAngle: {0} rad", Math.Round(angle, 6));
                }
                else
                {
                    double angleToDegrees = Math.Round(angle * 180 / System.Math.PI, 0);
                    lengthTextOutput += string.Format("\r\nAngle: {0}°", angleToDegrees);
                }

                if (ScreenFixText)
                {
                    DrawTextInBottomRight(lengthTextOutput + "\r\nEsc = Undo\r\nC = Copy\r\nD = Deg/Rad");
                    DrawTextNextToCursor(lengthTextOutput, ScreenFixText, End);

                }
                else
                {
                    DrawTextNextToCursor(lengthTextOutput + "\r\nEsc = Undo\r\nC = Copy", ScreenFixText, End);
                }
            }

            // The cursor mark and coordinate label are shown only while picking points and while
            // the mouse is over the drawing.
            if (PointsClicked < 2 && ActiveCursor)
            {
                DrawPositionMark(WorldLocation, renderContext, 20);
                if (PointsClicked == 0)
                {
                    string x = "Press Esc to Exit Tool\r\nHold LeftCtrl = Disable Magnet";

                    if (ScreenFixText)
                    {
                        DrawTextInBottomRight(x);
                        DrawTextNextToCursor(string.Empty, ScreenFixText, WorldLocation);
                    }
                    else
                    {
                        DrawTextNextToCursor(x, ScreenFixText, WorldLocation);
                    }
                }

                double x1 = 0;
                double y1 = 0;
                Color color = Color.Orange;
                // A snapped position is shown in red and the raw mouse position in orange. Both go
                // through MathEx.RoundTo32nd before formatting.
                if (IsSnapping && !this.DisableSnapping)
                {
                    x1 = MathEx.RoundTo32nd(WorldLocation.X);
                    y1 = MathEx.RoundTo32nd(WorldLocation.Y);
                    color = Color.Red;
                }
                else
                {
                    x1 = MathEx.RoundTo32nd(mouseWorldLocation.X);
                    y1 = MathEx.RoundTo32nd(mouseWorldLocation.Y);
                }

                // Decimal mode truncates to two places toward zero. For example, 12.349 becomes
                // 1234.9, then 1234, then 12.34.
                string x2 = IsFraction ? ConvertDoubleToInches(x1) : (Math.Truncate((x1 * 100)) / 100).ToString();
                string y2 = IsFraction ? ConvertDoubleToInches(y1) : (Math.Truncate((y1 * 100)) / 100).ToString();

                // The label is offset 25 pixels right and down from the cursor's screen position.
                ActiveDrawing.DrawTextOutlined((int)ActiveDrawing.WorldToScreen(WorldLocation).X + 25, (int)ActiveDrawing.WorldToScreen(WorldLocation).Y + 25,
                   "X = " + x2 + ", Y = " + y2, new Font("Tahoma", 14), color, Color.Black, 2, ContentAlignment.BottomLeft);
            }


        }

        /// <summary>
        /// Rounds with MathEx.RoundTo64th, formats the value through FractionConverter and appends
        /// an inch mark.
        /// </summary>
        public string ConvertDoubleToInches(double input)
        {
            return FractionConverter.Convert(Convert.ToDecimal(MathEx.RoundTo64th(input)), false, Convert.ToDecimal(0.015625)) + @"""";
        }
    }
}
