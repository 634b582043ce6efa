/*
 * Picks the "SpacedHorizontalItem" or "HorizontalItem" template, looked up from the container's
 * resources, based on whether a HorizontalPositionWrapper's model is a SpacedHorizontalCommand.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class HorizontalCommandTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var frameworkElement = container as FrameworkElement;
            if (frameworkElement != null
                && item != null
                && item is HorizontalPositionWrapper)
            {
                if ((item as HorizontalPositionWrapper).Model is SpacedHorizontalCommand)
                {
                    // FindResource searches up the element and application resources and throws if
                    // the key is not found, so both keys must be defined where the list is
                    // displayed.
                    return frameworkElement.FindResource("SpacedHorizontalItem") as DataTemplate;
                }
                return frameworkElement.FindResource("HorizontalItem") as DataTemplate;
            }
            // A null return is used when the container is not a FrameworkElement or the item is
            // another type.
            return null;
        }
    }
}
