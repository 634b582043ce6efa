/*
 * Hosts the Exclude tool tab as a pane docked at the bottom with the header "Exclude". It gives
 * its base class the region name and default view name. Each navigation to it sends
 * ExcludeToolTabRegion to ExcludeToolTabView.
 */
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.UI.Common.Prism;
using FendeVio.Core.Infrastructure;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude
{
    public class ExcludeToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, IPaneModel, INavigationAware, IRegionManagerAware
    {
        public DockState Position { get; set; } = DockState.DockedBottom;
        public string Header { get; set; } = "Exclude";

        public ExcludeToolTabContainerViewModel(IRegionManager regionManager,
                                                IEventAggregator eventAggregator)
            : base(regionManager, eventAggregator)
        {
            RegionName = "ExcludeToolTabRegion";
            DefaultToolTabViewName = "ExcludeToolTabView";
        }

        public IRegionManager RegionManager { get; set; }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            RegionManager.RequestNavigate("ExcludeToolTabRegion", "ExcludeToolTabView");
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this existing instance for every navigation request
            // instead of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
