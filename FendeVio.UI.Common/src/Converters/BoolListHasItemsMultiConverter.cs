/*
 * Multi-binding converter that turns a list (values[0]) and a flag (values[1]) into a Visibility.
 * When the flag is false the result is Collapsed, whatever InvertVisibility says. When the flag is
 * true, a non-empty list gives Visible and an empty list gives Collapsed, and InvertVisibility
 * swaps those two results. InvertVisibility is a dependency property, so it can be bound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace FendeVio.UI.Common.Converters
{
    /// <summary>
    /// converter that takes a boolean flag and a list and returns a visibility value
    /// </summary>
    public class BoolListHasItemsMultiConverter : DependencyObject, IMultiValueConverter
    {
        public static readonly DependencyProperty InvertVisibilityProperty =
        DependencyProperty.Register("InvertVisibility", typeof(bool), typeof(BoolListHasItemsMultiConverter), new PropertyMetadata(false));

        public bool InvertVisibility
        {
            get { return (bool)GetValue(InvertVisibilityProperty); }
            set { SetValue(InvertVisibilityProperty, value); }
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IList _list = values[0] as IList;
            // The flag is read through ToString and bool.Parse, so both a boxed bool and a string
            // such as "True" are accepted.
            if (bool.Parse(values[1].ToString()))
            {
                if (_list.Count > 0)
                {
                    if (InvertVisibility)
                        return Visibility.Collapsed;
                    return Visibility.Visible;
                }
                else
                {
                    // Flag true, empty list and inverted gives Visible. Without inversion this
                    // case falls through to Collapsed below.
                    if (InvertVisibility)
                        return Visibility.Visible;
                }
            }
            // Reached for every false flag, and for an empty list when InvertVisibility is off.
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
