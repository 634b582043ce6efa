// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot, devDept.Eyeshot.Entities): the members the CAD
// detail and shop-drawing screens call. Plain: regeneration and scene drawing do nothing.
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>What an entity regenerates with: the chordal error and the view or document it belongs to.</summary>
    public class RegenParams
    {
        public RegenParams(double chordalErr, object owner)
        {
            ChordalError = chordalErr; Owner = owner;
        }

        public double ChordalError { get; }
        public object Owner { get; }
    }

    /// <summary>What a view hands to its scene-drawing steps (the stand-in draws nothing).</summary>
    public class DrawSceneParams
    {
    }
}

namespace devDept.Eyeshot.Entities
{
    public abstract partial class Entity
    {
        public void Regen(RegenParams data) => Regen(data.ChordalError);
    }

}

namespace devDept.Eyeshot.Entities
{
    public abstract partial class Entity
    {
        /// <summary>The entity's points as of its last regeneration (null until then for most entities).</summary>
        public virtual Point3D[] Vertices { get; set; }
    }
}

namespace devDept.Eyeshot
{
    public abstract partial class ReadFileAsync
    {
        /// <summary>Puts what was read into the document (the stand-in's readers read nothing).</summary>
        public virtual void OpenTo(DesignDocument document) { }
    }
}

namespace devDept.Eyeshot
{
    public enum angleProjectionType { Default, First, Third }

    /// <summary>A drawing sheet: a block of the given paper size that holds views and annotations.</summary>
    public class Sheet : Block
    {
        public Sheet(linearUnitsType units, double width, double height, string name, angleProjectionType projection = angleProjectionType.Default)
            : base(name, units)
        {
            Width = width; Height = height; Projection = projection;
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public angleProjectionType Projection { get; set; }
    }
}

namespace devDept.Eyeshot.Entities
{
    /// <summary>A block attribute: a text with a tag, filled in per block reference.</summary>
    public class Attribute : Text
    {
        public Attribute(Plane plane, Point3D insertionPoint, string tag, string textString, double height)
            : base(plane, insertionPoint, textString, height) => Tag = tag;

        public string Tag { get; set; }
    }
}

namespace devDept.Eyeshot.Labels
{
    /// <summary>A label drawn on the view (the stand-in draws none).</summary>
    public abstract class Label
    {
        public bool Visible { get; set; } = true;
    }
}

namespace devDept.Eyeshot
{
    /// <summary>What to do with a name the document already holds when read items are added.</summary>
    public enum conflictPolicy { Merge, AddNumericalPostfix, Overwrite, Skip }

    /// <summary>A render material (the stand-in keeps only its name).</summary>
    public class Material
    {
        public Material(string name) => Name = name;
        public string Name { get; set; }
    }

    public class MaterialKeyedCollection : NamedKeyedCollection<Material>
    {
        protected override string GetKeyForItem(Material item) => item.Name;
    }
}

namespace devDept.Eyeshot.Entities
{
    public abstract partial class Entity
    {
        public string MaterialName { get; set; }
    }

    /// <summary>Base of the dimensions: a text with its own colour.</summary>
    public abstract class Dimension : Text
    {
        protected Dimension(Plane plane, Point3D insertionPoint, string textString, double height)
            : base(plane, insertionPoint, textString, height) { }

        public System.Drawing.Color TextColor { get; set; } = System.Drawing.Color.Black;
    }

    public partial class MultilineText
    {
        /// <summary>A text in a rectangle of the given width placed at the plane's origin.</summary>
        public MultilineText(Plane plane, string textString, double width, double height, double lineSpacing, alignmentType alignment)
            : this(plane, plane.Origin, textString, width, height, lineSpacing) => Alignment = alignment;

        /// <summary>The formatted contents (the text with its format codes).</summary>
        public string Contents { get; set; }

        /// <summary>The width of the rectangle the text wraps in.</summary>
        public double RectWidth { get => Width; set => Width = value; }
    }

    public partial class BlockReference
    {
        public BlockReference(double x, double y, double z, string blockName)
            : this(new Point3D(x, y, z), blockName, 0) { }

        /// <summary>The values of the block's attributes for this reference, by tag.</summary>
        public Dictionary<string, string> Attributes { get; } = new();

        /// <summary>Where the reference puts the block: moved to the insertion point, turned, scaled.</summary>
        public Transformation Transformation
        {
            get
            {
                var scaling = new Transformation();
                scaling.Scaling(ScaleX, ScaleY, ScaleZ);
                return Transformation.CreateTranslation(InsertionPoint.X, InsertionPoint.Y, InsertionPoint.Z)
                    * Transformation.CreateRotation(Rotation, Vector3D.AxisZ) * scaling;
            }
        }

        public IList<Entity> ExplodeDeep(BlockKeyedCollection blocks) => ExplodeDeep(blocks, false);
    }

    /// <summary>A raster image laid in a plane, width by height.</summary>
    public class Picture : Entity
    {
        public Picture(Plane plane, double width, double height, byte[] imageBytes, bool lockAspectRatio = true)
        {
            Plane = plane; Width = width; Height = height; ImageBytes = imageBytes; LockAspectRatio = lockAspectRatio;
        }

        public Plane Plane { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public byte[] ImageBytes { get; set; }
        public bool LockAspectRatio { get; set; }

        protected internal override IEnumerable<Point3D> ControlPoints => new[] { Plane.PointAt(0, 0), Plane.PointAt(Width, Height) };
        protected override void CopyPointsFrom(Entity source) => Plane = (Plane)Plane.Clone();
    }

    /// <summary>A four-cornered face.</summary>
    public class Quad : Entity
    {
        public Quad(Point3D p0, Point3D p1, Point3D p2, Point3D p3) => Vertices = new[] { p0, p1, p2, p3 };

        protected internal override IEnumerable<Point3D> ControlPoints => Vertices;
        protected override void CopyPointsFrom(Entity source) => Vertices = Vertices.Select(p => (Point3D)p.Clone()).ToArray();
    }

    public partial class LinearPath
    {
        /// <summary>The closed rectangle with the two given opposite corners, in the plane.</summary>
        public LinearPath(Plane plane, Point2D corner1, Point2D corner2)
            : this(plane.PointAt(corner1.X, corner1.Y), plane.PointAt(corner2.X, corner1.Y), plane.PointAt(corner2.X, corner2.Y),
                   plane.PointAt(corner1.X, corner2.Y), plane.PointAt(corner1.X, corner1.Y)) { }
    }
}
