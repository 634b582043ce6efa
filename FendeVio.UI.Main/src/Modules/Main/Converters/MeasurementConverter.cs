/*
 * Multi-binding converter that appends a unit suffix to a measurement. values[0] is the value,
 * values[1] a Vendor whose IsMetric picks "mm" or an inch mark, and an optional values[2] asks for
 * "0" to be shown when the value is missing. ConvertBack strips that suffix and returns the
 * remaining text as the single source value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Modules.Main.Utils;

namespace FendeVio.Modules.Main.Converters
{
    public class MeasurementConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool retZero = false;//used to display "0" when the value is missing
            // The third binding is optional and read as text, so anything other than "True" or
            // "False" leaves retZero false.
            if (values.Length > 2 && values[2] != DependencyProperty.UnsetValue)
            {
                bool.TryParse(values[2].ToString(), out retZero);
            }
 
            // A missing value without the zero flag, or an unresolved vendor, gives null so
            // nothing is shown.
            if (((values[0] == DependencyProperty.UnsetValue || values[0] == null )&& retZero == false) ||
                values[1] == DependencyProperty.UnsetValue)
                return null;

            // With no vendor the unit is unknown, so the raw value passes through unformatted.
            if (values[1] == null)
                return values[0];
            
            // Reached only for a missing value with retZero true; a metric vendor gives "0mm".
            if ((values[0] == DependencyProperty.UnsetValue || values[0] == null) & retZero)
            {
                if (((Vendor)values[1]).IsMetric)
                    return  "0" + "mm";
                else
                    return "0" + "\"";
            }

            // A value of 12.5 with a non-metric vendor shows 12.5".
            if (((Vendor)values[1]).IsMetric)
                return values[0]?.ToString() + "mm" ;
            else
                return values[0]?.ToString() + "\"";
            
        }

        /// <summary>
        /// Strips the suffix Convert added. Text ending in "mm" loses two characters, text ending in
        /// an inch mark loses one, other text is kept. Example: "12.5\"" gives "12.5".
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return new object[] { "" };

            string s = value.ToString();
            if (s.EndsWith("mm"))
                return new object[] { s.Substring(0,s.Length - 2) };
            else if (s.EndsWith("\""))
                return new object[] { s.Substring(0,s.Length - 1) };
            else
                return new object[] { s };
        }
    }
}
