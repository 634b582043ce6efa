using devDept.Geometry;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Prepares horizontal commands for the horizontal generator. Its one piece in use is
    /// <see cref="PointOnCurveData"/>.
    /// </summary>
    public class HorizontalCommandPreprocessor
    {
        /// <summary>A point found on a curve: where it is, and how far along the curve.</summary>
        public class PointOnCurveData
        {
            public PointOnCurveData(Point3D point, double distanceAlongCurve)
            {
                Point = point;
                DistanceAlongCurve = distanceAlongCurve;
            }

            public Point3D Point { get; }
            public double DistanceAlongCurve { get; }
        }
    }
}
