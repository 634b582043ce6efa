/*
 * Hosts the merge tool tab as a pane docked at the bottom under the header "Merges". The
 * constructor names the region and its default view, and each navigation to the host sends that
 * region to MergeToolTabView.
 */
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls;
using FendeVio.UI.Common.Prism;
using FendeVio.Modules.Main.Docking;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.UI.Common;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge
{
    public class MergeToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, IPaneModel, INavigationAware, IRegionManagerAware
    {
        public DockState Position { get; set; } = DockState.DockedBottom;
        public string Header { get; set; } = "Merges";

        public MergeToolTabContainerViewModel(IRegionManager regionManager, IEventAggregator eventAggregator) : base(regionManager, eventAggregator)
        {
            RegionManager = regionManager;
            RegionName = "MergeToolTabRegion";
            DefaultToolTabViewName = "MergeToolTabView";
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            this.RegionManager.RequestNavigate(this.RegionName, this.DefaultToolTabViewName);
        }

        /// <summary>
        /// Returning true lets Prism reuse the existing host instance for every navigation request.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// The host needs no handling for elevation changes.
        /// </summary>
        public void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        { }
    }
}
