/*
 * Multi-binding converter that shows an element only for non-exception parts of a few assembly
 * types; values[0] is read as a bool and values[1] as an AssemblyType.
 */
using System;
using System.Windows.Data;
using System.Windows;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    public class GlassBiteTopConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only an unresolved binding is screened here; the casts below expect a boxed bool and
            // a boxed AssemblyType.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                return Visibility.Collapsed;

            bool isExceptionParts = (bool)values[0];
            AssemblyType type = (AssemblyType)values[1];

            if (isExceptionParts == false)
            {
                // Deck, Box, TruncatedCone or the raw enum value 206 give Visible; any other type,
                // and any exception part, falls through to Collapsed.
                if (type == AssemblyType.Deck 
                    || type == AssemblyType.Box 
                    || type == AssemblyType.TruncatedCone 
                    || (int)type == 206)
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
