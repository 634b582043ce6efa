/*
 * Hosts the assembly tool tab region for the base host, naming the region and its default view.
 * When it is navigated to, or the active elevation changes, it asks the region manager to show the
 * assembly tool tab view in that region.
 */
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly
{
    public class AssemblyToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, IPaneModel, INavigationAware, IRegionManagerAware
    {
        public DockState Position { get; set; } = DockState.DockedBottom;
        public string Header { get; set; } = "Alternate";

        public AssemblyToolTabContainerViewModel(IRegionManager regionManager, IEventAggregator eventAggregator) : base(regionManager, eventAggregator)
        {
            RegionName = "AssemblyToolTabRegion";
            DefaultToolTabViewName = "AssemblyToolTabView";
        }

        /// <summary>
        /// Must be assigned before navigation or an elevation change arrives, since both handlers
        /// below use it directly.
        /// </summary>
        public IRegionManager RegionManager { get; set; }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // when this is navigated to display the first tooltab
            RegionManager.RequestNavigate("AssemblyToolTabRegion", "AssemblyToolTabView");
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation request to it
        /// instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            // hydrate the tooltabview
            RegionManager.RequestNavigate("AssemblyToolTabRegion", "AssemblyToolTabView");
        }
    }
}
