/*
 * Picks the icon template for an elevation type option: Standard gets the StandardElevationIcon
 * resource and any other type gets CutListOnlyIcon. A null item, an item that is not an option, or
 * a container that is not a FrameworkElement yields null.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.Elevations {
    public class ElevationIconSelector : DataTemplateSelector {
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            var element = container as FrameworkElement;
            if (element != null && item != null && item is ElevationTypeOption) {
                if (((ElevationTypeOption)item).Type == Entities.ElevationType.Standard) {
                    return element.FindResource("StandardElevationIcon") as DataTemplate;
                } else {
                    return element.FindResource("CutListOnlyIcon") as DataTemplate;
                }
            }

            return null;
        }
    }
}
