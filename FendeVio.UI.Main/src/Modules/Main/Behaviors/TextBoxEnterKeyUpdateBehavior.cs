using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace FendeVio.Modules.Main.Behaviors
{
    // This class will make it so that when you press an 'Enter' key within a TextBox it will trigger an update to that TextBox's binding source
    public class TextBoxEnterKeyUpdateBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// The handler is attached only when there is an associated TextBox. OnDetaching removes it
        /// under the same check.
        /// </summary>
        protected override void OnAttached()
        {
            if (AssociatedObject != null)
            {
                base.OnAttached();
                AssociatedObject.KeyDown += AssociatedObject_KeyDown;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
                base.OnDetaching();
            }
        }

        private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.Return and Key.Enter are the same WPF value, so either check matches Enter.
            // Moving focus away lets a binding that updates on LostFocus push the text to its
            // source.
            if (sender is TextBox textBox && (e.Key == Key.Return || e.Key == Key.Enter))
            {
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
