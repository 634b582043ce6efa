/*
 * Hosts the Operable Windows tool tab as a pane docked at the bottom, and on each navigation to
 * it, navigates its own region to the default tool-tab view.
 */
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.Docking;
using Prism.Events;
using FendeVio.Core;
using Prism.Regions;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.OperableWindows;

public class OperableWindowToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, IPaneModel, INavigationAware, IRegionManagerAware
{
    public DockState Position { get; set; } = DockState.DockedBottom;
    public string Header { get; set; } = "Operable Windows";

    public OperableWindowToolTabContainerViewModel(
        IRegionManager regionManager,
        IEventAggregator eventAggregator) : base(regionManager, eventAggregator)
    {
        RegionName = "OperableWindowToolTabRegion";
        RegionManager = regionManager;
        DefaultToolTabViewName = "OperableWindowToolTabView";
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning true lets Prism reuse this existing instance for every navigation request
        // instead of creating a new one.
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
        RegionManager.RequestNavigate(RegionName, DefaultToolTabViewName);
    }
}
