// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot): only the members this tree calls.
namespace devDept.Eyeshot
{
    /// <summary>Settings for walking an entity's geometry (the stand-in needs none).</summary>
    public class TraversalParams
    {
        public TraversalParams(object? transformation)
        {
            Transformation = transformation;
        }

        public object? Transformation { get; }
    }
}

namespace devDept.Eyeshot.Entities
{
    public abstract partial class Entity
    {
        /// <summary>The stand-in computes its box from the points on every read, so it is always up to date.</summary>
        public void UpdateBoundingBox(TraversalParams data) { }
    }
}
