/*
 * Code-behind for the exclude list view; besides loading its XAML, it clears the view model's
 * SelectedExclude when the grid loses focus.
 */
using Telerik.Windows.Controls;
using FendeVio.Core.Infrastructure;
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude
{
    /// <summary>
    /// Interaction logic for ExcludeToolTabView.xaml
    /// </summary>
    public partial class ExcludeToolTabView : UserControl
    {
        public ExcludeToolTabView()
        {
            InitializeComponent();
        }

        private void ExcludesGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as ExcludeToolTabViewModel;
            // Keeps the selection unless the DataContext is an ExcludeToolTabViewModel, the sender
            // is a DependencyObject and the shared ShouldClearSelectionOnLostFocus check allows
            // it.
            if (viewModel is null || sender is not DependencyObject d || !ActiveToolViewModel.ShouldClearSelectionOnLostFocus(d))
                return;
            viewModel.SelectedExclude = null;
        }
    }
}
