// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Entities.Region): a planar (XY) region bounded by
// closed contours, the first the outer one (turned counter-clockwise), the others holes (clockwise).
// Booleans are handed on to Clipper2; Vertices are the outer contour's corners, filled by Regen.
using Clipper2Lib;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Region : Entity
    {
        // Clipper2 works on integers: coordinates are kept to this many decimals.
        private const int Precision = 6;
        // Pieces of a boolean with less area than this are slivers of rounding and are dropped.
        private const double SliverArea = 1e-6;

        private Point3D[] _vertices;

        public Region() { }

        public Region(ICurve contour) : this(new[] { contour }) { }

        public Region(params ICurve[] contours)
        {
            for (var i = 0; i < contours.Length; i++)
                ContourList.Add(Orient(contours[i], i == 0));
        }

        public Region(IList<ICurve> contours) : this(contours.ToArray()) { }

        public Region(LinearPath contour) : this(new ICurve[] { contour }) { }

        public Plane Plane { get; set; } = Plane.XY;

        /// <summary>The boundary curves: the outer one first, then the holes.</summary>
        public List<ICurve> ContourList { get; set; } = new();

        /// <summary>The outer contour's corners (not closed), counter-clockwise, as of the last <see cref="Regen"/>.</summary>
        public override Point3D[] Vertices
        {
            get => _vertices ??= OuterPoints();
            set => _vertices = value;
        }

        public override void Regen(double chordalErr) => _vertices = OuterPoints();

        private Point3D[] OuterPoints()
            => ContourList.Count == 0 ? Array.Empty<Point3D>() : Open(CurveMath.Polyline(ContourList[0])).Select(p => (Point3D)p.Clone()).ToArray();

        protected internal override IEnumerable<Point3D> ControlPoints
            => ContourList.SelectMany(c => c switch
            {
                Entity e => e.ControlPoints,
                _ => c.GetPointsByLength(0)
            }).Distinct();

        public override void TransformBy(Transformation transform)
        {
            base.TransformBy(transform);
            _vertices = null;
        }

        protected override void CopyPointsFrom(Entity source)
        {
            ContourList = ContourList.Select(c => c is ICloneable cl ? (ICurve)cl.Clone() : c).ToList();
            _vertices = _vertices?.Select(p => (Point3D)p.Clone()).ToArray();
        }

        /// <summary>The area inside the outer contour and outside the holes.</summary>
        public double GetArea() => GetArea(out _);

        public double GetArea(out Point3D centroid)
        {
            double area = 0, cx = 0, cy = 0;
            foreach (var contour in ContourList)
            {
                var pts = Open(CurveMath.Polyline(contour));
                for (var i = 0; i < pts.Count; i++)
                {
                    var a = pts[i];
                    var b = pts[(i + 1) % pts.Count];
                    var cross = a.X * b.Y - b.X * a.Y;
                    area += cross;
                    cx += (a.X + b.X) * cross;
                    cy += (a.Y + b.Y) * cross;
                }
            }
            area /= 2;
            centroid = area == 0 ? new Point3D() : new Point3D(cx / (6 * area), cy / (6 * area));
            return Math.Abs(area);
        }

        /// <summary>The length of all contours.</summary>
        public double GetPerimeter() => ContourList.Sum(c => c.Length());

        /// <summary>Whether the point lies inside the region (outside its holes).</summary>
        public bool IsPointInside(Point3D point)
        {
            if (ContourList.Count == 0) return false;
            var result = Clipper.PointInPolygon(new PointD(point.X, point.Y), ToPath(ContourList[0]), Precision);
            if (result == PointInPolygonResult.IsOutside) return false;
            for (var i = 1; i < ContourList.Count; i++)
                if (Clipper.PointInPolygon(new PointD(point.X, point.Y), ToPath(ContourList[i]), Precision) == PointInPolygonResult.IsInside)
                    return false;
            return true;
        }

        public static Region[] Difference(Region a, Region b) => Boolean(ClipType.Difference, a, b);
        public static Region[] Intersection(Region a, Region b) => Boolean(ClipType.Intersection, a, b);
        public static Region[] Union(Region a, Region b) => Boolean(ClipType.Union, a, b);

        private static Region[] Boolean(ClipType clipType, Region a, Region b)
        {
            var clipper = new ClipperD(Precision);
            clipper.AddSubject(ToPaths(a));
            clipper.AddClip(ToPaths(b));
            var tree = new PolyTreeD();
            clipper.Execute(clipType, FillRule.EvenOdd, tree);
            var result = new List<Region>();
            Collect(tree, result);
            // The largest piece comes first, so callers that keep the first piece keep the main one.
            return result.OrderByDescending(r => r.GetArea()).ToArray();
        }

        // Each outer polygon of the tree becomes a region with its holes; islands inside holes are
        // regions of their own.
        private static void Collect(PolyPathD node, List<Region> result)
        {
            for (var i = 0; i < node.Count; i++)
            {
                var outer = node[i];
                if (Math.Abs(Clipper.Area(outer.Polygon)) >= SliverArea)
                {
                    var contours = new List<ICurve> { ToLinearPath(outer.Polygon) };
                    for (var j = 0; j < outer.Count; j++)
                    {
                        var hole = outer[j];
                        if (Math.Abs(Clipper.Area(hole.Polygon)) >= SliverArea)
                            contours.Add(ToLinearPath(hole.Polygon));
                        Collect(hole, result);
                    }
                    result.Add(new Region(contours.ToArray()));
                }
            }
        }

        private static PathsD ToPaths(Region region)
        {
            var paths = new PathsD();
            foreach (var contour in region.ContourList) paths.Add(ToPath(contour));
            return paths;
        }

        private static PathD ToPath(ICurve curve)
        {
            var path = new PathD();
            foreach (var p in Open(CurveMath.Polyline(curve))) path.Add(new PointD(p.X, p.Y));
            return path;
        }

        private static LinearPath ToLinearPath(PathD path)
        {
            var points = path.Select(p => new Point3D(p.x, p.y)).ToList();
            points.Add((Point3D)points[0].Clone());
            return new LinearPath(points);
        }

        // The polyline without its closing point.
        private static List<Point3D> Open(IList<Point3D> points)
        {
            var list = points.ToList();
            if (list.Count > 1 && list[0].DistanceTo(list[^1]) <= CurveMath.Tolerance) list.RemoveAt(list.Count - 1);
            return list;
        }

        private static double SignedArea(IList<Point3D> pts)
        {
            double area = 0;
            for (var i = 0; i < pts.Count; i++)
            {
                var a = pts[i];
                var b = pts[(i + 1) % pts.Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            return area / 2;
        }

        // A polyline contour is kept as given when it already turns the right way (outer
        // counter-clockwise, hole clockwise), else a reversed copy starting at the same point.
        private static ICurve Orient(ICurve contour, bool outer)
        {
            if (contour is not LinearPath && contour is not Line) return contour;
            var open = Open(CurveMath.Polyline(contour));
            if (open.Count < 3) return contour;
            var area = SignedArea(open);
            if (outer ? area >= 0 : area <= 0) return contour;
            var reversed = new List<Point3D> { open[0] };
            for (var i = open.Count - 1; i >= 1; i--) reversed.Add(open[i]);
            reversed.Add(open[0]);
            return new LinearPath(reversed);
        }

        /// <summary>A region bounded by the polygon through the given corners (closed for the caller).</summary>
        public static Region CreatePolygon(Point2D[] points)
            => CreatePolygon(Plane.XY, points);

        public static Region CreatePolygon(Plane plane, Point2D[] points)
        {
            var corners = points.Select(p => plane.PointAt(p.X, p.Y)).ToList();
            corners.Add((Point3D)corners[0].Clone());
            return new Region(new LinearPath(corners)) { Plane = plane };
        }

        /// <summary>A disc of the given radius around the center, in the plane.</summary>
        public static Region CreateCircle(Plane plane, Point2D center, double radius)
            => new Region(new Circle(plane, plane.PointAt(center.X, center.Y), radius)) { Plane = plane };

        /// <summary>Whether the point lies on a contour, within the tolerance.</summary>
        public bool IsPointOnContour(Point3D point, double computingResolution)
        {
            foreach (var contour in ContourList)
            {
                var pts = CurveMath.Polyline(contour);
                for (var i = 0; i + 1 < pts.Length; i++)
                {
                    var a = pts[i];
                    var b = pts[i + 1];
                    double dx = b.X - a.X, dy = b.Y - a.Y, lengthSquared = dx * dx + dy * dy;
                    var t = lengthSquared == 0 ? 0 : Math.Clamp(((point.X - a.X) * dx + (point.Y - a.Y) * dy) / lengthSquared, 0, 1);
                    double px = a.X + t * dx - point.X, py = a.Y + t * dy - point.Y;
                    if (Math.Sqrt(px * px + py * py) <= computingResolution) return true;
                }
            }
            return false;
        }
    }
}
