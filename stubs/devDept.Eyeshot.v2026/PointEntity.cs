// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Entities.Point): a point entity, plain data.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A single point drawn as a dot.</summary>
    public class Point : Entity
    {
        public Point(Point3D position) => Position = position;

        public Point3D Position { get; set; }

        protected internal override IEnumerable<Point3D> ControlPoints => new[] { Position };

        protected override void CopyPointsFrom(Entity source) => Position = Copy(Position);
    }
}
