/*
 * Code-behind for the finishes list, which hosts three kinds of edit form: an add card, a vendor
 * cleanup cuts footer and per-row editors named FinishRow. Save, add and leave requests follow the
 * same order: push the focused text box's text into its binding, scan the form's visual tree for
 * binding errors the view model cannot see, and only then call into FinishesViewModel, which holds
 * the edit state and does the saving. Enter and Escape inside an active form go to the same save
 * and cancel paths as the buttons. Newly shown editors get focus once layout has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using FendeVio.Modules.Main.UI.Parts;

namespace FendeVio.Modules.Main.UI.Finishes
{
    public partial class FinishesView : UserControl, IUnsavedEditGuard
    {
        /// <summary>
        /// Shown through the view model both when a save or add is blocked and when leaving with an
        /// open form that holds unreadable input.
        /// </summary>
        private const string FixHighlightedValueMessage = "Fix the highlighted value first.";

        public FinishesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Consulted when the user navigates away from this view. If an edit form is
        /// open with an unreadable value, the view model is told to report it.
        /// </summary>
        public Task<bool> ConfirmLeaveAsync()
        {
            // Without a FinishesViewModel there is no edit state to check, so leaving is allowed
            // at once.
            if (DataContext is not FinishesViewModel viewModel) return Task.FromResult(true);

            // Pushes pending text first, so a value that was typed but not yet committed goes
            // through its binding before the scan below.
            CommitLogicallyFocusedTextBox();
            FrameworkElement? form = OpenEditForm(viewModel);
            // Null when no form is open or when every value in it converted; the view model
            // decides what either outcome means for leaving.
            string? invalidMessage = form != null && HasUnreadableInput(form) ? FixHighlightedValueMessage : null;
            return viewModel.ConfirmLeaveAsync(invalidMessage);
        }

        private FrameworkElement? OpenEditForm(FinishesViewModel viewModel)
        {
            // Checked in this order: the add card wins over the cleanup footer, which wins over a
            // row edit.
            if (viewModel.IsAdding) return AddCard;
            if (viewModel.IsEditingVendorCleanupCuts) return CleanupFooter;

            FinishWrapper? finish = viewModel.EditingFinish;
            // The row editor is found by walking this view's visual tree for a FinishRow whose
            // DataContext is the very wrapper being edited; if no such element is in the tree, the
            // result is null and no scan happens.
            return finish is null ? null : Descendants(this)
                .OfType<FrameworkElement>()
                .FirstOrDefault(element => element.Name == "FinishRow" && ReferenceEquals(element.DataContext, finish));
        }

        private void CommitLogicallyFocusedTextBox()
        {
            // Uses the logical focus of this view's focus scope rather than keyboard focus, so a
            // text box that no longer holds keyboard focus is still committed; IsAncestorOf limits
            // the commit to boxes inside this view.
            DependencyObject scope = FocusManager.GetFocusScope(this);
            if (FocusManager.GetFocusedElement(scope) is TextBox textBox && IsAncestorOf(textBox))
            {
                textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }

        private void AddCard_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is true)
            {
                // Deferred to Input priority, which runs after pending layout and render work, so
                // the name box is laid out and can take focus when the card first appears.
                Dispatcher.BeginInvoke(new Action(() => NewFinishNameBox.Focus()), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        private void RowNameEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not true || sender is not TextBox nameBox)
            {
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                nameBox.Focus();
                // The caret goes after the existing name, so typing extends it instead of starting
                // at position zero.
                nameBox.CaretIndex = nameBox.Text.Length;
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void VendorCleanupStartEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is true && sender is UIElement startBox)
            {
                Dispatcher.BeginInvoke(new Action(() => startBox.Focus()), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        private async void EditForm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter && e.Key != Key.Escape)
            {
                return;
            }

            if (DataContext is not FinishesViewModel viewModel || sender is not FrameworkElement form)
            {
                return;
            }

            bool isAddForm = ReferenceEquals(form, AddCard);
            bool isCleanupForm = ReferenceEquals(form, CleanupFooter);
            // A form counts as active only when the view model (or, for a row, its FinishWrapper)
            // reports it as being edited; keys from any other form fall through untouched.
            bool isActive = isAddForm
                ? viewModel.IsAdding
                : isCleanupForm
                    ? viewModel.IsEditingVendorCleanupCuts
                    : form.DataContext is FinishWrapper row && row.IsEditing;
            if (!isActive)
            {
                return;
            }

            // Lets an open combo box or color picker drop-down use Enter or Escape itself, so
            // closing a list does not also save or cancel the form.
            if (IsDropDownOpen(form))
            {
                return;
            }

            // Enter on a focused button is left to the button's own click, so the action does not
            // run twice.
            if (e.Key == Key.Enter && e.OriginalSource is System.Windows.Controls.Button)
            {
                return;
            }

            // Marked handled before any await, because the routed event finishes once the first
            // await yields, and a later assignment would have no effect.
            e.Handled = true;
            if (e.Key == Key.Escape)
            {
                if (isAddForm)
                {
                    viewModel.CancelAddCommand.Execute();
                }
                else if (isCleanupForm)
                {
                    viewModel.CancelVendorCleanupCutsCommand.Execute();
                }
                else
                {
                    viewModel.CancelEditCommand.Execute();
                }
            }
            else if (isAddForm)
            {
                AddFinish(viewModel);
            }
            else if (isCleanupForm)
            {
                await SaveVendorCleanupCutsAsync(viewModel);
            }
            else
            {
                await SaveEditAsync(viewModel, form);
            }
        }

        private void AddFinish_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is FinishesViewModel viewModel)
            {
                AddFinish(viewModel);
            }
        }

        private void AddFinish(FinishesViewModel viewModel)
        {
            CommitFocusedTextBox();
            // A blocked add reports the message and leaves the card open with its values;
            // AddCommand's CanExecute still gets the final say after the scan passes.
            if (IsBlockedByInvalidInput(viewModel, AddCard))
            {
                return;
            }

            if (viewModel.AddCommand.CanExecute(null))
            {
                viewModel.AddCommand.Execute(null);
            }
        }

        private async void SaveEdit_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not FinishesViewModel viewModel || sender is not DependencyObject button)
            {
                return;
            }

            // The clicked Save button sits inside its row, so the row is found by walking up from
            // the button.
            FrameworkElement? row = FindRow(button);
            if (row != null)
            {
                await SaveEditAsync(viewModel, row);
            }
        }

        private static async Task SaveEditAsync(FinishesViewModel viewModel, FrameworkElement row)
        {
            CommitFocusedTextBox();
            if (IsBlockedByInvalidInput(viewModel, row))
            {
                return;
            }

            await viewModel.SaveEditAsync();
        }

        private async void SaveVendorCleanupCuts_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is FinishesViewModel viewModel)
            {
                await SaveVendorCleanupCutsAsync(viewModel);
            }
        }

        private async Task SaveVendorCleanupCutsAsync(FinishesViewModel viewModel)
        {
            CommitFocusedTextBox();
            if (IsBlockedByInvalidInput(viewModel, CleanupFooter))
            {
                return;
            }

            await viewModel.SaveVendorCleanupCutsAsync();
        }

        private static bool IsBlockedByInvalidInput(FinishesViewModel viewModel, DependencyObject form)
        {
            if (!HasUnreadableInput(form))
            {
                return false;
            }

            viewModel.ShowFinishMessage(FixHighlightedValueMessage);
            return true;
        }

        private static bool HasUnreadableInput(DependencyObject form)
        {
            // Only binding errors that did not come from INotifyDataErrorInfo count, such as text
            // that could not be converted to the source type and so never reached the view model;
            // hidden or disabled elements are ignored.
            return Descendants(form).Any(element => element is UIElement ui && ui.IsVisible && ui.IsEnabled
                && Validation.GetErrors(element).Any(error => error.RuleInError is not NotifyDataErrorValidationRule));
        }

        private void PriceSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is FrameworkElement element
                && element.DataContext is FinishWrapper wrapper
                && !string.IsNullOrEmpty(wrapper.PriceSourceError))
            {
                if (DataContext is FinishesViewModel viewModel)
                {
                    viewModel.ShowFinishMessage(wrapper.PriceSourceError);
                }

                // Cleared after being shown, so the same error is not reported again on the next
                // selection change.
                wrapper.ClearPriceSourceError();
            }
        }

        private void MoreActionsButton_Click(object sender, RoutedEventArgs e)
        {
            MoreActionsPopup.IsOpen = !MoreActionsPopup.IsOpen;
        }

        private CustomPopupPlacement[] PlaceUpdateFinishesMenu(System.Windows.Size popupSize, System.Windows.Size targetSize, System.Windows.Point offset)
        {
            // Right-aligns the popup under the target. With a 120-wide button, a 200-wide menu and
            // zero offset, x is -80 and y is the button height, so both right edges line up.
            return new[]
            {
                new CustomPopupPlacement(new System.Windows.Point(targetSize.Width - popupSize.Width + offset.X, targetSize.Height + offset.Y), PopupPrimaryAxis.Horizontal)
            };
        }

        private void MoreActionsPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes as soon as the pointer leaves the popup, so no separate dismiss action is
            // needed.
            MoreActionsPopup.IsOpen = false;
        }

        private static void CommitFocusedTextBox()
        {
            if (Keyboard.FocusedElement is TextBox textBox)
            {
                textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }

        private static bool IsDropDownOpen(DependencyObject root)
        {
            return Descendants(root).Any(element =>
                element is RadComboBox comboBox && comboBox.IsDropDownOpen
                || element is ColorPickerLib.Controls.ColorPicker colorPicker && colorPicker.IsOpen);
        }

        private static FrameworkElement? FindRow(DependencyObject element)
        {
            // Walks visual parents starting at the element itself; returns null when no element on
            // the way up is named FinishRow.
            for (DependencyObject? cursor = element; cursor != null; cursor = VisualTreeHelper.GetParent(cursor))
            {
                if (cursor is FrameworkElement candidate && candidate.Name == "FinishRow")
                {
                    return candidate;
                }
            }

            return null;
        }

        private static IEnumerable<DependencyObject> Descendants(DependencyObject root)
        {
            // Lazy depth-first walk, parent before its children, so callers using Any or
            // FirstOrDefault stop at the first match.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                yield return child;

                foreach (DependencyObject descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
