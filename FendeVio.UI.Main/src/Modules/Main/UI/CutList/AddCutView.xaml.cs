/*
 * Code-behind for the add-cuts screen that passes user gestures to the AddCutViewModel found in
 * DataContext. Parts picked in the autocomplete search box are added to the view model's
 * selection, and the box is then emptied for the next search. Enter in the form runs AddCommand
 * and puts the cursor back in the cut length box. A staged row's remove button runs
 * RemoveStagedCutCommand with that row's StagedCutViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using FendeVio.Models;
using FendeVio.Modules.Main.Controls;

namespace FendeVio.Modules.Main.UI.CutList
{
    public partial class AddCutView : UserControl
    {
        public AddCutView()
        {
            InitializeComponent();
            // The search box handler is attached on Loaded rather than here, once the named XAML
            // parts are available.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// This is null whenever DataContext is not an AddCutViewModel, and every handler then does
        /// nothing.
        /// </summary>
        private AddCutViewModel? ViewModel => DataContext as AddCutViewModel;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (PartSearchBox != null)
            {
                PartSearchBox.SelectionChanged += OnPartSearchBoxSelectionChanged;
            }
        }

        private void OnPartSearchBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
                return;

            if (e.AddedItems == null || e.AddedItems.Count == 0)
                return;

            // Only Part items are added. AddPartToSelection ignores a part number that is already
            // selected, so picking the same part twice leaves one entry.
            foreach (var item in e.AddedItems)
            {
                if (item is Part part)
                {
                    viewModel.AddPartToSelection(part);
                }
            }

            // Clearing is queued on the dispatcher, so it runs after this selection change has
            // finished. The SelectionChanged it raises has no added items and returns early above.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sender is RadAutoCompleteBox autoBox)
                {
                    autoBox.SelectedItem = null;
                }
            }));
        }

        private void RemoveStagedCut_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // The clicked button inherits its row's DataContext, which is the staged cut to
                // remove.
                if (element.DataContext is StagedCutViewModel staged)
                {
                    this.ViewModel?.RemoveStagedCutCommand.Execute(staged);
                }
            }
        }

        private void OnAddFormPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;

            var viewModel = ViewModel;
            // CanExecute needs at least one selected part and a CutLength above zero. Otherwise
            // Enter is left unhandled.
            if (viewModel == null || !viewModel.AddCommand.CanExecute())
                return;

            viewModel.AddCommand.Execute();
            e.Handled = true;
            
            // Focus back on the cut length textbox for next entry
            CutLengthBox.Focus();
            CutLengthBox.SelectAll();
        }

        private void OnAddButton_Click(object sender, RoutedEventArgs e)
        {
            CutLengthBox.Focus();
        }
    }
}
