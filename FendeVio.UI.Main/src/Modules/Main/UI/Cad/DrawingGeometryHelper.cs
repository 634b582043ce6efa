/*
 * Draws small outline symbols into an Eyeshot render context at an integer screen point: a square,
 * triangle, circle or self-crossing hourglass. It can also build the square and triangle as
 * LinearPath entities. Size is the full width of a square box centered on the point, so every
 * corner lies half the size away, at z = 0.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System.Drawing;
using Point = System.Drawing.Point;

namespace FendeVio.Modules.Main.UI.Cad
{
    public static class DrawingGeometryHelper
    {
        /// <summary>
        /// With the default of 20, symbols reach 10 units each side of the center.
        /// </summary>
        public const double DEFAULT_SYMBOL_SIZE = 20;

        /// <summary>
        /// Center (100,50) with size 20 gives corners (90,40), (110,40), (110,60) and (90,60).
        /// </summary>
        public static void DrawSquare(RenderContextBase renderContext, Point center, double size = DEFAULT_SYMBOL_SIZE)
        {
            double halfSize = size / 2;
            var topRight = new Point3D(center.X + halfSize, center.Y + halfSize);
            var topLeft = new Point3D(center.X - halfSize, center.Y + halfSize);
            var bottomLeft = new Point3D(center.X - halfSize, center.Y - halfSize);
            var bottomRight = new Point3D(center.X + halfSize, center.Y - halfSize);
            // DrawLineLoop joins the last point back to the first, so the first corner is not
            // repeated, unlike CreateSquarePath.
            renderContext.DrawLineLoop(new[] { bottomLeft, bottomRight, topRight, topLeft });
        }

        /// <summary>
        /// The base runs along the bottom of the box and the apex sits at the top middle; center
        /// (100,50) with size 20 gives (90,40), (110,40) and (100,60).
        /// </summary>
        public static void DrawTriangle(RenderContextBase renderContext, Point center, double size = DEFAULT_SYMBOL_SIZE)
        {
            double halfSize = size / 2;
            var top = new Point3D(center.X, center.Y + halfSize);
            var right = new Point3D(center.X + halfSize, center.Y - halfSize);
            var left = new Point3D(center.X - halfSize, center.Y - halfSize);
            renderContext.DrawLineLoop(new[] { left, right, top });
        }

        /// <summary>
        /// This takes a radius, not a full size, so radius 10 matches a default-size symbol;
        /// Regen(0.01) fills the circle's Vertices, which are then drawn as a loop.
        /// </summary>
        public static void DrawCircle(RenderContextBase renderContext, Point center, double radius)
        {
            var circle = new Circle(center.X, center.Y, 0, radius);
            circle.Regen(0.01);
            renderContext.DrawLineLoop(circle.Vertices);
        }

        /// <summary>
        /// The loop visits top-left, top-right, bottom-left and bottom-right, giving top and bottom
        /// edges joined by two crossing diagonals.
        /// </summary>
        public static void DrawHourglass(RenderContextBase renderContext, Point center, double size = DEFAULT_SYMBOL_SIZE)
        {
            double halfSize = size / 2;
            var topLeft = new Point3D(center.X - halfSize, center.Y + halfSize);
            var topRight = new Point3D(center.X + halfSize, center.Y + halfSize);
            var bottomRight = new Point3D(center.X + halfSize, center.Y - halfSize);
            var bottomLeft = new Point3D(center.X - halfSize, center.Y - halfSize);
            renderContext.DrawLineLoop(new[] { topLeft, topRight, bottomLeft, bottomRight });  // opposite-corner self-cross
        }
        /// <summary>
        /// A LinearPath does not close itself, so the first corner is repeated, giving five points
        /// for four corners.
        /// </summary>
        public static LinearPath CreateSquarePath(Point center, double size = DEFAULT_SYMBOL_SIZE)
        {
            double halfSize = size / 2;
            var topRight = new Point3D(center.X + halfSize, center.Y + halfSize);
            var topLeft = new Point3D(center.X - halfSize, center.Y + halfSize);
            var bottomLeft = new Point3D(center.X - halfSize, center.Y - halfSize);
            var bottomRight = new Point3D(center.X + halfSize, center.Y - halfSize);
            return new LinearPath(new[] { bottomLeft, bottomRight, topRight, topLeft, bottomLeft });
        }

        /// <summary>
        /// Closed the same way: four points for the three corners.
        /// </summary>
        public static LinearPath CreateTrianglePath(Point center, double size = DEFAULT_SYMBOL_SIZE)
        {
            double halfSize = size / 2;
            var top = new Point3D(center.X, center.Y + halfSize);
            var right = new Point3D(center.X + halfSize, center.Y - halfSize);
            var left = new Point3D(center.X - halfSize, center.Y - halfSize);
            return new LinearPath(new[] { left, right, top, left });
        }
    }
}
