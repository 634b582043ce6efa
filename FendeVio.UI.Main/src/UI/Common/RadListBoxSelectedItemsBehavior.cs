/*
 * Keeps a RadListBox's selected items and a bound view-model collection in step in both
 * directions. Selecting in the list copies the list's selection into the bound collection, and
 * changing the bound collection copies it into the list's selection. Each copy runs with both
 * event subscriptions removed, so the changes it makes do not fire the opposite handler and bounce
 * back.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Telerik.Windows.Controls;

namespace FendeVio.UI.Common
{
    public class RadListBoxSelectedItemsBehavior : Behavior<RadListBox>
    {
        private RadListBox ListBox => AssociatedObject;

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems", typeof(INotifyCollectionChanged), typeof(RadListBoxSelectedItemsBehavior),
            new PropertyMetadata(OnSelectedItemsPropertyChanged));

        public INotifyCollectionChanged SelectedItems
        {
            get => (INotifyCollectionChanged)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        private static void OnSelectedItemsPropertyChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs args)
        {
            // Subscribes the new collection when the property is set. A value that is not
            // INotifyCollectionChanged is ignored.
            if (args.NewValue is INotifyCollectionChanged)
            {
                INotifyCollectionChanged notifyCollectionChanged = (INotifyCollectionChanged)args.NewValue;
                notifyCollectionChanged.CollectionChanged +=
                    ((RadListBoxSelectedItemsBehavior)target).ContextSelectedItemsCollectionChanged;
                return;
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Both sides are subscribed here; the bound collection is also subscribed when the
            // property is set.
            UnsubscribeFromEvents();
            SubscribeToEvents();
        }

        protected override void OnDetaching()
        {
            UnsubscribeFromEvents();
            base.OnDetaching();
        }

        private void ContextSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UnsubscribeFromEvents();
            // The bound collection must also implement IList. Otherwise the cast gives null and
            // Transfer does nothing.
            Transfer(SelectedItems as IList, ListBox.SelectedItems);
            SubscribeToEvents();
        }

        private void ListBoxOnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            UnsubscribeFromEvents();
            Transfer(ListBox.SelectedItems, SelectedItems as IList);
            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            ListBox.SelectionChanged += ListBoxOnSelectionChanged;
            if (SelectedItems != null) SelectedItems.CollectionChanged += ContextSelectedItemsCollectionChanged;
        }

        private void UnsubscribeFromEvents()
        {
            ListBox.SelectionChanged -= ListBoxOnSelectionChanged;
            if (SelectedItems != null) SelectedItems.CollectionChanged -= ContextSelectedItemsCollectionChanged;
        }

        /// <summary>
        /// Replaces the target's contents with the source's items in source order, so the target
        /// ends up equal to the source rather than merged. A null on either side leaves both
        /// untouched.
        /// </summary>
        public static void Transfer(IList source, IList target)
        {
            if (source == null || target == null) return;
            target.Clear();
            foreach (object element in source)
                target.Add(element);
        }
    }
}
