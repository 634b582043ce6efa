/*
 * Registers four attached double properties and gives each a static Get and Set pair that reads or
 * writes the value on a UIElement.
 */
using System.Windows;

namespace CalvaVex.MVVM.Helpers
{
    /// <summary>
    /// Attached doubles that only store a width and height, and their minimums. They have no change callback and read
    /// 0.0 until set.
    /// </summary>
    public class WindowSize : DependencyObject
    {
        /// <summary>
        /// The default is written as 0.0 because WPF requires the metadata default to match the
        /// registered type double; an int 0 would make registration throw when the class is first
        /// used.
        /// </summary>
        public static readonly DependencyProperty WindowWidthProperty =
            DependencyProperty.RegisterAttached("WindowWidth", typeof(double), typeof(WindowSize), new FrameworkPropertyMetadata(0.0));
        public static readonly DependencyProperty WindowHeightProperty =
            DependencyProperty.RegisterAttached("WindowHeight", typeof(double), typeof(WindowSize), new FrameworkPropertyMetadata(0.0));
        public static readonly DependencyProperty WindowMinWidthProperty =
            DependencyProperty.RegisterAttached("WindowMinWidth", typeof(double), typeof(WindowSize), new FrameworkPropertyMetadata(0.0));
        public static readonly DependencyProperty WindowMinHeightProperty =
            DependencyProperty.RegisterAttached("WindowMinHeight", typeof(double), typeof(WindowSize), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// XAML finds the attached property WindowWidth through this Set and Get name pair, so
        /// renaming either breaks markup that sets it.
        /// </summary>
        public static void SetWindowWidth(UIElement element, double value)
        {
            element.SetValue(WindowWidthProperty, value);
        }

        public static double GetWindowWidth(UIElement element)
        {
            // The cast cannot fail because the property holds only doubles; an element never set
            // returns the 0.0 default.
            return (double)element.GetValue(WindowWidthProperty);
        }

        public static void SetWindowHeight(UIElement element, double value)
        {
            element.SetValue(WindowHeightProperty, value);
        }

        public static double GetWindowHeight(UIElement element)
        {
            return (double)element.GetValue(WindowHeightProperty);
        }

        /// <summary>
        /// The minimums are stored separately and are never compared with or applied to WindowWidth
        /// or WindowHeight here.
        /// </summary>
        public static void SetWindowMinWidth(UIElement element, double value)
        {
            element.SetValue(WindowMinWidthProperty, value);
        }

        public static double GetWindowMinWidth(UIElement element)
        {
            return (double)element.GetValue(WindowMinWidthProperty);
        }

        public static void SetWindowMinHeight(UIElement element, double value)
        {
            element.SetValue(WindowMinHeightProperty, value);
        }

        public static double GetWindowMinHeight(UIElement element)
        {
            return (double)element.GetValue(WindowMinHeightProperty);
        }
    }
}
