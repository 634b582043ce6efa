/*
 * Hosts the panel tool tabs, docked at the bottom of the editor under the header "Adjust Panels".
 * The constructor names the region and its default view, and every navigation to this host
 * navigates that region to PanelToolTabView.
 */
using Prism.Regions;
using FendeVio.Modules.Main.Docking;
using FendeVio.UI.Common.Prism;
using DockState = Telerik.Windows.Controls.Docking.DockState;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel;

public class PanelToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, IPaneModel, INavigationAware, IRegionManagerAware
{
    public DockState Position { get; set; } = DockState.DockedBottom;
    public string Header { get; set; } = "Adjust Panels";

    public PanelToolTabContainerViewModel(IRegionManager regionManager, Prism.Events.IEventAggregator eventAggregator)
        : base(regionManager, eventAggregator)
    {
        RegionName = "PanelToolTabRegion";
        DefaultToolTabViewName = nameof(PanelToolTabView);
    }

    #region INavigationAware

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        RegionManager.RequestNavigate(RegionName, DefaultToolTabViewName);
    }

    /// <summary>
    /// Returning true lets Prism reuse this existing instance for every navigation request instead
    /// of creating a new one.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    #endregion
}
