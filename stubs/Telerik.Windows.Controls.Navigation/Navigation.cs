// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Navigation): only the members this tree calls.
// Plain WPF menus.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Navigation")]

namespace Telerik.Windows.Controls
{
    public class RadMenu : Menu { }

    public class RadMenuItem : MenuItem { }

    public class RadMenuSeparatorItem : Separator { }

    /// <summary>A context menu that any element can carry through the attached ContextMenu property.</summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
                new PropertyMetadata(null, OnContextMenuChanged));

        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);

        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);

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
