/*
 * Chooses the editor template for each report option: a dropdown whenever the option has available
 * values, otherwise one by its ReportOptionType, and the base selector for other types or items. A
 * template property that was never assigned yields null for its case.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Reporting;

using FendeVio.UI.Main.Reports;

public class ReportOptionTemplateSelector : DataTemplateSelector
{
    public DataTemplate StringTemplate { get; set; }
    public DataTemplate BooleanTemplate { get; set; }
    public DataTemplate IntegerTemplate { get; set; }
    public DataTemplate DropdownTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is ReportOptionViewModel viewModel)
        {
            // if an item has AvailableValues use a dropdown

            if (viewModel.AvailableValues is not null && viewModel.AvailableValues.Any())
            {
                // Values win over Type, so the Boolean orientation option that carries
                // Portrait/Landscape items is shown as a dropdown.
                return DropdownTemplate;
            }

            // else use option type

            return viewModel.Type switch
            {
                ReportOptionType.String => StringTemplate,
                ReportOptionType.Boolean => BooleanTemplate,
                ReportOptionType.Integer => IntegerTemplate,
                _ => base.SelectTemplate(item, container),
            };
        }
        return base.SelectTemplate(item, container);
    }
}
