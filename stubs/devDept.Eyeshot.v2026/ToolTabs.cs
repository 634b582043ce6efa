// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Entities): the members the editor's tool tabs call.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A triangle mesh, known by its vertices.</summary>
    public class Mesh : Entity
    {
        public override Point3D[] Vertices { get; set; } = Array.Empty<Point3D>();

        protected internal override IEnumerable<Point3D> ControlPoints => Vertices;

        /// <summary>A box from the origin, width along X, depth along Y and height along Z (its eight corners).</summary>
        public static Mesh CreateBox(double width, double depth, double height)
        {
            var corners = new List<Point3D>();
            foreach (var z in new[] { 0.0, height })
            {
                corners.Add(new Point3D(0, 0, z));
                corners.Add(new Point3D(width, 0, z));
                corners.Add(new Point3D(width, depth, z));
                corners.Add(new Point3D(0, depth, z));
            }
            return new Mesh { Vertices = corners.ToArray() };
        }
    }
}

namespace devDept.Eyeshot
{
    /// <summary>The entities a view draws on top of its model for the moment.</summary>
    public class TempEntityList : EntityList
    {
    }
}
