// Stand-in for devDept Eyeshot 2026's WPF views (devDept.Eyeshot.Control): the members the editor's tool
// tabs call. Plain: the view draws nothing, so no entity is under a screen rectangle.
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Control
{
    public partial class Workspace
    {
        /// <summary>The indices of the entities crossing the screen rectangle (none in the stand-in).</summary>
        public bool GetCrossingEntities(System.Drawing.Rectangle selectionBox, IList<Entity> entities, bool firstOnly, out int[] selected, bool visibleOnly, object filter)
        {
            selected = Array.Empty<int>();
            return false;
        }
    }
}
