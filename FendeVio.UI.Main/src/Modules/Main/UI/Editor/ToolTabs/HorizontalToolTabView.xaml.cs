/*
 * Code-behind for a grid view. It forwards committed cell edits to the view model's save command,
 * and it clears the selected wrapper when focus leaves the list. Both handlers return early when
 * DataContext is not set.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    /// <summary>
    /// Interaction logic for HorizontalToolTabView.xaml
    /// </summary>
    public partial class HorizontalToolTabView : UserControl
    {
        public HorizontalToolTabView()
        {
            InitializeComponent();
        }

        private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            if (args.EditAction != GridViewEditAction.Commit)
                return;
            // Compared as objects, so the save is skipped only when the old and new data are the
            // same reference.
            if (args.OldData == args.NewData)
                return;
            // The row's data item (the cell's DataContext) is passed to SaveCommand below, not the
            // edited value itself.
            if (DataContext == null)
                return;

            ((HorizontalToolTabViewModel)DataContext).SaveCommand.Execute(args.Cell.DataContext);
        }

        private void HorizontalWrappersListBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is not HorizontalToolTabViewModel viewModel)
                return;

            // The static check on ActiveToolViewModel decides whether losing focus to this sender
            // should clear the selection. The check runs only when the sender is a
            // DependencyObject.
            if (sender is DependencyObject focusTarget && ActiveToolViewModel.ShouldClearSelectionOnLostFocus(focusTarget))
            {
                viewModel.SelectedHorizontalWrapper = null;
            }
        }
    }
}
