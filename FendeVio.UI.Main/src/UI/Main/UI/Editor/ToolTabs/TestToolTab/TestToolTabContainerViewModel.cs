/*
 * Hosts the test tool tab in a docking pane. The constructor names the region to fill and the view
 * to show there by default. Each navigation to this host asks the region manager to navigate that
 * region to the default view. The pane docks at the bottom, and because IsNavigationTarget always
 * returns true, Prism reuses an existing instance.
 */
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.UI.Common.Prism;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.TestToolTab
{
    public class TestToolTabContainerViewModel : ToolTabHostBase, INavigationAware, IRegionManagerAware
    {
        public DockState Position { get; set; } = DockState.DockedBottom;
        public string Header { get; set; } = FendeVioConstants.TOOLTAB_TEST;

        public TestToolTabContainerViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
            : base(regionManager, eventAggregator)
        {
            this.RegionName = ToolTabRegionNames.TestToolTabRegion;
            // nameof gives the view's class name, and that class name is the name used to navigate
            // to the view.
            this.DefaultToolTabViewName = nameof(TestToolTabView);
        }

        public IRegionManager RegionManager { get; set; }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // RegionManager is only set through its property, never by the constructor, so it must
            // be assigned before the first navigation arrives.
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
}
