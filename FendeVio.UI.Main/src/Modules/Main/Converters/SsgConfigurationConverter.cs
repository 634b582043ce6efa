/*
 * Multi-binding converter that shows an element only when a boolean flag is true and the assembly
 * type is one of fifteen listed types. Because it derives from MarkupExtension and returns itself
 * from ProvideValue, XAML can create it inline as a converter without declaring a resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.Converters
{
    public class SsgConfigurationConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unset bindings, for instance before the data context arrives, collapse the element
            // before the casts below are reached.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return Visibility.Collapsed;
            }

            // This list is wider than the six types the other SSG converters check, because it
            // adds the cassette, window-and-door and SSF types.
            List<AssemblyType> assemblyFilter = new List<AssemblyType>
            {
                AssemblyType.CustomCurtainWall,
                AssemblyType.CurtainWallRetrofits,
                AssemblyType.StructuralGlazing,
                AssemblyType.GuardRailHandRailAssemblies,
                AssemblyType.SeismicDisplacementSystem,
                AssemblyType.SolarControlSystem,
                AssemblyType.CustomCassetteCurtainWall,
                AssemblyType.WindowWallCassette,
                AssemblyType.ConformalCassette,
                AssemblyType.CustomWindowAndDoorCurtainWall,
                AssemblyType.SSF_JacksonVilla,
                AssemblyType.SSF_LochMont,
                AssemblyType.SSF_WhistlerBlackomb,
                AssemblyType.SSF_Wildhorse,
                AssemblyType.SSF_PlatinumRidge
            };

            // The direct casts need a bool and an AssemblyType, so null or other types throw here.
            bool sisDist = (Boolean)values[0];
            AssemblyType assemblyType = (AssemblyType)values[1];

            // Only the third branch can yield Visible. For example, true with WindowWallCassette
            // gives Visible, and false with it gives Collapsed.
            if (!assemblyFilter.Contains(assemblyType))
            {
                return Visibility.Collapsed;
            }
            else if (!sisDist && assemblyFilter.Contains(assemblyType))
            {
                return Visibility.Collapsed;
            }
            else if (sisDist && assemblyFilter.Contains(assemblyType))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
