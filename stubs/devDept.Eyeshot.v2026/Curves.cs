// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Entities): the curves this tree computes with, with
// real maths (lengths, intersections, tessellation).
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    internal static class CurveMath
    {
        public const double Tolerance = 1e-9;

        /// <summary>The points where two polylines cross or touch (XY), in the order met along <paramref name="a"/>.</summary>
        public static Point3D[] Intersect(IList<Point3D> a, IList<Point3D> b, double tolerance)
        {
            var tol = tolerance > 0 ? tolerance : Tolerance;
            var result = new List<(double t, Point3D p)>();
            for (var i = 0; i + 1 < a.Count; i++)
            {
                for (var j = 0; j + 1 < b.Count; j++)
                {
                    foreach (var (s, p) in SegmentIntersections(a[i], a[i + 1], b[j], b[j + 1], tol))
                    {
                        var t = i + s;
                        if (!result.Any(r => r.p.DistanceTo(p) <= tol))
                            result.Add((t, p));
                    }
                }
            }
            return result.OrderBy(r => r.t).Select(r => r.p).ToArray();
        }

        private static IEnumerable<(double s, Point3D p)> SegmentIntersections(Point3D p1, Point3D p2, Point3D q1, Point3D q2, double tol)
        {
            double rx = p2.X - p1.X, ry = p2.Y - p1.Y;
            double sx = q2.X - q1.X, sy = q2.Y - q1.Y;
            var denom = rx * sy - ry * sx;
            double qpx = q1.X - p1.X, qpy = q1.Y - p1.Y;
            var lenR = Math.Sqrt(rx * rx + ry * ry);
            var lenS = Math.Sqrt(sx * sx + sy * sy);
            if (lenR == 0 || lenS == 0) yield break;
            if (Math.Abs(denom) <= 1e-12 * lenR * lenS)
            {
                // Parallel: they meet only if collinear; then the ends of the overlap.
                if (Math.Abs(qpx * ry - qpy * rx) / lenR > tol) yield break;
                var rr = rx * rx + ry * ry;
                var t0 = (qpx * rx + qpy * ry) / rr;
                var t1 = ((q2.X - p1.X) * rx + (q2.Y - p1.Y) * ry) / rr;
                var lo = Math.Max(0, Math.Min(t0, t1));
                var hi = Math.Min(1, Math.Max(t0, t1));
                var e = tol / lenR;
                if (lo > hi + e) yield break;
                yield return (lo, Lerp(p1, p2, lo));
                if (hi - lo > e) yield return (hi, Lerp(p1, p2, hi));
                yield break;
            }
            var t = (qpx * sy - qpy * sx) / denom;
            var u = (qpx * ry - qpy * rx) / denom;
            var et = tol / lenR;
            var eu = tol / lenS;
            if (t < -et || t > 1 + et || u < -eu || u > 1 + eu) yield break;
            t = Math.Clamp(t, 0, 1);
            yield return (t, Lerp(p1, p2, t));
        }

        public static Point3D Lerp(Point3D a, Point3D b, double t)
            => new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);

        public static double Length(IList<Point3D> points)
        {
            double length = 0;
            for (var i = 0; i + 1 < points.Count; i++) length += points[i].DistanceTo(points[i + 1]);
            return length;
        }

        /// <summary>
        /// Curves other than LinearPath and Line are flattened with GetPointsByLength(0), which
        /// gives 64 segments for a Circle. Every intersection built on this is therefore found on
        /// that approximation, where Eyeshot intersects the true curves.
        /// </summary>
        public static Point3D[] Polyline(ICurve curve) => curve switch
        {
            LinearPath lp => lp.Vertices,
            Line l => new[] { l.StartPoint, l.EndPoint },
            _ => curve.GetPointsByLength(0)
        };
    }

    public class Line : Entity, ICurve
    {
        public Line() : this(new Point3D(), new Point3D()) { }
        public Line(Point3D start, Point3D end)
        {
            StartPoint = start;
            EndPoint = end;
        }
        public Line(double x1, double y1, double x2, double y2) : this(new Point3D(x1, y1), new Point3D(x2, y2)) { }

        public Point3D StartPoint { get; set; }
        public Point3D EndPoint { get; set; }
        public bool IsClosed => false;

        public Point3D MidPoint => CurveMath.Lerp(StartPoint, EndPoint, 0.5);

        /// <summary>The unit direction from start to end.</summary>
        public Vector3D Direction
        {
            get
            {
                var v = new Vector3D(StartPoint, EndPoint);
                v.Normalize();
                return v;
            }
        }

        public double Length() => StartPoint.DistanceTo(EndPoint);

        public Point3D[] IntersectWith(ICurve other) => CurveMath.Intersect(new[] { StartPoint, EndPoint }, CurveMath.Polyline(other), 0);

        public Point3D[] GetPointsByLength(double step) => new[] { StartPoint, EndPoint };

        public void Reverse() => (StartPoint, EndPoint) = (EndPoint, StartPoint);

        protected internal override IEnumerable<Point3D> ControlPoints => new[] { StartPoint, EndPoint };

        protected override void CopyPointsFrom(Entity source)
        {
            StartPoint = Copy(StartPoint);
            EndPoint = Copy(EndPoint);
        }

        public Line(double x1, double y1, double z1, double x2, double y2, double z2) : this(new Point3D(x1, y1, z1), new Point3D(x2, y2, z2)) { }
    }

    /// <summary>A polyline through its vertices (closed when the last equals the first).</summary>
    public partial class LinearPath : Entity, ICurve
    {
        public LinearPath() => Vertices = Array.Empty<Point3D>();
        public LinearPath(params Point3D[] points) => Vertices = points;
        public LinearPath(IList<Point3D> points) => Vertices = points.ToArray();
        public LinearPath(IEnumerable<Point3D> points) => Vertices = points.ToArray();
        public LinearPath(List<Point3D> points) => Vertices = points.ToArray();
        public LinearPath(params Point2D[] points) => Vertices = points.Select(p => p as Point3D ?? new Point3D(p.X, p.Y)).ToArray();

        /// <summary>A closed rectangle with its lower left corner at (x, y).</summary>
        public LinearPath(double x, double y, double width, double height)
            => Vertices = new[] { new Point3D(x, y), new Point3D(x + width, y), new Point3D(x + width, y + height), new Point3D(x, y + height), new Point3D(x, y) };

        public override Point3D[] Vertices { get; set; }

        public Point3D StartPoint => Vertices.Length == 0 ? null : Vertices[0];
        public Point3D EndPoint => Vertices.Length == 0 ? null : Vertices[^1];

        public bool IsClosed => Vertices.Length > 2 && Vertices[0].DistanceTo(Vertices[^1]) <= CurveMath.Tolerance;

        public double Length() => CurveMath.Length(Vertices);

        public Point3D[] IntersectWith(ICurve other) => IntersectWith(other, 0, false);

        /// <summary>Where this path meets <paramref name="other"/>, within <paramref name="tolerance"/>.</summary>
        public Point3D[] IntersectWith(ICurve other, double tolerance, bool sorted)
            => CurveMath.Intersect(Vertices, CurveMath.Polyline(other), tolerance);

        public void Reverse() => Vertices = Vertices.Reverse().ToArray();

        public Point3D[] GetPointsByLength(double step) => Vertices;

        protected internal override IEnumerable<Point3D> ControlPoints => Vertices;

        protected override void CopyPointsFrom(Entity source)
            => Vertices = Vertices.Select(p => (Point3D)p.Clone()).ToArray();
    }

    public class Circle : Entity, ICurve
    {
        public Circle(Point3D center, double radius) : this(Plane.XY, center, radius) { }
        public Circle(double x, double y, double z, double radius) : this(new Point3D(x, y, z), radius) { }
        public Circle(Plane plane, Point3D center, double radius)
        {
            Plane = plane;
            Center = center;
            Radius = radius;
        }

        public Plane Plane { get; set; }
        public Point3D Center { get; set; }
        public double Radius { get; set; }
        public double Diameter => Radius * 2;

        public Point3D StartPoint => new(Center.X + Radius, Center.Y, Center.Z);
        public Point3D EndPoint => StartPoint;
        public bool IsClosed => true;

        public double Length() => 2 * Math.PI * Radius;

        public Point3D[] GetPointsByLength(double step)
        {
            var count = step > 0 ? Math.Max(8, (int)Math.Ceiling(Length() / step)) : 64;
            return Enumerable.Range(0, count + 1)
                .Select(i => new Point3D(Center.X + Radius * Math.Cos(2 * Math.PI * i / count), Center.Y + Radius * Math.Sin(2 * Math.PI * i / count), Center.Z))
                .ToArray();
        }

        protected internal override IEnumerable<Point3D> ControlPoints => new[] { Center };

        public override Point3D BoxMin => new(Center.X - Radius, Center.Y - Radius, Center.Z);
        public override Point3D BoxMax => new(Center.X + Radius, Center.Y + Radius, Center.Z);

        protected override void CopyPointsFrom(Entity source) => Center = Copy(Center);

        /// <summary>Fills Vertices with the circle's points, closed.</summary>
        public override void Regen(double chordalErr) => Vertices = GetPointsByLength(chordalErr);

        /// <summary>The circle through three points.</summary>
        public Circle(Plane plane, Point3D first, Point3D second, Point3D third) : this(plane, CenterThrough(first, second, third), 0)
            => Radius = Center.DistanceTo(new Point3D(first.X, first.Y, Center.Z));

        /// <summary>The centre of the circle through three points (XY).</summary>
        internal static Point3D CenterThrough(Point2D a, Point2D b, Point2D c)
        {
            var d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
            if (Math.Abs(d) < 1e-12) throw new ArgumentException("The three points are in line.");
            double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, c2 = c.X * c.X + c.Y * c.Y;
            return new Point3D((a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / d,
                               (a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / d,
                               a is Point3D p ? p.Z : 0);
        }

        /// <summary>Where the circle meets <paramref name="curve"/> (taken as its polyline), in the order met along the curve.</summary>
        public Point3D[] IntersectWith(ICurve curve)
        {
            var result = new List<Point3D>();
            // Only this circle is exact; the other curve is its polyline, so a hit with another
            // circle lies on that curve's 64-sided approximation.
            var pts = CurveMath.Polyline(curve);
            for (var i = 0; i + 1 < pts.Length; i++)
            {
                Point3D p = pts[i], q = pts[i + 1];
                double dx = q.X - p.X, dy = q.Y - p.Y, fx = p.X - Center.X, fy = p.Y - Center.Y;
                double a = dx * dx + dy * dy, b = 2 * (fx * dx + fy * dy), c = fx * fx + fy * fy - Radius * Radius;
                if (a == 0) continue;
                var disc = b * b - 4 * a * c;
                if (disc < 0) continue;
                var root = Math.Sqrt(disc);
                foreach (var t in new[] { (-b - root) / (2 * a), (-b + root) / (2 * a) }.Distinct())
                {
                    if (t < -1e-9 || t > 1 + 1e-9) continue;
                    var hit = CurveMath.Lerp(p, q, Math.Clamp(t, 0, 1));
                    if (!result.Any(r => r.DistanceTo(hit) <= 1e-9)) result.Add(hit);
                }
            }
            return result.ToArray();
        }
    }

    /// <summary>A curve made of curves joined end to end.</summary>
    public class CompositeCurve : Entity, ICurve
    {
        public CompositeCurve() { }
        public CompositeCurve(params ICurve[] curves) => CurveList.AddRange(curves);
        public CompositeCurve(IEnumerable<ICurve> curves) => CurveList.AddRange(curves);
        public CompositeCurve(List<ICurve> curves) => CurveList.AddRange(curves);

        public List<ICurve> CurveList { get; set; } = new();

        public Point3D StartPoint => CurveList.Count == 0 ? null : CurveList[0].StartPoint;
        public Point3D EndPoint => CurveList.Count == 0 ? null : CurveList[^1].EndPoint;
        public bool IsClosed => CurveList.Count > 0 && StartPoint.DistanceTo(EndPoint) <= CurveMath.Tolerance;

        public double Length() => CurveList.Sum(c => c.Length());

        public Point3D[] GetPointsByLength(double step)
        {
            var points = new List<Point3D>();
            foreach (var curve in CurveList)
            {
                var pts = curve.GetPointsByLength(step);
                points.AddRange(points.Count > 0 && pts.Length > 0 && points[^1].DistanceTo(pts[0]) <= CurveMath.Tolerance ? pts.Skip(1) : pts);
            }
            return points.ToArray();
        }

        protected internal override IEnumerable<Point3D> ControlPoints
            => CurveList.OfType<Entity>().SelectMany(e => e.ControlPoints);

        protected override void CopyPointsFrom(Entity source)
            => CurveList = CurveList.Select(c => c is ICloneable cl ? (ICurve)cl.Clone() : c).ToList();
    }
}
