// Stand-in for Prism.Core: only the members this tree calls.
namespace Prism
{
    /// <summary>An object that knows whether it is active (a view model in a region, a command).</summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }
}
