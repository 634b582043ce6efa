/*
 * Picks a style for a ComboBox item that is a PartHandling value, mapping Count, Optimize and
 * Measure each to its own style property. Any other value, or an item that is not a PartHandling,
 * gets null and so the default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class ComboBoxPartHandlingStyleSelector : StyleSelector
    {

        public Style OptimizeStyle { get; set; }
        public Style CountStyle { get; set; }
        public Style MeasureStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is FendeVio.Models.PartHandling handling)
            {
                if (handling == FendeVio.Models.PartHandling.Count)
                {
                    return CountStyle;
                }
                else if (handling == FendeVio.Models.PartHandling.Optimize)
                {
                    return OptimizeStyle;
                }
                else if (handling == FendeVio.Models.PartHandling.Measure)
                {
                    return MeasureStyle;
                }
            }

            return null;
        }
    }
}
