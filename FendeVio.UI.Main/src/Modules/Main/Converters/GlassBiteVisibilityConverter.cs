using System;
using System.Windows.Data;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    /// <summary>
    /// binds to isExceptionParts and the assembly type; if it is not an exception part and the assembly type is box, cone, deck, truncated or a sub-assembly the size will be visible
    /// </summary>
    public class GlassBiteVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns Collapsed unless the first value is a bool and the second an AssemblyType. This
        /// also covers null and UnsetValue.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is bool == false || values[1] is AssemblyType == false)
                return Visibility.Collapsed;
        
            bool isExceptionParts = false;
            bool.TryParse(values[0].ToString(), out isExceptionParts);
            if (values[1] is AssemblyType == false)
                return false;
            AssemblyType type = (AssemblyType)values[1];

            // Adding an assembly type to this list makes the bite size visible for it. Exception
            // parts stay collapsed whatever their type.
            List<AssemblyType> checkTypes = new List<AssemblyType>() { AssemblyType.Box, AssemblyType.Cone,
                AssemblyType.Deck, AssemblyType.Truncated, AssemblyType.SubAssemblyA, AssemblyType.SubAssemblyB, AssemblyType.SubAssemblyC };

            if (isExceptionParts == false && checkTypes.Contains(type))
                return Visibility.Visible;
      
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
