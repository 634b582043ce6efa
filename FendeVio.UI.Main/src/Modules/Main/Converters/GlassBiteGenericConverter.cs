/*
 * Takes the same vinyl flag and assembly type inputs as the bottom converter, with its own set of
 * types that show the generic glass bite field.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    public class GlassBiteGenericConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Unset bindings give Hidden before the casts, which require a bool first and an
            // AssemblyType second.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return Visibility.Hidden;
            }

            var isVinyl = (bool)values[0];
            var assemblyType = (AssemblyType)values[1];

            // When not vinyl, Window102, Window103, Window202, Window206 and BayOrBow300 show the
            // field. For example, true with Window103 gives Hidden, because vinyl always hides it.
            if (!isVinyl)
            {
                if (assemblyType == AssemblyType.Window103 || assemblyType == AssemblyType.Window202 || assemblyType == AssemblyType.Window102 || assemblyType == AssemblyType.Window206 || assemblyType == AssemblyType.BayOrBow300)
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
