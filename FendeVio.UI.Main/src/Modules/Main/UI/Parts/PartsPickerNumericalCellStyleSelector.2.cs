/*
 * Gives a finish price cell in the parts picker grid the negative style when that finish's price
 * is below zero. Only columns whose unique name starts with FINISH_ are checked, and the column's
 * Tag carries the index into the row's PartFinishes. Every other case, including a missing, null
 * or out-of-range index, returns null and so the default style.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartsPickerNumericalCellStyleSelector : StyleSelector
    {
        public Style NegativeValueStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            var partsPickerDataRow = item as PartsPickerDataRow;
            if (partsPickerDataRow != null)
            {
                var cell = container as GridViewCell;
                if (cell != null && cell.Column.UniqueName.StartsWith("FINISH_"))
                {
                    var finishIndex = cell.Column.Tag as int?;
                    if (finishIndex != null && partsPickerDataRow.PartFinishes != null && finishIndex.Value < partsPickerDataRow.PartFinishes.Count)
                    {
                        var finish = partsPickerDataRow.PartFinishes[(int)finishIndex];
                        if (finish.Price != null)
                        {
                            if (finish.Price < 0)
                            {
                                return NegativeValueStyle;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
