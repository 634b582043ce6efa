// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Navigation): only the members this tree calls.
// Plain WPF menus.
using System;
using Telerik.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Navigation")]

namespace Telerik.Windows.Controls
{
    public partial class RadMenu : Menu { }

    public partial class RadMenuItem : MenuItem { }

    public class RadMenuSeparatorItem : Separator { }

    /// <summary>A context menu that any element can carry through the attached ContextMenu property.</summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
                new PropertyMetadata(null, OnContextMenuChanged));

        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);

        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);

        /// <summary>Raised as the menu opens, before WPF's Opened, so handlers can fill its items.</summary>
        public event EventHandler<RadRoutedEventArgs> Opening;

        protected override void OnOpened(RoutedEventArgs e)
        {
            Opening?.Invoke(this, new RadRoutedEventArgs(e.RoutedEvent, this));
            base.OnOpened(e);
        }

        /// <summary>The element of type T the menu was opened on: the one under the mouse or an ancestor of it.</summary>
        public T GetClickedElement<T>() where T : DependencyObject
        {
            DependencyObject current = System.Windows.Input.Mouse.DirectlyOver as DependencyObject ?? PlacementTarget;
            while (current != null && current is not T)
            {
                current = (current is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(current) : null)
                    ?? LogicalTreeHelper.GetParent(current);
            }
            return current as T;
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Shown as the element's ordinary WPF context menu.
            if (d is FrameworkElement element)
            {
                element.ContextMenu = e.NewValue as ContextMenu;
            }
        }
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    /// <summary>Placeholder of the namespace: menu item roles.</summary>
    public enum MenuItemRole
    {
        TopLevelHeader,
        TopLevelItem,
        SubmenuHeader,
        SubmenuItem,
        Separator
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>A plain tree view that also reports clicks on items (ItemClick), selected or not.</summary>
    public class RadTreeView : System.Windows.Controls.TreeView
    {
        public static readonly RoutedEvent ItemClickEvent =
            EventManager.RegisterRoutedEvent("ItemClick", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadTreeView));

        public event EventHandler<RadRoutedEventArgs> ItemClick;

        /// <summary>Opens every item that is a tree item, at every level.</summary>
        public void ExpandAll() => Expand(Items);

        private static void Expand(ItemCollection items)
        {
            foreach (var item in items)
            {
                if (item is TreeViewItem treeItem)
                {
                    treeItem.IsExpanded = true;
                    Expand(treeItem.Items);
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            var item = (e.OriginalSource as DependencyObject)?.ParentOfType<RadTreeViewItem>();
            if (item != null)
            {
                ItemClick?.Invoke(this, new RadRoutedEventArgs(ItemClickEvent, item));
            }
        }
    }

    public class RadTreeViewItem : TreeViewItem { }
}

namespace Telerik.Windows.Controls.TreeView
{
    /// <summary>The panel the tree lays its items out in.</summary>
    public class TreeViewPanel : VirtualizingStackPanel { }
}
