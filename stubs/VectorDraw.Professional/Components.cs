// Stand-in for VectorDraw Professional: only the members this tree calls.
using System.ComponentModel;
using VectorDraw.Professional.vdObjects;

namespace VectorDraw.Professional.Components
{
    /// <summary>A component that owns a document, for drawing without a control.</summary>
    public class vdDocumentComponent : Component
    {
        public vdDocument Document { get; } = new vdDocument();
    }
}

namespace VectorDraw.Professional.vdDatabaseObjects
{
    /// <summary>Named values stored with a drawing (the tree only imports this namespace).</summary>
    public class vdXProperties : System.Collections.Generic.Dictionary<string, object>
    {
    }
}
