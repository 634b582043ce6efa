/*
 * Code-behind for the merge list view, which passes grid events to its MergeToolTabViewModel data
 * context: a finished cell edit saves the edited row, and losing focus can clear the selected
 * merge.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge
{
    /// <summary>
    /// Interaction logic for MergeToolTabView.xaml
    /// </summary>
    public partial class MergeToolTabView
    {
        public MergeToolTabView()
        {
            InitializeComponent();
        }

        // There is an issue with the command builder, so we have this additional event to trigger the save operation
        private void MergesGridView_OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            // Cancelled edits and edits that leave the value unchanged are skipped; otherwise the
            // edited row, taken from the cell's DataContext, goes to SaveMerge.
            if (args.EditAction == GridViewEditAction.Cancel) { return; }
            if (args.OldData == args.NewData) { return; }
            ((MergeToolTabViewModel)DataContext).SaveMerge((MergeDataRow)args.Cell.DataContext);
        }

        private void MergesGridView_LostFocus(object sender, RoutedEventArgs e)
        {
            // ShouldClearSelectionOnLostFocus decides, from the element that lost focus, whether
            // the selection is cleared.
            if (sender is DependencyObject dependencyObject &&
                ActiveToolViewModel.ShouldClearSelectionOnLostFocus(dependencyObject))
            {
                ClearMergeSelection();
            }
        }

        private void ClearMergeSelection()
        {
            // Nothing happens when DataContext is not a MergeToolTabViewModel.
            if (DataContext is MergeToolTabViewModel viewModel)
            {
                viewModel.SelectedMerge = null;
            }
        }
    }
}
