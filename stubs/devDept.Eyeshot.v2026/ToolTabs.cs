// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Entities): the members the editor's tool tabs call.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A triangle mesh, known by its vertices.</summary>
    public class Mesh : Entity
    {
        public override Point3D[] Vertices { get; set; } = Array.Empty<Point3D>();

        protected internal override IEnumerable<Point3D> ControlPoints => Vertices;
    }
}

namespace devDept.Eyeshot
{
    /// <summary>The entities a view draws on top of its model for the moment.</summary>
    public class TempEntityList : EntityList
    {
    }
}
