/*
 * Lets a grid column be hidden without losing its configured size. While Visible is false,
 * coercion reports Width and MinWidth as zero, and the values that were set come back once Visible
 * is true again.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.Controls
{
    public class ExtendedColumnDefinition : ColumnDefinition
    {
        public static DependencyProperty VisibleProperty;

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        static ExtendedColumnDefinition()
        {
            // Visible defaults to true; its change callback reruns Width coercion, so the column
            // collapses or reopens at once.
            VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(ExtendedColumnDefinition), new PropertyMetadata(true, OnVisibleChanged));
            // Width defaults to 1*. A Width of 200 with Visible false reads as 0, then as 200
            // again when Visible turns true, because coercion leaves the local value untouched.
            ColumnDefinition.WidthProperty.OverrideMetadata(typeof(ExtendedColumnDefinition), new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceWidth));
            ColumnDefinition.MinWidthProperty.OverrideMetadata(typeof(ExtendedColumnDefinition), new FrameworkPropertyMetadata((double)0, null, CoerceMinWidth));
        }

        /// <summary>
        /// Static accessors that read and write the same Visible property for callers holding the
        /// column only as a DependencyObject.
        /// </summary>
        public static void SetVisible(DependencyObject obj, bool visible)
        {
            obj.SetValue(VisibleProperty, visible);
        }

        public static bool GetVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(VisibleProperty);
        }

        private static void OnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            obj.CoerceValue(ColumnDefinition.WidthProperty);
        }

        private static object CoerceWidth(DependencyObject obj, object value)
        {
            if (!((ExtendedColumnDefinition)obj).Visible)
                return new GridLength(0);
            else
                return value;
        }
        private static object CoerceMinWidth(DependencyObject obj, object nValue)
        {
            if (!((ExtendedColumnDefinition)obj).Visible)
                return (double)0;
            else
                return nValue;
        }
    }
}
