using System.Windows;
using System.Windows.Controls;

namespace ValvoTec.Controls
{
    /// <summary>
    /// Attached property that turns a menu item built in code into a separator line: a menu item
    /// list of MenuItem objects has no other way to hold one.
    /// </summary>
    public static class MenuItemAssist
    {
        public static readonly DependencyProperty IsSeparatorProperty =
            DependencyProperty.RegisterAttached("IsSeparator", typeof(bool), typeof(MenuItemAssist),
                new PropertyMetadata(false, OnIsSeparatorChanged));

        public static bool GetIsSeparator(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSeparatorProperty);
        }

        public static void SetIsSeparator(DependencyObject obj, bool value)
        {
            obj.SetValue(IsSeparatorProperty, value);
        }

        private static void OnIsSeparatorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is MenuItem item && (bool)e.NewValue)
            {
                item.Header = new Separator();
                item.IsEnabled = false;
                item.Focusable = false;
            }
        }
    }
}
