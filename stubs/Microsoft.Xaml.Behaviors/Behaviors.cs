// Stand-in for Microsoft.Xaml.Behaviors.Wpf: only the members this tree calls.
// Behavior<T> attaches to the element it is added to through Interaction.Behaviors.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]

namespace Microsoft.Xaml.Behaviors
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    public abstract class Behavior : Animatable, IAttachedObject
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject => _associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => _associatedObject;

        protected Type AssociatedType => _associatedType;

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, _associatedObject))
            {
                return;
            }
            if (_associatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another element.");
            }
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"The behavior needs an element of type {_associatedType.Name}.");
            }

            _associatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            _associatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>The behaviors of one element; each is attached while it is in the collection.</summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        internal DependencyObject Owner { get; private set; }

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnChanged;
        }

        internal void Attach(DependencyObject owner)
        {
            Owner = owner;
            foreach (var behavior in this) behavior.Attach(owner);
        }

        private void OnChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Owner == null) return;
            // A Clear raises a Reset change with no OldItems, so in this stub the cleared
            // behaviors stay attached, unlike the library, which detaches every removed behavior
            // on a reset as well.
            if (e.OldItems != null)
                foreach (Behavior behavior in e.OldItems) behavior.Detach();
            if (e.NewItems != null)
                foreach (Behavior behavior in e.NewItems) behavior.Attach(Owner);
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }
    }
}

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>A trigger on a named event of its source (the stand-in fires nothing).</summary>
    public class EventTrigger
    {
        public EventTrigger() { }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; set; }
    }
}

namespace Microsoft.Xaml.Behaviors.Layout
{
    /// <summary>Lets the user drag the element it is attached to (the stand-in moves nothing).</summary>
    public class MouseDragElementBehavior : Behavior<FrameworkElement> { }
}
