/*
 * Code-behind for the markup view. It opens the print button's context menu with the button's
 * data, commits adjustment-line and misc-charge text edits on focus loss before asking the view
 * model to resync those lists, and blocks typed input into text boxes shown read-only.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CsvHelper;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Reports;

namespace FendeVio.Modules.Main.UI.Markup
{
    /// <summary>
    /// Interaction logic for MarkupView.xaml
    /// </summary>
    public partial class MarkupView : UserControl
    {
        public MarkupView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // A ContextMenu lives outside the button's visual tree and does not inherit its
            // DataContext, so the data is copied over before opening, for the menu's bindings.
            Print.ContextMenu.DataContext = Print.DataContext;
            Print.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// AdjustmentLines commit on focus loss: the TextBox binding is pushed
        /// explicitly, then the view model syncs its adjustment lines.
        /// </summary>
        private void AdjustmentLine_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // Pushing the binding first ensures the view model's sync sees the edited text;
                // the null check covers a box with no Text binding.
                tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }

            // A DataContext that is not a MarkupViewModel simply skips the sync.
            if (DataContext is MarkupViewModel vm)
            {
                vm.SyncAdjustmentLines();
            }
        }

        private void MiscellaneousCharge_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }

            if (DataContext is MarkupViewModel vm)
            {
                vm.SyncMiscellaneousCharges();
            }
        }

        private void TextBox_ReadonlyButWithBorders(object sender, TextCompositionEventArgs e)
        {
            // Marking the text-input event handled stops typed characters from reaching the box,
            // so it keeps its border and focus but takes no typing.
            e.Handled = true;
        }
    }
}
