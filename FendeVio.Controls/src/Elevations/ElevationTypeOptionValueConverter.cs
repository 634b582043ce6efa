/*
 * Turns a bound elevation type option into its ElevationType. Anything that is not an option,
 * including null, falls back to Standard, and converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using FendeVio.Entities;

namespace FendeVio.Controls.Elevations {
    public class ElevationTypeOptionValueConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            ElevationTypeOption elevationTypeOption = value as ElevationTypeOption;
            if (elevationTypeOption == null) {
                return ElevationType.Standard;
            }

            return elevationTypeOption.Type;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
