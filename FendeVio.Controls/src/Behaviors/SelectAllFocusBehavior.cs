/*
 * Attached property that, once set true on an element, selects all text in a TextBox or
 * PasswordBox as it gains focus. It also makes a mouse press on an element without keyboard focus
 * only focus it, so the selection is not cleared by that click. Setting the property false
 * detaches both handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace FendeVio.Controls.Behaviors {
  public class SelectAllFocusBehavior {
    public static readonly DependencyProperty EnableProperty =
      DependencyProperty.RegisterAttached(name: "Enable",
        propertyType: typeof(bool),
        ownerType: typeof(SelectAllFocusBehavior),
        defaultMetadata: new FrameworkPropertyMetadata(defaultValue: false,
          propertyChangedCallback: OnEnableChanged));

    public static bool GetEnable(
      FrameworkElement frameworkElement) {
      return (bool)frameworkElement.GetValue(dp: EnableProperty);
    }

    public static void SetEnable(
      FrameworkElement frameworkElement, bool value) {
      frameworkElement.SetValue(dp: EnableProperty, value: value);
    }

    private static void OnEnableChanged(
      DependencyObject d, DependencyPropertyChangedEventArgs e) {
      // Only FrameworkElement targets are handled, matching the Get/Set accessors.
      if (d is FrameworkElement element && e.NewValue is bool enable) {
        if (enable) {
          element.GotFocus += SelectAll;
          element.PreviewMouseDown += IgnoreMouseButton;
        }
        else {
          element.GotFocus -= SelectAll;
          element.PreviewMouseDown -= IgnoreMouseButton;
        }
      }
    }

    private static void SelectAll(object sender, RoutedEventArgs e) {
      // OriginalSource is used rather than sender because GotFocus bubbles, so an Enable set on a
      // container also selects text in a TextBox or PasswordBox inside it.
      if (e.OriginalSource is FrameworkElement element) {
        if (element is TextBox)
          (element as TextBoxBase)?.SelectAll();

        else if (element is PasswordBox) {
          (element as PasswordBox)?.SelectAll();
        }
      }
    }

    private static void IgnoreMouseButton(object sender,
      MouseButtonEventArgs e) {
      // Once focus is already within the element, presses pass through, so a second click places
      // the caret normally.
      if (sender is FrameworkElement element &&
          !element.IsKeyboardFocusWithin) {
        // Marking the press handled stops the control from placing the caret and clearing the
        // selection that Focus will make.
        e.Handled = true;
        element.Focus();
      }
    }
  }
}
