/*
 * Chooses a row style for a final part: removed when no units are needed, adjusted when any
 * adjustment is not generated, and the default otherwise.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    public class FinalPartCellStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            FinalPartViewModel v = item as FinalPartViewModel;

            if (v is not null)
            {
                // This check comes first, so a removed row that also has adjustments still shows
                // the removed style.
                if (v.UnitsNeeded == 0)
                {
                    return RemovedItemStyle;
                }

                if (v.Adjustments.Any(a => a.Source is not FendeVio.Models.MiscPartSource.Generated))
                {
                    return AdjustedItemStyle;
                }

                return DefaultItemStyle;
            }
            else
            {
                // Items that are not a FinalPartViewModel also get the default style.
                return DefaultItemStyle;
            }
        }

        public Style RemovedItemStyle { get; set; }
        public Style AdjustedItemStyle { get; set; }
        public Style DefaultItemStyle { get; set; }
    }
}
