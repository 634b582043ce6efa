/*
 * Picks the "StandardPanelWindowTemplate" resource, found from the container element, for standard
 * panel view models and their subclasses such as the hung one. Any other item, or a container that
 * is not a FrameworkElement, gets no template.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.OperableWindows;

public class OperableWindowTemplateTypeSelector : DataTemplateSelector
{
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        FrameworkElement element = container as FrameworkElement;
        if (element != null && item != null && item is StandardPanelWindowTemplateViewModel)
        {
            return
                element.FindResource("StandardPanelWindowTemplate") as DataTemplate;
        }

        return null;
    }
}
