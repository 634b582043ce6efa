using ValvoTec.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Telerik.Windows.Controls;
using FendeVio.Modules.Main.UI.Editor.Explorer;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    /// <summary>
    /// Interaction logic for JobExplorerView.xaml
    /// </summary>
    public partial class JobExplorerView : UserControl
    {
        public JobExplorerView()
        {
            InitializeComponent();
            // Rows are dragged and dropped through the behaviour; the view model handles the drop.
            new JobExplorerItemDragDropBehavior().Attach(radListBox);
        }

        /// <summary>
        /// A double-click opens the elevation (the view model's one way of opening it).
        /// </summary>
        private void treeListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The view only owns call site details. Open request intent stays in the view model/factory.
            if (DataContext == null) return;

            // Shift+double-click is reserved for debug-note authoring, so keep the normal open path quiet.
            if (KeyboardModifiers.IsShiftDown) return;

            var clickedElevationListItem = TryResolveClickedElevation(e);
            if (clickedElevationListItem == null) return;

            var explorerViewModel = (JobExplorerViewModel)DataContext;

            explorerViewModel.OpenElevation(clickedElevationListItem.Model);

            // Marked handled so the double-click does not bubble into further open handling.
            e.Handled = true;
        }

        /// <summary>
        /// Opens the clicked elevation on single mouse-up. Modifier-clicks and double-clicks are
        /// claimed by their own handlers (Ctrl for "Open Elevation Without Saving", Shift for debug
        /// notes, double-click for "Open and Close Job Explorer") before this handler runs, so a
        /// plain click here is unambiguous.
        /// </summary>
        private void treeListView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext == null) return;

            // Let the modifier 'Open Elevation options' handle their own click.
            if (KeyboardModifiers.IsShiftDown || KeyboardModifiers.IsControlDown) return;

            // Double-click handles "open and close job explorer". That view still owns call site
            // details only; open request intent stays in the view model/factory.
            if (e.ClickCount >= 2) return;

            var clickedElevationListItem = TryResolveClickedElevation(e);
            if (clickedElevationListItem == null) return;

            ((JobExplorerViewModel)DataContext).OpenElevation(clickedElevationListItem.Model);

            // Do not set Handled: SelectAndKeepFocus + native left-click focus behavior still need this event.
        }

        /// <summary>
        /// Returns null when the click did not land on a row bound to an ExplorerElevationListItem,
        /// for example on empty space or a header.
        /// </summary>
        private static ExplorerElevationListItem TryResolveClickedElevation(MouseButtonEventArgs e)
        {
            var clickedDependencyObject = e.OriginalSource as DependencyObject;
            if (clickedDependencyObject == null) return null;

            // Non-Visual hits, e.g. Geometry data objects inside path/icon elements, only expose
            // the logical tree, and VisualTreeHelper.GetParent(Visual) would return null.
            if (!(clickedDependencyObject is Visual) && !(clickedDependencyObject is Visual3D))
            {
                clickedDependencyObject = LogicalTreeHelper.GetParent(clickedDependencyObject);
                if (clickedDependencyObject == null) return null;
            }

            var treeListViewItem = FindVisualParent<TreeListViewItem>(clickedDependencyObject as UIElement);
            if (treeListViewItem == null) return null;

            return treeListViewItem.DataContext as ExplorerElevationListItem;
        }

        /// <summary>
        /// Helper method to find a parent of a specific type in the visual tree
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            if (element == null) return null;

            // The element itself is checked first, so a click reported directly on the row
            // resolves.
            UIElement parent = element;
            while (parent != null)
            {
                if (parent is T foundParent)
                {
                    return foundParent;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        private void treeListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var treeListView = sender as TreeListView;
            if (treeListView == null)
                return;

            var control = treeListView.ContextMenu;
            JobExplorerViewModel vm = (JobExplorerViewModel)DataContext;

            // Check if one or multiple items are selected
            if (radListBox.SelectedItems.Count > 1)
            {
                // Handle multiple selection
                vm.LoadContextMenuForItem(radListBox.SelectedItems);
            }
            else
            {
                // Handle single selection
                vm.LoadContextMenuForItem(radListBox.SelectedItem);
            }



            // Cancel opening if there are no menu items
            if (vm.ContextMenuItems == null || !vm.ContextMenuItems.Any())
            {
                // Marking ContextMenuOpening handled stops an empty menu from appearing.
                e.Handled = true;
                return;
            }

            // The menu lives in its own popup tree and does not inherit DataContext, so it is set
            // here to bind to the view model's items.
            control.DataContext = vm;
        }
    }

}
