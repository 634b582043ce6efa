// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Entities): whether a point lies on a curve, with
// plain geometry over the curve's polyline.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public static class PointOnCurveExtensions
    {
        /// <summary>Whether <paramref name="point"/> lies within <paramref name="tolerance"/> of <paramref name="curve"/> (XY).</summary>
        public static bool IsOnCurve(this Point3D point, ICurve curve, double tolerance)
        {
            if (point == null || curve == null) return false;
            var pts = CurveMath.Polyline(curve);
            for (var i = 0; i + 1 < pts.Length; i++)
            {
                Point3D a = pts[i], b = pts[i + 1];
                double dx = b.X - a.X, dy = b.Y - a.Y, lengthSquared = dx * dx + dy * dy;
                var t = lengthSquared == 0 ? 0 : Math.Clamp(((point.X - a.X) * dx + (point.Y - a.Y) * dy) / lengthSquared, 0, 1);
                double px = a.X + t * dx - point.X, py = a.Y + t * dy - point.Y;
                if (Math.Sqrt(px * px + py * py) <= tolerance) return true;
            }
            return pts.Length == 1 && pts[0].DistanceTo(point) <= tolerance;
        }
    }
}
