/*
 * Picks the width cell style: ChangedStyle for a Modified glass cut row, CalculatedStyle for any
 * other row, and null for items that are not rows.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Glass;

public class GlassCutWidthChangedStyle : StyleSelector
{
    public Style CalculatedStyle { get; set; }
    public Style ChangedStyle { get; set; }

    public override Style SelectStyle(object item, DependencyObject container)
    {
        if (item is GlassCutsDataRow row)
        {
            return row.State == Models.GlassCutState.Modified ? ChangedStyle : CalculatedStyle;
        }

        return null;
    }
}
