// Stand-in for Telerik UI for WPF (Telerik.Windows.Data): only the members this tree calls.
// The view is its source collection, unfiltered and unsorted; it passes on the source's changes.
using System.Collections;
using System.Collections.Specialized;

namespace Telerik.Windows.Data
{
    public class QueryableCollectionView : IEnumerable, INotifyCollectionChanged
    {
        public QueryableCollectionView(IEnumerable sourceCollection)
        {
            SourceCollection = sourceCollection;
            if (sourceCollection is INotifyCollectionChanged changes)
                changes.CollectionChanged += (sender, e) => CollectionChanged?.Invoke(this, e);
        }

        public IEnumerable SourceCollection { get; }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public bool Contains(object item) => SourceCollection is IList list ? list.Contains(item) : false;

        public void Remove(object item) => (SourceCollection as IList)?.Remove(item);

        public IEnumerator GetEnumerator() => SourceCollection.GetEnumerator();
    }
}
