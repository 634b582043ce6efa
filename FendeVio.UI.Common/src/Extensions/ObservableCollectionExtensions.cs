using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendeVio.UI.Common.Extensions
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, in order, so each raises its own change notification.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    
        /// <summary>
        /// Removes every item that matches, one by one, and returns how many were removed.
        /// </summary>
        public static int RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> match)
        {
            var removed = 0;
            for (var i = collection.Count - 1; i >= 0; i--)
            {
                if (match(collection[i]))
                {
                    collection.RemoveAt(i);
                    removed++;
                }
            }

            return removed;
        }
    }
}
