// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Navigation): only the members this tree calls.
// The menu's clicks as Telerik hands them out: with RadRoutedEventArgs.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public partial class RadMenu
    {
        public RadMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((sender, e) =>
                ItemClick?.Invoke(this, new RadRoutedEventArgs(e.RoutedEvent, e.OriginalSource))));
        }

        /// <summary>Raised for a click on any item of the menu; OriginalSource is the item.</summary>
        public event EventHandler<RadRoutedEventArgs> ItemClick;
    }

    public partial class RadMenuItem
    {
        /// <summary>The item's click, with Telerik's event arguments.</summary>
        public new event EventHandler<RadRoutedEventArgs> Click;

        protected override void OnClick()
        {
            base.OnClick();
            Click?.Invoke(this, new RadRoutedEventArgs(MenuItem.ClickEvent, this));
        }
    }
}
