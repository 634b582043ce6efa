/*
 * Chooses a style for individual numeric cells of a Telerik grid of final parts. A cell is first
 * flagged if its own value is negative, and otherwise gets the same removed and adjusted rules as
 * the row selector.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    public class FinalPartNumericalCellStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is FinalPartViewModel)
            {
                FinalPartViewModel p = (FinalPartViewModel)item;
                // The container is used as a GridViewCell, and the column's UniqueName ties each
                // check to one value.
                GridViewCell cell = container as GridViewCell;

                // Only the cell whose own column holds a negative value is flagged. For example,
                // with Total at -5 and UnitsNeeded at 0, the Total cell gets NegativeValueStyle
                // and the other cells get RemovedItemStyle.
                if ((cell.Column.UniqueName == "Quantity" && p.UnitsNeeded < 0)
                    || (cell.Column.UniqueName == "TotalWeight" && p.TotalWeight < 0.0f)
                    || (cell.Column.UniqueName == "PackagesToOrder" && p.PackagesToOrder < 0)
                    || (cell.Column.UniqueName == "Total" && p.Total < 0.0M)
                    || (cell.Column.UniqueName == "PackagePrice" && p.PackagePrice < 0.0M)
                    || (cell.Column.UniqueName == "Weight" && p.Weight < 0.0f)
                    )
                {
                    return NegativeValueStyle;
                }

                // This check comes after the negative test, so a negative cell keeps its style
                // even on a removed row.
                if (p.UnitsNeeded == 0)
                {
                    return RemovedItemStyle;
                }

                // Any non-generated adjustment, manual or otherwise, marks the row as adjusted.
                if (p.Adjustments.Any(a => a.Source is not FendeVio.Models.MiscPartSource.Generated))
                {
                    return AdjustedItemStyle;
                }

                // Returning null leaves the cell with the grid's own default style.
                return null;
            }
            else
            {
                return null;
            }
        }

        public Style NegativeValueStyle { get; set; }
        public Style RemovedItemStyle { get; set; }
        public Style AdjustedItemStyle { get; set; }
    }
}
