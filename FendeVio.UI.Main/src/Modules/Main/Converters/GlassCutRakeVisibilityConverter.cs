/*
 * Value converter that turns a bound object into a Visibility: Visible when it is a RakeDimension,
 * Collapsed otherwise, with a dependency property that can flip the result. Deriving from
 * DependencyObject lets Invert be set or bound in XAML like any dependency property.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Converters
{
    public class GlassCutRakeVisibilityConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Defaults to false, so unless Invert is set only a RakeDimension value shows the element.
        /// </summary>
        public static readonly DependencyProperty InvertProperty = 
            DependencyProperty.Register("Invert", typeof(bool), 
            typeof(GlassCutRectangleToBoolConverter),new PropertyMetadata(false));

        public bool Invert
        {
            get
            {
                return (bool)GetValue(InvertProperty);
            }
            set
            {
                SetValue(InvertProperty, value);
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility val = Visibility.Collapsed;
            if (value is RakeDimension)
            {
                val = Visibility.Visible;              
            }

            // Invert swaps the two outcomes: a RakeDimension becomes Collapsed and anything else,
            // null included, becomes Visible.
            if (Invert == true)
            {
                if (val == Visibility.Collapsed)
                {
                    val = Visibility.Visible;
                }
                else if (val == Visibility.Visible)
                {
                    val = Visibility.Collapsed;
                }
            }
             
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
