/*
 * Styles a parts picker row by comparing its handling name to the three PartHandling names.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartsPickerHandlingStyleSelector : StyleSelector
    {
        public Style OptimizeStyle { get; set; }
        public Style CountStyle { get; set; }
        public Style MeasureStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // The item must be a PartsPickerDataRow: the direct cast throws for any other type,
            // and a null item fails on the next line.
            var row = (PartsPickerDataRow)item;

            if (row.HandlingTypeName == "Count") return CountStyle;
            else if (row.HandlingTypeName == "Optimize") return OptimizeStyle;
            else if (row.HandlingTypeName == "Measure") return MeasureStyle;
            return null;
        }
    }
}
