using Prism.Events;
using Prism.Regions;
using MVVM = Prism.Mvvm;
using System.Windows;
using Telerik.Windows.Controls.Docking;
using FendeVio.UI.Common.Prism;
using FendeVio.Modules.Main.Docking;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly;

/// <summary>
/// Represents the ViewModel for the AssemblyToolTabContainer
/// </summary>
public class AssemblyToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, IPaneModel, INavigationAware, IRegionManagerAware
{
    #region Properties

    /// <summary>
    /// Gets or sets the RegionManager to use for this View
    /// </summary>
    public IRegionManager RegionManager { get; set; }

    /// <summary>
    /// The container docks at the bottom of the editor unless a caller changes this before it is
    /// shown.
    /// </summary>
    public DockState Position { get; set; } = DockState.DockedBottom;

    public string Header { get; set; } = "Alternate";

    #endregion

    #region Constructor    

    /// <summary>
    /// Initializes an instance of <see cref="AssemblyToolTabContainerViewModel"/>
    /// </summary>
    /// <param name="regionManager">The region manager instance to use for navigation in this ViewModel</param>
    /// <param name="eventAggregator">The event aggregator to use for publishing / subscribing to application events</param>
    public AssemblyToolTabContainerViewModel(
            IRegionManager regionManager,
            IEventAggregator eventAggregator
        ) : base(regionManager, eventAggregator)
    {
        // These names must match the region declared in the container XAML and the view registered
        // for navigation, or the tab shows nothing.
        RegionName = "AssemblyToolTabRegion";
        DefaultToolTabViewName = "AssemblyToolTabView";
    }

    #endregion

    #region INavigationAware Implementation

    /// <summary>
    /// When navigation occurs, request navigation for the default view
    /// </summary>
    /// <param name="navigationContext">Navigation Context</param>
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Load Default View
        RegionManager.RequestNavigate("AssemblyToolTabRegion", "AssemblyToolTabView");
    }

    /// <summary>
    /// Determines if this ViewModel is a navigation target.
    /// </summary>
    /// <param name="navigationContext">Navigation Context</param>
    /// <returns>Returns <c>true</c>, so that navigate is always called when navigation occurs</returns>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning true makes Prism reuse this instance for every navigation instead of creating
        // a new container each time.
        return true;
    }

    /// <summary>
    /// Perform cleanup actions when we navigate from this ViewModel
    /// </summary>
    /// <param name="navigationContext">Navigation Context</param>
    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    #endregion

    #region Elevation Subscriptions

    /// <summary>
    /// Performs initialization when the active elevation changes.
    /// </summary>
    /// <param name="elevationWrapper">Elevation Wrapper object containing the Elevation</param>
    public void OnActiveElevationChanged(Common.ElevationWrapper elevationWrapper)
    {
        // Reload default view whenever elevation changes
        RegionManager.RequestNavigate("AssemblyToolTabRegion", "AssemblyToolTabView");
    }

    #endregion
}
