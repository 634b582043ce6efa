/*
 * Converts a bool into Visible or Hidden for one-way bindings. InvertVisibility flips the bool
 * before it is tested.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace FendeVio.UI.Common.Converters
{
    public class BooleanHideConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty InvertVisibilityProperty =
        DependencyProperty.Register("InvertVisibility", typeof(bool), typeof(BooleanHideConverter), new PropertyMetadata(false));

        public bool InvertVisibility
        {
            get { return (bool)GetValue(InvertVisibilityProperty); }
            set { SetValue(InvertVisibilityProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The "as bool?" cast gives null for null or for any non-bool value, and the element
            // is then shown rather than hidden.
            bool? isVisible = value as bool?;
            if (!isVisible.HasValue)
                return Visibility.Visible;

            if (InvertVisibility)
                isVisible = !isVisible;

            if (isVisible.Value)
                return Visibility.Visible;
            // Hidden keeps the element's layout space, unlike Collapsed.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
