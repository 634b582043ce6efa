/*
 * View model for the docked "Splices" pane, which holds a region for splice tool tabs. When Prism
 * navigates to this model, it asks the region manager to show the default splice tab view in that
 * region. Returning true from IsNavigationTarget lets navigation reuse the existing instance, so
 * each visit shows the default view again. The pane docks at the bottom by default.
 */
using FendeVio.Modules.Main.Docking;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice;

public class SpliceToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, IPaneModel, INavigationAware, IRegionManagerAware
{
    public DockState Position { get; set; } = DockState.DockedBottom;
    public string Header { get; set; } = "Splices";

    public SpliceToolTabContainerViewModel(IRegionManager regionManager, IEventAggregator eventAggregator) : base(regionManager,
        eventAggregator)
    {
        RegionManager = regionManager;
        // SpliceToolTabViewModel navigates to this same region name for its add and edit views, so
        // the two must stay in sync.
        RegionName = "SpliceToolTabRegion";
        DefaultToolTabViewName = "SpliceToolTabView";
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        RegionManager.RequestNavigate(RegionName, DefaultToolTabViewName);
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
}
