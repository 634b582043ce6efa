/*
 * Chooses a grid cell style: a cell in a FINISH_ column of a parts-picker row gets
 * NegativeValueStyle when that row's matching finish has a negative price; otherwise null keeps
 * the default style.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartsPickerNumericalCellStyleSelector : StyleSelector {
        public override Style SelectStyle(object item, DependencyObject container) {
            var dataRow = item as PartsPickerDataRow;
            if (dataRow != null) {
                var cell = container as GridViewCell;
                if (cell != null && cell.Column.UniqueName.StartsWith("FINISH_")) {
                    var finishIndex = cell.Column.Tag as int?;
                    // The column Tag holds the finish index, so a non-int Tag or an index past the
                    // end of the list skips styling.
                    if (finishIndex.HasValue && dataRow.PartFinishes != null && finishIndex.Value < dataRow.PartFinishes.Count) {
                        var dataRowFinish = dataRow.PartFinishes[finishIndex.Value];
                        if (dataRowFinish.Price.HasValue) {
                            if (dataRowFinish.Price.Value < 0)
                                return NegativeValueStyle;
                        }
                    }
                }
            }
            // A missing price or a zero price also ends up here.
            return null;
        }
        public Style NegativeValueStyle { get; set; }
    }
}
