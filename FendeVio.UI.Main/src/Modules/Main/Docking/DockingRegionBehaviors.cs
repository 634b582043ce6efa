using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Prism.Regions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;

namespace FendeVio.Modules.Main.Docking
{
    /// <summary>
    /// Carries the docking's active pane over to the region: the view of the newly active pane is
    /// activated (an EditorDockingRegion switches its active tool tab or drawing).
    /// </summary>
    public class DockingActivationRegionBehavior : RegionBehavior
    {
        public RadDocking HostControl { get; set; }

        protected override void OnAttach()
        {
            HostControl.ActivePaneChanged += HostControl_ActivePaneChanged;
        }

        private void HostControl_ActivePaneChanged(object sender, ActivePangeChangedEventArgs e)
        {
            var view = e.NewPane?.Content;
            if (view == null || !Region.Views.Contains(view))
            {
                return;
            }

            if (Region is EditorDockingRegion editorRegion)
            {
                editorRegion.OnActivePaneChanged(view);
            }
            else
            {
                Region.Activate(view);
            }
        }
    }

    /// <summary>
    /// A view removed from the region takes its docked (tool) pane with it; the panes factory tears
    /// down only document panes.
    /// </summary>
    public class DockedPaneRemovalRegionBehavior : RegionBehavior
    {
        protected override void OnAttach()
        {
            Region.Views.CollectionChanged += Views_CollectionChanged;
        }

        private void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove)
            {
                return;
            }

            foreach (var view in e.OldItems.OfType<UIElement>())
            {
                var pane = EditorDockingRegion.FindLogicalParent<RadPane>(view);
                if (pane != null && pane is not RadDocumentPane)
                {
                    pane.RemoveFromParent();
                }
            }
        }
    }
}
