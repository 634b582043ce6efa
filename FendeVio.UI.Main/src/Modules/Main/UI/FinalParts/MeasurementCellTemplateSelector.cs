/*
 * Picks a cell template for a final part row from its part's handling: Measure and Optimize each
 * get their own template, and any other handling gets CountHandlingTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    public class MeasurementCellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CountHandlingTemplate { get; set; }
        public DataTemplate MeasureHandlingTemplate { get; set; }
        public DataTemplate OptimizedHandlingTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is FinalPartViewModel fp)
            {
                if (fp.Part?.Handling == PartHandling.Measure)
                {
                    return MeasureHandlingTemplate;
                }
                if (fp.Part?.Handling == PartHandling.Optimize)
                {
                    return OptimizedHandlingTemplate;
                }
                // Also reached when Part is null, since both comparisons above are then false.
                return CountHandlingTemplate;
            }
            // Items that are not a FinalPartViewModel get no template.
            return null;
        }
    }
}
