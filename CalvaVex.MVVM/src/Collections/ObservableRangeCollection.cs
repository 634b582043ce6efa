/*
 * Extends ObservableCollection with bulk add, remove and replace operations. These work directly
 * on the protected Items list, so the base per-item events do not fire. Afterwards they raise one
 * or a few CollectionChanged events, plus Count and indexer PropertyChanged notifications. Callers
 * choose between granular Add or Remove events and a single Reset, and removal that empties the
 * collection always reports Reset. Each range method calls CheckReentrancy before touching Items,
 * so a handler cannot modify the collection while an event is being raised. ReplaceRange builds on
 * Clear and AddRange, and otherwise diffs the new list against the current contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace CalvaVex.Mvvm.Collections
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// These are the property names raised to bindings; "Item[]" is the name WPF uses for
        /// indexer changes.
        /// </summary>
        private const string CountName = nameof(Count);
        private const string IndexerName = "Item[]";

        public ObservableRangeCollection() : base() { }
        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// Adds the elements of the specified collection to the end of the <see cref="ObservableCollection{T}"/>.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            // Only Add and Reset suit appending, and any other action is rejected before the input
            // is looked at.
            if (notificationMode != NotifyCollectionChangedAction.Add && notificationMode != NotifyCollectionChangedAction.Reset)
                throw new ArgumentException("Mode must be either Add or Reset for AddRange.", "notificationMode");

            if (collection == null)
                throw new ArgumentNullException("collection");
            // An ICollection is used as it is. Any other sequence is first probed with Any() and
            // then copied into a List, so it has a count and is enumerated a fixed number of
            // times. Empty input returns without raising anything.
            if (collection is ICollection<T> c)
            {
                if (c.Count == 0)
                    return;
            }
            else if (!collection.Any())
                return;
            else
                c = new List<T>(collection);

            CheckReentrancy();

            // Adding to Items skips the base InsertItem, so no per-item Add events are raised.
            foreach (var i in c)
                Items.Add(i);

            // In both modes, Count and indexer notifications go out before the collection event.
            NotifyProperties();

            if (notificationMode == NotifyCollectionChangedAction.Reset)
            {
                OnCollectionReset();
                return;
            }

            // The Add event carries all new items with index -1, meaning no start position. A List
            // copy is made when c is not an IList, because the event arguments need one.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, c is IList ? (IList)c : new List<T>(c), -1));
        }

        #region ObservableCollection

        /// <summary>
        /// When the collection is already empty, the base clear is skipped, and with it the Reset
        /// event and the property notifications.
        /// </summary>
        protected override void ClearItems()
        {
            if (this.Count > 0)
                base.ClearItems();
        }
        #endregion 

        /// <summary>
        /// Removes all items that match the specified predicate from the <see cref="ObservableCollection{T}"/>.
        /// </summary>
        /// <param name="predicate"></param>
        public virtual void RemoveRange(Predicate<T> predicate)
        {
            // Empty collections return at once, before the predicate is ever called.
            if (this.Count == 0)
                return;

            CheckReentrancy();

            var removed = new List<T>();
            // The walk goes from the end so that RemoveAt does not shift indices still to be
            // visited. As a result, removed lists matches in reverse: with [a,b,c] and a predicate
            // matching a and c, removed becomes [c,a].
            for (var i = this.Items.Count - 1; i >= 0; i--)
            {
                if (predicate(this.Items[i]))
                {
                    removed.Add(this.Items[i]);
                    this.Items.RemoveAt(i);
                }
            }

            // If nothing is left, a Reset replaces the Remove event. If no item matched, a Remove
            // event is still raised, with an empty list.
            if (this.Count == 0)
            {
                OnCollectionReset();
            }
            else
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, -1));
            }

            // Unlike AddRange, property notifications come after the collection event here.
            NotifyProperties();
        }

        /// <summary>
        /// Removes the first occurence of each item in the specified collection from the <see cref="ObservableCollection{T}"/>.
        /// NOTE: with notificationMode = Remove, removed items starting index is saved but not updated and assumed all
        /// items are removed in the same order as in the specfieid collection.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="notificationMode"></param>
        public virtual void RemoveRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Remove)
        {
            if (notificationMode != NotifyCollectionChangedAction.Remove && notificationMode != NotifyCollectionChangedAction.Reset)
                throw new ArgumentException("Mode must be either Remove or Reset for RemoveRange.", "notificationMode");

            if (collection == null)
                throw new ArgumentNullException("collection");
            // Return early when there is nothing to remove from or nothing to remove.
            if (this.Count == 0)
                return;
            else if (collection is ICollection<T> countable)
            {
                if (countable.Count == 0)
                    return;
            }
            else if (!collection.Any())
                return;

            CheckReentrancy();
            // Reset mode removes the first occurrence of each item through Items.Remove, with no
            // index tracking. One Reset is raised even if nothing matched.
            if (notificationMode == NotifyCollectionChangedAction.Reset)
            {
                foreach (var i in collection)
                    Items.Remove(i);
                OnCollectionReset();
                NotifyProperties();
                return;
            }

            // Removed items are grouped by the index they had at removal time. Each removal shifts
            // later items left, so neighbours removed in order share a key. For example, removing
            // b then c from [a,b,c,d] records both at index 1, which gives one Remove event with
            // [b,c] at 1.
            var changes = new Dictionary<int, List<T>>();
            foreach (var i in collection)
            {
                var index = IndexOf(i);
                // Items that are not present are skipped and leave no group.
                if (index < 0)
                    continue;

                this.Items.RemoveAt(index);

                if (!changes.TryGetValue(index, out var list))
                    changes[index] = new List<T>() { i };
                else
                    list.Add(i);
            }
            if (this.Count == 0)
                OnCollectionReset();
            else
            {
                foreach (var change in changes)
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, change.Value, change.Key));
            }

            NotifyProperties();
        }

        public void Replace(T item) => ReplaceRange(new T[] { item });
        /// <summary>
        /// An empty input clears the collection; otherwise the result always ends up equal to the
        /// given sequence.
        /// </summary>
        public void ReplaceRange(IEnumerable<T> collection, bool reset = false)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            if (collection is IList<T> list)
            {
                if (list.Count == 0)
                {
                    // Clear goes through ClearItems, so a Reset is raised only if there were items
                    // to clear.
                    Clear();
                    return;
                }
            }
            else if (!collection.Any())
            {
                Clear();
                return;
            }
            else
                list = new List<T>(collection);

            CheckReentrancy();

            // Items are cleared silently, and AddRange then raises the single Reset together with
            // the Count and indexer notifications.
            if (reset)
            {
                this.Items.Clear();
                this.AddRange(list, NotifyCollectionChangedAction.Reset);
                return;
            }
            else
            {
                // Positions are compared one by one. Differing positions get Replace events, and
                // the leftover tail is handled in one step. Current [a,b,c] with new [a,x] gives
                // Replace b→x at 1, then Remove [c] at 2. Current [a] with new [a,b,c] gives Add
                // [b,c] at 1.
                var startCount = Count;

                var count = list.Count;

                // Count in the bound changes as items are removed or added, but every tail branch
                // breaks the loop right after changing it.
                for (var i = 0; i < Math.Max(Count, count); i++)
                {
                    if (i < Count && i < count)
                    {
                        var old = this[i];
                        var @new = list[i];
                        // object.Equals is used, so items equal by an Equals override raise no
                        // event.
                        if (!Equals(old, @new))
                        {
                            this.Items[i] = @new;
                            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, @new, old, i));
                        }
                        continue;
                    }
                    if (Count > count)
                    {
                        // Removal runs back to front, so a Stack restores the original order for
                        // the event list.
                        var removed = new Stack<T>();
                        for (var ii = Count - 1; ii >= i; ii--)
                        {
                            removed.Push(this[ii]);
                            Items.RemoveAt(ii);
                        }
                        this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed.ToList(), i));
                        break;
                    }
                    else
                    {
                        List<T> changed = new List<T>();
                        for (var ii = i; ii < list.Count; ii++)
                        {
                            var item = list[ii];
                            Items.Add(item);
                            changed.Add(item);
                        }
                        this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, changed, i));
                        break;
                    }
                }
                // Count is announced only if it changed, while the indexer notification is always
                // raised.
                NotifyProperties(Count != startCount);
            }
        }

        private void OnCollectionReset() => OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        private void NotifyProperties(bool count = true)
        {
            if (count)
                OnPropertyChanged(new PropertyChangedEventArgs(CountName));

            OnPropertyChanged(new PropertyChangedEventArgs(IndexerName));
        }
    }
}
