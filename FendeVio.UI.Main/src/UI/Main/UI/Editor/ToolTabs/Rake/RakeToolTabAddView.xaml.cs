/*
 * Code-behind for the rake entry panel. A remove button in a coordinate row passes that row's
 * point to the panel's view model, and any error is swallowed.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Rake
{
    public partial class RakeToolTabAddView : UserControl
    {
        public RakeToolTabAddView()
        {
            InitializeComponent();
        }

        private void ListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void RemoveCoordinate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's DataContext is the Point2DViewModel of its row, and the control's
                // own DataContext is the view model that owns the list.
                if (sender is Button button && button.DataContext is Point2DViewModel pointViewModel)
                {
                    // Get the ViewModel and call RemoveCoordinate
                    if (DataContext is RakeToolTabAddViewModel viewModel)
                    {
                        viewModel.RemoveCoordinate(pointViewModel);
                    }
                }
            }
            catch
            {
                // Silently ignore any errors
            }
        }
    }
}
