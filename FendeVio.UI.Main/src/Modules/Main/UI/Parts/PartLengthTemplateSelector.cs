/*
 * Picks the length-column template for a parts picker row from its model's handling: Measure,
 * Optimize, or Count as the fallback.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartLengthTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var part = item as PartsPickerDataRow;
            if (part != null)
            {
                // A null Model, or any handling other than Measure or Optimize, falls through to
                // the Count template.
                if (part.Model?.Handling == Models.PartHandling.Measure)
                    return MeasureHandlingTemplate;

                if (part.Model?.Handling == Models.PartHandling.Optimize)
                    return OptimizedHandlingTemplate;

                return CountHandlingTemplate;
            }

            // Items that are not PartsPickerDataRow get no template.
            return null;
        }

        public DataTemplate CountHandlingTemplate { get; set; }
        public DataTemplate MeasureHandlingTemplate { get; set; }
        public DataTemplate OptimizedHandlingTemplate { get; set; }
    }
}
