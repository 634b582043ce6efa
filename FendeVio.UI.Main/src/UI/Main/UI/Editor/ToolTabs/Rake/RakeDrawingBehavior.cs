/*
 * Lets the user draw a chain of points across an elevation outline, then previews the region the
 * chain cuts off at the top or the bottom of the opening. DrawOverlay runs per frame: it snaps the
 * cursor into WorldLocation, checks it with DetermineIfPointValid and draws the chain. A left
 * click goes to DetermineIfRakeIsComplete, which appends the point, classifies the start and end
 * sides with PointIsOnASide, and sets CompletedRake and IsTopRake. CreatePreviewRegions and
 * ShowRelevantButtons then refresh the previews and buttons, and PointListModifiedEvent publishes
 * the state. OnAttached must run first, since it builds the placeholder regions, entrance zones
 * and side paths the rest relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.MeasureTool;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Entities = devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Prism.Commands;
using System.Drawing;
using System.Windows;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models.Commands;
using FendeVio.Core.Util;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Rake;

public class RakeDrawingBehavior : DrawingSelectionBehavior
{
    /// <summary>
    /// Injected service; ShowRelevantButtons calls UpdateDrawingButtons on it each time it replaces
    /// DrawingButtons.
    /// </summary>
    private readonly IDrawingBehaviorsService _drawingBehaviorsService;
    private DelegateCommand _undoLastCommand;
    /// <summary>
    /// Raised with the current Points list, IsTopRake and CompletedRake after clicks, side choices,
    /// undo and edit loading.
    /// </summary>
    public event EventHandler<PointsListModifiedEventArgs> PointListModifiedEvent;
    private DelegateCommand _selectTopCommand;
    private DelegateCommand _selectBottomCommand;

    public RakeDrawingBehavior(IDrawingBehaviorsService drawingBehaviorsService)
    {
        _drawingBehaviorsService = drawingBehaviorsService;
        DrawingButtons = new List<DrawingSelectionButton>();
    }

    /// <summary>
    /// Cursor position in world space, overwritten each frame by DrawOverlay and then possibly
    /// replaced by a snap point or locked on one axis; a click appends this value to Points.
    /// </summary>
    public Point3D WorldLocation { get; set; }
    private Snapping Snapping { get; set; }
    public bool IsSnapping { get; private set; }
    public bool DisableSnapping { get; set; }
    private SnapPoint SnapPoint { get; set; }
    /// <summary>
    /// Side of the first point, recorded when Points reaches one entry; the completion rules
    /// compare it with CurrentSnappedSide.
    /// </summary>
    public Side? FirstSnappedSide { get; set; }
    public Side? LastSnappedSide { get; set; }
    /// <summary>
    /// Recomputed every frame from the snapped cursor, so on a click it holds the side of the point
    /// just added.
    /// </summary>
    public Side CurrentSnappedSide { get; set; }
    /// <summary>
    /// The three previews start as placeholder polygons from OnAttached and are later swapped for
    /// new Region objects at the same TempEntities index.
    /// </summary>
    public Entities.Region RakePreview { get; set; }
    public Entities.Region TopRakePreview { get; set; }
    public Entities.Region BottomRakePreview { get; set; }
    public Color ValidRakeColor { get; set; }
    public Color InvalidRakeColor { get; set; }
    private List<SnapPoint> SnapPoints { get; set; } = new();
    /// <summary>
    /// Entrance daylight opening regions, shown only while the single rake preview intersects them.
    /// </summary>
    public List<Entities.Region> InvalidZones { get; set; } = new();
    public List<Point3D> Points { get; set; } = new();

    private bool _pointIsValid;

    /// <summary>
    /// Besides storing the flag, the setter sets the wireframe color used for the next lines drawn:
    /// the preview selection color when valid, red when not.
    /// </summary>
    public bool PointIsValid
    {
        get => _pointIsValid;
        set
        {
            _pointIsValid = value;
            if (_pointIsValid)
            {
                ActiveDrawing?.RenderContext.SetColorWireframe(PreviewSelectionColor, false);
            }
            else
            {
                ActiveDrawing?.RenderContext.SetColorWireframe(System.Drawing.Color.Red, false);
            }
        }
    }

    public bool CompletedRake { get; set; }
    public bool? IsTopRake { get; set; }
    public bool IsEditMode { get; set; }
    public string RakeInEditId { get; set; }

    /// <summary>
    /// Created on first use and cached, so every button built by ShowRelevantButtons shares one
    /// command instance.
    /// </summary>
    public DelegateCommand UndoLastCommand =>
        _undoLastCommand ??= new DelegateCommand(UndoLast);

    /// <summary>
    /// Works in two steps. If the chain is complete and a side is chosen, only the side choice is
    /// cleared and the single preview hidden, so the next CreatePreviewRegions shows the top and
    /// bottom candidates again; DoneAddingPoints stays as is and no event is raised. Otherwise the
    /// last point is removed and all completion state, previews and entrance zones are reset.
    /// Example: a complete top rake, Escape once gives back the two candidates; Escape again drops
    /// the last point and the chain is open.
    /// </summary>
    public void UndoLast()
    {
        if (CompletedRake && IsTopRake.HasValue)
        {
            IsTopRake = null;
            RakePreview.Visible = false;
        }
        else
        {
            if (Points.Count > 0)
            {
                Points.Remove(Points.Last());
            }

            IsTopRake = null;
            CompletedRake = false;
            DoneAddingPoints = false;
            RakePreview.Visible = false;
            BottomRakePreview.Visible = false;
            TopRakePreview.Visible = false;
            LastSnappedSide = null;
            foreach (var invalidZone in InvalidZones.Where(x => x.Visible))
            {
                invalidZone.Visible = false;
            }

            PointListModifiedEvent?.Invoke(this, new PointsListModifiedEventArgs(Points, IsTopRake, CompletedRake));
        }

        CreatePreviewRegions();
        ShowRelevantButtons();
        ActiveDrawing?.Invalidate();
    }

    /// <summary>
    /// Bound to the "Remove Top" button, which ShowRelevantButtons only offers while the chain is
    /// complete and no side is chosen.
    /// </summary>
    public DelegateCommand SelectTopCommand =>
        _selectTopCommand ??= new DelegateCommand(SelectTop);

    private void SelectTop()
    {
        // The null-coalescing assignment sets the side only when none is chosen yet; an existing
        // choice is kept.
        IsTopRake ??= true;
        CreatePreviewRegions();
        ShowRelevantButtons();
        PointListModifiedEvent?.Invoke(this, new PointsListModifiedEventArgs(Points, IsTopRake, CompletedRake));
        ActiveDrawing?.Invalidate();
    }

    public DelegateCommand SelectBottomCommand =>
        _selectBottomCommand ??= new DelegateCommand(SelectBottom);

    private void SelectBottom()
    {
        // Same as SelectTop but picks the bottom side, again only when no side is chosen yet.
        IsTopRake ??= false;
        CreatePreviewRegions();
        ShowRelevantButtons();
        PointListModifiedEvent?.Invoke(this, new PointsListModifiedEventArgs(Points, IsTopRake, CompletedRake));
        ActiveDrawing?.Invalidate();
    }

    /// <summary>
    /// Returns before building anything when there is no drawing or no elevation metadata, which
    /// leaves the previews and side paths unset.
    /// </summary>
    public override void OnAttached(DrawingViewportLayout activeDrawing)
    {
        base.OnAttached(activeDrawing);

        if (ActiveDrawing is null)
        {
            return;
        }

        if (ElevationMetadata is null)
        {
            return;
        }

        // Alpha 150 of 255 makes both preview colors semi-transparent so the elevation stays
        // visible beneath them.
        Snapping = new Snapping { ExcludeEdgeHuggingSnapPoints = true };
        ValidRakeColor = Color.FromArgb(150, Color.FromName("Green"));
        InvalidRakeColor = Color.FromArgb(150, Color.FromName("Gray"));

        // Keyboard handlers drive undo, snapping toggle, axis locks and finishing; OnDetached
        // removes them.
        ActiveDrawing.KeyDown += OnKeyDown;
        ActiveDrawing.KeyUp += OnKeyUp;

        // Create a region to represent the Rake Board
        // It being a rectangle doesn't actually matter, it just needs atleast 3 points.
        // When the rake board creation is completed, we use the domain model to replace this before it's visible
        RakePreview = Entities.Region.CreatePolygon(new Point2D[]
        {
            // The below points are arbritary
            new(0, 0),
            new(150, 0),
            new(100, 100),
            new(0, 100)
        });
        RakePreview.Regen(0.01);
        RakePreview.Visible = false;
        RakePreview.Color = ValidRakeColor;
        RakePreview.Regen(0.01);
        // Adding the placeholder to TempEntities is what lets CreateRakeAndValidationPreview find
        // its index and replace it later.
        ActiveDrawing.TempEntities.Add(RakePreview);

        TopRakePreview = Entities.Region.CreatePolygon(new Point2D[]
        {
            // The below points are arbritary
            new(0, 0),
            new(150, 0),
            new(100, 100),
            new(0, 100)
        });
        TopRakePreview.Regen(0.01);
        TopRakePreview.Visible = false;
        TopRakePreview.Color = ValidRakeColor;
        TopRakePreview.Regen(0.01);
        ActiveDrawing.TempEntities.Add(TopRakePreview);

        BottomRakePreview = Entities.Region.CreatePolygon(new Point2D[]
        {
            // The below points are arbritary
            new(0, 0),
            new(150, 0),
            new(100, 100),
            new(0, 100)
        });
        BottomRakePreview.Regen(0.01);
        BottomRakePreview.Visible = false;
        BottomRakePreview.Color = ValidRakeColor;
        BottomRakePreview.Regen(0.01);
        ActiveDrawing.TempEntities.Add(BottomRakePreview);

        // Entrance zones and side paths are built once per attach; the side paths are what
        // PointIsOnASide measures against.
        DrawInvalidRegions();
        SetSideLinearPaths(ElevationMetadata.ElevationRegion);
    }

    /// <summary>
    /// Each entrance's daylight opening region is tinted translucent red, hidden, added to the
    /// drawing and tracked in InvalidZones; CreateRakeAndValidationPreview toggles its visibility.
    /// </summary>
    private void DrawInvalidRegions()
    {
        if (ActiveDrawing is null)
        {
            return;
        }

        if (ElevationMetadata is null)
        {
            return;
        }

        foreach (var entrance in ElevationMetadata.Entrances)
        {
            var region = entrance.DaylightOpeningRegion;
            region.Color = System.Drawing.Color.FromArgb(100, System.Drawing.Color.FromName("Red"));
            region.Visible = false;
            region.Regen(0.01);
            ActiveDrawing.TempEntities.Add(region);
            InvalidZones.Add(region);
        }
    }

    /// <summary>
    /// Releasing Ctrl re-enables snapping; releasing Z or X releases the matching axis lock set in
    /// OnKeyDown.
    /// </summary>
    private void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key.Equals(Key.LeftCtrl) || e.Key.Equals(Key.RightCtrl))
        {
            DisableSnapping = false;
        }
        else if (e.Key.Equals(Key.Z))
        {
            StickyY = false;
        }
        else if (e.Key.Equals(Key.X))
        {
            StickyX = false;
        }
    }

    /// <summary>
    /// Escape undoes, Ctrl disables snapping while held, Z locks Y and X locks X, and Return
    /// finishes a completed chain. The axis locks need at least one point because
    /// SnapToElevationOutlineOrSnapPoint copies from Points.Last().
    /// </summary>
    private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            UndoLast();
        }
        else if (e.Key.Equals(Key.LeftCtrl) || e.Key.Equals(Key.RightCtrl))
        {
            DisableSnapping = true;
        }
        else if (e.Key.Equals(Key.Z) && Points.Count > 0)
        {
            StickyY = true;
        }
        else if (e.Key.Equals(Key.X) && Points.Count > 0)
        {
            StickyX = true;
        }
        else if (e.Key.Equals(Key.Return) && CompletedRake)
        {
            DoneAddingPoints = true;
        }

        // Runs after any key, including unrelated ones, so previews and buttons are rebuilt on
        // every key press.
        CreatePreviewRegions();
        ShowRelevantButtons();
    }

    /// <summary>
    /// Set when detaching and never cleared in this class, so DrawOverlay draws nothing afterward.
    /// </summary>
    private bool _isDetaching = false;

    public override void OnDetached()
    {
        _isDetaching = true;
        if (ActiveDrawing is not null)
        {
            ActiveDrawing.KeyDown -= OnKeyDown;
            ActiveDrawing.KeyUp -= OnKeyUp;
        }

        base.OnDetached();
    }

    /// <summary>
    /// Only the left button counts; the point comes from WorldLocation as last set by DrawOverlay,
    /// not from the mouse event.
    /// </summary>
    public override void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton is not MouseButtonState.Pressed)
        {
            return;
        }

        DetermineIfRakeIsComplete();
    }

    /// <summary>
    /// Three paths. With a complete chain but no side chosen, the click picks the top or bottom
    /// candidate containing the cursor. With a valid cursor, or in redraw mode, the point is added
    /// (redraw only re-evaluates existing points) and the start and end sides decide completion.
    /// Otherwise nothing changes, but previews, buttons and the event are still refreshed.
    /// </summary>
    public void DetermineIfRakeIsComplete(bool redraw = false, Point3D point = null)
    {
        // WorldLocation stays null until the first DrawOverlay, so a click before any frame is
        // ignored.
        if (WorldLocation == null)
        {
            return;
        }

        if (ElevationMetadata is null)
        {
            return;
        }

        if (CompletedRake && IsTopRake == null)
        {
            // if mouse is in top or bottom region, create a validation region to preview valid rake areas
            var pointIsInTop = TopRakePreview.IsPointInside(WorldLocation);
            // A click outside both candidates leaves IsTopRake null and the user must click again.
            var pointIsInBottom = BottomRakePreview.IsPointInside(WorldLocation);

            if (pointIsInTop)
            {
                IsTopRake = true;
                CreatePreviewRegions();
            }
            else if (pointIsInBottom)
            {
                IsTopRake = false;
                CreatePreviewRegions();
            }
            else
            {
                IsTopRake = null;
            }
        }
        else if (PointIsValid || redraw)
        {
            // Duplicates are matched on X and Y only, within MathEx tolerance; a click on an
            // existing point returns without raising the event.
            var pointAlreadyExist = Points.Any(p =>
                MathEx.AreApproximatelySame(p.X, WorldLocation.X) &&
                MathEx.AreApproximatelySame(p.Y, WorldLocation.Y));

            if (pointAlreadyExist)
            {
                return;
            }

            if (!redraw)
            {
                Points.Add(WorldLocation);
            }

            // The first point only records its side; completion can be judged from the second
            // point onward.
            if (Points.Count == 1)
            {
                FirstSnappedSide = CurrentSnappedSide;
            }
            else
            {
                // In redraw mode the given point's side is recomputed; if it is the last point and
                // lies on no side, the chain is reopened and published at once.
                if (redraw && point != null)
                {
                    var isItTheLastPoint = Points.Last() == point;
                    CurrentSnappedSide = PointIsOnASide(point);

                    if (isItTheLastPoint && CurrentSnappedSide == Side.None)
                    {
                        CompletedRake = false;
                        CreatePreviewRegions();
                        ShowRelevantButtons();
                        ActiveDrawing?.Invalidate();
                        PointListModifiedEvent?.Invoke(this, new PointsListModifiedEventArgs(Points, IsTopRake, CompletedRake));
                        return;
                    }
                }

                // Completion rules by start and end side: Top with Left or Right gives a top rake;
                // Bottom with Left or Right gives a bottom rake; Left to Right completes and
                // TryToSetIsTopRake guesses the side; Top to Top, Bottom to Bottom and Top to
                // Bottom complete with the side left for the user to pick. Any other pair, such as
                // Left to Left, reopens the chain unless redrawing.
                if (CurrentSnappedSide != Side.None)
                {
                    // Rake Completion Logic Below
                    var startedOnTop = FirstSnappedSide is Side.Top;
                    var startedOnBottom = FirstSnappedSide is Side.Bottom;
                    var startedOnLeft = FirstSnappedSide is Side.Left;
                    var startedOnRight = FirstSnappedSide is Side.Right;
                    var endedOnTop = CurrentSnappedSide is Side.Top;
                    var endedOnBottom = CurrentSnappedSide is Side.Bottom;
                    var endedOnLeft = CurrentSnappedSide is Side.Left;
                    var endedOnRight = CurrentSnappedSide is Side.Right;
                    var startedOnLeftOrRight = startedOnLeft || startedOnRight;
                    var endedOnLeftOrRight = endedOnLeft || endedOnRight;

                    if (startedOnTop && endedOnLeftOrRight || endedOnTop && startedOnLeftOrRight)
                    {
                        CompletedRake = true;
                        IsTopRake = true;
                    }
                    else if (startedOnBottom && endedOnLeftOrRight || endedOnBottom && startedOnLeftOrRight)
                    {
                        CompletedRake = true;
                        IsTopRake = false;
                    }
                    else if (startedOnLeft && endedOnRight || startedOnRight && endedOnLeft)
                    {
                        CompletedRake = true;
                        if (!redraw)
                        {
                            IsTopRake = null;
                            TryToSetIsTopRake();
                        }
                    }
                    else if (startedOnTop && endedOnTop)
                    {
                        CompletedRake = true;
                        IsTopRake = null;
                    }
                    else if (startedOnBottom && endedOnBottom)
                    {
                        CompletedRake = true;
                        IsTopRake = null;
                    }
                    else if (startedOnBottom && endedOnTop || startedOnTop && endedOnBottom)
                    {
                        CompletedRake = true;
                        IsTopRake = null;
                    }
                    else if (!redraw)
                    {
                        // Didn't fit any of our rules we can count for completion.
                        CompletedRake = false;

                        IsTopRake = null;
                    }

                    // With seven or more points the average Y decides the side, overriding the
                    // rules above. Example: RoughOpeningHeight 80 gives midY 40; points averaging
                    // Y 55 make a top rake, and exactly 40 also counts as top.
                    if (CompletedRake && Points.Count > 6)
                    {
                        // get mid y (after we polish the points near the mid we should start seeing this work more accurately)
                        var midY = ElevationMetadata.RoughOpeningHeight / 2;

                        // get average y of Points
                        var averageY = Points.Average(p => p.Y);

                        // if average y is > mid y, it's a top rake
                        if (averageY >= midY)
                        {
                            IsTopRake = true;
                        }
                        else
                        {
                            IsTopRake = false;
                        }
                    }

                    // When complete, the end side is kept; a decided side also sets
                    // DoneAddingPoints, which silences the spacing warning and the red cursor
                    // mark.
                    if (CompletedRake)
                    {
                        LastSnappedSide = CurrentSnappedSide;
                        if (IsTopRake != null)
                        {
                            DoneAddingPoints = true;
                        }
                    }
                }
            }
        }

        // Redrawing is forced only when complete or redrawing; otherwise the next frame repaints.
        CreatePreviewRegions();
        ShowRelevantButtons();
        if (CompletedRake || redraw)
        {
            ActiveDrawing?.Invalidate();
        }

        PointListModifiedEvent?.Invoke(this, new PointsListModifiedEventArgs(Points, IsTopRake, CompletedRake));
    }

    /// <summary>
    /// Guesses the side for a Left-to-Right chain of at most five points by counting points in the
    /// upper and lower thirds of ActualRoughOpeningHeight; the middle third counts for neither.
    /// Example: height 90 gives thresholds 30 and 60; Y values 85, 70, 40, 10 give top 2 and bottom
    /// 1, so a top rake. A tie leaves IsTopRake unchanged.
    /// </summary>
    private void TryToSetIsTopRake()
    {
        // if more than 5 points, we can't determine if it's a top or bottom rake
        if (ElevationMetadata is null)
        {
            return;
        }

        if (Points.Count > 5)
        {
            return;
        }

        // if more points around rough opening height / 3 then it's a top rake, if more around 0 then it's a bottom rake
        var height = ElevationMetadata.ActualRoughOpeningHeight / 3;
        var topCount = 0;
        var bottomCount = 0;
        foreach (var point in Points)
        {
            if (point.Y >= height * 2)
            {
                topCount++;
            }
            else if (point.Y <= height)
            {
                bottomCount++;
            }
        }

        if (topCount == bottomCount)
        {
            return;
        }

        IsTopRake = topCount > bottomCount;
    }

    /// <summary>
    /// Three buttons while the user must pick a side, only Undo otherwise, and none when there are
    /// no points.
    /// </summary>
    private void ShowRelevantButtons()
    {

        if (Points.Count > 0)
        {
            if (CompletedRake && IsTopRake == null)
            {
                DrawingButtons = new List<DrawingSelectionButton>
                {
                    new("Undo Last", UndoLastCommand),
                    new("Remove Top", SelectTopCommand),
                    new("Remove Bot.", SelectBottomCommand),
                };
            }
            else
            {
                DrawingButtons = new List<DrawingSelectionButton>
                {
                    new("Undo Last", UndoLastCommand)
                };
            }
        }
        else
        {
            DrawingButtons = null!;
        }

        _drawingBehaviorsService.UpdateDrawingButtons();
    }

    /// <summary>
    /// Puts a saved rake into the behavior as a completed chain. The caller's list becomes Points
    /// itself, so later clicks and undos change that list. Sides come from the first and last
    /// points, so SetSideLinearPaths must have run. Setting PointIsValid here also resets the
    /// wireframe color.
    /// </summary>
    public void LoadEditedRakeIntoBehavior(List<Point3D> points, NewRakeCommand rakeCommandInEdit)
    {
        IsTopRake = rakeCommandInEdit.IsTopRake;
        Points = points;
        ActiveDrawing?.Invalidate();

        CompletedRake = true;
        PointIsValid = true;
        IsEditMode = true;
        RakeInEditId = rakeCommandInEdit.Id;

        FirstSnappedSide = PointIsOnASide(Points.First());
        LastSnappedSide = CurrentSnappedSide = PointIsOnASide(Points.Last());

        PointListModifiedEvent?.Invoke(this, new PointsListModifiedEventArgs(Points, IsTopRake, CompletedRake));
        ShowRelevantButtons();
        CreatePreviewRegions();
        ActiveDrawing?.Invalidate();
    }

    /// <summary>
    /// The first point must lie on the outline contour within 0.01; later points may be inside or
    /// on it. New points must also be at least 10 units from the last point and must not move back
    /// in X against the drawing direction. Passing isExistingPoint skips both checks.
    /// </summary>
    public bool DetermineIfPointValid(Point3D worldLocation, bool isExistingPoint = false)
    {
        Entities.Region elevationRegion = ElevationMetadata?.ElevationRegion;
        if (elevationRegion is null)
        {
            return false;
        }

        if (Points.Count == 0)
        {
            return elevationRegion.IsPointOnContour(worldLocation, computingResolution: 0.01);
        }

        if (!elevationRegion.IsPointInside(worldLocation) && !elevationRegion.IsPointOnContour(worldLocation, computingResolution: 0.01))
        {
            return false;
        }

        if (!isExistingPoint)
        {
            // Prevent points being too close together
            if (Points.Last().DistanceTo(worldLocation) < 10)
            {
                // The warning is drawn only while points are still being added; after
                // DoneAddingPoints the point is silently rejected.
                if (!DoneAddingPoints)
                {
                    DrawTextNextToCursor("Points must be at least 10 inches apart", false, worldLocation, 60, System.Drawing.Color.Red);
                }

                return false;
            }

            // Mouse cannot "Backtrack", prevent being valid. X Values Can Only Increase or Decrease. So we look at
            // the direction that we're drawing in based on the first and last point
            if (Points.Count > 1)
            {
                // The direction comes from the first and last points and the test reads the
                // WorldLocation property. Example: first X 0, last X 30, so X 25 is rejected while
                // 30 (within tolerance) or 40 passes. Equal X at both ends imposes no direction.
                var startX = Points.First().X;
                var lastX = Points.Last().X;
                if (startX < lastX)
                {
                    if (WorldLocation.X < lastX && !MathEx.AreApproximatelySame(WorldLocation.X, lastX))
                    {
                        return false;
                    }
                }
                else if (startX > lastX)
                {
                    if (WorldLocation.X > lastX && !MathEx.AreApproximatelySame(WorldLocation.X, lastX))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    // These are created once in OnAttached since they don't change based on the raked head
    public Entities.LinearPath TopPath { get; set; }
    public Entities.LinearPath BottomPath { get; set; }
    public Entities.LinearPath LeftPath { get; set; }
    public Entities.LinearPath RightPath { get; set; }
    /// <summary>
    /// Set on completion with a decided side or by Return; only the second branch of UndoLast
    /// clears it.
    /// </summary>
    public bool DoneAddingPoints { get; private set; }
    /// <summary>
    /// StickyY locks the cursor Y to the last point for a horizontal segment; StickyX locks X for a
    /// vertical one.
    /// </summary>
    public bool StickyY { get; private set; }
    public bool StickyX { get; private set; }

    /// <summary>
    /// Picks four corners from the region's vertices: leftmost highest (top left), leftmost lowest
    /// (bottom left), rightmost highest (top right) and rightmost lowest (bottom right). Top and
    /// bottom paths walk the vertex array between those corners, so the edge traced depends on
    /// vertex order. Example: vertices (0,0),(100,0),(100,80),(0,80) give TopPath
    /// (100,80)-&gt;(0,80) and BottomPath (0,0)-&gt;(100,0). Left and right paths are vertical
    /// lines at X 0 and ActualRoughOpeningWidth, not taken from the vertices.
    /// </summary>
    public void SetSideLinearPaths(Entities.Region region)
    {
        if (ElevationMetadata is null)
        {
            throw new ArgumentNullException("ElevationMetadata was unexpectedly null");
        }

        var vertices = region.Vertices;

        // With fewer than three vertices the paths are left unset.
        if (vertices.Length < 3)
        {
            return;
        }

        var startPoint =
            vertices.OrderBy(p => p.X).ThenByDescending(p => p.Y).First();
        var endPoint =
            vertices.OrderBy(p => p.X).ThenBy(p => p.Y).First();

        var otherEndPoint =
            vertices.OrderByDescending(p => p.X).ThenByDescending(p => p.Y).First();
        var otherStartPoint =
            vertices.OrderByDescending(p => p.X).ThenBy(p => p.Y).First();

        var startIndex = Array.IndexOf(vertices, startPoint);
        var endIndex = Array.IndexOf(vertices, endPoint);

        var endIndex2 = Array.IndexOf(vertices, otherEndPoint);
        var startIndex2 = Array.IndexOf(vertices, otherStartPoint);

        TopPath = GetLinearPathBetweenRange(endIndex2, startIndex, vertices);
        BottomPath = GetLinearPathBetweenRange(endIndex, startIndex2, vertices);
        RightPath = new Entities.LinearPath(new List<Point3D>
        {
            new(ElevationMetadata.ActualRoughOpeningWidth, 0),
            new(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.RoughOpeningHeight)
        });
        LeftPath = new Entities.LinearPath(new List<Point3D>
        {
            new(0, 0),
            new(0, ElevationMetadata.RoughOpeningHeight)
        });
    }

    /// <summary>
    /// Collects vertices from startIndex to endIndex inclusive, wrapping past the end of the array.
    /// Example: length 4, start 3, end 1 gives indexes 3, 0, 1; start equal to end gives a single
    /// vertex. The path is hidden, orange and thick, and is added to the drawing's temporary
    /// entities.
    /// </summary>
    public Entities.LinearPath GetLinearPathBetweenRange(int startIndex, int endIndex, Point3D[] v)
    {
        var points = new List<Point3D>();
        var index = startIndex;

        do
        {
            points.Add(v[index]);
            index = (index + 1) % v.Length;
        } while (index != (endIndex + 1) % v.Length);


        var path = new Entities.LinearPath(points)
        {
            ColorMethod = colorMethodType.byEntity,
            Color = Color.Orange,
            LineWeight = 5f,
            LineWeightMethod = colorMethodType.byEntity,
            Visible = false
        };
        path.Regen(0.01);


        ActiveDrawing?.TempEntities.Add(path);

        return path;
    }

    /// <summary>
    /// Sides are tested in the order Left, Right, Top, Bottom with tolerance 0.1, so a corner on
    /// both the left and top paths reports Left. Any exception is logged and treated as no side.
    /// </summary>
    public Side PointIsOnASide(Point3D point)
    {
        try
        {
            if (point.IsOnCurve(LeftPath, 0.1))
            {
                return Side.Left;
            }

            if (point.IsOnCurve(RightPath, 0.1))
            {
                return Side.Right;
            }

            if (point.IsOnCurve(TopPath, 0.1))
            {
                return Side.Top;
            }

            if (point.IsOnCurve(BottomPath, 0.1))
            {
                return Side.Bottom;
            }

            return Side.None;
        }
        catch (Exception ex)
        {
            DebugTracer.Write(DebugCategory.Info, ex.Message);
            return Side.None;
        }
    }

    /// <summary>
    /// Draw the lines between the rake points, with a stippled line from the last point to the cursor
    /// </summary>
    public void DrawRakeChainLines(RenderContextBase renderContext)
    {
        // Points are converted to screen space before drawing, so line size is in pixels.
        renderContext.SetLineSize(4, true, false);

        for (var i = 0; i < Points.Count; i++)
        {
            var startPoint = ActiveDrawing.WorldToScreen(Points[i]);
            var endPoint = i == Points.Count - 1
                ? ActiveDrawing.WorldToScreen(WorldLocation)
                : ActiveDrawing.WorldToScreen(Points[i + 1]);

            // The segment from the last point to the cursor is drawn stippled only while the chain
            // is open; a completed chain draws no cursor segment.
            if (i == Points.Count - 1)
            {
                if (!CompletedRake)
                {
                    renderContext.SetLineStipple(1, 0x0F, ActiveDrawing.ActiveViewport.Camera);
                    renderContext.EnableLineStipple(true);

                    var points = new Entities.Line(startPoint, endPoint)?.Vertices.Select(p => p);

                    renderContext.DrawLineStrip(points?.ToArray());
                    renderContext.EnableLineStipple(false);
                }
            }
            else
            {
                // Completed chains switch the wireframe to green before each solid segment.
                if (CompletedRake)
                {
                    renderContext.SetColorWireframe(System.Drawing.Color.Green, false);
                }

                renderContext.DrawLine(startPoint, endPoint);
            }

            DrawPositionMarkWithText(Points[i], renderContext);
        }

        // A red cursor mark flags an invalid position only while points are still being added;
        // otherwise the color last set by PointIsValid or the green segments stays.
        if (!DoneAddingPoints && !PointIsValid)
        {
            renderContext.SetColorWireframe(System.Drawing.Color.Red, false);
        }

        DrawPositionMarkWithText(WorldLocation, renderContext);
    }

    /// <summary>
    /// Per-frame entry point: stores the mouse location, snaps it, sets PointIsValid, which also
    /// picks the line color, and draws the chain. While a completed chain awaits a side choice, it
    /// shows the hint and highlights whichever candidate contains the cursor.
    /// </summary>
    public override void DrawOverlay(RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
    {
        if (_isDetaching)
        {
            return;
        }

        if (ActiveDrawing is null)
        {
            return;
        }

        if (ElevationMetadata is null)
        {
            return;
        }

        // Every later step, including clicks, reads this value, so it must be set before snapping
        // replaces it.
        WorldLocation = mouseWorldLocation;

        if (Points.Count == 0)
        {
            DrawTextInBottomRight("Click a point on the elevation outline to start");
            SnapToElevationOutlineOrSnapPoint(mouseScreenLocation, mouseWorldLocation);
            PointIsValid = DetermineIfPointValid(WorldLocation);

            DrawPositionMarkWithText(WorldLocation, renderContext);
        }
        else if (Points.Count > 0)
        {
            SnapToElevationOutlineOrSnapPoint(mouseScreenLocation, mouseWorldLocation);
            PointIsValid = DetermineIfPointValid(WorldLocation);

            DrawRakeChainLines(renderContext);
        }
        if (CompletedRake)
        {
            if (IsTopRake == null)
            {
                DrawTextNextToCursor(
                    "Click the top section to create a raked head.\r\nClick the bottom section to create a sloped sill.", false, WorldLocation);

                if (TopRakePreview.IsPointInside(WorldLocation))
                {
                    TopRakePreview.Color = ValidRakeColor;
                }
                else
                {
                    TopRakePreview.Color = InvalidRakeColor;
                }

                if (BottomRakePreview.IsPointInside(WorldLocation))
                {
                    BottomRakePreview.Color = ValidRakeColor;
                }
                else
                {
                    BottomRakePreview.Color = InvalidRakeColor;
                }
            }
        }

        return;
    }

    /// <summary>
    ///     Method to Create Raked Head Preview Region.
    /// </summary>
    public void CreatePreviewRegions()
    {
        if (!CompletedRake) return;

        if (ActiveDrawing is null || ElevationMetadata is null) return;

        if (IsTopRake == null)
        {
            CreateTopAndBottomRakePreviews();
            return;
        }

        if (IsTopRake != null)
        {
            CreateRakeAndValidationPreview();
            TopRakePreview.Visible = false;
            BottomRakePreview.Visible = false;
            return;
        }
    }

    /// <summary>
    /// Builds the two candidate regions. The top one runs from the top right corner at
    /// ActualRoughOpeningHeight + 2 to the top left, through the points sorted by X, and back.
    /// Example: points (0,40),(50,60),(100,40) at height 80 give
    /// (100,82),(0,82),(0,40),(50,60),(100,40),(100,82). The bottom one mirrors this at Y -2 with
    /// points sorted by descending X. Corners already matched by a point are skipped, and each
    /// region replaces its predecessor at the same TempEntities index.
    /// </summary>
    private void CreateTopAndBottomRakePreviews()
    {
        if (ActiveDrawing is null)
        {
            return;
        }

        var topIndex = ActiveDrawing.TempEntities.IndexOf(TopRakePreview);
        var bottomIndex = ActiveDrawing.TempEntities.IndexOf(BottomRakePreview);
        DrawTextNextToCursor("Click to select region to remove", false, WorldLocation);
        var leftMostPoint = Points.Min(p => p.X);
        var rightMostPoint = Points.Max(p => p.X);
        var height = ElevationMetadata.ActualRoughOpeningHeight + 2;
        var topLeftPoint = new Point3D(leftMostPoint, height);
        var topRightPoint = new Point3D(rightMostPoint, height);
        var points = Points.OrderBy(p => p.X).ToList();
        var topPoints = new List<Point3D>();
        if (!Points.Any(p => MathEx.AreApproximatelySame(p.X, topRightPoint.X) && MathEx.AreApproximatelySame(p.Y, topRightPoint.Y)))
        {
            // Insert topRightPoint at the front of the list
            topPoints.Add(topRightPoint);
        }
        if (!Points.Any(p => MathEx.AreApproximatelySame(p.X, topLeftPoint.X) && MathEx.AreApproximatelySame(p.Y, topLeftPoint.Y)))
        {
            // Insert topLeftPoint at the front of the list
            topPoints.Add(topLeftPoint);
        }

        topPoints.AddRange(points);
        topPoints.Add(topRightPoint);

        TopRakePreview = new Entities.Region(new Entities.LinearPath(topPoints));

        TopRakePreview.Regen(0.01);
        TopRakePreview.Visible = true;

        if (TopRakePreview.IsPointInside(WorldLocation))
        {
            TopRakePreview.Color = ValidRakeColor;

        }
        else
        {
            TopRakePreview.Color = InvalidRakeColor;
        }

        if (topIndex != -1)
        {
            ActiveDrawing.TempEntities[topIndex] = TopRakePreview;
        }

        //Bottom Rake
        var depth = -2;
        var bottomLeftPoint = new Point3D(leftMostPoint, depth);
        var bottomRightPoint = new Point3D(rightMostPoint, depth);
        var bottomPoints = Points.OrderByDescending(p => p.X).ToList();
        var pointsBottom = new List<Point3D>();
        if (!Points.Any(p => MathEx.AreApproximatelySame(p.X, bottomLeftPoint.X) && MathEx.AreApproximatelySame(p.Y, bottomLeftPoint.Y)))
        {
            pointsBottom.Add(bottomLeftPoint);
        }

        if (!Points.Any(p => MathEx.AreApproximatelySame(p.X, bottomRightPoint.X) && MathEx.AreApproximatelySame(p.Y, bottomRightPoint.Y)))
        {
            pointsBottom.Add(bottomRightPoint);
        }

        pointsBottom.AddRange(bottomPoints);
        pointsBottom.Add(bottomLeftPoint);

        BottomRakePreview = new Entities.Region(new Entities.LinearPath(pointsBottom));
        BottomRakePreview.Regen(0.01);
        BottomRakePreview.Visible = true;

        if (BottomRakePreview.IsPointInside(WorldLocation))
        {
            BottomRakePreview.Color = ValidRakeColor;
        }
        else
        {
            BottomRakePreview.Color = InvalidRakeColor;
        }

        if (bottomIndex != -1)
        {
            ActiveDrawing.TempEntities[bottomIndex] = BottomRakePreview;
        }
    }

    /// <summary>
    /// Builds the single preview for the chosen side and tests it against every entrance zone:
    /// intersecting zones are shown and the preview turns gray, otherwise it stays green. The
    /// preview only replaces the old one when the old one was found in TempEntities, and it is
    /// hidden when its outline has only two vertices.
    /// </summary>
    private void CreateRakeAndValidationPreview()
    {
        if (ActiveDrawing is null)
        {
            return;
        }

        if (IsTopRake == null)
        {
            return;
        }

        var index = ActiveDrawing.TempEntities.IndexOf(RakePreview);

        if (IsTopRake is true)
        {
            RakePreview = CreateTopRakePreview();
        }
        else
        {
            RakePreview = CreateBottomRakePreview();
        }

        var intersection = false;
        foreach (var invalidZone in InvalidZones)
        {
            if (Entities.Region.Intersection(RakePreview, invalidZone).Any())
            {
                intersection = true;
                invalidZone.Visible = true;
            }
            else
            {
                invalidZone.Visible = false;
            }
        }

        if (index != -1)
        {
            RakePreview.Regen(0.01);

            if (RakePreview.Vertices.Count() == 2)
            {
                RakePreview.Visible = false;
            }
            else
            {
                RakePreview.Visible = true;
            }

            RakePreview.ColorMethod = colorMethodType.byEntity;

            RakePreview.Color = intersection ? InvalidRakeColor : ValidRakeColor;
            ActiveDrawing.TempEntities[index] = RakePreview;
        }

        if (InvalidZones.Any(x => x.Visible))
        {
            ActiveDrawing?.Invalidate();
        }
    }

    /// <summary>
    /// Like the top candidate but with a 0.25 margin, and it keeps the drawing order instead of
    /// sorting by X, reversing it when GetRakeDirection returns Left.
    /// </summary>
    private Entities.Region CreateTopRakePreview()
    {
        Entities.Region region;
        var leftMostPoint = Points.Min(p => p.X);
        var rightMostPoint = Points.Max(p => p.X);
        var height = ElevationMetadata.ActualRoughOpeningHeight + .25;
        var topLeftPoint = new Point3D(leftMostPoint, height);
        var topRightPoint = new Point3D(rightMostPoint, height);
        var points = Points.ToList();

        if (NewRakeGenerator.GetRakeDirection(Points) == Side.Left)
        {
            points.Reverse();
        }

        var newPoints = new List<Point3D>();
        if (!Points.Any(p => MathEx.AreApproximatelySame(p.X, topRightPoint.X) && MathEx.AreApproximatelySame(p.Y, topRightPoint.Y)))
        {
            newPoints.Add(topRightPoint);
        }

        if (!Points.Any(p => MathEx.AreApproximatelySame(p.X, topLeftPoint.X) && MathEx.AreApproximatelySame(p.Y, topLeftPoint.Y)))
        {
            newPoints.Add(topLeftPoint);
        }

        newPoints.AddRange(points);
        newPoints.Add(topRightPoint);
        region = new Entities.Region(new Entities.LinearPath(newPoints));
        return region;
    }

    /// <summary>
    /// Bottom counterpart at Y -0.25, reversing the drawing order when GetRakeDirection returns
    /// Right.
    /// </summary>
    private Entities.Region CreateBottomRakePreview()
    {
        Entities.Region region;
        var leftMostPoint = Points.Min(p => p.X);
        var rightMostPoint = Points.Max(p => p.X);
        const double depth = -0.25;
        var bottomLeftPoint = new Point3D(leftMostPoint, depth);
        var bottomRightPoint = new Point3D(rightMostPoint, depth);
        var points = Points.ToList();

        if (NewRakeGenerator.GetRakeDirection(Points) == Side.Right)
        {
            points.Reverse();
        }

        var newPoints = new List<Point3D>();
        if (!Points.Any(p => MathEx.AreApproximatelySame(p.X, bottomLeftPoint.X) && MathEx.AreApproximatelySame(p.Y, bottomLeftPoint.Y)))
        {
            newPoints.Add(bottomLeftPoint);
        }

        if (!Points.Any(p => MathEx.AreApproximatelySame(p.X, bottomRightPoint.X) && MathEx.AreApproximatelySame(p.Y, bottomRightPoint.Y)))
        {
            newPoints.Add(bottomRightPoint);
        }

        newPoints.AddRange(points);
        newPoints.Add(bottomLeftPoint);
        region = new Entities.Region(new Entities.LinearPath(newPoints));

        return region;
    }

    /// <summary>
    /// Snapping runs unless Ctrl is held. Axis locks are applied afterward and override the snap on
    /// that axis, with Y taking priority if both are on. The side is recomputed last, so it matches
    /// the final cursor position.
    /// </summary>
    private void SnapToElevationOutlineOrSnapPoint(System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
    {
        if (!DisableSnapping)
        {
            SnapWorldLocationToSnapPoint(mouseScreenLocation, mouseWorldLocation);
        }
        else
        {
            IsSnapping = false;
        }

        if (StickyY)
        {
            // Writes into the WorldLocation object in place rather than assigning a new point.
            WorldLocation.Y = Points.Last().Y;
        }
        else if (StickyX)
        {
            WorldLocation.X = Points.Last().X;
        }

        CurrentSnappedSide = PointIsOnASide(WorldLocation);
    }

    /// <summary>
    /// The mouse Y is flipped against the viewport height before the snap query. Example: height
    /// 600 and mouse Y 100 give 500. The first point may only snap to the elevation region; later
    /// points use the wider GetSnapPoints set. A resolved snap is marked in red and replaces
    /// WorldLocation; without one, WorldLocation keeps the mouse position.
    /// </summary>
    private void SnapWorldLocationToSnapPoint(System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
    {
        // ElevationRegion
        Entities.Region elevationRegion = ElevationMetadata?.ElevationRegion;
        if (elevationRegion is null)
        {
            return;
        }

        var updatedScreenLocation = mouseScreenLocation;
#pragma warning disable CS0618 // This member is not considered safe for multi-threaded environments but it matches the latest pattern in WBP.
        updatedScreenLocation.Y = ActiveDrawing.Size.Height - mouseScreenLocation.Y;
#pragma warning restore CS0618
        SnapPoint = null;
        IsSnapping = false;

        if (Points.Count == 0)
        {
            SnapPoints = Snapping.GetSnapPointsFor(updatedScreenLocation, ActiveDrawing, new List<Entities.Entity> { elevationRegion }, ElevationMetadata?.ElevationRegion);
        }
        else
        {
            SnapPoints = Snapping.GetSnapPoints(updatedScreenLocation, ActiveDrawing, ElevationMetadata, true);
        }

        SnapPoint snappedPoint = Snapping.ResolveSnap(SnapPoints, WorldLocation, ActiveDrawing, elevationRegion);

        if (snappedPoint != null)
        {
            Snapping.DisplaySnappedVertex(snappedPoint, ActiveDrawing, System.Drawing.Color.Red);
            WorldLocation = snappedPoint;
            SnapPoint = snappedPoint;
            IsSnapping = true;
        }
    }


    /// <summary>
    /// From a unit circle, find the corresponding side of the elevation.
    /// </summary>
    /// <param name="angleInRadians"></param>
    /// <returns></returns>
    public Side GetDirectionFromAngle(double angleInRadians)
    {
        /*
         *  By processing the angle by 2PI (the magnitude of a complete revolution), we ensure that the angle is
         *  normalized within the range of [0, 2π). This means the angle falls within a full revolution, so no
         *  conditions will fall outside the standard revolution range.
         */
        var normalizedAngle = angleInRadians % (2 * Math.PI);

        /*
         * Note: C# uses a truncated division for modulo, which means the result of angle % (2 * PI)
         * will have the same sign as angle because it preserves the sign from the truncation.
         * So if we're dealing with negative angles, including those that exceed -2PI, we add the
         * magnitude of a complete revolution, so that an angle will always return a number between [0, 2PI).
         */
        if (normalizedAngle < 0)
        {
            // Example: -π/2 stays -π/2 after the modulo, and adding 2π gives 3π/2, which falls in
            // the bottom range.
            normalizedAngle += 2 * Math.PI;
        }

        /*
         * The right side of the elevation contains angles that range from [0, π/4) & [2π - π/4, 2π).
         * Which converts to angles between [0, 45) & [315, 360) in degrees.
         */
        if (normalizedAngle is >= 0f and < Math.PI / 4 || normalizedAngle is >= 2 * Math.PI - Math.PI / 4 and < 2 * Math.PI)
        {
            return Side.Right;
        }

        /*
         * The top side of the elevation contains angles that range from [π/4 to 3π/4).
         * Which converts to angles between [45, 135) in degrees.
         */
        if (normalizedAngle is >= Math.PI / 4 and < (3 * Math.PI) / 4)
        {
            return Side.Top;
        }

        /*
         * The left side of the elevation contains angles that range from [3π/4, 5π/4).
         * Which converts to angles between [135, 225) in degrees.
         */
        if (normalizedAngle is >= 3 * Math.PI / 4 and < 5 * Math.PI / 4)
        {
            return Side.Left;
        }
        /*
         * The bottom side of the elevation contains angles that range from [5π/4, 7π/4).
         * Which converts to angles between [225, 315) in degrees.
         */

        return Side.Bottom;
    }


    /// <summary>
    /// Selection highlighting and the selection callbacks are empty overrides; this behavior works
    /// from raw mouse positions and not from entity selection.
    /// </summary>
    public override void HighlightSelectableEntities() { }

    protected override void OnEntityDeselected(Entities.Entity entity) { }

    protected override void OnEntitySelected(Entities.Entity entity) { }
}
