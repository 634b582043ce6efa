// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Entities): the region's outline as a polyline,
// which the arch tool tab intersects with.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public static class RegionPathExtensions
    {
        /// <summary>The outer contour as a closed polyline.</summary>
        public static LinearPath GetLinearPath(this Region region)
        {
            var points = region.ContourList.Count == 0 ? new List<Point3D>() : CurveMath.Polyline(region.ContourList[0]).Select(p => (Point3D)p.Clone()).ToList();
            if (points.Count > 1 && points[0].DistanceTo(points[^1]) > CurveMath.Tolerance) points.Add((Point3D)points[0].Clone());
            return new LinearPath(points);
        }
    }
}
