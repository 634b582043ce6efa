/*
 * Builds RadDocking panes for the views of a Prism region, places them, and keeps the region and
 * the docking layout in step. The adapter makes the region's Views the docking's PanesSource, so
 * each view goes through CreatePaneForItem. That method makes a tool pane when the item or its
 * DataContext is an IPaneModel, and a document pane otherwise. AddPane then routes tool panes into
 * named pane groups by the DockState stored in Tag. Closing a pane in the UI removes its view from
 * the stored region, and RemovePane tears down document panes as they leave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Prism.Regions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.Labor.Hub;

namespace FendeVio.Modules.Main.Docking
{
    /// <summary>
    /// Raises PaneAdded once a pane has been placed and PaneRemoved once a document pane has been
    /// torn down.
    /// </summary>
    public class FendeVioDockingPanesFactory : DockingPanesFactory
    {
        public delegate void PaneAddedHandler(object sender, RadPane pane);
        public delegate void PaneRemovedHandler(object sender, RadPane pane);

        public event PaneAddedHandler PaneAdded;
        public event PaneRemovedHandler PaneRemoved;

        /// <summary>
        /// The item is a region view or a view model. Its kind is decided by whether the item, or
        /// the DataContext of a FrameworkElement item, implements IPaneModel.
        /// </summary>
        protected override RadPane CreatePaneForItem(object item)
        {
            RadPane pane = null;

            IPaneModel paneModel = TryGetIPaneModel(item);
            if (paneModel != null)
            {
                pane = new RadPane();
                pane.Header = paneModel.Header;
                // Tag carries the DockState that AddPane later switches on to pick a pane group.
                pane.Tag = paneModel.Position;

                // The header also serves as the serialization tag, so saved layouts match tool
                // panes by their header text.
                RadDocking.SetSerializationTag(pane, paneModel.Header);

                // Bottom-docked panes are fixed in place: they cannot float, close or pin, and
                // they show no context menu.
                if (paneModel.Position == DockState.DockedBottom)
                {
                    pane.CanFloat = false;
                    pane.CanUserClose = false;
                    pane.CanUserPin = false;
                    pane.ContextMenuTemplate = null;
                }
                else if (paneModel.Header == "Job Explorer")
                {
                    // Job Explorer can still be moved but cannot be closed or floated. The check
                    // is on the header text, so a renamed header loses these limits.
                    pane.CanUserClose = false;
                    pane.CanFloat = false;
                }

                // Tool panes are kept out of the document host.
                pane.CanDockInDocumentHost = false;
            }
            else
            {
                // Any item without an IPaneModel becomes a document pane, whether or not an
                // IDocumentPaneModel is found for it.
                pane = new RadDocumentPane();

                // supplying an interface from IPaneModel is optional, if you don't specify an interface
                // your view model can implement its own Pane properties
                var documentPane = TryGetIDocumentPaneModel(item);
                // The header is bound to Title rather than copied, so later Title changes update
                // the tab. Opening runs before Content is assigned below.
                if (documentPane != null)
                {
                    //documentPane created.
                    pane.SetBinding(RadPane.HeaderProperty, new Binding(nameof(IDocumentPaneModel.Title)) { Source = documentPane });

                    // for processing before it’s initialized with the Title, Body, ...
                    documentPane.Opening();

                }

                // Disable animation to prevent obscuring parts of it.
                AnimationManager.SetIsAnimationEnabled(pane, false);

            }

            // Both point at the item itself. RemovePane later reads the document model back from
            // Content.
            pane.Content = item;
            pane.DataContext = item;

            return pane;
        }

        /// <summary>
        /// Checks the item first, then the DataContext of a view item. Returns null when neither
        /// implements IDocumentPaneModel.
        /// </summary>
        private IDocumentPaneModel TryGetIDocumentPaneModel(object item)
        {
            if (item is IDocumentPaneModel model)
            {
                return model;
            }

            if (item is FrameworkElement element)
            {
                if (element.DataContext is IDocumentPaneModel model1)
                {
                    return model1;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves IPaneModel the same way, so a view whose DataContext implements it gets a tool
        /// pane.
        /// </summary>
        private IPaneModel TryGetIPaneModel(object item)
        {
            if (item is IPaneModel model)
            {
                return model;
            }

            if (item is FrameworkElement element)
            {
                if (element.DataContext is IPaneModel model1)
                {
                    return model1;
                }
            }
            return null;
        }

        /// <summary>
        /// Tool panes carrying a DockState are placed into pane groups found by control name among
        /// the docking's split items. Document panes, and panes without a DockState tag, use the
        /// base placement.
        /// </summary>
        protected override void AddPane(RadDocking radDocking, RadPane pane)
        {
            RadPaneGroup paneGroup = null;

            if (!(pane is RadDocumentPane) && pane.Tag != null && pane.Tag is DockState)
            {
                DockState position = (DockState)pane.Tag;
                switch (position)
                {
                    case DockState.DockedRight:
                        // If no group named rightGroup exists, the pane is not added and PaneAdded
                        // is not raised.
                        paneGroup = radDocking.SplitItems.ToList().FirstOrDefault(i => i.Control.Name == "rightGroup") as RadPaneGroup;
                        if (paneGroup != null)
                        {
                            paneGroup.Items.Add(pane);
                            // Returning when no handler is attached has the same effect as break,
                            // since nothing follows the switch.
                            PaneAddedHandler handler = this.PaneAdded;
                            if (handler == null)
                            {
                                return;
                            }
                            handler(this, pane);
                        }
                        break;

                    case DockState.DockedBottom:
                        paneGroup = radDocking.SplitItems.ToList().FirstOrDefault(i => i.Control.Name == "bottomGroup") as RadPaneGroup;
                        if (paneGroup != null)
                        {
                            paneGroup.Items.Add(pane);
                            PaneAddedHandler handler2 = this.PaneAdded;
                            if (handler2 == null)
                            {
                                return;
                            }
                            handler2(this, pane);
                        }
                        break;

                    case DockState.DockedLeft:
                        // Left-docked panes need all three named groups. If any one is missing,
                        // nothing is added and no event fires.
                        RadPaneGroup topGroup = radDocking.SplitItems.ToList().FirstOrDefault(i => i.Control.Name == "topLeftGroup") as RadPaneGroup;
                        RadPaneGroup middleGroup = radDocking.SplitItems.ToList().FirstOrDefault(i => i.Control.Name == "middleLeftGroup") as RadPaneGroup;
                        RadPaneGroup bottomGroup = radDocking.SplitItems.ToList().FirstOrDefault(i => i.Control.Name == "bottomLeftGroup") as RadPaneGroup;
                        if (topGroup != null && middleGroup != null && bottomGroup != null)
                        {
                            // The header picks the group. A left-docked pane with any other header
                            // goes into no group, but PaneAdded is still raised for it.
                            if ((string)pane.Header == "Job Explorer")
                            {
                                topGroup.Items.Add(pane);
                            }
                            else if ((string)pane.Header == "Reports Explorer")
                            {
                                middleGroup.Items.Add(pane);
                            }
                            else if ((string)pane.Header == "Elevation Totals")
                            {
                                bottomGroup.Items.Add(pane);
                            }

                            PaneAddedHandler h = this.PaneAdded;
                            if (h == null)
                            {
                                return;
                            }
                            h(this, pane);
                        }
                        break;
                    case DockState.FloatingDockable:
                        // A floating pane gets a new split container and group of its own. These
                        // are added to the docking before the pane is made floating. FloatingOnly
                        // below follows the same steps but uses MakeFloatingOnly.
                        var splitContainer = radDocking.GeneratedItemsFactory.CreateSplitContainer();
                        paneGroup = radDocking.GeneratedItemsFactory.CreatePaneGroup();
                        splitContainer.Items.Add(paneGroup);
                        paneGroup.Items.Add(pane);
                        radDocking.Items.Add(splitContainer);
                        pane.MakeFloatingDockable();
                        PaneAdded?.Invoke(this, pane);

                        break;

                    case DockState.FloatingOnly:
                        var splitContainer1 = radDocking.GeneratedItemsFactory.CreateSplitContainer();
                        paneGroup = radDocking.GeneratedItemsFactory.CreatePaneGroup();
                        splitContainer1.Items.Add(paneGroup);
                        paneGroup.Items.Add(pane);
                        radDocking.Items.Add(splitContainer1);
                        pane.MakeFloatingOnly();
                        PaneAdded?.Invoke(this, pane);

                        break;

                    // DockedTop panes are neither placed nor announced.
                    case DockState.DockedTop:
                        break;
                }
            }
            else
            {
                // For document panes and panes without a DockState tag, PaneAdded fires after the
                // base placement.
                base.AddPane(radDocking, pane);
                PaneAdded?.Invoke(this, pane);
            }
        }

        /// <summary>
        /// Only document panes are torn down here. Any other pane returns at once, and the base
        /// removal is not called for either kind.
        /// </summary>
        protected override void RemovePane(RadPane pane)
        {
            if (pane is not RadDocumentPane documentPane)
            {
                return;
            }

            // Clear bindings & parent
            documentPane.DataContext = null;

            // Content is disposed first. The model lookup below reads the same Content, so Closed
            // runs after Dispose.
            if (documentPane.Content is IDisposable contentDisposable)
            {
                contentDisposable.Dispose();
            }

            documentPane.ClearValue(RadDocking.SerializationTagProperty);
            documentPane.ClearValue(RadPane.HeaderProperty);
            // The tag and header are cleared and the pane is detached from its parent before
            // Closed runs, so the pane is already out of the layout when the model is told.
            documentPane.RemoveFromParent();

            //Closable Document
            var documentPaneModel = TryGetIDocumentPaneModel(documentPane.Content);
            documentPaneModel?.Closed();

            // Content is cleared only after the model lookup above, which needs it. PaneRemoved
            // then reports the emptied pane.
            documentPane.Content = null;

            PaneRemoved?.Invoke(this, documentPane);
        }
    }

    /// <summary>
    /// Connects a Prism region to a RadDocking control. The region's views feed the panes, and
    /// closing a pane removes the matching view from the region.
    /// </summary>
    public class DockingRegionAdapter : RegionAdapterBase<RadDocking>
    {
        /// <summary>
        /// These three dependencies are kept only to pass into the region that CreateRegion builds.
        /// </summary>
        private readonly Prism.Events.IEventAggregator _eventAggregator;
        private readonly FendeVio.Modules.Main.Services.IAppService _appService;
        private readonly FendeVio.Core.Infrastructure.IErrorLogger _errorLogger;
        /// <summary>
        /// Set by Adapt and read by both close handlers. The handlers are attached in that same
        /// call, so the region is always set before they can run.
        /// </summary>
        private Prism.Regions.IRegion _region;

        public DockingRegionAdapter(
            Prism.Regions.IRegionBehaviorFactory regionBehaviorFactory,
            Prism.Events.IEventAggregator eventAggregator,
            FendeVio.Modules.Main.Services.IAppService appService,
            FendeVio.Core.Infrastructure.IErrorLogger errorLogger)
            : base(regionBehaviorFactory)
        {
            _eventAggregator = eventAggregator;
            _appService = appService;
            _errorLogger = errorLogger;
        }

        protected override void Adapt(Prism.Regions.IRegion region, RadDocking regionTarget)
        {
           _region = region;
           // With Views as PanesSource, the docking's panes factory creates a pane for each view
           // added to the region and removes it when the view leaves.
           regionTarget.PanesSource = region.Views;
            // Add a handler to manually remove the views.
           regionTarget.PreviewClose += DockingOnPreviewClose;
           regionTarget.Close += PaneOrGroupClosedHandler;
        }

        /// <summary>
        /// Runs before a close. It can cancel the close of a Labor hub pane with unsaved ruleset
        /// changes and pass the decision to its view model.
        /// </summary>
        private void DockingOnPreviewClose(object sender, StateChangeEventArgs e)
        {
            if (e.Panes == null) return;

            // ToList iterates over a copy of the panes being closed.
            foreach (var pane in e.Panes.ToList())
            {
                var content = pane.Content;
                if (content is not LaborHubView view)
                    continue;

                // Optional: ensure the pane is the one displaying our view (usually true)
                var vm = view.DataContext as LaborHubViewModel;
                // Other panes close normally. Setting Handled cancels the whole close event,
                // including any other panes in it. The view model's callback later removes only
                // this view from the region, and the loop stops at the first such view.
                if (vm == null || !vm.HasUnsavedJobRuleset())
                    continue;

                // 1) Prevent immediate close of this pane
                e.Handled = true;

                // 2) Begin the verification flow (async). On "close despite unsaved data" callback:
                vm.BeginCloseWithUnsavedCheck(() =>
                {
                    // Mirror the core: remove the view from the Prism region so the docking factory goes through RemovePane()
                    if (_region.Views.Contains(view))
                        _region.Remove(view);
                });

                // We've requested a (deferred) close; only the first unsaved view matters here
                break;
            }
        }

        /// <summary>
        /// Runs after panes close in the UI and removes each pane's content from the region,
        /// keeping views and panes one to one. The Contains check skips content that is not, or is
        /// no longer, a region view.
        /// </summary>
        private void PaneOrGroupClosedHandler(object sender, StateChangeEventArgs e)
        {
            //Docking panes are paired one to one to prism views. When docking pane is closed the corresponding prism view is removed
            foreach (var pane in e.Panes)
            {
                var view = pane.Content;

                if (_region.Views.Contains(view))
                {
                    _region.Remove(view);
                }
            }
        }



        /// <summary>
        /// A null region throws. The activation behavior gets the docking control as its host, and
        /// both behaviors are registered under fixed keys before the base behaviors are attached.
        /// </summary>
        protected override void AttachBehaviors(Prism.Regions.IRegion region, RadDocking regionTarget)
        {
            if (region == null)
                throw new ArgumentNullException("region");

            var activationBehavior = new DockingActivationRegionBehavior();
            activationBehavior.HostControl = regionTarget;
            region.Behaviors.Add("DockingActivationRegionBehavior", activationBehavior);

            var dockedPaneRemovalBehavior = new DockedPaneRemovalRegionBehavior();
            region.Behaviors.Add("DockedPaneRemovalRegionBehavior", dockedPaneRemovalBehavior);

            base.AttachBehaviors(region, regionTarget);
        }

        /// <summary>
        /// Each adapted docking control gets an EditorDockingRegion, built with the adapter's
        /// stored dependencies, in place of a default region.
        /// </summary>
        protected override Prism.Regions.IRegion CreateRegion()
        {
            return new EditorDockingRegion(_eventAggregator, _appService, _errorLogger);
        }
    }
}
