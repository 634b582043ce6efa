// Stand-in for Prism.Wpf (Prism.Regions, Prism.Regions.Behaviors): region behaviours and adapters, with
// real behaviour, only the members this tree calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Prism.Ioc;
using Prism.Regions.Behaviors;

namespace Prism.Regions
{
    public interface IRegionBehavior
    {
        IRegion Region { get; set; }
        void Attach();
    }

    public abstract class RegionBehavior : IRegionBehavior
    {
        private IRegion _region;

        public IRegion Region
        {
            get => _region;
            set
            {
                if (IsAttached) throw new InvalidOperationException("The behavior is already attached; its region cannot change.");
                _region = value;
            }
        }

        public bool IsAttached { get; private set; }

        public void Attach()
        {
            if (_region == null) throw new InvalidOperationException("A behavior needs a region before it is attached.");
            IsAttached = true;
            OnAttach();
        }

        protected abstract void OnAttach();
    }

    public interface IRegionBehaviorCollection : IEnumerable<KeyValuePair<string, IRegionBehavior>>
    {
        void Add(string key, IRegionBehavior regionBehavior);
        bool ContainsKey(string key);
        IRegionBehavior this[string key] { get; }
    }

    public class RegionBehaviorCollection : IRegionBehaviorCollection
    {
        private readonly IRegion _region;
        private readonly Dictionary<string, IRegionBehavior> _behaviors = new Dictionary<string, IRegionBehavior>();

        public RegionBehaviorCollection(IRegion region) => _region = region;

        public IRegionBehavior this[string key] => _behaviors[key];

        public void Add(string key, IRegionBehavior regionBehavior)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (regionBehavior == null) throw new ArgumentNullException(nameof(regionBehavior));
            if (_behaviors.ContainsKey(key)) throw new ArgumentException($"A behavior with the key '{key}' is already in the region.", nameof(key));
            _behaviors.Add(key, regionBehavior);
            regionBehavior.Region = _region;
            regionBehavior.Attach();
        }

        public bool ContainsKey(string key) => _behaviors.ContainsKey(key);

        public IEnumerator<KeyValuePair<string, IRegionBehavior>> GetEnumerator() => _behaviors.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);
        bool ContainsKey(string behaviorKey);
        IRegionBehavior CreateFromKey(string key);
    }

    /// <summary>The behaviours every new region gets, made through the container.</summary>
    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IContainerExtension _container;
        private readonly List<KeyValuePair<string, Type>> _registered = new List<KeyValuePair<string, Type>>();

        public RegionBehaviorFactory(IContainerExtension container) => _container = container;

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (behaviorKey == null) throw new ArgumentNullException(nameof(behaviorKey));
            if (behaviorType == null) throw new ArgumentNullException(nameof(behaviorType));
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
            {
                throw new ArgumentException($"{behaviorType} is not a region behavior.", nameof(behaviorType));
            }
            if (ContainsKey(behaviorKey)) return;
            _registered.Add(new KeyValuePair<string, Type>(behaviorKey, behaviorType));
        }

        public bool ContainsKey(string behaviorKey) => _registered.Any(kv => kv.Key == behaviorKey);

        public IRegionBehavior CreateFromKey(string key)
        {
            var entry = _registered.FirstOrDefault(kv => kv.Key == key);
            if (entry.Key == null) throw new ArgumentException($"No behavior is registered with the key '{key}'.", nameof(key));
            return (IRegionBehavior)_container.Resolve(entry.Value);
        }

        public IEnumerator<string> GetEnumerator() => _registered.Select(kv => kv.Key).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class RegionBehaviorFactoryExtensions
    {
        public static void AddIfMissing<T>(this IRegionBehaviorFactory factory, string behaviorKey) where T : IRegionBehavior
            => factory.AddIfMissing(behaviorKey, typeof(T));
    }

    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
            RegionBehaviorFactory = regionBehaviorFactory;
        }

        protected IRegionBehaviorFactory RegionBehaviorFactory { get; }

        public IRegion Initialize(T regionTarget, string regionName)
        {
            if (regionTarget == null) throw new ArgumentNullException(nameof(regionTarget));
            if (regionName == null) throw new ArgumentNullException(nameof(regionName));

            var region = CreateRegion();
            region.Name = regionName;
            if (regionTarget is DependencyObject host)
            {
                RegionManager.SetHostedRegion(host, region);
            }
            Adapt(region, regionTarget);
            AttachBehaviors(region, regionTarget);
            AttachDefaultBehaviors(region, regionTarget);
            return region;
        }

        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName)
        {
            if (regionTarget is not T target)
            {
                throw new InvalidOperationException($"The adapter for {typeof(T)} cannot adapt {regionTarget?.GetType()}.");
            }
            return Initialize(target, regionName);
        }

        protected virtual void AttachDefaultBehaviors(IRegion region, T regionTarget)
        {
            if (RegionBehaviorFactory == null) return;
            foreach (var key in RegionBehaviorFactory.ToList())
            {
                if (!region.Behaviors.ContainsKey(key))
                {
                    // No behaviour is handed the host control here, where Prism sets HostControl
                    // on each IHostAwareRegionBehavior when the region target is a
                    // DependencyObject.
                    region.Behaviors.Add(key, RegionBehaviorFactory.CreateFromKey(key));
                }
            }
        }

        protected virtual void AttachBehaviors(IRegion region, T regionTarget) { }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    /// <summary>A ContentControl shows the region's first active view.</summary>
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            if (regionTarget.Content != null || BindingOperationsHasContentBinding(regionTarget))
            {
                throw new InvalidOperationException("A ContentControl that is a region must have no content of its own.");
            }

            region.ActiveViews.CollectionChanged += (s, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            region.Views.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                {
                    region.Activate(e.NewItems[0]);
                }
            };
        }

        private static bool BindingOperationsHasContentBinding(ContentControl control)
            => System.Windows.Data.BindingOperations.GetBinding(control, ContentControl.ContentProperty) != null;

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    /// <summary>An ItemsControl shows all the region's views.</summary>
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            if (regionTarget.ItemsSource != null)
            {
                throw new InvalidOperationException("An ItemsControl that is a region must have no ItemsSource of its own.");
            }
            foreach (var item in regionTarget.Items.Cast<object>().ToList())
            {
                regionTarget.Items.Remove(item);
                region.Add(item);
            }
            regionTarget.ItemsSource = region.Views;
        }

        protected override IRegion CreateRegion() => new AllActiveRegion();
    }

    /// <summary>A Selector shows all views; the selected one is the active one.</summary>
    public class SelectorRegionAdapter : RegionAdapterBase<Selector>
    {
        public SelectorRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

        protected override void Adapt(IRegion region, Selector regionTarget)
        {
            if (regionTarget.ItemsSource != null)
            {
                throw new InvalidOperationException("A Selector that is a region must have no ItemsSource of its own.");
            }
            // The ItemsSource and selection syncing is done inline here, where Prism's
            // SelectorRegionAdapter instead adds a SelectorItemsSourceSyncBehavior to the region's
            // behaviours in AttachBehaviors, so that key is absent from region.Behaviors in this
            // stub.
            regionTarget.ItemsSource = region.Views;
            region.ActiveViews.CollectionChanged += (s, e) =>
            {
                var active = region.ActiveViews.FirstOrDefault();
                if (!ReferenceEquals(regionTarget.SelectedItem, active)) regionTarget.SelectedItem = active;
            };
            regionTarget.SelectionChanged += (s, e) =>
            {
                // s is always regionTarget because the handler is attached to it, so a
                // SelectionChanged that bubbles up from a nested Selector still passes this check,
                // where Prism compares the event's OriginalSource with the host instead.
                if (!ReferenceEquals(s, regionTarget)) return;
                foreach (var removed in e.RemovedItems) if (region.Views.Contains(removed)) region.Deactivate(removed);
                foreach (var added in e.AddedItems) if (region.Views.Contains(added)) region.Activate(added);
            };
        }

        /// <summary>
        /// Prism's SelectorRegionAdapter creates a plain Region here, not a SingleActiveRegion.
        /// </summary>
        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    /// <summary>Which adapter makes the region of a host type.</summary>
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> _mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (controlType == null) throw new ArgumentNullException(nameof(controlType));
            if (adapter == null) throw new ArgumentNullException(nameof(adapter));
            if (_mappings.ContainsKey(controlType)) throw new InvalidOperationException($"A mapping for {controlType} is already registered.");
            _mappings[controlType] = adapter;
        }

        public void RegisterMapping<TControl>(IRegionAdapter adapter) => RegisterMapping(typeof(TControl), adapter);

        public void RegisterMapping<TControl, TAdapter>() where TAdapter : IRegionAdapter
            => RegisterMapping(typeof(TControl), ContainerLocator.Container.Resolve<TAdapter>());

        public IRegionAdapter GetMapping(Type controlType)
        {
            for (var type = controlType; type != null; type = type.BaseType)
            {
                if (_mappings.TryGetValue(type, out var adapter)) return adapter;
            }
            throw new KeyNotFoundException($"No region adapter is mapped for {controlType}.");
        }

        public IRegionAdapter GetMapping<T>() => GetMapping(typeof(T));
    }
}

namespace Prism.Regions.Behaviors
{
    /// <summary>Keeps IActiveAware views and view models told whether they are active.</summary>
    public class RegionActiveAwareBehavior : RegionBehavior
    {
        public const string BehaviorKey = "ActiveAware";

        protected override void OnAttach()
        {
            // The active state is not passed on to views in the view's child regions that carry
            // SyncActiveStateAttribute, as Prism does.
            Region.ActiveViews.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    return;
                }
                if (e.OldItems != null) foreach (var item in e.OldItems) SetActive(item, false);
                if (e.NewItems != null) foreach (var item in e.NewItems) SetActive(item, true);
            };
        }

        private static void SetActive(object item, bool isActive)
        {
            if (item is IActiveAware view) view.IsActive = isActive;
            if (item is FrameworkElement element && element.DataContext is IActiveAware viewModel && !ReferenceEquals(viewModel, item))
            {
                viewModel.IsActive = isActive;
            }
        }
    }

    /// <summary>Removes a deactivated view from its region when it (or its view model) says not to keep it alive.</summary>
    public class RegionMemberLifetimeBehavior : RegionBehavior
    {
        public const string BehaviorKey = "RegionMemberLifetimeBehavior";

        protected override void OnAttach()
        {
            Region.ActiveViews.CollectionChanged += (s, e) =>
            {
                if (e.Action != NotifyCollectionChangedAction.Remove || e.OldItems == null) return;
                foreach (var item in e.OldItems)
                {
                    if (!KeepAlive(item) && Region.Views.Contains(item)) Region.Remove(item);
                }
            };
        }

        private static bool KeepAlive(object item)
        {
            if (item is IRegionMemberLifetime lifetime) return lifetime.KeepAlive;
            var attribute = item?.GetType().GetCustomAttribute<RegionMemberLifetimeAttribute>();
            if (attribute != null) return attribute.KeepAlive;
            if (item is FrameworkElement element && element.DataContext != null && !ReferenceEquals(element.DataContext, item))
            {
                if (element.DataContext is IRegionMemberLifetime vmLifetime) return vmLifetime.KeepAlive;
                var vmAttribute = element.DataContext.GetType().GetCustomAttribute<RegionMemberLifetimeAttribute>();
                if (vmAttribute != null) return vmAttribute.KeepAlive;
            }
            return true;
        }
    }
}
