/*
 * Picks the quantity-edit template for a final part row: MeasureHandlingTemplate when the row's
 * part uses Measure handling, and null for any other handling, item type or missing part.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    public class MeasuredQuantityEditTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MeasureHandlingTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is FinalPartViewModel fp)
            {
                if (fp.Part?.Handling == PartHandling.Measure)
                {
                    return MeasureHandlingTemplate;
                }
            }
            return null;
        }
    }
}
