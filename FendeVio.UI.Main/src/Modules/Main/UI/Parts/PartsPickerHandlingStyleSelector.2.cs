/*
 * Styles a parts picker row by the text of its HandlingTypeName, which is the enum name of the
 * part's handling. Items must be a PartsPickerDataRow, since the cast throws otherwise. Names
 * other than the three get null, which leaves the default style.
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
            var partsPickerDataRow = (PartsPickerDataRow)item;
            if (partsPickerDataRow.HandlingTypeName == "Count")
            {
                return CountStyle;
            }
            else if (partsPickerDataRow.HandlingTypeName == "Optimize")
            {
                return OptimizeStyle;
            }
            else if (partsPickerDataRow.HandlingTypeName == "Measure")
            {
                return MeasureStyle;
            }

            return null;
        }
    }
}
