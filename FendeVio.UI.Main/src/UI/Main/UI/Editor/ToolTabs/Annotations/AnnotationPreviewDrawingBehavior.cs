/*
 * Previews a text or leader annotation on a drawing while the user places it, driven by a step
 * counter. For a text annotation, step 0 shows the text following the cursor and step 1 shows it
 * at the clicked origin. For a leader annotation, step 0 waits for the start click, step 1 draws a
 * rubber-band line to the cursor, and step 2 shows the finished leader with its text. Left clicks
 * advance the step and raise OriginPointSet or LeaderLineSet, and Escape steps back by clearing
 * those points. DrawOverlay rebuilds every temporary entity from this shared state on each
 * repaint.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Core.Util;
using System.Drawing;
using FendeVio.Models;
using System.Windows;
using System.Windows.Input;
using entity = devDept.Eyeshot.Entities;
using map = devDept.Eyeshot.Translators;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations
{
    public class AnnotationPreviewDrawingBehavior : DrawingSelectionBehavior
    {
        AnnotationType _type;
        public string? Note { get; set; } = "";
        public int FontSize { get; set; } = 4;
        public Color Color { get; set; } = Color.White;

        public AnnotationPreviewDrawingBehavior(AnnotationType type)
        {
            _type = type;
        }
        public Point3D? WorldLocation { get; set; }

        public string? EditedNoteId { get; set; }


        public Point3D? OriginPoint { get; set; }
        public Point3D? LeaderStart { get; set; }
        public Point3D? LeaderEnd { get; set; }
        public LinearPath? LeaderLinearPath { get; set; }
        public MultilineText? TextEntity { get; set; }

        public event EventHandler<OriginPointEventArgs>? OriginPointSet;
        public event EventHandler<LeaderLinearPathEventArgs>? LeaderLineSet;


        /// <summary>
        /// When a note is being edited, its existing entity is removed so that only the preview
        /// shows it. The step is then restored from whichever points were preset: a leader end
        /// gives step 2, and a start or origin alone gives step 1.
        /// </summary>
        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            base.OnAttached(activeDrawing);
            if (ActiveDrawing is null)
                return;
            ActiveDrawing.KeyDown += OnKeyDown;
            if (EditedNoteId is not null)
                ActiveDrawing.Entities.RemoveAll(x => (x.EntityData is Annotation note) && (note.Id == EditedNoteId));
            if (LeaderStart is not null || OriginPoint is not null)
                step = 1;
            if (LeaderEnd is not null)
                step = 2;
            // Focus goes to the drawing so that its KeyDown, and with it the Escape handling,
            // receives keystrokes.
            System.Windows.Input.FocusManager.SetFocusedElement(ActiveDrawing, ActiveDrawing);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                if (_type == AnnotationType.TextAnnotation)
                {
                    OriginPoint = null;
                    OriginPointSet?.Invoke(this, new OriginPointEventArgs(OriginPoint));
                }
                else if (_type == AnnotationType.LeaderAnnotation)
                {
                    // Escape at step 1 drops only the start point, returning to step 0. At step 2
                    // the end, path and origin are cleared and null is published for both, while
                    // LeaderStart is kept so step 1 can redraw the rubber band from it.
                    if (step == 1)
                    {
                        LeaderStart = null;
                    }
                    else if (step == 2)
                    {
                        LeaderEnd = null;
                        LeaderLinearPath = null;
                        LeaderLineSet?.Invoke(this, new LeaderLinearPathEventArgs(null));
                        OriginPoint = null;
                        OriginPointSet?.Invoke(this, new OriginPointEventArgs(OriginPoint));
                    }
                }
                // The decrement is guarded, so a repeated Escape at step 0 never drives the step
                // negative.
                if (step > 0)
                    step--;
            }
        }

        /// <summary>
        /// Step ranges from 0 to 2. A click only advances it from 0 to 1, and for leaders from 1 to
        /// 2, so later clicks re-place points without passing 2.
        /// </summary>
        public int step { get; set; }
        public override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            if (_type == AnnotationType.TextAnnotation)
            {
                // WorldLocation is the last cursor position recorded by DrawOverlay, so the click
                // uses the hovered point. Each click at any step moves the text origin.
                OriginPoint = WorldLocation;
                OriginPointSet?.Invoke(this, new OriginPointEventArgs(OriginPoint));
                if (step == 0)
                    step++;
            }
            else if (_type == AnnotationType.LeaderAnnotation)
            {
                if (step == 0)
                {
                    LeaderStart = WorldLocation;
                    step++;
                }
                else if (step > 0 && LeaderStart is not null)
                {
                    LeaderEnd = WorldLocation;
                    var line = new entity.Line(LeaderStart, LeaderEnd);
                    Point3D possibleTextLocation;
                    // If the direction angle's magnitude exceeds π/2, the horizontal tail runs 10
                    // units toward negative X, otherwise toward positive X. For example, an end at
                    // (20,5) gives a text origin of (10,5) or (30,5).
                    if (Math.Abs(line.Direction.Angle) > Math.PI / 2)
                        possibleTextLocation = new Point3D(LeaderEnd.X - 10.0, LeaderEnd.Y);
                    else
                        possibleTextLocation = new Point3D(LeaderEnd.X + 10.0, LeaderEnd.Y);
                    // The path has three vertices: start, end and tail.
                    // GetSideOfLeaderWhereTextShouldBe relies on the count being above two and
                    // reads its last segment.
                    LeaderLinearPath = new LinearPath(new List<Point3D> { LeaderStart, LeaderEnd, possibleTextLocation });
                    LeaderLinearPath.Color = this.Color;
                    LeaderLinearPath.ColorMethod = colorMethodType.byLayer;
                    LeaderLineSet?.Invoke(this, new LeaderLinearPathEventArgs(LeaderLinearPath));
                    OriginPoint = possibleTextLocation;
                    OriginPointSet?.Invoke(this, new OriginPointEventArgs(OriginPoint));
                    if (step == 1)
                        step++;
                }
            }

            ActiveDrawing?.Invalidate();
        }
        public override void DrawOverlay(RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
        {
            // Once detached, no frame may repopulate TempEntities that OnDetached has just
            // cleared.
            if (isClosing)
                return;
            if (ActiveDrawing is null)
                return;
            // The temporary entities are cleared at the start of every repaint, so each frame
            // rebuilds the preview from scratch instead of accumulating copies.
            ActiveDrawing.TempEntities.Clear();
            mouseScreenLocation.Y = ActiveDrawing.Size.Height - mouseScreenLocation.Y;

            // This is stored for OnMouseDown, which reads it on the next click.
            WorldLocation = mouseWorldLocation;

            renderContext.EnableXOR(true);
            renderContext.SetLineSize(4);
            renderContext.SetColorWireframe(Color.Red);
            if (_type == AnnotationType.TextAnnotation)
            {
                if (step == 0)
                {
                    DrawPositionMark(WorldLocation, renderContext, 20);
                    // An empty note shows only a placement hint. Any other value, null included,
                    // builds a text entity that follows the cursor.
                    if (Note != string.Empty)
                    {
                        TextEntity = new MultilineText(WorldLocation, Note, 0, FontSize, FontSize + 1)
                        {
                            Color = this.Color,
                            Alignment = entity.Text.alignmentType.BottomLeft
                        };
                        TextEntity.Regen(new RegenParams(0.01, ActiveDrawing));
                        ActiveDrawing.TempEntities.Add(TextEntity);
                    }
                    else
                    {
                        DrawTextNextToCursor("LeftClick to place Text", false, WorldLocation, 60, default, false);
                    }
                }
                else if (step == 1)
                {
                    DrawTextInBottomRight($"\r\nEsc = Undo\r\n{"LeftClick"} = Moves Text");
                    // Until the tool tab supplies text, a placeholder message is shown at the
                    // origin in its place.
                    var note = Note == string.Empty ? $"Add text to the texbox in the tooltab\r\nLeft click to place the text" : Note;
                    // If the origin has been cleared, the text falls back to the cursor position.
                    var location = OriginPoint != null ? OriginPoint : mouseWorldLocation;
                    DrawPositionMark(location, renderContext, 20);
                    TextEntity = new MultilineText(location, note, 0, FontSize, FontSize + 1)
                    {
                        Color = this.Color,
                        Alignment = entity.Text.alignmentType.BottomLeft
                    };
                    TextEntity.Regen(new RegenParams(0.01, ActiveDrawing));
                    ActiveDrawing.TempEntities.Add(TextEntity);
                }
            }
            else if (_type == AnnotationType.LeaderAnnotation)
            {
                if (step == 0)
                {
                    DrawPositionMark(WorldLocation, renderContext, 20);
                    DrawTextNextToCursor("LeftClick to Start Leader", false, WorldLocation, 60, default, false);
                }
                else if (step == 1)
                {
                    DrawTextInBottomRight($"\r\nEsc = Undo");
                    DrawPositionMark(WorldLocation, renderContext, 20);
                    DrawTextNextToCursor("LeftClick to End Leader", false, WorldLocation, 60, default, false);

                    // The rubber-band segment runs from the fixed start to the current cursor and
                    // is rebuilt on every repaint.
                    var line = new entity.Line(LeaderStart, mouseWorldLocation)
                    {
                        Color = this.Color,
                        ColorMethod = colorMethodType.byLayer,
                        LineWeight = 1.0f,
                    };

                    line.Regen(new RegenParams(0.01, ActiveDrawing));
                    ActiveDrawing.TempEntities.Add(line);
                }
                else if (step == 2 && LeaderLinearPath is not null && OriginPoint != null)
                {
                    DrawTextInBottomRight($"\r\nEsc = Undo\r\n{"LeftClick"} = Moves Text");
                    LeaderLinearPath.Regen(new RegenParams(0.01, ActiveDrawing));
                    ActiveDrawing.TempEntities.Add(LeaderLinearPath);

                    // Text on the right side is anchored MiddleRight, so it ends at the origin and
                    // extends away from a tail that points toward negative X.
                    var sideOfLeaderWhereTextShouldBe = GetSideOfLeaderWhereTextShouldBe(LeaderLinearPath);

                    var note = Note == string.Empty ? $"Add text to the texbox in the tooltab\r\nLeft click to place the text" : Note;
                    DrawPositionMark(OriginPoint, renderContext, 20);
                    TextEntity = new MultilineText(OriginPoint, note, 0, FontSize, FontSize + 1)
                    {
                        Color = this.Color,
                        Alignment = sideOfLeaderWhereTextShouldBe == Side.Right ? entity.Text.alignmentType.MiddleRight : entity.Text.alignmentType.MiddleLeft
                    };
                    TextEntity.Regen(new RegenParams(0.01, ActiveDrawing));
                    ActiveDrawing.TempEntities.Add(TextEntity);
                }
                // Dot markers show the start, and the end once it exists, from step 1 onward.
                if (step > 0 && LeaderStart is not null)
                {
                    var startMark = new entity.Point(LeaderStart)
                    {
                        Color = this.Color,
                        ColorMethod = colorMethodType.byLayer,
                        LineWeight = 5.0f,
                    };
                    startMark.Regen(new RegenParams(0.01, ActiveDrawing));
                    ActiveDrawing.TempEntities.Add(startMark);
                    if (LeaderEnd is not null)
                    {
                        var endMark = new entity.Point(LeaderEnd)
                        {
                            Color = this.Color,
                            ColorMethod = colorMethodType.byLayer,
                            LineWeight = 5.0f,
                        };
                        endMark.Regen(new RegenParams(0.01, ActiveDrawing));
                        ActiveDrawing.TempEntities.Add(endMark);
                    }
                }
            }
            // A pending update from UpdateText, UpdateFontSize or UpdateColor triggers exactly one
            // further Invalidate after the preview is rebuilt. The flag is reset first, so this
            // does not loop.
            if (reDraw)
            {
                reDraw = false;
                ActiveDrawing.Invalidate();
            }
        }

        /// <summary>
        /// If the last segment's direction angle is approximately π, the path ends heading toward
        /// negative X and the result is Right. Any other direction, or a path with fewer than three
        /// vertices, gives Left.
        /// </summary>
        public static Side GetSideOfLeaderWhereTextShouldBe(LinearPath path)
        {
            // Vertices are regenerated with tolerance 0.1 when absent, so a path that was never
            // regenerated can still be inspected.
            if (path.Vertices is null)
                path.Regen(0.1);
            if (path.Vertices is not null && path.Vertices.Count() > 2)
            {
                var last = path.Vertices.Last();
                var slope = new entity.Line(path.Vertices[path.Vertices.Count() - 2], last).Direction;
                if (MathEx.AreApproximatelySame(slope.Angle, Math.PI))
                    return Side.Right;
                else
                    return Side.Left;
            }
            return Side.Left;
        }


        bool isClosing { get; set; } = false;
        public override void OnDetached()
        {
            if (ActiveDrawing is null)
                return;
            // The flag is set before the temporary entities are cleared, so that a DrawOverlay
            // call after this point returns immediately and adds nothing back.
            isClosing = true;
            ActiveDrawing.KeyDown -= OnKeyDown;
            ActiveDrawing.TempEntities.Clear();
            base.OnDetached();
        }
        bool reDraw { get; set; } = false;
        /// <summary>
        /// Each update sets the redraw flag and invalidates, so the next overlay pass rebuilds the
        /// preview with the new value.
        /// </summary>
        public void UpdateText(string? note)
        {
            Note = note;
            reDraw = true;
            ActiveDrawing?.Invalidate();
        }
        public void UpdateFontSize(int fontSize)
        {
            FontSize = fontSize;
            reDraw = true;
            ActiveDrawing?.Invalidate();
        }
        /// <summary>
        /// The leader path is built on click and reused across frames rather than rebuilt, so its
        /// colour is patched here directly. The text entity is changed as well, although the next
        /// repaint recreates it anyway.
        /// </summary>
        public void UpdateColor(System.Drawing.Color color)
        {
            Color = color;
            if (LeaderLinearPath is not null)
                LeaderLinearPath.Color = color;
            if (TextEntity is not null)
                TextEntity.Color = color;
            reDraw = true;
            ActiveDrawing?.Invalidate();
        }
        /// <summary>
        /// Nothing is highlighted, because this behavior places annotations rather than selecting
        /// entities.
        /// </summary>
        public override void HighlightSelectableEntities()
        {
        }
        /// <summary>
        /// Selection callbacks are not supported by this behavior and throw if invoked.
        /// </summary>
        protected override void OnEntityDeselected(devDept.Eyeshot.Entities.Entity entity)
        {
            throw new NotSupportedException();
        }

        protected override void OnEntitySelected(devDept.Eyeshot.Entities.Entity entity)
        {
            throw new NotSupportedException();
        }
    }
}
