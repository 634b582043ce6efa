/*
 * Manages the view models of one Prism region that hosts a tool tab's views. Subclasses set
 * RegionName and DefaultToolTabViewName before Activate runs. Activate navigates the region to the
 * default view, listens for changes to its active views, and activates the current view's
 * ActiveToolViewModel. Deactivate stops listening and deactivates whichever view is current. While
 * listening, the handler deactivates the view model of a view leaving the active set and activates
 * the one entering it. Calls should alternate, since each Activate attaches the handler again and
 * each Deactivate detaches it once.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Prism.Events;
using Prism.Regions;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs {
    public class ToolTabHostBase {
        public ToolTabHostBase(IRegionManager regionManager, IEventAggregator eventAggregator) {
            this.RegionManager = regionManager;
            this.EventAggregator = eventAggregator;
        }

        protected string RegionName { get; set; }
        public IRegionManager RegionManager { get; set; }
        public IEventAggregator EventAggregator { get; }
        /// <summary>
        /// Looked up by name on every access, so a region must already be registered with
        /// RegionManager under RegionName.
        /// </summary>
        private IRegion _innerRegion {
            get {
                return RegionManager.Regions[RegionName];
            }
        }

        public string DefaultToolTabViewName { get; set; }

        public virtual void Deactivate() {
            if(RegionName == null) {
                throw new InvalidOperationException("The RegionName must be set within the constructor prior to calling Deactivate");
            }

            // Detaching first keeps later region changes from reactivating view models while the
            // tab is inactive.
            _innerRegion.ActiveViews.CollectionChanged -= ActiveViews_CollectionChanged;

            object currentActiveView = _innerRegion.ActiveViews.FirstOrDefault();

            if (currentActiveView != null && currentActiveView is FrameworkElement view && view.DataContext is ActiveToolViewModel activeViewModel) {
                activeViewModel.Deactivate();
            }
        }

        public virtual void Activate() {
            if (RegionName == null) {
                throw new InvalidOperationException("The RegionName must be set within the constructor prior to calling Activate");
            }
            if (this.DefaultToolTabViewName == null) {
                throw new InvalidOperationException("The DefaultToolTabViewName must be set within the constructor prior to calling Activate");
            }
            _innerRegion.RequestNavigate(DefaultToolTabViewName);

            _innerRegion.ActiveViews.CollectionChanged += ActiveViews_CollectionChanged;

            // Activates whatever view is active after the navigation request, independent of the
            // handler attached just above.
            object currentActiveView = _innerRegion.ActiveViews.FirstOrDefault();

            if (currentActiveView != null && currentActiveView is FrameworkElement view && view.DataContext is ActiveToolViewModel activeViewModel) {
                activeViewModel.Activate();
            }
        }

        private void ActiveViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {

            // Only the first old item and the first new item are handled. In a swap, the outgoing
            // view model is deactivated before the incoming one is activated.
            if (e.OldItems != null) {
                Object oldDisplayed = e.OldItems[0];

                if (oldDisplayed != null) {
                    if (oldDisplayed is FrameworkElement view) {
                        if (view.DataContext as ActiveToolViewModel != null) {
                            ((ActiveToolViewModel)view.DataContext).Deactivate();
                        }
                    }
                }
            }
            if (e.NewItems != null) {
                Object newDisplayed = e.NewItems[0];

                if (newDisplayed != null) {
                    if (newDisplayed is FrameworkElement view) {
                        if (view.DataContext as ActiveToolViewModel != null) {
                            ((ActiveToolViewModel)view.DataContext).Activate();
                        }
                    }
                }
            }
        }
    }
}
