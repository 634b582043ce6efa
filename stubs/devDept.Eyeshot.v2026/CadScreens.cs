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
