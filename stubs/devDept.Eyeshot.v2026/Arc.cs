// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Entities): arcs, as plain data with their points.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A circular arc from a start to an end point around a centre.</summary>
    public class Arc : Entity, ICurve
    {
        /// <summary>Centre, start and end point.</summary>
        public Arc(Point3D center, Point3D start, Point3D end)
        {
            Plane = Plane.XY; Center = center; StartPoint = start; EndPoint = end;
            Radius = center.DistanceTo(start);
        }

        /// <summary>Centre, radius, start and end angle (radians).</summary>
        public Arc(Point3D center, double radius, double startAngle, double endAngle)
        {
            Plane = Plane.XY; Center = center; Radius = radius;
            StartPoint = new Point3D(center.X + radius * Math.Cos(startAngle), center.Y + radius * Math.Sin(startAngle), center.Z);
            EndPoint = new Point3D(center.X + radius * Math.Cos(endAngle), center.Y + radius * Math.Sin(endAngle), center.Z);
        }

        /// <summary>Plane, centre, radius, start and end point; flip goes the other way round.</summary>
        public Arc(Plane plane, Point3D center, double radius, Point3D start, Point3D end, bool flip)
        {
            Plane = plane; Center = center; Radius = radius;
            StartPoint = flip ? end : start; EndPoint = flip ? start : end;
        }

        public Plane Plane { get; set; }
        public Point3D Center { get; set; }
        public double Radius { get; set; }
        public Point3D StartPoint { get; set; }
        public Point3D EndPoint { get; set; }
        public bool IsClosed => false;

        public double Length()
        {
            var a0 = Math.Atan2(StartPoint.Y - Center.Y, StartPoint.X - Center.X);
            var a1 = Math.Atan2(EndPoint.Y - Center.Y, EndPoint.X - Center.X);
            var sweep = a1 - a0;
            if (sweep <= 0) sweep += 2 * Math.PI;
            return sweep * Radius;
        }

        /// <summary>Points along the arc, start to end, no more than <paramref name="step"/> apart (0: as Regen samples it).</summary>
        public Point3D[] GetPointsByLength(double step) => Sample(step > 0 ? (int)Math.Ceiling(Length() / step) : 0);

        protected internal override IEnumerable<Point3D> ControlPoints => new[] { Center, StartPoint, EndPoint };

        protected override void CopyPointsFrom(Entity source)
        {
            Center = Copy(Center); StartPoint = Copy(StartPoint); EndPoint = Copy(EndPoint);
        }

        /// <summary>The point halfway along the arc, counter-clockwise from the start.</summary>
        public Point3D MidPoint
        {
            get
            {
                var a0 = Math.Atan2(StartPoint.Y - Center.Y, StartPoint.X - Center.X);
                var a1 = Math.Atan2(EndPoint.Y - Center.Y, EndPoint.X - Center.X);
                var sweep = a1 - a0;
                if (sweep <= 0) sweep += 2 * Math.PI;
                var mid = a0 + sweep / 2;
                return new Point3D(Center.X + Radius * Math.Cos(mid), Center.Y + Radius * Math.Sin(mid), Center.Z);
            }
        }

        /// <summary>Plane, centre, start and end point: counter-clockwise from start to end.</summary>
        public Arc(Plane plane, Point3D center, Point3D startPoint, Point3D endPoint) : this(center, startPoint, endPoint) => Plane = plane;

        /// <summary>The arc through three points, from the first by the second to the third; flip goes the other way round.</summary>
        public Arc(Plane plane, Point2D first, Point2D second, Point2D third, bool flip)
        {
            Plane = plane;
            Center = Circle.CenterThrough(first, second, third);
            Radius = Center.DistanceTo(new Point3D(first.X, first.Y, Center.Z));
            var a = new Point3D(first.X, first.Y, Center.Z);
            var c = new Point3D(third.X, third.Y, Center.Z);
            // Counter-clockwise from the first point: if the second is met before the third, that is the way.
            double Turn(Point2D p) { var t = Math.Atan2(p.Y - Center.Y, p.X - Center.X) - Math.Atan2(a.Y - Center.Y, a.X - Center.X); return t < 0 ? t + 2 * Math.PI : t; }
            var counterClockwise = Turn(second) < Turn(third);
            if (counterClockwise != flip) { StartPoint = a; EndPoint = c; }
            else { StartPoint = c; EndPoint = a; }
        }

        /// <summary>Fills Vertices with points along the arc, start to end.</summary>
        public override void Regen(double chordalErr) => Vertices = Sample(0);

        /// <summary>count + 1 points along the arc, start to end: at least 8 segments and one per 1/64 turn.</summary>
        private Point3D[] Sample(int count)
        {
            var a0 = Math.Atan2(StartPoint.Y - Center.Y, StartPoint.X - Center.X);
            var a1 = Math.Atan2(EndPoint.Y - Center.Y, EndPoint.X - Center.X);
            var sweep = a1 - a0;
            if (sweep <= 0) sweep += 2 * Math.PI;
            count = Math.Max(count, Math.Max(8, (int)Math.Ceiling(sweep * 32 / Math.PI)));
            return Enumerable.Range(0, count + 1)
                .Select(i => new Point3D(Center.X + Radius * Math.Cos(a0 + sweep * i / count), Center.Y + Radius * Math.Sin(a0 + sweep * i / count), Center.Z))
                .ToArray();
        }
    }

    public partial class BlockReference
    {
        /// <summary>The block's entities placed where this reference puts them, nested references opened too.</summary>
        public IList<Entity> ExplodeDeep(BlockKeyedCollection blocks, bool keepAttributes)
        {
            var result = new List<Entity>();
            if (!blocks.Contains(BlockName)) return result;
            var t = Transformation.CreateTranslation(InsertionPoint.X, InsertionPoint.Y, InsertionPoint.Z);
            foreach (var e in blocks[BlockName].Entities)
            {
                var copy = (Entity)e.Clone();
                copy.TransformBy(t);
                if (copy is BlockReference nested) result.AddRange(nested.ExplodeDeep(blocks, keepAttributes));
                else result.Add(copy);
            }
            return result;
        }
    }

    public partial class Text
    {
        public Text(Plane plane, Point3D insertionPoint, string textString, double height, alignmentType alignment)
            : this(plane, insertionPoint, textString, height) => Alignment = alignment;
    }

    public partial class MultilineText
    {
        public MultilineText(Plane plane, Point3D insertionPoint, string textString, double width, double height, double lineSpacing, alignmentType alignment)
            : this(plane, insertionPoint, textString, width, height, lineSpacing) => Alignment = alignment;
    }

    public partial class Leader
    {
        public Point3D LastPoint => Vertices.Length == 0 ? null : Vertices[^1];
    }
}
