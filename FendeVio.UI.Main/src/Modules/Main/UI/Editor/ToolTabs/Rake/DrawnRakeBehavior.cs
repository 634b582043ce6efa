/*
 * Drives a two-click rake tool on an elevation drawing. An accepted first click fixes a start
 * point on the left or top edge of the rough opening, and an accepted second click fixes an end
 * point on the right or top edge; each accepted click raises SubmitRake with snapped world
 * coordinates. DrawOverlay snaps the mouse to the opening's edges whenever the overlay is drawn
 * and stores the result in SnappedWorldLocation, which the mouse handlers and UpdateRegion read
 * instead of the event position. PointsClicked selects what is drawn and validated, and ModifyID
 * excludes one existing rake command from the overlap checks. A translucent region previews the
 * area above the rake line.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using FendeVio.Core;
using FendeVio.Core.Metadata;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Controls;
using FendeVio.Modules.Main.Utils;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Rake
{
    public class DrawnRakeBehavior : DrawingSelectionBehavior
    {
        /// <summary>
        /// Raised by OnMouseDown only when the snapped point passes ValidStartPoint on the first
        /// click or ValidEndPoint on the second.
        /// </summary>
        public event EventHandler<SubmitRakeArgs> SubmitRake;
        /// <summary>
        /// Raised on every mouse move with the snapped location from the most recent DrawOverlay
        /// pass, not the raw cursor position.
        /// </summary>
        public event EventHandler<SubmitRakeArgs> UpdateMouseData;
        /// <summary>
        /// Raised from OnKeyDown for the Escape key; this class does not itself reset PointsClicked
        /// or the rake points in response.
        /// </summary>
        public event EventHandler EscapePressed;
        /// <summary>
        /// Start and end are world coordinates of the rake line; OnMouseDown stores StartX/StartY
        /// on the first click and EndX/EndY on the second, even when that click then fails
        /// validation.
        /// </summary>
        public double StartX { get; set; }
        public double StartY { get; set; }
        public double EndX { get; set; }
        public double EndY { get; set; }
        /// <summary>
        /// Number of accepted clicks: 0 before the start, 1 while choosing the end, 2 once both are
        /// set; OnMouseDown caps it at 2, and within this class only OnAttached resets it.
        /// </summary>
        public int PointsClicked { get; set; }

        /// <summary>
        /// Used to read the fractionSetting value, which chooses between fractional-inch and
        /// decimal coordinate labels.
        /// </summary>
        private ILocalUserSettingsService _userSettingsService;

        public DrawnRakeBehavior(ILocalUserSettingsService userSettingsService)
        {
            _userSettingsService = userSettingsService;
        }

        /// <summary>
        /// Written by DrawOverlay, which sets X and Y on the existing instance, so the object
        /// created in OnAttached is reused rather than replaced.
        /// </summary>
        public Point3D SnappedWorldLocation { get; set; }
        /// <summary>
        /// True while the mouse is over the drawing; when false, the rubber-band line, the cursor
        /// mark, the coordinate label and the first-click preview are not shown.
        /// </summary>
        public bool ActiveCursor { get; set; }
        public devDept.Eyeshot.Entities.Region RakePreview { get; set; }
        public Color ValidRakeColor { get; set; }
        public Color InvalidRakeColor { get; set; }
        /// <summary>
        /// Rough opening size, panels and entrances of the active elevation, read from
        /// JobDataCache; only OnAttached and UpdateDrawingMetadata refresh it.
        /// </summary>
        public ElevationMetadata Metadata { get; set; }
        /// <summary>
        /// Id of the rake command being edited, or "0" for a new rake; the overlap checks skip the
        /// command with this Id, so an edited rake's saved span is not counted against it.
        /// </summary>
        public string ModifyID { get; set; }
        /// <summary>
        /// True when the fractionSetting value is "Fraction", which is also the default passed when
        /// loading it; it selects fractional-inch labels over two-decimal ones.
        /// </summary>
        public bool IsFraction { get; private set; }
        /// <summary>
        /// With a null drawing this stores null and returns, so no handlers are wired and no
        /// preview is created. Otherwise it resets PointsClicked to 0 and ModifyID to "0", so every
        /// attach begins a new rake.
        /// </summary>
        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            ActiveDrawing = activeDrawing;

            if (activeDrawing == null)
                return;

            ActiveDrawing.Selection.Color = Color.Green;

            ActiveDrawing.MouseDown += OnMouseDown;
            ActiveDrawing.MouseMove += OnMouseMove;
            ActiveDrawing.MouseLeave += OnMouseLeave;
            ActiveDrawing.MouseEnter += OnMouseEnter;
            ActiveDrawing.KeyDown += OnKeyDown;

            PointsClicked = 0;
            SnappedWorldLocation = new Point3D();
            ActiveCursor = false;
            // An alpha of 150 out of 255 makes both preview colors partly transparent over the
            // drawing.
            ValidRakeColor = Color.FromArgb(150, Color.FromName("Green"));
            InvalidRakeColor = Color.FromArgb(150, Color.FromName("Gray"));

            // Region preview
            RakePreview = devDept.Eyeshot.Entities.Region.CreatePolygon(new[]
            {
                new Point2D(0, 0),
                new Point2D(150, 0),
                new Point2D(100, 100),
                new Point2D(0, 100)
            });
            // The region needs four vertices because UpdateRegion overwrites Vertices[0] through
            // [3] in place; it starts hidden until UpdateRegion sets its visibility.
            RakePreview.Regen(0.01);
            RakePreview.Visible = false;
            RakePreview.Color = ValidRakeColor;
            // Kept in the viewport's temporary list rather than in Entities; OnDetached removes it
            // from that same list.
            ActiveDrawing.TempEntities.Add(RakePreview);
            // Loaded before any input is handled, because ValidStartPoint, ValidEndPoint,
            // UpdateRegion and DrawOverlay read the opening size from it.
            Metadata = AppService.JobDataCache.Elevations[AppService.ActiveElevation.Id].Metadata;
            ModifyID = "0";
            // Read here and again in every OnMouseEnter, so a changed setting takes effect the
            // next time the cursor enters the drawing.
            string setting = (string) _userSettingsService.LoadLocalSetting("fractionSetting", "Fraction");
            IsFraction = (setting == "Fraction") ? true : false;
        }

        /// <summary>
        /// Does nothing if no drawing is attached; otherwise it unsubscribes the same five handlers
        /// that OnAttached added, so the drawing's input no longer reaches this behavior.
        /// </summary>
        public override void OnDetached()
        {
            if (ActiveDrawing == null)
                return;

            ActiveDrawing.MouseDown -= OnMouseDown;
            ActiveDrawing.MouseMove -= OnMouseMove;
            ActiveDrawing.MouseLeave -= OnMouseLeave;
            ActiveDrawing.MouseEnter -= OnMouseEnter;
            ActiveDrawing.KeyDown -= OnKeyDown;

            RemoveHighlightedEntities();

            // RakePreview was added to TempEntities, not Entities, so it is removed from the
            // temp list.
            ActiveDrawing.TempEntities.Remove(RakePreview);

            ActiveDrawing = null;
            ModifyID = "0";
            
        }

        /// <summary>
        /// Uses the snapped location from the last DrawOverlay rather than e's position, so a click
        /// lands exactly on an edge the overlay snapped to. A rejected click still overwrites
        /// StartX/StartY or EndX/EndY but raises nothing and leaves PointsClicked as it was. At
        /// PointsClicked 2 no branch matches, so further clicks only repaint.
        /// </summary>
        public override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ignore right mouse down
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            

            double snappedWorldLocationX = SnappedWorldLocation.X;
            double snappedWorldLocationY = SnappedWorldLocation.Y;
            if (PointsClicked == 0)
            {
                StartX = snappedWorldLocationX;
                StartY = snappedWorldLocationY;
            }
            else if (PointsClicked == 1)
            {
                EndX = snappedWorldLocationX;
                EndY = snappedWorldLocationY;
            }
            // Example: in an opening 100 high with no other rakes, a first click snapped to (0,
            // 60) passes ValidStartPoint, raises SubmitRake(0, 60) and moves PointsClicked to 1; a
            // first click at (40, 60) is stored but rejected.
            if ((PointsClicked == 0 && ValidStartPoint(snappedWorldLocationX, snappedWorldLocationY)) ||
                    (PointsClicked == 1 && ValidEndPoint(StartX, StartY, snappedWorldLocationX, snappedWorldLocationY)))
            {
                SubmitRake?.Invoke(this, new SubmitRakeArgs(snappedWorldLocationX, snappedWorldLocationY));
                if (PointsClicked < 2)
                {
                    PointsClicked++;
                }
            }

            if (ActiveDrawing != null)
                ActiveDrawing.Invalidate();
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            double snappedWorldLocationX = SnappedWorldLocation.X;
            double snappedWorldLocationY = SnappedWorldLocation.Y;
            var rakeArgs = new SubmitRakeArgs(snappedWorldLocationX, snappedWorldLocationY);
            UpdateMouseData?.Invoke(this, rakeArgs);
        }

        /// <summary>
        /// Clears ActiveCursor and calls UpdateRegion directly, because the first-click preview's
        /// visibility depends on ActiveCursor.
        /// </summary>
        public void OnMouseLeave(object sender, EventArgs e)
        {
            ActiveCursor = false;
            if (ActiveDrawing != null)
            {
                ActiveDrawing.Invalidate();
                UpdateRegion();
            }
        }

        public void OnMouseEnter(object sender, EventArgs e)
        {
            ActiveCursor = true;
            if (ActiveDrawing != null)
            {
                ActiveDrawing.Invalidate();
            }
            string setting = (string) _userSettingsService.LoadLocalSetting("fractionSetting", "Fraction");
            IsFraction = (setting == "Fraction") ? true : false;
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                EscapePressed?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Snaps the cursor, then draws in screen space the rubber-band line, the crosshair marks
        /// at fixed points and at the cursor, and the coordinate label, and finally reshapes the
        /// preview through UpdateRegion. The wireframe color goes back to LightGray after each
        /// green section, so a later section turns green only when its own check passes.
        /// </summary>
        public override void DrawOverlay(RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
        {
            if (ActiveDrawing != null)
            { 

                // Flip the point on the Y axis (because all this is done in the screen coordinate system, which is upside down)
                mouseScreenLocation.Y = ActiveDrawing.Size.Height - mouseScreenLocation.Y;

                // New Position of Snapped Cursor
                SnappedWorldLocation.X = mouseWorldLocation.X;
                SnappedWorldLocation.Y = mouseWorldLocation.Y;

                // Snapping point for edges:
                Point3D origin = ActiveDrawing.WorldToScreen(new Point3D(0, 0));
                // Screen positions of the opening's corners; the band checks below use origin.Y as
                // the lower bound and topRight.Y as the upper bound for the flipped mouse Y.
                Point3D topRight = ActiveDrawing.WorldToScreen(new Point3D(Metadata.ActualRoughOpeningWidth, Metadata.RoughOpeningHeight));
                // The bands are in pixels, so the snap reach does not change with zoom: a mouse
                // less than 45 px outside or 20 px inside an edge snaps to it. With the left edge
                // at screen x 100, mouse x strictly between 55 and 120 snaps X to 0.
                int snapScreenW = 45;
                int snapScreenDistance = 20;
                // X snaps only within the opening's vertical extent plus the 45 px margin. The
                // right-edge test runs second, so where both bands overlap on a very narrow
                // opening, the right edge wins.
                if (mouseScreenLocation.Y > origin.Y-snapScreenW && mouseScreenLocation.Y < topRight.Y+snapScreenW)
                {
                    if (mouseScreenLocation.X > origin.X - snapScreenW && mouseScreenLocation.X < origin.X + snapScreenDistance)
                    {
                        SnappedWorldLocation.X = 0;
                    }
                    if (mouseScreenLocation.X < topRight.X + snapScreenW && mouseScreenLocation.X > topRight.X - snapScreenDistance)
                    {
                        SnappedWorldLocation.X = Metadata.ActualRoughOpeningWidth;
                    }
                }
                // Y snaps the same way within the horizontal extent: to 0 near the bottom and to
                // RoughOpeningHeight near the top, with the top winning where they overlap. X and
                // Y snap independently, so near a corner both coordinates snap to it.
                if (mouseScreenLocation.X > origin.X - snapScreenW && mouseScreenLocation.X < topRight.X + snapScreenW)
                {
                    if (mouseScreenLocation.Y > origin.Y - snapScreenW && mouseScreenLocation.Y < origin.Y + snapScreenDistance)
                    {
                        SnappedWorldLocation.Y = 0;
                    }
                    if (mouseScreenLocation.Y < topRight.Y + snapScreenW && mouseScreenLocation.Y > topRight.Y - snapScreenDistance)
                    {
                        SnappedWorldLocation.Y = Metadata.RoughOpeningHeight;
                    } 
                }
                
                // Taken from the snapped world point, so the marks and the label sit on the
                // snapped position rather than on the raw cursor.
                Point3D snappedScreenLocation = ActiveDrawing.WorldToScreen(SnappedWorldLocation);

                // Set Up Drawing Views
                renderContext.SetLineSize(4,true,false);
                renderContext.SetColorWireframe(Color.LightGray);

                if (ActiveDrawing == null)
                    return;

                // Start Point Clicked or Modifying Rake
                if (PointsClicked == 1)
                {
                    // The rubber-band line turns green only while the snapped cursor would be a
                    // valid end point; the start mark is always green because that point was
                    // already accepted.
                    Point3D startPoint3d = ActiveDrawing.WorldToScreen(new Point3D(StartX, StartY));
                    if (ValidEndPoint(StartX, StartY, SnappedWorldLocation.X, SnappedWorldLocation.Y))
                    {
                        renderContext.SetColorWireframe(Color.LightGreen);
                    }
                    if (ActiveCursor)
                    {
                        renderContext.DrawLine(new Point2D(startPoint3d.X, startPoint3d.Y), new Point2D(snappedScreenLocation.X, snappedScreenLocation.Y));
                    }
                    
                    renderContext.SetColorWireframe(Color.LightGreen);
                    DrawPositionMark(new Point3D(StartX, StartY), renderContext);
                    renderContext.SetColorWireframe(Color.LightGray);
                }
                // End Point Clicked
                if (PointsClicked == 2)
                {
                    // For a new rake (ModifyID "0") the finished line is always green; when
                    // editing, it is green only if the stored end still passes ValidEndPoint,
                    // which skips the edited command.
                    if (ModifyID == "0" || ValidEndPoint(StartX, StartY, EndX, EndY))
                    {
                        renderContext.SetColorWireframe(Color.LightGreen);
                    }
                    Point3D startPoint = ActiveDrawing.WorldToScreen(new Point3D(StartX, StartY));
                    Point3D endPoint = ActiveDrawing.WorldToScreen(new Point3D(EndX, EndY));

                    DrawPositionMark(new Point3D(StartX, StartY), renderContext);
                    DrawPositionMark(new Point3D(EndX, EndY), renderContext);

                    renderContext.DrawLine(new Point2D(startPoint.X, startPoint.Y), new Point2D(endPoint.X, endPoint.Y));
                }

                // Calculating/Displaying Points on both ends of Rake with Valid/Invalid Colors
                if (PointsClicked < 2)
                {
                    // The cursor mark turns green when the next click at this snapped point would
                    // be accepted.
                    if ((PointsClicked == 0 && ValidStartPoint(SnappedWorldLocation.X, SnappedWorldLocation.Y))
                            || (PointsClicked == 1 && ValidEndPoint(StartX, StartY, SnappedWorldLocation.X, SnappedWorldLocation.Y)))
                    {
                        renderContext.SetColorWireframe(Color.LightGreen);
                    }
                    if (ActiveCursor)
                    {
                        DrawPositionMark(SnappedWorldLocation, renderContext);
                        // The label shows snapped world coordinates: fractional inches through
                        // ConvertDoubleToInches when IsFraction is set, otherwise truncated toward
                        // zero to two decimals, so 12.3456 shows as 12.34 and -1.239 as -1.23.
                        ActiveDrawing.DrawTextOutlined((int)snappedScreenLocation.X + 10, (int)snappedScreenLocation.Y + 10, "X = " + (IsFraction ? ConvertDoubleToInches(SnappedWorldLocation.X) : Math.Truncate(SnappedWorldLocation.X * 100.0) / 100.0) + ", Y = " + (IsFraction ? ConvertDoubleToInches(SnappedWorldLocation.Y) : Math.Truncate(SnappedWorldLocation.Y * 100.0) / 100.0), new Font("Tahoma", 14), Color.White, Color.Black, 2, ContentAlignment.BottomLeft);
                    }
                    renderContext.SetColorWireframe(Color.LightGray);
                }
                UpdateRegion();
            }
        }

        /// <summary>
        /// Sets the preview's color, visibility and four vertices from the current state, and
        /// returns before touching the preview if Metadata is null. At PointsClicked 0 the color
        /// and visibility are left unchanged and only the vertices move.
        /// </summary>
        public void UpdateRegion()
        {
            if (Metadata == null)
            {
                return;
            }
            // Update color of rake preview
            if (PointsClicked == 1)
            {
                // Green when the cursor is a valid end point. Otherwise it is gray only if the
                // start is still valid and the cursor lies at or right of the start inside the
                // opening; positions left of the start or outside the opening hide the preview.
                if (ValidEndPoint(StartX, StartY, SnappedWorldLocation.X, SnappedWorldLocation.Y))
                {
                    RakePreview.Color = ValidRakeColor;
                    RakePreview.Visible = true;
                }
                else {
                    if (ValidStartPoint(StartX, StartY))
                    {
                        if (SnappedWorldLocation.X >= StartX && SnappedWorldLocation.X <= Metadata.ActualRoughOpeningWidth &&
                            SnappedWorldLocation.Y >= 0 && SnappedWorldLocation.Y <= Metadata.RoughOpeningHeight)
                        {
                            RakePreview.Color = InvalidRakeColor;
                            RakePreview.Visible = true;
                        }
                        else
                        {
                            RakePreview.Visible = false;
                        }
                    }
                    else
                    {
                        RakePreview.Visible = false;
                    }
                }
                // Applied after the color logic above: with the mouse outside the drawing, the
                // first-click preview is always hidden.
                if (!ActiveCursor)
                {
                    RakePreview.Visible = false;
                }
            }
            if (PointsClicked == 2)
            {
                // When PointsClicked reached 2 through OnMouseDown, a new rake's end has already
                // passed ValidEndPoint, so it is shown green without a recheck; an edited rake is
                // rechecked, and then the gray and hidden cases mirror the PointsClicked 1 case
                // using the stored end.
                if (ModifyID == "0")
                {
                    RakePreview.Color = ValidRakeColor;
                    RakePreview.Visible = true;
                }
                else
                {
                    if (ValidEndPoint(StartX, StartY, EndX, EndY))
                    {
                        RakePreview.Color = ValidRakeColor;
                        RakePreview.Visible = true;
                    }
                    else
                    {
                        if (ValidStartPoint(StartX, StartY))
                        {
                            if (EndX >= StartX && EndX <= Metadata.ActualRoughOpeningWidth &&
                                EndY >= 0 && EndY <= Metadata.RoughOpeningHeight  )
                            {
                                RakePreview.Color = InvalidRakeColor;
                                RakePreview.Visible = true;
                            }
                            else
                            {
                                RakePreview.Visible = false;
                            }
                        }
                        else
                        {
                            RakePreview.Visible = false;
                        }
                    }
                }
            }
            // Update region coordinates
            RakePreview.Vertices[0].X = StartX;
            RakePreview.Vertices[0].Y = StartY;
            // The polygon runs from the start to the end (the cursor while the end is being
            // chosen), up to the top of the opening, and back across the top to above the start.
            // For example, start (0, 80), end (120, 96) and height 100 give (0,80), (120,96),
            // (120,100), (0,100).
            if (PointsClicked < 2)
            {
                RakePreview.Vertices[1].X = SnappedWorldLocation.X;
                RakePreview.Vertices[1].Y = SnappedWorldLocation.Y;
                RakePreview.Vertices[2].X = SnappedWorldLocation.X;
            } else {
                RakePreview.Vertices[1].X = EndX;
                RakePreview.Vertices[1].Y = EndY;
                RakePreview.Vertices[2].X = EndX;
            }
            RakePreview.Vertices[2].Y = Metadata.RoughOpeningHeight;
            RakePreview.Vertices[3].X = StartX;
            RakePreview.Vertices[3].Y = Metadata.RoughOpeningHeight;
        }

        /// <summary>
        /// Draws a plus-shaped mark centered on a world point, with each arm reaching crossSide
        /// pixels to either side. Each arm's direction comes from projecting a one-unit world step
        /// to the screen and normalizing it, so the mark keeps its pixel size at any zoom and
        /// follows the view's axis orientation.
        /// </summary>
        public void DrawPositionMark(Point3D current, RenderContextBase renderContext, double crossSide = 20.0)
        {
            Point3D currentPixel = ActiveDrawing.WorldToScreen(current);

            // Calculate x mark points
            Point2D xPoint = ActiveDrawing.WorldToScreen(current.X - 1, current.Y, 0); // element + x unit vector and then translate it to pixels
            Vector2D diff = Vector2D.Subtract(xPoint, currentPixel);   // vector from current to the translated point
            diff.Normalize();   // [ 1, 0] for this case) 
            xPoint = currentPixel + diff * crossSide;              // [x + crossSize, y]
            Point2D xPoint2 = currentPixel - diff * crossSide;     // [x - crossSize, y]

            // Draw horizontal line of the X
            renderContext.DrawLine(xPoint, xPoint2);

            // Calculate y mark points
            Point2D yPoint = ActiveDrawing.WorldToScreen(current.X, current.Y - 1, 0);
            diff = Vector2D.Subtract(yPoint, currentPixel);
            diff.Normalize();
            yPoint = currentPixel + diff * crossSide;              // [x, y + crossSide]
            Point2D yPoint2 = currentPixel - diff * crossSide;     // [x, y - crossSide]

            // Draw vertical line of the X
            renderContext.DrawLine(yPoint, yPoint2);
        }

        /// <summary>
        /// Both coordinates pass through MathEx.RoundTo64th before the exact comparisons with 0 and
        /// the opening bounds. The corner (0, RoughOpeningHeight) passes the left-edge test, but
        /// (ActualRoughOpeningWidth, RoughOpeningHeight) fails because the top-edge test needs x
        /// below the width.
        /// </summary>
        public bool ValidStartPoint(double x, double y)
        {
            x = MathEx.RoundTo64th(x);
            y = MathEx.RoundTo64th(y);

            // Rejects a start inside another rake's half-open span [StartX, EndX). With an
            // existing rake from 10 to 50, x = 10 fails and x = 50 passes, so rakes can meet end
            // to end.
            foreach (NewRakeCommand ec in AppService.ActiveElevation.ElevationCommands.OfType<NewRakeCommand>().Where(ec => ec.Id != ModifyID))
            {
                if (x >= ec.StartX && x < ec.EndX)
                    return false;
            }
            
            // if y is within left bound (last 2 are 0, currentx is 0)
            if (y >= 0 && y <= Metadata.RoughOpeningHeight && x == 0)
                return true;

            // if top bound (last 2 are RoughOpeningHeight, currentx >= 0 && <= roughOpeningWidth)
            if (y == Metadata.RoughOpeningHeight && x >= 0 && x < Metadata.ActualRoughOpeningWidth)
                return true;

            // all other cases
            return false;
        }

        /// <summary>
        /// The checks run in order: overlap with other rakes, the frame profile bands, entrance
        /// door heights, then direction and edge placement. The first check that fails returns
        /// false.
        /// </summary>
        public bool ValidEndPoint(double startX, double startY, double endX, double endY)
        {
            startX = MathEx.RoundTo64th(startX);
            startY = MathEx.RoundTo64th(startY);
            endX = MathEx.RoundTo64th(endX);
            endY = MathEx.RoundTo64th(endY);

            // Rejects the rake if its start is in [StartX, EndX), its end is in (StartX, EndX], or
            // its span covers the whole other rake. With an existing rake from 10 to 50, a new
            // rake from 0 to 10 passes and one from 0 to 60 fails.
            foreach (NewRakeCommand ec in AppService.ActiveElevation.ElevationCommands.OfType<NewRakeCommand>().Where(ec => ec.Id != ModifyID))
            {
                if (((startX >= ec.StartX && startX < ec.EndX) || (endX > ec.StartX && endX <= ec.EndX)) | (startX <= ec.StartX && endX >= ec.EndX))
                    return false;
            }

            // Frame depths come from the LeftHdr, RightHdr and Jamb assemblies when present,
            // otherwise from the system's Profile, plus the matching caulk joint; the bottom band
            // also adds a Sill assembly's Profile if there is one.
            var framingSystem = AppService.ActiveElevation.FramingSystem;
            var profileWidth = (framingSystem.Assemblies.FirstOrDefault(x => x.Type == AssemblyType.LeftHdr)?.Profile ?? framingSystem.Profile) + framingSystem.LeftCaulkJoint;
            var profileWidthRight = (framingSystem.Assemblies.FirstOrDefault(x => x.Type == AssemblyType.RightHdr)?.Profile ?? framingSystem.Profile) + framingSystem.RightCaulkJoint;
            var profileHeight = (framingSystem.Assemblies.FirstOrDefault(x => x.Type == AssemblyType.Jamb)?.Profile ?? framingSystem.Profile) + framingSystem.BottomCaulkJoint + (framingSystem.Assemblies.FirstOrDefault(x => x.Type == AssemblyType.Sill)?.Profile ?? 0);
            // Rejects a rake lying wholly within one band: both ends at or below the bottom band,
            // both at or left of the left band, or both at or right of the right band. With
            // profileWidth 2.25, start (0, 50) and end (2, 98) fail because both X values are at
            // most 2.25.
            if ((startY <= profileHeight && endY <= profileHeight) || (startX <= profileWidth && endX <= profileWidth) || (startX >= (Metadata.ActualRoughOpeningWidth - profileWidthRight) && endX >= (Metadata.ActualRoughOpeningWidth - profileWidthRight)))
            {
                return false;
            }
            // For each entrance, evaluates the rake's full line at the left X of the StartPanel
            // and the right edge of the EndPanel, using both as 1-based indices into Panels, and
            // rejects if either height is below the door frame. Start (0, 80) and end (100, 120)
            // give slope 0.4 and intercept 80, so at panel X 5 the line is at 82 and fails against
            // a door height of 84.
            foreach (MetaEntrance entrance in Metadata.Entrances)
            {
                double panelLeftX = Metadata.Panels[entrance.Command.StartPanel - 1].X;
                double panelRightX = Metadata.Panels[entrance.Command.EndPanel - 1].X + Metadata.Panels[entrance.Command.EndPanel - 1].Width;
                double slope = (endY - startY) / (endX - startX);
                double yIntercept = startY - (slope * startX);
                if ((((slope * panelLeftX) + yIntercept) < entrance.DoorFrame.Height
                    || ((slope * panelRightX) + yIntercept) < entrance.DoorFrame.Height))
                {
                    return false;
                }
            }

            // The end must lie right of the start, at a different height, and on the right edge or
            // the top edge, so a level or vertical rake always fails here.
            if (endX > startX && endY != startY)
            {
                // if Right bound (endY >= LastStartY && <= RoughOpeningHeight, endX is RoughOpeningWidth)
                if ((endY >= 0 && endY <= Metadata.RoughOpeningHeight) && endX == Metadata.ActualRoughOpeningWidth)
                    return true;

                // if top bound (endY is RoughOpeningHeight, endX > LastStartX && <= RoughOpeningWidth)
                if (endY == Metadata.RoughOpeningHeight && (endX > 0 && endX <= Metadata.ActualRoughOpeningWidth))
                    return true;
            }
            // any other case
            return false;
        }

        /// <summary>
        /// Re-reads Metadata for the current ActiveElevation; until this runs, the validators keep
        /// using the metadata loaded in OnAttached, even after the active elevation changes.
        /// </summary>
        public void UpdateDrawingMetadata()
        {
            Metadata = AppService.JobDataCache.Elevations[AppService.ActiveElevation.Id].Metadata;
        }

        /// <summary>
        /// Rounds with MathEx.RoundTo64th, formats the value as a decimal through FractionConverter
        /// and appends an inch mark.
        /// </summary>
        public string ConvertDoubleToInches(double input)
        {
            input = MathEx.RoundTo64th(input);
            return FractionConverter.Convert(Convert.ToDecimal(input), false, Convert.ToDecimal(0.015625)) + '"';
        }

        /// <summary>
        /// The selection hooks are empty here; this behavior responds only through the mouse and
        /// keyboard handlers wired in OnAttached.
        /// </summary>
        public override void HighlightSelectableEntities()
        {
        }

        protected override void OnEntityDeselected(Entity entity)
        {
        }

        protected override void OnEntitySelected(Entity entity)
        {
        }
    }
    /// <summary>
    /// Snapped world coordinates carried by SubmitRake and UpdateMouseData.
    /// </summary>
    public class SubmitRakeArgs : EventArgs
    {
        public double X;
        public double Y;

        public SubmitRakeArgs(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
