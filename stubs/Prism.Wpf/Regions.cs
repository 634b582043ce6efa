// Stand-in for Prism.Wpf (Prism.Regions): regions, region managers and region navigation, with real
// behaviour, only the members this tree calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    /// <summary>A read-only, observable view of a region's items.</summary>
    public class ViewsCollection : IViewsCollection
    {
        private readonly ObservableCollection<object> _items = new ObservableCollection<object>();

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add => _items.CollectionChanged += value;
            remove => _items.CollectionChanged -= value;
        }

        public int Count => _items.Count;

        public bool Contains(object value) => _items.Contains(value);

        internal void Add(object item) => _items.Add(item);

        internal bool Remove(object item) => _items.Remove(item);

        internal void Clear() => _items.Clear();

        public IEnumerator<object> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegion : INavigateAsync, INotifyPropertyChanged
    {
        IViewsCollection Views { get; }
        IViewsCollection ActiveViews { get; }
        object Context { get; set; }
        string Name { get; set; }
        Comparison<object> SortComparison { get; set; }
        IRegionManager RegionManager { get; set; }
        IRegionBehaviorCollection Behaviors { get; }
        IRegionNavigationService NavigationService { get; set; }
        IRegionManager Add(object view);
        IRegionManager Add(object view, string viewName);
        IRegionManager Add(object view, string viewName, bool createRegionManagerScope);
        void Remove(object view);
        void RemoveAll();
        void Activate(object view);
        void Deactivate(object view);
        object GetView(string viewName);
    }

    /// <summary>A region whose views are all active when added.</summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection _views = new ViewsCollection();
        private readonly ViewsCollection _activeViews = new ViewsCollection();
        private readonly Dictionary<object, string> _viewNames = new Dictionary<object, string>();
        private string _name;
        private object _context;
        private IRegionManager _regionManager;
        private IRegionNavigationService _navigationService;

        public Region()
        {
            Behaviors = new RegionBehaviorCollection(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IViewsCollection Views => _views;

        public IViewsCollection ActiveViews => _activeViews;

        public IRegionBehaviorCollection Behaviors { get; }

        /// <summary>
        /// Prism orders Views by this comparison. This stub stores the comparison but keeps views
        /// in the order they were added.
        /// </summary>
        public Comparison<object> SortComparison { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                // Prism also rejects a null or empty name with ArgumentException. This stub
                // accepts it.
                if (_name != null && _name != value)
                {
                    throw new InvalidOperationException($"The region name is already set to '{_name}'.");
                }
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public object Context
        {
            get => _context;
            set { _context = value; OnPropertyChanged(nameof(Context)); }
        }

        public IRegionManager RegionManager
        {
            get => _regionManager;
            set { _regionManager = value; OnPropertyChanged(nameof(RegionManager)); }
        }

        public IRegionNavigationService NavigationService
        {
            get
            {
                if (_navigationService == null)
                {
                    // Prism resolves IRegionNavigationService from the container here. This stub
                    // makes a RegionNavigationService with a new content loader, so container
                    // registrations for either are not used.
                    _navigationService = new RegionNavigationService(new RegionNavigationContentLoader()) { Region = this };
                }
                return _navigationService;
            }
            set
            {
                _navigationService = value;
                if (value != null) value.Region = this;
            }
        }

        public IRegionManager Add(object view) => Add(view, null, false);

        public IRegionManager Add(object view, string viewName) => Add(view, viewName, false);

        public virtual IRegionManager Add(object view, string viewName, bool createRegionManagerScope)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (_views.Contains(view)) throw new InvalidOperationException("The view is already in the region.");
            if (viewName != null && _viewNames.ContainsValue(viewName))
            {
                throw new InvalidOperationException($"A view named '{viewName}' is already in the region.");
            }

            var manager = createRegionManagerScope ? RegionManager?.CreateRegionManager() : RegionManager;
            if (view is DependencyObject dependencyObject && manager != null)
            {
                if (createRegionManagerScope || Regions.RegionManager.GetRegionManager(dependencyObject) == null)
                {
                    Regions.RegionManager.SetRegionManager(dependencyObject, manager);
                }
            }

            if (viewName != null) _viewNames[view] = viewName;
            _views.Add(view);
            return manager;
        }

        public virtual void Remove(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException("The view is not in the region.", nameof(view));
            if (_activeViews.Contains(view)) _activeViews.Remove(view);
            _views.Remove(view);
            _viewNames.Remove(view);
            if (view is DependencyObject dependencyObject && ReferenceEquals(Regions.RegionManager.GetRegionManager(dependencyObject), RegionManager))
            {
                dependencyObject.ClearValue(Regions.RegionManager.RegionManagerProperty);
            }
        }

        public void RemoveAll()
        {
            foreach (var view in _views.ToList()) Remove(view);
        }

        public virtual void Activate(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException("The view is not in the region.", nameof(view));
            if (!_activeViews.Contains(view)) _activeViews.Add(view);
        }

        public virtual void Deactivate(object view)
        {
            // Prism's Region throws ArgumentException when the view is not in the region. This
            // stub ignores such a view.
            if (_activeViews.Contains(view)) _activeViews.Remove(view);
        }

        /// <summary>
        /// Prism throws ArgumentException for a null or empty name. This stub just searches and
        /// gives null when no view has that name.
        /// </summary>
        public object GetView(string viewName) => _viewNames.FirstOrDefault(kv => kv.Value == viewName).Key;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
            => RequestNavigate(target, navigationCallback, null);

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
            => NavigationService.RequestNavigate(target, navigationCallback, navigationParameters);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>A region with at most one active view: activating one deactivates the others.</summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            foreach (var active in ActiveViews.ToList())
            {
                if (!ReferenceEquals(active, view)) Deactivate(active);
            }
            base.Activate(view);
        }
    }

    /// <summary>A region whose views are always active.</summary>
    public class AllActiveRegion : Region
    {
        public override IRegionManager Add(object view, string viewName, bool createRegionManagerScope)
        {
            var manager = base.Add(view, viewName, createRegionManagerScope);
            base.Activate(view);
            return manager;
        }

        public override void Deactivate(object view)
        {
            throw new InvalidOperationException("Views of an AllActiveRegion cannot be deactivated.");
        }
    }

    public interface IRegionCollection : IEnumerable<IRegion>, INotifyCollectionChanged
    {
        IRegion this[string regionName] { get; }
        void Add(IRegion region);
        void Add(string regionName, IRegion region);
        bool Remove(string regionName);
        bool ContainsRegionWithName(string regionName);
    }

    internal sealed class RegionCollection : IRegionCollection
    {
        private readonly RegionManager _owner;
        private readonly List<IRegion> _regions = new List<IRegion>();

        public RegionCollection(RegionManager owner) => _owner = owner;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IRegion this[string regionName]
        {
            get
            {
                RegionManager.UpdateRegions();
                return _regions.FirstOrDefault(r => r.Name == regionName)
                       ?? throw new KeyNotFoundException($"The region manager does not contain the region '{regionName}'.");
            }
        }

        public void Add(IRegion region)
        {
            if (region.Name == null) throw new InvalidOperationException("A region needs a name to be added.");
            if (_regions.Any(r => r.Name == region.Name))
            {
                throw new ArgumentException($"A region named '{region.Name}' is already registered.");
            }
            _regions.Add(region);
            region.RegionManager = _owner;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, region));
        }

        public void Add(string regionName, IRegion region)
        {
            // Prism throws ArgumentException when the region already has a different name. This
            // stub keeps the existing name and adds the region under it.
            region.Name ??= regionName;
            Add(region);
        }

        public bool Remove(string regionName)
        {
            var region = _regions.FirstOrDefault(r => r.Name == regionName);
            if (region == null) return false;
            _regions.Remove(region);
            region.RegionManager = null;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, region));
            return true;
        }

        public bool ContainsRegionWithName(string regionName)
        {
            RegionManager.UpdateRegions();
            return _regions.Any(r => r.Name == regionName);
        }

        public IEnumerator<IRegion> GetEnumerator()
        {
            RegionManager.UpdateRegions();
            return _regions.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        IRegionManager CreateRegionManager();
        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback);
        void RequestNavigate(string regionName, Uri source);
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
        void RequestNavigate(string regionName, string source);
        void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
        void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
        void RequestNavigate(string regionName, Uri target, NavigationParameters navigationParameters);
        void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters);
    }

    /// <summary>
    /// Holds named regions. Its static attached properties mark region hosts (RegionName) and scope a
    /// region manager to an element and its descendants (RegionManager). A host's region is made, by the
    /// adapter mapped to the host's type, once a region manager is found above it.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, OnRegionManagerChanged));

        private static readonly List<WeakReference<DependencyObject>> PendingHosts = new List<WeakReference<DependencyObject>>();
        private static bool _updating;

        public RegionManager()
        {
            Regions = new RegionCollection(this);
        }

        /// <summary>Raised before regions are looked up, so hosts not made yet can make theirs.</summary>
        public static event EventHandler UpdatingRegions;

        public IRegionCollection Regions { get; }

        /// <summary>
        /// Prism throws ArgumentNullException for a null target in these accessors. This stub calls
        /// straight through, which fails with NullReferenceException.
        /// </summary>
        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(d) || e.NewValue == null)
            {
                return;
            }

            lock (PendingHosts)
            {
                PendingHosts.Add(new WeakReference<DependencyObject>(d));
            }

            if (d is FrameworkElement element)
            {
                element.Loaded += (s, _) => UpdateRegions();
            }
            else if (d is FrameworkContentElement contentElement)
            {
                contentElement.Loaded += (s, _) => UpdateRegions();
            }

            TryCreateRegion(d);
        }

        private static void OnRegionManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => UpdateRegions();

        /// <summary>Makes the regions of hosts that now have a region manager above them.</summary>
        public static void UpdateRegions()
        {
            if (_updating) return;
            _updating = true;
            try
            {
                List<DependencyObject> hosts;
                lock (PendingHosts)
                {
                    PendingHosts.RemoveAll(w => !w.TryGetTarget(out _));
                    hosts = PendingHosts.Select(w => w.TryGetTarget(out var t) ? t : null).Where(t => t != null).ToList();
                }
                foreach (var host in hosts)
                {
                    TryCreateRegion(host);
                }
                // Prism holds UpdatingRegions listeners weakly, so a subscriber that nothing else
                // references can still be collected. This stub's plain static event holds its
                // handlers strongly.
                UpdatingRegions?.Invoke(null, EventArgs.Empty);
            }
            finally
            {
                _updating = false;
            }
        }

        private static readonly DependencyProperty ObservableRegionProperty =
            DependencyProperty.RegisterAttached("ObservableRegion", typeof(IRegion), typeof(RegionManager));

        internal static IRegion GetHostedRegion(DependencyObject host) => (IRegion)host.GetValue(ObservableRegionProperty);

        internal static void SetHostedRegion(DependencyObject host, IRegion region) => host.SetValue(ObservableRegionProperty, region);

        private static void TryCreateRegion(DependencyObject host)
        {
            var name = GetRegionName(host);
            if (name == null) return;

            var manager = FindRegionManager(host);
            if (manager == null) return;

            var region = GetHostedRegion(host);
            if (region == null)
            {
                var container = ContainerLocator.Container;
                if (container == null) return;
                var mappings = container.Resolve<RegionAdapterMappings>();
                var adapter = mappings.GetMapping(host.GetType());
                region = adapter.Initialize(host, name);
            }

            lock (PendingHosts)
            {
                PendingHosts.RemoveAll(w => !w.TryGetTarget(out var t) || ReferenceEquals(t, host));
            }

            if (!ReferenceEquals(region.RegionManager, manager))
            {
                region.RegionManager?.Regions.Remove(region.Name);
                manager.Regions.Add(region);
            }
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            var current = element;
            while (current != null)
            {
                var manager = GetRegionManager(current);
                if (manager != null) return manager;
                DependencyObject parent = null;
                if (current is System.Windows.Media.Visual || current is System.Windows.Media.Media3D.Visual3D)
                {
                    parent = LogicalTreeHelper.GetParent(current) ?? System.Windows.Media.VisualTreeHelper.GetParent(current);
                }
                else
                {
                    parent = LogicalTreeHelper.GetParent(current);
                }
                current = parent;
            }
            return null;
        }

        public IRegionManager CreateRegionManager() => new RegionManager();

        public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback)
            => RequestNavigate(regionName, source, navigationCallback, null);

        public void RequestNavigate(string regionName, Uri source) => RequestNavigate(regionName, source, _ => { }, null);

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
            => RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), navigationCallback, null);

        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), _ => { }, null);

        public void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            // Prism throws ArgumentNullException for a null callback. This stub substitutes a
            // callback that does nothing.
            navigationCallback ??= _ => { };
            if (!Regions.ContainsRegionWithName(regionName))
            {
                navigationCallback(new NavigationResult(new NavigationContext(null, target, navigationParameters),
                    new ArgumentException($"The region manager does not contain the region '{regionName}'.")));
                return;
            }
            Regions[regionName].RequestNavigate(target, navigationCallback, navigationParameters);
        }

        public void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, new Uri(target, UriKind.RelativeOrAbsolute), navigationCallback, navigationParameters);

        public void RequestNavigate(string regionName, Uri target, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, target, _ => { }, navigationParameters);

        public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, new Uri(target, UriKind.RelativeOrAbsolute), _ => { }, navigationParameters);
    }
}
