/*
 * Picks a grid cell style from a glass cut's state. Added, Modified and Excluded rows get their
 * own style. Rows in any other state, and items that are not glass cut rows, get DefaultItemStyle.
 * Every style comes from the settable properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Glass;

public class GlassCutCellStyleSelector : StyleSelector
{
    public Style ModifiedItemStyle { get; set; }
    public Style AddedItemStyle { get; set; }
    public Style ExcludedItemStyle { get; set; }
    public Style DefaultItemStyle { get; set; }

    public override Style SelectStyle(object item, DependencyObject container)
    {
        if (item is GlassCutsDataRow row)
        {
            if (row.State == Models.GlassCutState.Added)
            {
                return AddedItemStyle;
            }

            if (row.State == Models.GlassCutState.Modified)
            {
                return ModifiedItemStyle;
            }

            if (row.State == Models.GlassCutState.Excluded)
            {
                return ExcludedItemStyle;
            }
        }

        return DefaultItemStyle;
    }
}
