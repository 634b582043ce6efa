// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Entities): the angular dimension, as plain data.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A dimension of the angle between two lines, its arc through a point.</summary>
    public class AngularDim : Dimension
    {
        public AngularDim(Plane plane, Line line1, Line line2, Point3D dimLinePosition, Point3D textPosition, double textHeight)
            : base(plane, textPosition, "", textHeight)
        {
            Line1 = line1;
            Line2 = line2;
            DimLinePosition = dimLinePosition;
        }

        public Line Line1 { get; }

        public Line Line2 { get; }

        public Point3D DimLinePosition { get; set; }

        public double ArrowheadSize { get; set; } = 1;
    }
}
