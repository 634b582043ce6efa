/*
 * Chooses a row style for a grid of labor line items from each item's LineItemState, using the
 * style properties assigned on the selector.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Labor;

internal class LaborLineItemRowStyleSelector : StyleSelector
{
    public Style? DefaultRowStyle { get; set; }
    /// <summary>
    /// Applied to items in the Unmodified state.
    /// </summary>
    public Style? InheritedRowStyle { get; set; }
    public Style? ModifiedRowStyle { get; set; }
    public Style? AddedRowStyle { get; set; }
    /// <summary>
    /// Applied to items in the Excluded state.
    /// </summary>
    public Style? RemovedRowStyle { get; set; }

    /// <summary>
    /// Unknown states, non line-item rows and unset state styles all fall back to DefaultRowStyle.
    /// </summary>
    public override Style? SelectStyle(object? item, DependencyObject container)
    {
        if (item is ElevationLaborLineItemViewModel vm)
        {
            // An Excluded item with RemovedRowStyle unset gets DefaultRowStyle, which may itself
            // be null, leaving the row with no selected style.
            return vm.LineItemState switch
            {
                LaborLineItemState.Unmodified => InheritedRowStyle ?? DefaultRowStyle,
                LaborLineItemState.Modified => ModifiedRowStyle ?? DefaultRowStyle,
                LaborLineItemState.Added => AddedRowStyle ?? DefaultRowStyle,
                LaborLineItemState.Excluded => RemovedRowStyle ?? DefaultRowStyle,
                _ => DefaultRowStyle
            };
        }

        return DefaultRowStyle;
    }
}
