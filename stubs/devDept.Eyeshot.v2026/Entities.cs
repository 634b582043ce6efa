// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot, devDept.Eyeshot.Entities): only the members this
// tree calls. Drawing entities are plain data (nothing renders); the base keeps its layer, colour and
// user data, and moves, turns and scales the points it holds.
using System.Drawing;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot
{
    /// <summary>A named layer: the colour, line type and weight its entities take by default.</summary>
    public class Layer
    {
        public Layer(string name) : this(name, Color.Black) { }
        public Layer(string name, Color color) : this(name, color, "Continuous") { }
        public Layer(string name, Color color, string lineTypeName)
        {
            Name = name;
            Color = color;
            LineTypeName = lineTypeName;
        }

        public string Name { get; set; }
        public Color Color { get; set; }
        public string LineTypeName { get; set; }
        public float LineWeight { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>Whether the layer's entities go into exports.</summary>
        public bool Exportable { get; set; } = true;

        public string MaterialName { get; set; }
    }

    /// <summary>A named group of entities that block references place.</summary>
    public class Block
    {
        public Block(string name) : this(name, linearUnitsType.Inches) { }
        public Block(string name, linearUnitsType units)
        {
            Name = name;
            Units = units;
        }

        public string Name { get; set; }
        public linearUnitsType Units { get; set; }
        public EntityList Entities { get; } = new();
    }
}

namespace devDept.Eyeshot.Entities
{
    public enum colorMethodType { byLayer, byEntity, byParent }

    public enum arrowheadType { ArrowFilled, ArrowClosed, ArrowOpen, ArrowTick, ArchitecturalTick, Dot, None }

    public enum elementPositionType { Automatic, Inside, Outside, Left, Right }

    public enum linearDimensionUnitsType { Decimal, Architectural, Engineering, Fractional, decimalFeetInchFraction, decimalFeetInchFraction64 }

    /// <summary>Base of all entities: layer, colour, line style and user data.</summary>
    public abstract partial class Entity : ICloneable
    {
        public string LayerName { get; set; }
        public Color Color { get; set; } = Color.Black;
        public colorMethodType ColorMethod { get; set; } = colorMethodType.byLayer;
        public float LineWeight { get; set; }
        public colorMethodType LineWeightMethod { get; set; } = colorMethodType.byLayer;
        public string LineTypeName { get; set; }
        public colorMethodType LineTypeMethod { get; set; } = colorMethodType.byLayer;
        public object EntityData { get; set; }
        public bool Visible { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public bool Selected { get; set; }

        /// <summary>The points that place this entity; moving them moves the entity.</summary>
        protected internal abstract IEnumerable<Point3D> ControlPoints { get; }

        public virtual Point3D BoxMin
        {
            get
            {
                var pts = ControlPoints.ToList();
                return pts.Count == 0 ? null : new Point3D(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z));
            }
        }

        public virtual Point3D BoxMax
        {
            get
            {
                var pts = ControlPoints.ToList();
                return pts.Count == 0 ? null : new Point3D(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z));
            }
        }

        public Vector3D BoxSize
        {
            get
            {
                var min = BoxMin; var max = BoxMax;
                return min == null ? new Vector3D() : new Vector3D(min, max);
            }
        }

        /// <summary>Brings derived data (vertices, box) up to date; plain entities have none.</summary>
        public virtual void Regen(double chordalErr) { }

        /// <summary>Regen with the default tolerance.</summary>
        public void Regen() => Regen(0.01);

        public virtual void TransformBy(Transformation transform)
        {
            foreach (var p in ControlPoints) p.TransformBy(transform);
        }

        public void Translate(double dx, double dy, double dz = 0) => TransformBy(Transformation.CreateTranslation(dx, dy, dz));
        public void Translate(Vector3D delta) => TransformBy(Transformation.CreateTranslation(delta));
        public void Rotate(double angleInRadians, Vector3D axis) => TransformBy(Transformation.CreateRotation(angleInRadians, axis));
        public void Rotate(double angleInRadians, Vector3D axis, Point3D center) => TransformBy(Transformation.CreateRotation(angleInRadians, axis, center));

        public void Scale(double factor) => Scale(factor, factor, factor);
        public void Scale(double sx, double sy, double sz)
        {
            var t = new Transformation();
            t.Scaling(sx, sy, sz);
            TransformBy(t);
        }
        public void Scale(Point3D fixedPoint, double factor)
        {
            var t = new Transformation();
            t.Scaling(factor, factor, factor);
            TransformBy(Transformation.CreateTranslation(fixedPoint.AsVector) * t * Transformation.CreateTranslation(-fixedPoint.AsVector));
        }

        public virtual object Clone()
        {
            var copy = (Entity)MemberwiseClone();
            copy.CopyPointsFrom(this);
            return copy;
        }

        /// <summary>After MemberwiseClone: gives the copy its own points.</summary>
        protected virtual void CopyPointsFrom(Entity source) { }

        protected static Point3D Copy(Point3D p) => p == null ? null : (Point3D)p.Clone();
    }

    /// <summary>A curve: a line, a polyline, a circle, a composite.</summary>
    public interface ICurve
    {
        Point3D StartPoint { get; }
        Point3D EndPoint { get; }
        double Length();
        bool IsClosed { get; }
        /// <summary>The curve as a polyline (its own vertices, or a tessellation).</summary>
        Point3D[] GetPointsByLength(double step);
    }
}
