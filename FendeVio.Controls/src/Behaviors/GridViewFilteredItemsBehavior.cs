/*
 * Keeps a bound list in step with the items a RadGridView currently holds. Attaching subscribes to
 * the grid's Items CollectionChanged event. Each change, whatever its kind, rebuilds FilteredItems
 * from Grid.Items through Transfer. Nothing is copied at attach time, so the list is filled only
 * after the first change.
 */
using System.Collections;
using System.Windows.Interactivity;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Controls.Behaviors
{
    public class GridViewFilteredItemsBehavior : Behavior<RadGridView>
    {
        public static readonly DependencyProperty FilteredItemsProperty =
            DependencyProperty.Register("FilteredItems", typeof(IList), typeof(GridViewFilteredItemsBehavior),
              new PropertyMetadata(null));

        private RadGridView Grid
        {
            get { return AssociatedObject; }
        }

        public IList FilteredItems
        {
            get { return (IList)GetValue(FilteredItemsProperty); }
            set { SetValue(FilteredItemsProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            SubscribeToEvents();
        }

        private void GridItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Transfer(Grid.Items, FilteredItems);
        }

        private void SubscribeToEvents()
        {
            // If Items is null at attach time, no handler is added and FilteredItems is never
            // filled.
            if (Grid.Items != null)
                Grid.Items.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(GridItems_CollectionChanged);
        }

        /// <summary>
        /// Replaces the contents of the target collection with the items of the source collection.
        /// The source collection is left unchanged.
        /// </summary>
        /// <param name="source">Original collection.</param>
        /// <param name="target">Target collection.</param>
        public static void Transfer(IList source, IList target)
        {
            if (source == null || target == null)
                return;

            // Clearing first turns every call into a full replace: a source of three items leaves
            // exactly those three in target, in source order, whatever target held before.
            target.Clear();
            foreach (var item in source)
                target.Add(item);
        }
    }
}
