/*
 * Shows a glass stop assembly field only for a fixed set of assembly types. It hides the field for
 * every other type and for any value that is not an AssemblyType.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    public class CanHaveGlassStopAssemblyFieldVisibilityConverter : IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-AssemblyType input, such as a binding that has not resolved yet, gives
            // Hidden rather than an exception.
            if (!(values is AssemblyType))
                return Visibility.Hidden;

            var assemblyType = (AssemblyType)values;

            // The list is rebuilt on each call. For example, Door101 returns Visible, while
            // Door201 is not listed and falls through to Hidden.
            var allowedAssemblyTypes = new List<AssemblyType>
            {
                AssemblyType.Window202,
                AssemblyType.Window104,
                AssemblyType.Window103,
                AssemblyType.Window203,
                AssemblyType.Door101,
                AssemblyType.Door102
            };

            if (allowedAssemblyTypes.Contains(assemblyType))
                return Visibility.Visible;

            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
