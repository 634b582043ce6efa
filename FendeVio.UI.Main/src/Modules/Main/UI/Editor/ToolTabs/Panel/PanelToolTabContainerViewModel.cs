/*
 * View model for a dockable tool pane that starts docked at the bottom with the header "Adjust
 * Panels" and hosts the panel tool views in its own region. The constructor gives the base host
 * the region name and the default view name. Each navigation to this pane sends that region back
 * to the default view.
 */
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.Docking;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    public class PanelToolTabContainerViewModel : ToolTabHostBase, IToolTabHost,
        IPaneModel, INavigationAware, IRegionManagerAware
    {
        public DockState Position { get; set; } = DockState.DockedBottom;
        public new string Header { get; set; } = "Adjust Panels";

        public PanelToolTabContainerViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
            : base(regionManager, eventAggregator)
        {
            RegionName = "PanelToolTabRegion";
            DefaultToolTabViewName = "PanelToolTabView";
        }

        /// <summary>
        /// The class lists INavigationAware again among its interfaces, so these public "new"
        /// methods, not the hidden base ones, are what the interface calls reach.
        /// </summary>
        public new void OnNavigatedTo(NavigationContext navigationContext)
        {
            RegionManager.RequestNavigate(RegionName, DefaultToolTabViewName);
        }

        /// <summary>
        /// Returning true makes any navigation request reuse this existing instance.
        /// </summary>
        public new bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public new void OnNavigatedFrom(NavigationContext navigationContext) { }
    }
}
