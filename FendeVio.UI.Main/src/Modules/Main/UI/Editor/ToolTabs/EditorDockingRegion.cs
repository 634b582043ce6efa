/*
 * Prism region that keeps every added view active and adds Telerik docking-pane bookkeeping on
 * top. Add and Remove keep the ToolTabs list in step with views whose DataContext is an
 * IToolTabHost, and notify any view or view model that implements IPaneLifetimeAware.
 * OnActivePaneChanged takes the newly active pane content, deactivates the previous tool tab and
 * elevation drawing before activating the new ones, and remembers the last document-like view.
 * Activate pushes a region activation back into the docking control by selecting the RadPane that
 * hosts the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Regions;
using FendeVio.Core.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Prism.Events;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.Interfaces;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Labor;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Labor.Hub;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

/// <summary>
/// Prism event with no payload.
/// </summary>
public class ReloadEntrancesEvent : PubSubEvent;
public class EditorDockingRegion : AllActiveRegion
{
    public EditorDockingRegion(IEventAggregator eventAggregator, IAppService appService, IErrorLogger errorLogger)
    {
    }
    /// <summary>
    /// Tool tab view model that OnActivePaneChanged last activated; null until a tool-tab pane
    /// first becomes active.
    /// </summary>
    public IToolTabHost ActiveToolTab { get; protected set; }
    public ElevationDrawingView ActiveElevationDrawingView { get; protected set; }
    public List<IToolTabHost> ToolTabs { get; } = new List<IToolTabHost>();
    /// <summary>
    /// Most recent active view that is neither a JobExplorerView nor a tool tab; reset to null when
    /// that view is removed.
    /// </summary>
    public FrameworkElement? LastActiveDocumentView { get; private set; }
    public override IRegionManager Add(object view, string viewName, bool createRegionManagerScope)
    {
        // The base region registers the view first, so it is already in the region when the tool
        // tab list and lifetime callbacks run.
        var added = base.Add(view, viewName, createRegionManagerScope);
        var toolTabViewModel = GetToolTabViewModelFromView(view);
        if (toolTabViewModel != null)
        {
            ToolTabs.Add(toolTabViewModel);
        }
        // The view and its view model are checked separately, so if both implement
        // IPaneLifetimeAware both receive OnPaneAdded.
        if (view is IPaneLifetimeAware paneView)
        {
            paneView.OnPaneAdded();
        }
        if (view is FrameworkElement element && element.DataContext is IPaneLifetimeAware viewModel)
        {
            viewModel.OnPaneAdded();
        }
        return added;
    }
    public override void Remove(object view)
    {
        var toolTabViewModel = GetToolTabViewModelFromView(view);
        if (toolTabViewModel != null)
        {
            ToolTabs.Remove(toolTabViewModel);
        }
        // A closing drawing view is deactivated before it leaves the region.
        if (view is ElevationDrawingView closingDrawingView)
        {
            closingDrawingView.Deactivate();
        }
        // When the labor hub closes while the labor tool tab is active, focus moves to the first
        // elevation tool tab view. The activation is queued on the dispatcher at Input priority so
        // it runs after this removal has finished rather than in the middle of it.
        if (view is LaborHubView && ActiveToolTab is LaborToolTabViewModel)
        {
            var elevationTab = Views.OfType<ElevationToolTabView>().FirstOrDefault();
            if (elevationTab != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Activate(elevationTab);
                }), DispatcherPriority.Input);
            }
        }
        // Drops the reference so a removed view is not kept as the last document view.
        if (ReferenceEquals(LastActiveDocumentView, view))
        {
            LastActiveDocumentView = null;
        }
        // Removal from the base region happens before the OnPaneRemoved callbacks, so they run
        // once the view is no longer in the region.
        base.Remove(view);
        if (view is IPaneLifetimeAware paneView)
        {
            paneView.OnPaneRemoved();
        }
        if (view is FrameworkElement element && element.DataContext is IPaneLifetimeAware viewModel)
        {
            viewModel.OnPaneRemoved();
        }
    }
    public void OnActivePaneChanged(object view)
    {
        var toolTabViewModel = GetToolTabViewModelFromView(view);
        // Re-activating the tab that is already active is skipped, so no Deactivate/Activate pair
        // runs for the same tab.
        if (toolTabViewModel != null && !ReferenceEquals(toolTabViewModel, ActiveToolTab))
        {
            if (ActiveToolTab != null && !ReferenceEquals(ActiveToolTab, view))
            {
                ActiveToolTab.Deactivate();
            }
            ActiveToolTab = toolTabViewModel;

            if (ActiveToolTab != null)
            {
                ActiveToolTab.Activate();
            }
        }
        // Drawing views are tracked independently of tool tabs: switching from drawing A to
        // drawing B calls A.Deactivate and then B.Activate, and selecting A again while it is
        // current does nothing.
        if (view is ElevationDrawingView drawingView && !ReferenceEquals(ActiveElevationDrawingView, drawingView))
        {
            if (ActiveElevationDrawingView != null)
            {
                ActiveElevationDrawingView.Deactivate();
            }
            ActiveElevationDrawingView = drawingView;

            ((ElevationDrawingView)view)?.Activate();
        }
        // The pattern reads as "not a JobExplorerView and a FrameworkElement"; combined with the
        // null tool-tab check, only document-style views are recorded.
        if (view is not JobExplorerView 
            and FrameworkElement frameworkElement 
            && GetToolTabViewModelFromView(view) == null)
        {
            LastActiveDocumentView = frameworkElement;
        }
    }
    /// <summary>
    /// After Prism marks the view active, the docking control's ActivePane is set to the RadPane
    /// containing it; views without a RadPane ancestor or docking control stop after the base call.
    /// </summary>
    public override void Activate(object view)
    {
        base.Activate(view);
        if (view is FrameworkElement element)
        {
            // Walk up logical parents to find the RadPane without relying on VisualParent
            var pane = FindLogicalParent<RadPane>(element);
            if (pane == null) return;

            var dockingControl = DockingLogicalTreeHelper.GetParentDocking(pane);
            if (dockingControl == null) return;

            // ActivePane is assigned only when it differs from the target pane.
            if (!ReferenceEquals(dockingControl.ActivePane, pane))
            {
                dockingControl.ActivePane = pane;
            }
        }
    }

    /// <summary>
    /// Returns the element itself if it is a T, otherwise the nearest logical ancestor of type T,
    /// or null when the walk runs out of ancestors.
    /// </summary>
    public static T? FindLogicalParent<T>(UIElement element) where T : UIElement
    {
        UIElement? current = element;
        while (current != null)
        {
            if (current is T match)
            {
                return match;
            }

            // GetParent returns a DependencyObject; a parent that is not a UIElement becomes null
            // here and ends the walk.
            current = LogicalTreeHelper.GetParent(current) as UIElement;
        }
        return null;
    }
    public override void Deactivate(object view)
    {
        base.Deactivate(view);
    }
    /// <summary>
    /// Yields the view's DataContext as an IToolTabHost, or null for non-FrameworkElement views or
    /// other DataContext types.
    /// </summary>
    private static IToolTabHost? GetToolTabViewModelFromView(object view)
    {
        if (view is FrameworkElement fe)
        {
            return fe.DataContext as IToolTabHost;
        }
        return null;
    }
}
