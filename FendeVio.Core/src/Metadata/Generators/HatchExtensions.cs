/*
 * Builds a closed outline from a hatch by copying its vertices in order and appending a copy of
 * the first vertex as the end point.
 */
namespace FendeVio.Core.Metadata.Generators
{
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;

    public static class HatchExtensions
    {
        public static Point3D[] GetOutline(this Hatch hatch)
        {
            System.Collections.Generic.List<Point3D> pts = new System.Collections.Generic.List<Point3D>();
            var vertices = hatch.Vertices;
            foreach (var item in vertices)
            {
                pts.Add(item);
            }

            // Cloned so the two ends are separate objects; a hatch with no vertices fails at this
            // index.
            pts.Add((Point3D)vertices[0].Clone());

            return pts.ToArray();
        }
    }
}
