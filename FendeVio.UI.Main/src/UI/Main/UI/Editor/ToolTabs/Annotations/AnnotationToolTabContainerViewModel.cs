/*
 * Hosts the annotation tool tabs in a pane docked at the bottom. The constructor names the region
 * "AnnotationToolTabRegion" and makes AnnotationToolTabView its default view, and each navigation
 * to this host sends that region to the default view. The add/edit view model navigates the same
 * region back to that view when it saves or cancels. Navigating away and elevation changes are
 * ignored.
 */
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.UI.Common.Prism;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations
{
    public class AnnotationToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, IPaneModel, INavigationAware, IRegionManagerAware
    {
        #region Properties
        public DockState Position { get; set; } = DockState.DockedBottom;

        private string _header = "Annotations";
        public string Header { get { return _header; } set { _header = value; } }

        #endregion Properties

        #region Constructors

        #region Constructors

        /// <summary>   Constructor.
        ///
        /// </summary>   .
        public AnnotationToolTabContainerViewModel(
            IRegionManager regionManager,
            IEventAggregator eventAggregator) : base(regionManager, eventAggregator)
        {
            RegionName = "AnnotationToolTabRegion";
            RegionManager = regionManager;
            DefaultToolTabViewName = nameof(AnnotationToolTabView);
        }
        #endregion Constructors
        #endregion Constructors

        #region Methods

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse an existing instance for every navigation request.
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
            this.RegionManager.RequestNavigate(this.RegionName, this.DefaultToolTabViewName);
        }

        #endregion Methods
    }
}
