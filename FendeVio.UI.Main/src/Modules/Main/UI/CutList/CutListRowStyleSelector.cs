/*
 * Picks the grid row style for a cut-list row from its State, so generated, deleted, modified and
 * added rows look different.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.CutList
{
    class CutListRowStyleSelector : StyleSelector
    {
        public Style UnmodifiedRowStyle { get; set; }
        public Style ModifiedRowStyle { get; set; }
        public Style ExcludedRowStyle { get; set; }
        public Style AddedRowStyle { get; set; }
       

        /// <summary>
        /// Generated rows and any unlisted state fall back to UnmodifiedRowStyle; items that are
        /// not CutListItemViewModel get null, so no style is chosen for them.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is CutListItemViewModel cutListItemViewModel)
            {
                if (cutListItemViewModel.State == Models.CutListItemState.Generated)
                {
                    return this.UnmodifiedRowStyle;
                }
                if(cutListItemViewModel.State == Models.CutListItemState.Deleted)
                {
                    return this.ExcludedRowStyle;
                }
                if (cutListItemViewModel.State == Models.CutListItemState.Modified)
                {
                    return this.ModifiedRowStyle;
                }
                if (cutListItemViewModel.State == Models.CutListItemState.Added)
                {
                    return this.AddedRowStyle;
                }
                else
                {
                    return this.UnmodifiedRowStyle;
                }
            }
            return null;
        }
    }
}
