// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Entities): the drawing entities this tree makes,
// as plain data (nothing renders them).
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public partial class Text : Entity
    {
        public enum alignmentType
        {
            TopLeft, TopCenter, TopRight,
            MiddleLeft, MiddleCenter, MiddleRight,
            BaselineLeft, BaselineCenter, BaselineRight,
            BottomLeft, BottomCenter, BottomRight
        }

        public Text(double x, double y, string textString, double height) : this(new Point3D(x, y), textString, height) { }
        public Text(double x, double y, double z, string textString, double height) : this(new Point3D(x, y, z), textString, height) { }
        public Text(Point3D insertionPoint, string textString, double height) : this(Plane.XY, insertionPoint, textString, height) { }
        public Text(Plane plane, Point3D insertionPoint, string textString, double height)
        {
            Plane = plane;
            InsertionPoint = insertionPoint;
            TextString = textString;
            Height = height;
        }
        public Text(Plane plane, Point2D insertionPoint, string textString, double height)
            : this(plane, plane.PointAt(insertionPoint), textString, height) { }

        public Plane Plane { get; set; }
        public Point3D InsertionPoint { get; set; }
        public string TextString { get; set; }
        public double Height { get; set; }
        public string StyleName { get; set; }
        public alignmentType Alignment { get; set; } = alignmentType.BaselineLeft;

        protected internal override IEnumerable<Point3D> ControlPoints => new[] { InsertionPoint };
        protected override void CopyPointsFrom(Entity source) => InsertionPoint = Copy(InsertionPoint);
    }

    public partial class MultilineText : Text
    {
        public MultilineText(Point3D insertionPoint, string textString, double width, double height, double lineSpacing)
            : base(insertionPoint, textString, height)
        {
            Width = width;
            LineSpacing = lineSpacing;
        }

        public MultilineText(double x, double y, string textString, double width, double height, double lineSpacing)
            : this(new Point3D(x, y), textString, width, height, lineSpacing) { }

        public MultilineText(Plane plane, Point3D insertionPoint, string textString, double width, double height, double lineSpacing)
            : base(plane, insertionPoint, textString, height)
        {
            Width = width;
            LineSpacing = lineSpacing;
        }

        public double Width { get; set; }
        public double LineSpacing { get; set; }
        public bool Wrap { get; set; }
    }

    /// <summary>A dimension between two points, its line through a third.</summary>
    public class LinearDim : Dimension
    {
        public LinearDim(Plane plane, Point3D extLine1, Point3D extLine2, Point3D dimLinePosition, double textHeight)
            : base(plane, dimLinePosition, "", textHeight)
        {
            ExtLine1 = extLine1;
            ExtLine2 = extLine2;
            DimLinePosition = dimLinePosition;
        }

        public LinearDim(Plane plane, Point2D extLine1, Point2D extLine2, Point2D dimLinePosition, double textHeight)
            : this(plane, plane.PointAt(extLine1), plane.PointAt(extLine2), plane.PointAt(dimLinePosition), textHeight) { }

        public Point3D ExtLine1 { get; set; }
        public Point3D ExtLine2 { get; set; }
        public Point3D DimLinePosition { get; set; }
        public int Precision { get; set; } = 2;
        public arrowheadType LeftArrowhead { get; set; } = arrowheadType.ArrowFilled;
        public arrowheadType RightArrowhead { get; set; } = arrowheadType.ArrowFilled;
        public double ArrowheadSize { get; set; } = 1;
        public string TextSuffix { get; set; }
        public string TextOverride { get; set; }
        public elementPositionType TextLocation { get; set; } = elementPositionType.Automatic;
        public double ExtLineOffset { get; set; }
        public double ExtLineExt { get; set; }
        public bool ShowExtLine1 { get; set; } = true;
        public bool ShowExtLine2 { get; set; } = true;
        public linearDimensionUnitsType LinearDimensionUnits { get; set; } = linearDimensionUnitsType.Decimal;
        public double LinearScale { get; set; } = 1;

        /// <summary>The measured distance along the plane's X axis.</summary>
        public double Value
        {
            get
            {
                var v = new Vector3D(ExtLine1, ExtLine2);
                return Math.Abs(Vector3D.Dot(v, Plane.AxisX)) * LinearScale;
            }
        }

        protected internal override IEnumerable<Point3D> ControlPoints => new[] { ExtLine1, ExtLine2, DimLinePosition };

        protected override void CopyPointsFrom(Entity source)
        {
            ExtLine1 = Copy(ExtLine1);
            ExtLine2 = Copy(ExtLine2);
            DimLinePosition = Copy(DimLinePosition);
            InsertionPoint = DimLinePosition;
        }

        /// <summary>The measured distance (before the linear scale).</summary>
        public double Distance => Math.Abs(Vector3D.Dot(new Vector3D(ExtLine1, ExtLine2), Plane.AxisX));
    }

    /// <summary>A leader line through points, ending in an arrow.</summary>
    public partial class Leader : Entity
    {
        public Leader(Plane plane, IList<Point3D> vertices)
        {
            Plane = plane;
            Vertices = vertices.ToArray();
        }
        public Leader(Plane plane, params Point3D[] vertices) : this(plane, (IList<Point3D>)vertices) { }

        public Plane Plane { get; set; }
        public override Point3D[] Vertices { get; set; }
        public double ArrowheadSize { get; set; } = 1;

        protected internal override IEnumerable<Point3D> ControlPoints => Vertices;
        protected override void CopyPointsFrom(Entity source) => Vertices = Vertices.Select(p => (Point3D)p.Clone()).ToArray();
    }

    /// <summary>A pattern filling the area inside boundary curves.</summary>
    public class Hatch : Entity
    {
        public Hatch(string patternName, IList<ICurve> boundaries, Plane plane)
        {
            PatternName = patternName;
            Boundaries = boundaries.ToList();
            Plane = plane;
        }
        public Hatch(string patternName, ICurve boundary, Plane plane) : this(patternName, new[] { boundary }, plane) { }
        public Hatch(string patternName, Region region, Plane plane) : this(patternName, region.ContourList, plane) { }

        public string PatternName { get; set; }
        public List<ICurve> Boundaries { get; set; }
        public Plane Plane { get; set; }

        /// <summary>The outer boundary's corners.</summary>
        public override Point3D[] Vertices => Boundaries.Count == 0 ? Array.Empty<Point3D>() : CurveMath.Polyline(Boundaries[0]);

        protected internal override IEnumerable<Point3D> ControlPoints
            => Boundaries.OfType<Entity>().SelectMany(e => e.ControlPoints);

        protected override void CopyPointsFrom(Entity source)
            => Boundaries = Boundaries.Select(c => c is ICloneable cl ? (ICurve)cl.Clone() : c).ToList();
    }

    /// <summary>A placed copy of a named block.</summary>
    public partial class BlockReference : Entity
    {
        public BlockReference(Point3D insertionPoint, string blockName, double rotationInRadians)
            : this(insertionPoint, blockName, 1, 1, 1, rotationInRadians) { }

        public BlockReference(double x, double y, double z, string blockName, double rotationInRadians)
            : this(new Point3D(x, y, z), blockName, rotationInRadians) { }

        public BlockReference(Point3D insertionPoint, string blockName, double scaleX, double scaleY, double scaleZ, double rotationInRadians)
        {
            InsertionPoint = insertionPoint;
            BlockName = blockName;
            ScaleX = scaleX; ScaleY = scaleY; ScaleZ = scaleZ;
            Rotation = rotationInRadians;
        }

        /// <summary>
        /// Only the transformed origin is kept, as the insertion point. The transformation's
        /// rotation and scale are dropped, so Rotation stays 0 and the scales stay 1, whereas
        /// Eyeshot's block reference keeps the whole transformation.
        /// </summary>
        public BlockReference(Transformation transformation, string blockName)
        {
            InsertionPoint = transformation * new Point3D();
            BlockName = blockName;
        }

        public Point3D InsertionPoint { get; set; }
        public string BlockName { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double ScaleZ { get; set; } = 1;
        public double Rotation { get; set; }

        protected internal override IEnumerable<Point3D> ControlPoints => new[] { InsertionPoint };
        protected override void CopyPointsFrom(Entity source) => InsertionPoint = Copy(InsertionPoint);
    }
}
