/*
 * Multi-binding converter that shows a field when the first flag is true, the assembly type is one
 * of six listed types, and the third flag is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    internal class TertiaryMemberFieldVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // All three values must be present and of the right type. A mismatch, such as an unset
            // binding, collapses the field.
            if (!(values[0] is bool) || !(values[1] is AssemblyType) || !(values[2] is bool))
                return Visibility.Collapsed;

            bool useDistribution = false; //default to false
            Boolean.TryParse(values[0].ToString(), out useDistribution);
            AssemblyType type = (AssemblyType)values[1];
            List<AssemblyType> sisCheckboxAssemblies = new List<AssemblyType>() {
                AssemblyType.CustomCurtainWall,
                AssemblyType.CurtainWallRetrofits,
                AssemblyType.StructuralGlazing,
                AssemblyType.SolarControlSystem,
                AssemblyType.GuardRailHandRailAssemblies,
                AssemblyType.SeismicDisplacementSystem};
            bool useSISStructural = false;
            // Both flags are read back from their ToString text, which for a bool is "True" or
            // "False".
            Boolean.TryParse(values[2].ToString(), out useSISStructural);
            //this field only shows when SIS mbr field is true and the display type is one of these
            if (useDistribution)
            {
                // The third flag suppresses the field. True, StructuralGlazing, false gives
                // Visible, but true, StructuralGlazing, true gives Collapsed.
                if (sisCheckboxAssemblies.Contains(type) && !useSISStructural)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else
                return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
