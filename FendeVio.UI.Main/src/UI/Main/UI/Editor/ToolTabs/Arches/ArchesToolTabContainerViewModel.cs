/*
 * Hosts the arches tool tab as a pane docked at the bottom under the arches header. Its
 * ArchesToolTabRegion shows ArchesToolTabView by default, and every navigation into the container
 * sends that region back to the default view.
 */
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.Docking;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Arches
{
    public class ArchesToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, IPaneModel, INavigationAware, IRegionManagerAware
    {
        public DockState Position { get; set; } = DockState.DockedBottom;
        public string Header { get; set; } = FendeVioConstants.TOOLTAB_ARCHES;

        public ArchesToolTabContainerViewModel(IRegionManager regionManager, IEventAggregator eventAggregator) : base(regionManager, eventAggregator)
        {
            // These names must match the region and view names that the add view model navigates
            // to.
            RegionName = "ArchesToolTabRegion";
            RegionManager = regionManager;
            DefaultToolTabViewName = "ArchesToolTabView";
        }
        /// <summary>
        /// Returning true makes Prism reuse this existing instance for every navigation request to
        /// it.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {

        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Resets the inner region to its default view each time the container is shown.
            RegionManager.RequestNavigate(RegionName, DefaultToolTabViewName);
        }


    }
}
