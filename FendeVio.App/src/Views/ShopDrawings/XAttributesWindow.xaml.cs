/*
 * Dialog for editing job attributes: Save runs the view model's SaveCommand and closes with
 * DialogResult true, while Cancel closes with false.
 */
using System.ComponentModel;
using System.Windows;
using FendeVio.App.Services;

namespace FendeVio.App.Views.ShopDrawings
{
    /// <summary>
    /// Interaction logic for XAttributesWindow.xaml
    /// </summary>
    public partial class XAttributesWindow : Window
    {
        public XAttributesWindow()
        {
            InitializeComponent();
            Closing += XAttributesWindow_Closing;
        }

        private void XAttributesWindow_Closing(object sender, CancelEventArgs e)
        {
            // Any close without a result, such as through the title bar button, is reported as
            // false.
            if (DialogResult == null)
            {
                DialogResult = false;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            XAttributesViewModel viewModel = (XAttributesViewModel) DataContext;
            // The window closes with true even if the command could not run.
            if (viewModel.SaveCommand.CanExecute(null))
            {
                viewModel.SaveCommand.Execute(null);
            }
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
