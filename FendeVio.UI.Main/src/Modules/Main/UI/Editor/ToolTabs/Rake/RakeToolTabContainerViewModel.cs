/*
 * View model for the docked "Rakes" pane, which holds a region for rake tool tabs. When Prism
 * navigates to this model, it asks the region manager to show the default rake tab view in that
 * region. Returning true from IsNavigationTarget lets navigation reuse the existing instance, so
 * each visit shows the default view again. The pane docks at the bottom by default.
 */
using Microsoft.Extensions.Logging;
using FendeVio.Modules.Main.Docking;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Rake;

public class RakeToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, IPaneModel, INavigationAware, IRegionManagerAware
{
    public DockState Position { get; set; } = DockState.DockedBottom;
	public string Header { get; set; } = "Rakes";

	public RakeToolTabContainerViewModel(IRegionManager regionManager, IEventAggregator eventAggregator) : base(regionManager,
        eventAggregator)
    {
        // The region and view names must match the names registered with the region manager, or
        // the navigation in OnNavigatedTo shows nothing.
        RegionName = "RakeToolTabRegion";
		RegionManager = regionManager;
        DefaultToolTabViewName = "RakeToolTabView";
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Runs on every navigation to this model, so the region is reset to the default rake view
        // each time the pane is opened.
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
