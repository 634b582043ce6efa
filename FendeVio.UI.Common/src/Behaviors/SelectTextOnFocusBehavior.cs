/*
 * Attached property that makes a TextBox select all its text when it gets focus. Keyboard focus
 * selects the text at once. A mouse click would place the caret and undo that, so the text is
 * selected again when the mouse capture ends. The capture handler then removes itself so later
 * clicks place the caret normally, and losing keyboard focus subscribes it again for the next time
 * the box is entered.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FendeVio.UI.Common.Behaviors
{
    public class SelectTextOnFocusBehavior :DependencyObject
    {

        public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached(
            "Active",
            typeof(bool),
            typeof(SelectTextOnFocusBehavior),
            new PropertyMetadata(false, ActivePropertyChanged));

        private static void ActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is TextBox)
            {
                var textBox = d as TextBox;
                if ((e.NewValue as bool?).GetValueOrDefault())
                {
                    textBox.GotKeyboardFocus += OnKeyboardFocusSelectText;

                    textBox.LostMouseCapture += OnLostMouseCapture;
                    textBox.LostKeyboardFocus += OnLostKeyboardFocus;
                }
                else
                {
                    textBox.GotKeyboardFocus -= OnKeyboardFocusSelectText;

                    textBox.LostMouseCapture -= OnLostMouseCapture;
                    textBox.LostKeyboardFocus -= OnLostKeyboardFocus;
                }
            }
        }

        private static void OnKeyboardFocusSelectText(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = e.NewFocus as TextBox;
            // Only when nothing is selected, so a selection that already exists is not
            // overwritten.
            if (textBox != null && textBox.SelectionLength == 0)
            {
                textBox.SelectAll();
            }
        }

        private static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
            {
                // A drag that selected part of the text leaves SelectionLength above zero, so that
                // selection is kept.
                if (textBox.SelectionLength == 0)
                {
                    textBox.SelectAll();
                }

                // Removing the handler limits the select-all to the first mouse release after
                // focus arrives.
                textBox.LostMouseCapture -= OnLostMouseCapture;
            }
        }

        private static void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
            {
                // Arms the select-all for the next click that brings focus back.
                textBox.LostMouseCapture += OnLostMouseCapture;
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
