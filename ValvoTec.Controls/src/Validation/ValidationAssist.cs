/*
 * An attached property that, when true on a TextBox or any Selector, pushes that element's
 * bindings to their sources on every LostFocus. This makes validation run even when the text was
 * never edited. Other element types are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValvoTec.Controls.Validation
{
    public class ValidationAssist
    {
        // Using a DependencyProperty as the backing store for ValidateOnLostFocus.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValidateOnLostFocusProperty =
            DependencyProperty.RegisterAttached("ValidateOnLostFocus", typeof(bool), typeof(ValidationAssist),
                new PropertyMetadata(false, OnValidateOnLostFocusChanged));

        public static bool GetValidateOnLostFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(ValidateOnLostFocusProperty);
        }

        public static void SetValidateOnLostFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(ValidateOnLostFocusProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value actually changes, so setting true twice does not
        /// subscribe the handler twice.
        /// </summary>
        private static void OnValidateOnLostFocusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is TextBox tb)
            {
                if ((bool)e.NewValue)
                {
                    tb.LostFocus += OnLostFocus_ValidateTextBox;
                }
                else
                {
                    tb.LostFocus -= OnLostFocus_ValidateTextBox;
                }
            }
            else if (obj is Selector cb)
            {
                if ((bool)e.NewValue)
                {
                    cb.LostFocus += OnLostFocus_ValidateComboBox;
                }
                else
                {
                    cb.LostFocus -= OnLostFocus_ValidateComboBox;
                }
            }
        }

        private static void OnLostFocus_ValidateTextBox(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Only the Text binding is pushed; a TextBox with no Text binding is left alone.
                var binding = textBox.GetBindingExpression(TextBox.TextProperty);
                binding?.UpdateSource();
            }
        }

        private static void OnLostFocus_ValidateComboBox(object sender, RoutedEventArgs e)
        {
            if (sender is Selector comboBox)
            {
                // ComboBox.SelectedItemProperty and SelectedValueProperty are the Selector
                // properties reached through the subclass, so this works for any Selector. Both
                // bindings are pushed because either one may be the bound one.
                var bindingSelectedItem = comboBox.GetBindingExpression(ComboBox.SelectedItemProperty);
                bindingSelectedItem?.UpdateSource();

                var bindingSelectedValue = comboBox.GetBindingExpression(ComboBox.SelectedValueProperty);
                bindingSelectedValue?.UpdateSource();
            }
        }
    }
}
