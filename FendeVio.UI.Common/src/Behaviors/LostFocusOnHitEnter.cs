/*
 * Attached property that, once set to true on a TextBox, moves keyboard focus to the next element
 * in tab order when Enter is pressed. Setting it back to false detaches the key handler, and
 * elements other than TextBox are ignored.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
namespace FendeVio.UI.Common.Behaviors
{
	public class LostFocusOnHitEnter :DependencyObject
	{

        public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached(
            "Active",
            typeof(bool),
            typeof(LostFocusOnHitEnter),
            new PropertyMetadata(false, ActivePropertyChanged));

        private static void ActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                // The new value is read as a nullable bool, so anything other than true, including
                // null, takes the detach path; removing a handler that was never added does
                // nothing.
                if ((e.NewValue as bool?).GetValueOrDefault())
                {
                    textBox.KeyDown += OnKeyboardFocusSelectText;
                }
                else
                {
                    textBox.KeyDown -= OnKeyboardFocusSelectText;
                }
            }
        }

        private static void OnKeyboardFocusSelectText(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                if (e.Key == Key.Enter)
                {
                    // Next follows tab order. The key event is not marked handled, so Enter still
                    // reaches later handlers.
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        [AttachedPropertyBrowsableForChildrenAttribute(IncludeDescendants = false)]
        public static bool GetActive(DependencyObject obj)
        {
            return (bool)obj.GetValue(ActiveProperty);
        }

        public static void SetActive(DependencyObject @object, bool value)
        {
            @object.SetValue(ActiveProperty, value);
        }
    }
}
