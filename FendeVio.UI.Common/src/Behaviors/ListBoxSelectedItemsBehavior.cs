/*
 * Keeps a ListBox's SelectedItems and a bound observable collection mirrored in both directions.
 * When either side changes, its handler unsubscribes both sides, copies the changed side wholesale
 * into the other with Transfer, and then resubscribes. This stops the copy's own change
 * notifications from bouncing back. The bound collection must also implement IList for any copying
 * to happen; otherwise the "as IList" cast yields null and Transfer does nothing.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace FendeVio.UI.Common.Behaviors;

public class ListBoxSelectedItemsBehavior : Behavior<ListBox>
{
    ListBox ListBox => AssociatedObject;

    public INotifyCollectionChanged? SelectedItems
    {
        get => (INotifyCollectionChanged?)GetValue(SelectedItemsProperty);
        set => SetValue(SelectedItemsProperty, value);
    }

    public static readonly DependencyProperty SelectedItemsProperty =
        DependencyProperty.Register("SelectedItems", typeof(INotifyCollectionChanged), typeof(ListBoxSelectedItemsBehavior),
                                    new PropertyMetadata(OnSelectedItemsPropertyChanged));

    static void OnSelectedItemsPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
    {
        var self = (ListBoxSelectedItemsBehavior)target;

        // Swapping the bound collection moves the handler from the old collection to the new one.
        // No copy is made at this point, so the two sides only line up at the next change on
        // either side.
        if (args.OldValue is INotifyCollectionChanged oldCollection)
        {
            // unsub to avoid memory leaks.
            oldCollection.CollectionChanged -= self.ContextSelectedItemsCollectionChanged;
        }

        if (args.NewValue is INotifyCollectionChanged newCollection)
        {
            newCollection.CollectionChanged += self.ContextSelectedItemsCollectionChanged;
        }
    }

    /// <summary>
    /// Both sides are hooked here; the collection side is also hooked when SelectedItems is
    /// set.
    /// </summary>
    protected override void OnAttached()
    {
        base.OnAttached();

        // Removing first means a repeated attach does not leave two handlers on the same event,
        // because removing a handler that is not present does nothing.
        UnsubscribeFromEvents();
        SubscribeToEvents();
    }

    protected override void OnDetaching()
    {
        UnsubscribeFromEvents();

        base.OnDetaching();
    }

    void ContextSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Without this, each Add into the other side would re-enter the opposite handler, which
        // would then copy back into the collection currently being read.
        UnsubscribeFromEvents();

        Transfer(SelectedItems as IList, ListBox.SelectedItems);

        SubscribeToEvents();
    }

    void ListBoxOnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
    {
        UnsubscribeFromEvents();

        Transfer(ListBox.SelectedItems, SelectedItems as IList);

        SubscribeToEvents();
    }

    void SubscribeToEvents()
    {
        ListBox.SelectionChanged += ListBoxOnSelectionChanged;

        if (SelectedItems != null)
        {
            SelectedItems.CollectionChanged += ContextSelectedItemsCollectionChanged;
        }
    }

    void UnsubscribeFromEvents()
    {
        ListBox.SelectionChanged -= ListBoxOnSelectionChanged;

        if (SelectedItems != null)
        {
            SelectedItems.CollectionChanged -= ContextSelectedItemsCollectionChanged;
        }
    }

    /// <summary>
    /// Replaces the target's contents with the source's, in source order. For example, a source of
    /// [A, B] and a target of [C] leave the target as [A, B]. A null on either side makes the call
    /// do nothing.
    /// </summary>
    public static void Transfer(IList source, IList target)
    {
        if (source is null || target is null)
            return;

        target.Clear();

        foreach (var item in source)
        {
            target.Add(item);
        }
    }
}
