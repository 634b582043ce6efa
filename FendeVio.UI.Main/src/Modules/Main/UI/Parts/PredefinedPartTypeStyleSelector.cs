/*
 * Picks a grid row style from PartTypeRowWrapper.IsPredefined, PredefinedStyle or UserStyle, and
 * returns null for any other item so the default style applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Parts;

public class PredefinedPartTypeStyleSelector : StyleSelector
{
    public override Style SelectStyle(object item, DependencyObject container)
    {
        if (item is PartTypeRowWrapper row)
        {
            if (row.IsPredefined)
                return PredefinedStyle;

            return UserStyle;
        }
        return null;
    }

    public Style PredefinedStyle { get; set; }
    public Style UserStyle { get; set; }
}
