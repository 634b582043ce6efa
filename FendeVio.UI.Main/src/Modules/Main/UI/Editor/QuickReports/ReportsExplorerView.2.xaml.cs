/*
 * Forwards mouse input from the panel to ReportsExplorerViewModel. A left click runs
 * ExecuteItemCommand for the clicked item, and a drop runs ReorderFavoritesCommand after a
 * background-priority dispatcher pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FendeVio.Modules.Main.UI.Editor.QuickReports
{
    /// <summary>
    /// Reports and Favorites panel.
    /// A single left-click on an item executes it.
    /// </summary>
    public partial class ReportsExplorerView : UserControl
    {
        public ReportsExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The item comes from the DataContext of the clicked element, not from the list selection.
        /// When either DataContext is not of the expected type, the click is ignored.
        /// </summary>
        private void Item_Click(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;
            if (sender is FrameworkElement fe && fe.DataContext is QuickAccessItemViewModel item &&
                DataContext is ReportsExplorerViewModel vm)
            {
                vm.ExecuteItemCommand.Execute(item);
            }
        }

        /// <summary>
        /// Declared async void because it is an event handler, so nothing awaits its completion.
        /// </summary>
        private async void RadListBox_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (DataContext is ReportsExplorerViewModel viewModel)
            {
                // Defer to Dispatcher to allow ObservableObjectCollection CollectionChanged to settle
                await System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                {
                    // Running this at Background priority puts the reorder behind higher-priority
                    // dispatcher work that is already queued.
                    viewModel.ReorderFavoritesCommand.Execute();
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }
    }
}
