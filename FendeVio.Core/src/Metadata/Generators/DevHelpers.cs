/*
 * Static helpers that accept one point or a list of points together with elevation metadata; each
 * has an empty body, so calling any of them leaves the metadata unchanged.
 */
using devDept.Geometry;
using System.Collections.Generic;

namespace FendeVio.Core.Metadata.Generators
{
    public static class DevHelpers
    {
        public static void CreateBlueCirclesOnPoints(List<Point3D> points, ElevationMetadata metadata)
        {
        }
        public static void CreateBlueCircleOnPoint(Point3D p, ElevationMetadata metadata)
        {
        }
        public static void CreateRedCirclesOnPoints(List<Point3D> points, ElevationMetadata metadata)
        {
        }

        public static void CreateRedCircleOnPoint(Point3D p, ElevationMetadata metadata)
        {
        }
    }
}
