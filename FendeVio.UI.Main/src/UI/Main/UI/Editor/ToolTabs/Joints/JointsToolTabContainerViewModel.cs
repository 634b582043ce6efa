/*
 * Hosts the Joints tool tab in a bottom-docked pane captioned "Joints". The constructor gives the
 * base class the region and default view names. Each navigation to this host asks that region to
 * show the joints tab view, and IsNavigationTarget returning true lets Prism reuse the same host.
 */
using System.Windows.Controls;
using Prism.Regions;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.UI.Common.Prism;
using Telerik.Windows.Controls.Docking;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Joints;

public class JointsToolTabContainerViewModel : ToolTabHostBase, INavigationAware, IRegionManagerAware, IPaneModel
{
    public JointsToolTabContainerViewModel(IRegionManager regionManager, Prism.Events.IEventAggregator eventAggregator) : base(
        regionManager, eventAggregator)
    {
        RegionName = "JointsToolTabRegion";
        DefaultToolTabViewName = "JointsToolTabView";
    }

    public IRegionManager RegionManager { get; set; }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // RegionManager is not set by the constructor and must be assigned before navigation
        // reaches here.
        RegionManager.RequestNavigate(RegionName, "JointsToolTabView");
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public DockState Position { get; set; } = DockState.DockedBottom;

    public string Header { get; set; } = "Joints";
}
