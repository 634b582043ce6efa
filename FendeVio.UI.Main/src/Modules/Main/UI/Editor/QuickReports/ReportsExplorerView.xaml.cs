/*
 * Code-behind for the Reports Explorer. It passes a left-click on an item to the view model's
 * ExecuteItemCommand. After a drop in the list, it queues the view model's ReorderFavoritesCommand
 * to run later.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FendeVio.Modules.Main.UI.Editor.QuickReports;

public partial class ReportsExplorerView : UserControl
{
    public ReportsExplorerView()
    {
        InitializeComponent();
    }

    private void Item_Click(object sender, MouseButtonEventArgs e)
    {
        // Middle and right clicks fall through and do nothing.
        if (e.ChangedButton == MouseButton.Left)
        {
            // The clicked element's DataContext must be an item view model; clicks on anything
            // else are ignored.
            if (sender is FrameworkElement fe && fe.DataContext is QuickAccessItemViewModel item)
            {
                if (DataContext is ReportsExplorerViewModel vm)
                {
                    vm.ExecuteItemCommand.Execute(item);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when the view's DataContext is not a ReportsExplorerViewModel.
    /// </summary>
    private async void RadListBox_Drop(object sender, DragEventArgs e)
    {
        if (DataContext is ReportsExplorerViewModel viewModel)
        {
            // Let the RadListBox finish its internal drag-drop processing
            await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                // Runs at Background priority, after the list's own higher-priority work.
                viewModel.ReorderFavoritesCommand.Execute();
            }, System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
