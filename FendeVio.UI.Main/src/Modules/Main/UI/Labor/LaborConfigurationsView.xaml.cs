/*
 * Code-behind that links the view's events to its view model: it focuses the name box for an
 * unnamed configuration, deletes grid rows after committing any edit, and rejects typed
 * non-digits.
 */
using Telerik.Windows.Controls;
using FendeVio.Models;
using LaborConfigurationLineItem = FendeVio.Models.LaborRule;
using System.Windows;
using System.Text.RegularExpressions;

namespace FendeVio.Modules.Main.UI.Labor
{
    public partial class LaborConfigurationsView : System.Windows.Controls.UserControl
    {

        public LaborConfigurationsView()
        {
            InitializeComponent();
        }

        private void TextBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null Name marks a configuration not yet named, so the caret goes straight to its
            // box.
            if(e.NewValue != null && (e.NewValue as LaborConfigurationViewModel).Name == null)
            {
                (sender as System.Windows.Controls.TextBox).Focus();
            }
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            var _viewModel = (LaborConfigurationViewModel) RadGridView.DataContext;
            var dgrow = (sender as FrameworkElement).DataContext as LaborConfigurationLineItem;
            if (dgrow != null)
            {
                // With no row in edit mode this yields true; a refused commit skips the delete.
                var _added = RadGridView.RowInEditMode?.CommitEdit() ?? true;


                if (_added )
                {
                    _viewModel.DeleteLineItemCommand.Execute(dgrow);
                }
            }
        }

        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            // Handled drops the input: "7" passes, while "7a" or "-" match and are blocked.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
