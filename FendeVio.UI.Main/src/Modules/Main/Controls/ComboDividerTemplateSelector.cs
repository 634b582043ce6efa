/*
 * Picks the divider template for combo items whose IComboDividerOption reports IsDivider, and the
 * regular item template for everything else.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.Controls;

public class ComboDividerTemplateSelector : DataTemplateSelector
{
    public DataTemplate ItemTemplate { get; set; }
    public DataTemplate DividerTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // Items that do not implement the interface always get ItemTemplate.
        var notifies = item as IComboDividerOption;
        if (notifies != null && notifies.IsDivider)
        {
            return DividerTemplate;
        }
        return ItemTemplate;
    }
}
