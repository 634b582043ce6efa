/*
 * View model for a dockable pane that hosts tool tabs in a named Prism region, docked at the
 * bottom with the header "Horizontals" by default. The constructor sets the region name and the
 * default view before any navigation can happen. Each time the pane is navigated to, it asks the
 * region manager to show that default view in its region.
 */
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.Docking;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class HorizontalToolTabContainerViewModel : ToolTabHostBase, IPaneModel, INavigationAware
    {
        public DockState Position { get; set; } = DockState.DockedBottom;
        public string Header { get; set; } = "Horizontals";

        public HorizontalToolTabContainerViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        : base(regionManager, eventAggregator)
        {
            RegionName = "HorizontalToolTabRegion";
            RegionManager = regionManager;
            DefaultToolTabViewName = nameof(HorizontalToolTabView);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            RegionManager.RequestNavigate(RegionName, DefaultToolTabViewName);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this existing instance for every navigation request
            // instead of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
