/*
 * Multi-binding converter that shows a field only when the first bound value is true and the
 * second is one of six assembly types. Every other combination collapses the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    internal class SecondaryMemberFieldVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Non-boolean or non-AssemblyType inputs, such as unset binding values, collapse the
            // field before any parsing. At least two values must be bound for this indexing to
            // work.
            if (!(values[0] is bool) || !(values[1] is AssemblyType))
                return Visibility.Collapsed;

            bool useDistribution = false; //default to false
            // Round-tripping through ToString turns the checked bool into "True" or "False", which
            // TryParse reads back unchanged.
            Boolean.TryParse(values[0].ToString(), out useDistribution);
            AssemblyType type = (AssemblyType)values[1];
            List<AssemblyType> sisCheckboxAssemblies = new List<AssemblyType>() {
                AssemblyType.CustomCurtainWall,
                AssemblyType.CurtainWallRetrofits,
                AssemblyType.StructuralGlazing,
                AssemblyType.SolarControlSystem,
                AssemblyType.GuardRailHandRailAssemblies,
                AssemblyType.SeismicDisplacementSystem};

            //this field only shows when SIS mbr field is true and the display type is one of these
            if (useDistribution)
            {
                // For example, true with StructuralGlazing gives Visible, while true with any type
                // outside the list gives Collapsed.
                if (sisCheckboxAssemblies.Contains(type))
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
