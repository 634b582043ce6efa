// Stand-in for Prism.Wpf (Prism.Regions, Prism.Mvvm, Prism.Ioc): region navigation, the view-model
// locator and navigation registration, with real behaviour, only the members this tree calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism.Regions
{
    public interface IRegionNavigationContentLoader
    {
        object LoadContent(IRegion region, NavigationContext navigationContext);
    }

    /// <summary>
    /// Finds the view a navigation lands on: a view already in the region whose type matches the target
    /// and that (with its view model) accepts the navigation, else a new one made through the container.
    /// </summary>
    public class RegionNavigationContentLoader : IRegionNavigationContentLoader
    {
        public object LoadContent(IRegion region, NavigationContext navigationContext)
        {
            var contract = GetContract(navigationContext.Uri);

            foreach (var view in GetCandidates(region, contract))
            {
                if (view is INavigationAware aware && !aware.IsNavigationTarget(navigationContext)) continue;
                if (view is FrameworkElement element && element.DataContext is INavigationAware vmAware
                    && !ReferenceEquals(vmAware, view) && !vmAware.IsNavigationTarget(navigationContext)) continue;
                return view;
            }

            var newView = CreateNewRegionItem(contract);
            region.Add(newView);
            return newView;
        }

        protected virtual object CreateNewRegionItem(string candidateTargetContract)
        {
            var container = ContainerLocator.Container ?? throw new InvalidOperationException("No container is set.");
            try
            {
                var view = container.Resolve(typeof(object), candidateTargetContract);
                // As Prism 8: a navigated view with no DataContext and no AutoWireViewModel setting gets its view model.
                if (view is FrameworkElement element && element.DataContext == null && Prism.Mvvm.ViewModelLocator.GetAutoWireViewModel(element) == null)
                {
                    Prism.Mvvm.ViewModelLocator.SetAutoWireViewModel(element, true);
                }
                return view;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Cannot create navigation target '{candidateTargetContract}'.", e);
            }
        }

        protected virtual IEnumerable<object> GetCandidates(IRegion region, string contract)
        {
            NavigationRegistry.TryGetViewType(contract, out var registeredType);
            return region.Views.Where(v =>
                v.GetType().Name == contract || v.GetType().FullName == contract || (registeredType != null && v.GetType() == registeredType)).ToList();
        }

        internal static string GetContract(Uri uri)
        {
            var text = uri.IsAbsoluteUri ? uri.AbsolutePath.TrimStart('/') : uri.OriginalString;
            var at = text.IndexOf('?');
            return at >= 0 ? text.Substring(0, at) : text;
        }
    }

    /// <summary>Navigates a region: asks the active views, tells them they are left, activates the target.</summary>
    public class RegionNavigationService : IRegionNavigationService
    {
        private readonly IRegionNavigationContentLoader _contentLoader;

        public RegionNavigationService(IRegionNavigationContentLoader contentLoader)
        {
            _contentLoader = contentLoader;
            // Prism takes the journal from the container through its constructor. This stub always
            // makes its own RegionNavigationJournal, so a container registration of
            // IRegionNavigationJournal is not used here.
            Journal = new RegionNavigationJournal { NavigationTarget = this };
        }

        public IRegion Region { get; set; }

        public IRegionNavigationJournal Journal { get; }

        public event EventHandler<RegionNavigationEventArgs> Navigating;

        public event EventHandler<RegionNavigationEventArgs> Navigated;

        public event EventHandler<RegionNavigationFailedEventArgs> NavigationFailed;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
            => RequestNavigate(target, navigationCallback, null);

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            // Prism throws ArgumentNullException for a null callback. This stub swaps in a
            // callback that does nothing.
            navigationCallback ??= _ => { };
            var context = new NavigationContext(this, target, navigationParameters);
            try
            {
                var activeViews = Region.ActiveViews.ToList();
                Confirm(activeViews, 0, context, confirmed =>
                {
                    if (!confirmed)
                    {
                        // When a view or view model refuses, Prism also raises NavigationFailed.
                        // This stub only passes the false result to the callback.
                        navigationCallback(new NavigationResult(context, false));
                        return;
                    }
                    Execute(context, activeViews, navigationCallback);
                });
            }
            catch (Exception e)
            {
                Fail(context, e, navigationCallback);
            }
        }

        private void Execute(NavigationContext context, List<object> activeViews, Action<NavigationResult> navigationCallback)
        {
            try
            {
                foreach (var view in activeViews)
                {
                    CallOnBoth<INavigationAware>(view, a => a.OnNavigatedFrom(context));
                }

                var target = _contentLoader.LoadContent(Region, context);
                Navigating?.Invoke(this, new RegionNavigationEventArgs(context));
                Region.Activate(target);
                // Prism makes the entry through the container and asks the target view or view
                // model (IJournalAware) whether to keep it in history. This stub always makes a
                // RegionNavigationJournalEntry and always keeps it.
                Journal.RecordNavigation(new RegionNavigationJournalEntry { Uri = context.Uri, Parameters = context.Parameters }, true);
                CallOnBoth<INavigationAware>(target, a => a.OnNavigatedTo(context));
                navigationCallback(new NavigationResult(context, true));
                Navigated?.Invoke(this, new RegionNavigationEventArgs(context));
            }
            catch (Exception e)
            {
                Fail(context, e, navigationCallback);
            }
        }

        private void Fail(NavigationContext context, Exception error, Action<NavigationResult> navigationCallback)
        {
            navigationCallback(new NavigationResult(context, error));
            NavigationFailed?.Invoke(this, new RegionNavigationFailedEventArgs(context, error));
        }

        private static void Confirm(List<object> views, int index, NavigationContext context, Action<bool> done)
        {
            if (index >= views.Count)
            {
                done(true);
                return;
            }

            var confirmers = new List<IConfirmNavigationRequest>();
            if (views[index] is IConfirmNavigationRequest viewConfirm) confirmers.Add(viewConfirm);
            if (views[index] is FrameworkElement element && element.DataContext is IConfirmNavigationRequest vmConfirm && !ReferenceEquals(vmConfirm, views[index]))
            {
                confirmers.Add(vmConfirm);
            }
            ConfirmEach(confirmers, 0, context, ok =>
            {
                if (ok) Confirm(views, index + 1, context, done);
                else done(false);
            });
        }

        private static void ConfirmEach(List<IConfirmNavigationRequest> confirmers, int index, NavigationContext context, Action<bool> done)
        {
            if (index >= confirmers.Count)
            {
                done(true);
                return;
            }
            confirmers[index].ConfirmNavigationRequest(context, ok =>
            {
                if (ok) ConfirmEach(confirmers, index + 1, context, done);
                else done(false);
            });
        }

        private static void CallOnBoth<T>(object view, Action<T> action) where T : class
        {
            if (view is T onView) action(onView);
            if (view is FrameworkElement element && element.DataContext is T onViewModel && !ReferenceEquals(onViewModel, view)) action(onViewModel);
        }
    }

    internal static class NavigationRegistry
    {
        private static readonly Dictionary<string, Type> Views = new Dictionary<string, Type>();

        public static void Register(string name, Type viewType)
        {
            lock (Views) Views[name] = viewType;
        }

        public static bool TryGetViewType(string name, out Type viewType)
        {
            lock (Views) return Views.TryGetValue(name, out viewType);
        }
    }
}

namespace Prism.Mvvm
{
    /// <summary>Sets a view's DataContext to its view model (found by ViewModelLocationProvider) when AutoWireViewModel is true.</summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, OnAutoWireViewModelChanged));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(d)) return;
            if (e.NewValue is bool value && value)
            {
                ViewModelLocationProvider.AutoWireViewModelChanged(d, Bind);
            }
        }

        private static void Bind(object view, object viewModel)
        {
            if (view is FrameworkElement element) element.DataContext = viewModel;
            else if (view is FrameworkContentElement contentElement) contentElement.DataContext = viewModel;
        }
    }
}

namespace Prism.Ioc
{
    public static class IContainerRegistryExtensions
    {
        /// <summary>Registers a view as a navigation target under its type name (or the given name).</summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null)
            => containerRegistry.RegisterForNavigation(typeof(TView), name ?? typeof(TView).Name);

        /// <summary>
        /// Prism also falls back to the view's type name when the name is blank or whitespace. This
        /// stub, here and in the overload above, falls back only when the name is null.
        /// </summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
        {
            ViewModelLocationProvider.Register<TView, TViewModel>();
            containerRegistry.RegisterForNavigation(typeof(TView), name ?? typeof(TView).Name);
        }

        public static void RegisterForNavigation(this IContainerRegistry containerRegistry, Type type, string name)
        {
            containerRegistry.Register(typeof(object), type, name);
            NavigationRegistry.Register(name, type);
        }
    }
}
