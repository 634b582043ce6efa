using System;
using System.Collections.Specialized;
using System.Windows;
using Prism.Regions;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Common.Prism
{
    /// <summary>
    /// Helpers shared by the region behaviours: a region item is a view, and its DataContext is its
    /// view model; both may opt in.
    /// </summary>
    internal static class RegionItemHelper
    {
        public static void ForViewAndViewModel<T>(object item, Action<T> action) where T : class
        {
            if (item is T view)
            {
                action(view);
            }

            if (item is FrameworkElement element && element.DataContext is T viewModel && !ReferenceEquals(viewModel, item))
            {
                action(viewModel);
            }
        }

        /// <summary>The window an item of the region is shown in, else the main window.</summary>
        public static Window FindWindow(object item)
        {
            Window window = null;
            if (item is DependencyObject dependencyObject)
            {
                window = Window.GetWindow(dependencyObject);
            }

            return window ?? Application.Current?.MainWindow;
        }

        public static void OnAdded(IRegion region, Action<object> action)
        {
            region.ActiveViews.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        action(item);
                    }
                }
            };
        }
    }

    /// <summary>
    /// Gives IRegionManagerAware views and view models the region manager of the window (or region)
    /// they are shown in.
    /// </summary>
    public class RegionManagerAwareBehavior : RegionBehavior
    {
        public const string BehaviorKey = "RegionManagerAwareBehavior";

        protected override void OnAttach()
        {
            RegionItemHelper.OnAdded(Region, item =>
            {
                IRegionManager regionManager = null;
                if (item is DependencyObject dependencyObject)
                {
                    regionManager = RegionManagerAware.GetRegionManager(dependencyObject)
                                    ?? RegionManager.GetRegionManager(dependencyObject);
                }
                regionManager ??= Region.RegionManager;

                RegionItemHelper.ForViewAndViewModel<IRegionManagerAware>(item, aware => aware.RegionManager = regionManager);
            });
        }
    }

    /// <summary>
    /// Gives IWindowManagerAware views and view models the window manager of the window they are
    /// shown in; a window without one (the main window) gets one here.
    /// </summary>
    public class WindowManagerAwareRegionBehavior : RegionBehavior
    {
        public const string BehaviorKey = "WindowManagerAwareBehavior";

        private readonly IWindowNavigationService _windowNavigationService;

        public WindowManagerAwareRegionBehavior(IWindowNavigationService windowNavigationService)
        {
            _windowNavigationService = windowNavigationService;
        }

        protected override void OnAttach()
        {
            RegionItemHelper.OnAdded(Region, item =>
            {
                var window = RegionItemHelper.FindWindow(item);
                var windowAware = window?.DataContext as IWindowManagerAware;
                if (windowAware != null && windowAware.WindowManager == null)
                {
                    windowAware.WindowManager = new WindowManager(_windowNavigationService);
                }

                var windowManager = windowAware?.WindowManager ?? new WindowManager(_windowNavigationService);
                RegionItemHelper.ForViewAndViewModel<IWindowManagerAware>(item, aware =>
                {
                    if (!ReferenceEquals(aware, windowAware) && aware.WindowManager == null)
                    {
                        aware.WindowManager = windowManager;
                    }
                });
            });
        }
    }

    /// <summary>
    /// Gives IToasterAware views and view models the toasters of the window they are shown in, where
    /// they have none of their own.
    /// </summary>
    public class ToasterAwareRegionBehavior : RegionBehavior
    {
        public const string BehaviorKey = "ToasterAwareRegionBehavior";

        protected override void OnAttach()
        {
            RegionItemHelper.OnAdded(Region, item =>
            {
                if (RegionItemHelper.FindWindow(item)?.DataContext is not IToasterAware windowToasters)
                {
                    return;
                }

                RegionItemHelper.ForViewAndViewModel<IToasterAware>(item, aware =>
                {
                    if (ReferenceEquals(aware, windowToasters))
                    {
                        return;
                    }

                    aware.Toaster ??= windowToasters.Toaster;
                    aware.QuickToaster ??= windowToasters.QuickToaster;
                    aware.ToasterQuickTip ??= windowToasters.ToasterQuickTip;
                    aware.ContextToaster ??= windowToasters.ContextToaster;
                });
            });
        }
    }

    /// <summary>
    /// Disposes a view, and its view model, once it leaves its region.
    /// </summary>
    public class DestructibleRegionBehavior : RegionBehavior
    {
        public const string BehaviorKey = "DestructibleRegionBehavior";

        protected override void OnAttach()
        {
            Region.Views.CollectionChanged += (sender, e) =>
            {
                if (e.Action != NotifyCollectionChangedAction.Remove || e.OldItems == null)
                {
                    return;
                }

                foreach (var item in e.OldItems)
                {
                    RegionItemHelper.ForViewAndViewModel<IDisposable>(item, disposable => disposable.Dispose());
                }
            };
        }
    }
}
