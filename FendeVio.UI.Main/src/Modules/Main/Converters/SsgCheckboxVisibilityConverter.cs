/*
 * Shows a checkbox only for six assembly types, the same six listed by the secondary and tertiary
 * member-field converters, and collapses it for every other type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    public class SsgCheckboxVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast requires the bound value to be an AssemblyType, so a null or other
            // type throws instead of collapsing.
            AssemblyType assemblyType = (AssemblyType)value;
            List<AssemblyType> ssgAssemblyTypes = new List<AssemblyType>
            {
                AssemblyType.CustomCurtainWall,
                AssemblyType.CurtainWallRetrofits,
                AssemblyType.StructuralGlazing,
                AssemblyType.GuardRailHandRailAssemblies,
                AssemblyType.SeismicDisplacementSystem,
                AssemblyType.SolarControlSystem,

            };

            // The list is rebuilt on every call.
            if (ssgAssemblyTypes.Contains(assemblyType))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
