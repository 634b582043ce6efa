/*
 * Multi-binding converter that shows an element when the part handling is Count or a positive
 * per-carrier quantity is set; values[0] is a nullable PartHandling and values[1] a nullable
 * double.
 */
using System;
using System.Windows;
using System.Windows.Data;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Converters
{
    public class HandlingToVisibilityCountConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                return Visibility.Collapsed;

            // Nullable casts let null bindings through; a null handling collapses even when a
            // quantity is set.
            var handling = (PartHandling?)values[0];
            var quantityPerCarrier = (double?)values[1];
            if (handling == null)
                return Visibility.Collapsed;
            var partHand = (PartHandling)handling;
            // && binds tighter than ||, so this reads Count OR (quantity set and above 0). Count
            // with quantity 0 is Visible, another handling with 12 is Visible, and with 0 or null
            // it is Collapsed.
            if (partHand == PartHandling.Count || quantityPerCarrier != null && quantityPerCarrier > 0)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
