/*
 * Draws a hot-pink highlight overlay in a drawing viewport for a set of points and lines, using
 * the mode chosen at construction. OnAttached stores the viewport in ActiveDrawing, and
 * DrawOverlay does nothing until that has happened. The helper drawing methods read ActiveDrawing
 * without a null check, so they depend on the same attach step. World coordinates are projected to
 * screen space before drawing, so marks and circles keep a fixed pixel size at any zoom. The three
 * selection overrides throw NotImplementedException, so callers must not use this behavior for
 * entity selection.
 */
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using FendeVio.Modules.Main.UI.Cad;
using System;
using devDept.Geometry;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class HighlightPointsBehavior : DrawingSelectionBehavior
    {
        /// <summary>
        /// Callers fill these lists. Points are used only in Circles mode. Lines are drawn as
        /// segments in the two line modes and as circles at their midpoints in Circles mode.
        /// </summary>
        public List<Point3D> Points { get; set; } = new List<Point3D>();
        public List<Line> Lines { get; set; } = new List<Line>();

        public enum HighlightMode
        {
            HorizontalLines,
            VerticalLines,
            Circles
        }

        public HighlightPointsBehavior(HighlightMode selectedHighlightMode)
        {
            SelectedHighlightMode = selectedHighlightMode;
        }

        public HighlightMode SelectedHighlightMode { get; set; }


        public override void DrawOverlay(RenderContextBase renderContext, Point mouseScreenLocation, Point3D mouseWorldLocation)
        {
            if (ActiveDrawing == null)
            {
                return;
            }

            // The line size of 2 and XOR drawing are set before the mode branches, so every mode
            // draws over the scene in XOR with a hot-pink wireframe colour.
            renderContext.SetLineSize(2, true);
            renderContext.EnableXOR(true);
            renderContext.SetColorWireframe(Color.HotPink);


            if (SelectedHighlightMode == HighlightMode.HorizontalLines)
            {
                foreach (var line in Lines)
                {
                    DrawExtendedLine(line, renderContext, crossSide: 30);
                }
            }
            else if (SelectedHighlightMode == HighlightMode.VerticalLines)
            {
                foreach (var line in Lines)
                {
                    DrawExtendedLine(line, renderContext, crossSide: 30);
                }
            }
            else if (SelectedHighlightMode == HighlightMode.Circles)
            {
                // Circles are drawn with thicker strokes than the line modes.
                renderContext.SetLineSize(3);

                foreach (var point in Points)
                {
                    // The screen coordinates are truncated to ints because the circle helper takes
                    // a System.Drawing.Point.
                    var screenPoint = ActiveDrawing.WorldToScreen(point);
                    DrawingGeometryHelper.DrawCircle(renderContext, new Point((int)screenPoint.X, (int)screenPoint.Y), 20);
                }

                foreach (var line in Lines)
                {
                    var screenPoint = ActiveDrawing.WorldToScreen(line.MidPoint);
                    DrawingGeometryHelper.DrawCircle(renderContext, new Point((int)screenPoint.X, (int)screenPoint.Y), 20);
                }
            }
        }
        /// <summary>
        /// Both endpoints are projected to screen space and then moved by the same translation.
        /// That translation is the line's direction rescaled to a length of minus crossSide. The
        /// line is cloned before its Direction is read, so the entity in Lines is not touched.
        /// </summary>
        public void DrawExtendedLine(Line line, RenderContextBase renderContext, double crossSide = 30)
        {
            var start = ActiveDrawing.WorldToScreen(line.StartPoint);
            var end = ActiveDrawing.WorldToScreen(line.EndPoint);

            var direction = ((Line)line.Clone()).Direction;
            direction.Length = -crossSide;
            var trans = new devDept.Geometry.Transformation();
            trans.Translation(direction);
            start.TransformBy(trans);

            direction.Length = -crossSide;
            var trans2 = new devDept.Geometry.Transformation();
            trans2.Translation(direction);
            end.TransformBy(trans2);

            renderContext.DrawLine(start, end);
        }

        /// <summary>
        /// The direction comes from projecting the point and a second point one world unit away in
        /// minus X, then normalising the difference. This makes the mark follow the view's
        /// on-screen X axis. With the default crossSide of 20, the segment runs 20 pixels to each
        /// side of the point, so it is 40 pixels long.
        /// </summary>
        public void DrawHorizontalLineMark(Point3D point, RenderContextBase renderContext, double crossSide = 20)
        {
            var start = ActiveDrawing.WorldToScreen(point);

            var offsetX = ActiveDrawing.WorldToScreen(point.X - 1, point.Y, 0);
            var vector = Vector2D.Subtract(offsetX, start);
            vector.Normalize();

            offsetX = start + vector * crossSide;
            var negativeOffsetX = start - vector * crossSide;

            renderContext.DrawLine(offsetX, negativeOffsetX);
        }

        /// <summary>
        /// Works like DrawHorizontalLineMark, but the direction comes from a point one world unit
        /// away in minus Y, so the mark lies along the projected Y axis.
        /// </summary>
        public void DrawVerticalLineMark(Point3D point, RenderContextBase renderContext, double crossSide = 20)
        {
            var start = ActiveDrawing.WorldToScreen(point);

            var offsetY = ActiveDrawing.WorldToScreen(point.X, point.Y - 1, 0);
            var vector = Vector2D.Subtract(offsetY, start);
            vector.Normalize();

            offsetY = start + vector * crossSide;
            var negativeOffsetY = start - vector * crossSide;

            renderContext.DrawLine(offsetY, negativeOffsetY);
        }

        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            ActiveDrawing = activeDrawing;
        }

        public override void HighlightSelectableEntities()
        {
            throw new NotImplementedException();
        }

        protected override void OnEntityDeselected(Entity entity)
        {
            throw new NotImplementedException();
        }

        protected override void OnEntitySelected(Entity entity)
        {
            throw new NotImplementedException();
        }
    }
}
