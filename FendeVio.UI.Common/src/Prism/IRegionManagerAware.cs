using Prism.Regions;

namespace FendeVio.UI.Common.Prism
{
    /// <summary>
    /// Interface to work with navigation containers on a per view/viewmodel basis.
    /// </summary>
    public interface IRegionManagerAware
    {
        /// <summary>
        /// Region manager scoped to this view or view model.
        /// </summary>
        IRegionManager RegionManager { get; set; }
    }
}
