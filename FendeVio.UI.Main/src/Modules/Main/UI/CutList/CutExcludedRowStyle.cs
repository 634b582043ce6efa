/*
 * Chooses a grid row style from a cut list item's exclusion flag: IsExcludedStyle when the item is
 * excluded, IsNotExcludedStyle otherwise, and null for any other item type.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.CutList
{
    public class CutExcludedRowStyle : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is CutListItemViewModel cutListItem)
            {
                if (cutListItem.IsExcluded)
                {
                    return IsExcludedStyle;
                }
                else
                {
                    return IsNotExcludedStyle;
                }
            }
            return null; // Default style if not applicable
        }

        /// <summary>
        /// Both styles are assigned from outside, usually in XAML; an unassigned one is null, which
        /// also leaves the row with its default style.
        /// </summary>
        public Style IsExcludedStyle { get; set; }
        public Style IsNotExcludedStyle { get; set; }
    }
}
