/*
 * A single callback implementers run when filters are cleared.
 */
namespace FendeVio.UI.Common.Behaviors
{
    public interface IClearFiltersHandler
    {
        void OnClearFilters();
    }
}
