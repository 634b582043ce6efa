// Stand-in for VectorDraw's actions library: the tree only imports these namespaces.
namespace VectorDraw.Actions
{
    /// <summary>A user action on a drawing (not used here).</summary>
    public interface IAction
    {
    }
}

namespace VectorDraw.Actions.LispInterface
{
    /// <summary>The lisp interface of actions (not used here).</summary>
    public interface ILispInterface
    {
    }
}
