/*
 * Chooses the cell template for a parts picker row from its part's handling. Measure and Optimize
 * get their own templates, and any other handling, including a row with no Model, falls to the
 * Count template. Items that are not a PartsPickerDataRow get null.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartLengthTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CountHandlingTemplate { get; set; }
        public DataTemplate MeasureHandlingTemplate { get; set; }
        public DataTemplate OptimizedHandlingTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is PartsPickerDataRow part)
            {
                if (part.Model?.Handling == PartHandling.Measure)
                {
                    return MeasureHandlingTemplate;
                }
                else if (part.Model?.Handling == PartHandling.Optimize)
                {
                    return OptimizedHandlingTemplate;
                }

                return CountHandlingTemplate;
            }

            return null;
        }
    }
}
