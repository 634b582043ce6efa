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
