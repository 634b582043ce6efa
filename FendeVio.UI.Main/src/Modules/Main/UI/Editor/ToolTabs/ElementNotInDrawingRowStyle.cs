/*
 * StyleSelector that gives each grid row one of two styles depending on whether its item is
 * flagged as not in the drawing. The three concrete row types are checked before the INotInDrawing
 * interface. Any other item gets null, so the control falls back to its default style. If a style
 * property is left unset, the matching branch also returns null.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Modules.Main.Interfaces;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

public class ElementNotInDrawingRowStyle : StyleSelector
{
    public Style IsInDrawingStyle { get; set; }
    public Style IsNotInDrawingStyle { get; set; }

    public override Style SelectStyle(object item, DependencyObject container)
    {
        if (item is CenterLineDataRow centerLineRow)
        {
            return centerLineRow.IsNotInDrawing ? IsNotInDrawingStyle : IsInDrawingStyle;
        }
        if (item is FendeVio.Modules.Main.UI.Entrances.EntranceToolTabWrapper wrapRow)
        {
            return wrapRow.IsNotInDrawing ? IsNotInDrawingStyle : IsInDrawingStyle;
        }
        if (item is EditedPanelsWrapper editWrapRow)
        {
            return editWrapRow.IsNotInDrawing ? IsNotInDrawingStyle : IsInDrawingStyle;
        }
        if (item is INotInDrawing placementRow)
        {
            return placementRow.IsNotInDrawing ? IsNotInDrawingStyle : IsInDrawingStyle;
        }

        return null; // fall back to default style
    }
}
