// Stand-in for Prism.Core (Prism.Events): only the members this tree calls. A working event aggregator:
// subscribers are held weakly unless kept alive, receive on the publisher's thread, on the thread that
// made the aggregator (its SynchronizationContext; the publisher's thread where it had none) or on the
// thread pool, and may filter what they receive.
using System.Reflection;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new();
        private readonly SynchronizationContext _syncContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    var newEvent = new TEventType { SynchronizationContext = _syncContext };
                    _events[typeof(TEventType)] = newEvent;
                    return newEvent;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>Identifies a subscription; disposing it unsubscribes.</summary>
    public class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Guid _token = Guid.NewGuid();
        private Action<SubscriptionToken> _unsubscribeAction;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction) => _unsubscribeAction = unsubscribeAction;

        public bool Equals(SubscriptionToken other) => other != null && _token == other._token;
        public override bool Equals(object obj) => ReferenceEquals(this, obj) || Equals(obj as SubscriptionToken);
        public override int GetHashCode() => _token.GetHashCode();

        public void Dispose()
        {
            _unsubscribeAction?.Invoke(this);
            _unsubscribeAction = null;
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>A reference to a delegate, weak unless kept alive.</summary>
    internal sealed class DelegateReference
    {
        private readonly Delegate _delegate;
        private readonly WeakReference _weakTarget;
        private readonly MethodInfo _method;
        private readonly Type _delegateType;

        public DelegateReference(Delegate @delegate, bool keepReferenceAlive)
        {
            if (keepReferenceAlive || @delegate.Target == null)
                _delegate = @delegate;
            else
            {
                _weakTarget = new WeakReference(@delegate.Target);
                _method = @delegate.GetMethodInfo();
                _delegateType = @delegate.GetType();
            }
        }

        public Delegate Target
        {
            get
            {
                if (_delegate != null) return _delegate;
                var target = _weakTarget.Target;
                return target == null ? null : _method.CreateDelegate(_delegateType, target);
            }
        }

        public bool TargetEquals(Delegate other)
        {
            if (_delegate != null) return _delegate == other;
            if (other == null) return false;
            return _weakTarget.Target == other.Target && _method.Equals(other.GetMethodInfo());
        }
    }

    public interface IEventSubscription
    {
        SubscriptionToken SubscriptionToken { get; set; }
        /// <summary>The action to run for a publish, or null when the subscriber is gone.</summary>
        Action<object[]> GetExecutionStrategy();
    }

    internal class EventSubscription : IEventSubscription
    {
        private readonly DelegateReference _action;
        private readonly DelegateReference _filter;

        public EventSubscription(DelegateReference action, DelegateReference filter)
        {
            _action = action;
            _filter = filter;
        }

        public SubscriptionToken SubscriptionToken { get; set; }
        public DelegateReference ActionReference => _action;

        public Action<object[]> GetExecutionStrategy()
        {
            var action = _action.Target;
            if (action == null) return null;
            var filter = _filter?.Target;
            if (_filter != null && filter == null) return null;
            return args =>
            {
                var argument = args != null && args.Length > 0 ? args[0] : null;
                if (filter == null || (bool)filter.DynamicInvoke(argument))
                    InvokeAction(action, argument);
            };
        }

        /// <summary>
        /// Subscribers that take a payload, and filters in the strategy above, are called through
        /// DynamicInvoke, so an exception they throw reaches the publisher wrapped in a
        /// TargetInvocationException; Prism calls the typed delegate directly, and the subscriber's
        /// own exception comes through unwrapped.
        /// </summary>
        protected virtual void InvokeAction(Delegate action, object argument)
        {
            if (action is Action plain) plain();
            else action.DynamicInvoke(argument);
        }
    }

    internal sealed class DispatcherEventSubscription : EventSubscription
    {
        private readonly SynchronizationContext _context;
        public DispatcherEventSubscription(DelegateReference action, DelegateReference filter, SynchronizationContext context)
            : base(action, filter) => _context = context;

        protected override void InvokeAction(Delegate action, object argument)
        {
            // When the publisher is already on the captured context, the action runs inline at
            // once, and with no context it runs on the publisher's thread; Prism always posts to
            // the context, and its Subscribe with ThreadOption.UIThread throws
            // InvalidOperationException when the aggregator captured no context.
            if (_context == null || _context == SynchronizationContext.Current) base.InvokeAction(action, argument);
            else _context.Post(_ => base.InvokeAction(action, argument), null);
        }
    }

    internal sealed class BackgroundEventSubscription : EventSubscription
    {
        public BackgroundEventSubscription(DelegateReference action, DelegateReference filter) : base(action, filter) { }
        protected override void InvokeAction(Delegate action, object argument)
            => Task.Run(() => base.InvokeAction(action, argument));
    }

    /// <summary>Base of all events of the aggregator.</summary>
    public abstract class EventBase
    {
        private readonly List<IEventSubscription> _subscriptions = new();

        public SynchronizationContext SynchronizationContext { get; set; }

        internal SubscriptionToken InternalSubscribe(IEventSubscription subscription)
        {
            subscription.SubscriptionToken = new SubscriptionToken(Unsubscribe);
            lock (_subscriptions) _subscriptions.Add(subscription);
            return subscription.SubscriptionToken;
        }

        protected virtual void InternalPublish(params object[] arguments)
        {
            List<Action<object[]>> strategies = new();
            lock (_subscriptions)
            {
                for (var i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    var strategy = _subscriptions[i].GetExecutionStrategy();
                    if (strategy == null) _subscriptions.RemoveAt(i);
                    else strategies.Add(strategy);
                }
            }
            strategies.Reverse();
            foreach (var strategy in strategies) strategy(arguments);
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.SubscriptionToken.Equals(token));
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (_subscriptions)
                return _subscriptions.Any(s => s.SubscriptionToken.Equals(token));
        }

        internal void RemoveWhere(Func<EventSubscription, bool> match)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s is EventSubscription e && match(e));
        }

        internal bool AnyWhere(Func<EventSubscription, bool> match)
        {
            lock (_subscriptions)
                return _subscriptions.Any(s => s is EventSubscription e && match(e));
        }

        internal EventSubscription CreateSubscription(Delegate action, Delegate filter, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            var actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            var filterReference = filter == null ? null : new DelegateReference(filter, keepSubscriberReferenceAlive);
            return threadOption switch
            {
                ThreadOption.UIThread => new DispatcherEventSubscription(actionReference, filterReference, SynchronizationContext),
                ThreadOption.BackgroundThread => new BackgroundEventSubscription(actionReference, filterReference),
                _ => new EventSubscription(actionReference, filterReference)
            };
        }

        /// <summary>The event's subscriptions.</summary>
        protected ICollection<IEventSubscription> Subscriptions => _subscriptions;
    }

    /// <summary>An event with no payload.</summary>
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);
        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => Subscribe(action, threadOption, false);
        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return InternalSubscribe(CreateSubscription(action, null, threadOption, keepSubscriberReferenceAlive));
        }

        public virtual void Publish() => InternalPublish();

        public virtual void Unsubscribe(Action subscriber) => RemoveWhere(s => s.ActionReference.TargetEquals(subscriber));

        public virtual bool Contains(Action subscriber) => AnyWhere(s => s.ActionReference.TargetEquals(subscriber));
    }

    /// <summary>An event carrying a <typeparamref name="TPayload"/>.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false);
        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) => Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter) => Subscribe(action, ThreadOption.PublisherThread, false, filter);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return InternalSubscribe(CreateSubscription(action, filter, threadOption, keepSubscriberReferenceAlive));
        }

        public virtual void Publish(TPayload payload) => InternalPublish(payload);

        public virtual void Unsubscribe(Action<TPayload> subscriber) => RemoveWhere(s => s.ActionReference.TargetEquals(subscriber));

        public virtual bool Contains(Action<TPayload> subscriber) => AnyWhere(s => s.ActionReference.TargetEquals(subscriber));
    }
}
