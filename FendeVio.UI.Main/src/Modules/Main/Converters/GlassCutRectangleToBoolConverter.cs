/*
 * Value converter that answers true when the bound value is a GableDimension, ArchDimension or
 * RakeDimension and false for anything else, with the InvertBool dependency property able to
 * negate the answer.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Converters
{
    public class GlassCutRectangleToBoolConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Defaults to false, so the plain type test is returned unless InvertBool is set.
        /// </summary>
        public static readonly DependencyProperty InvertBoolProperty = 
            DependencyProperty.Register("InvertBool", typeof(bool), 
            typeof(GlassCutRectangleToBoolConverter),new PropertyMetadata(false));
       
        public bool InvertBool
        {
            get
            {
                return (bool)GetValue(InvertBoolProperty);
            }
            set
            {
                SetValue(InvertBoolProperty, value);
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A pure type test: null or any other object gives false. A RakeDimension gives true,
            // and with InvertBool set it gives false.
            bool val = value is GableDimension || value is ArchDimension || value is RakeDimension;
            
             if (InvertBool == true)
             {
                 val = !val;
             }
             
             return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
