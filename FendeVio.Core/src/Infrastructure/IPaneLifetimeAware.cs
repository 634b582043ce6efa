/*
 * Declares parameterless callbacks named for a pane being added and removed.
 */
namespace FendeVio.Core.Infrastructure
{
    public interface IPaneLifetimeAware
    {
        void OnPaneAdded();
        void OnPaneRemoved();
    }
}
