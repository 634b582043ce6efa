/*
 * Provides an attached string property, State, so bindings can drive visual states. Setting it
 * moves the target element into the visual state of that name, using transitions.
 */
using System.Windows;

namespace CalvaVex.MVVM.Helpers
{
    public class VisualStateHelper : DependencyObject
    {
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(string), typeof(VisualStateHelper), new FrameworkPropertyMetadata(null, StateChanged));

        /// <summary>
        /// A null new value is ignored, so clearing the property leaves the current state in place.
        /// The target is cast to FrameworkElement and must be one.
        /// </summary>
        internal static void StateChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var state = args.NewValue as string;

            if (state != null)
            {
                VisualStateManager.GoToElementState((FrameworkElement)target, state, true);
            }
        }

        public static void SetState(UIElement element, string value)
        {
            element.SetValue(StateProperty, value);
        }

        public static string GetState(UIElement element)
        {
            return (string)element.GetValue(StateProperty);
        }
    }
}
