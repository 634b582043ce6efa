/*
 * Forwards the part type grid's edit, validation and deletion events to the PartTypesViewModel
 * held in DataContext. The validating and deleting handlers ask the view model's validate methods
 * whether a change may go ahead before the grid applies it. RowEditEnded and Deleted then pass the
 * applied change on to be stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Controls.Parts
{
    /// <summary>
    /// Interaction logic for PartTypesView.xaml
    /// </summary>
    public partial class PartTypesView : UserControl
    {
        public PartTypesView()
        {
            InitializeComponent();
        }

        private void RadGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            var viewModel = GetViewModel();

            // Cancelled edits end here; only committed rows reach the view model.
            if (e.EditAction != GridViewEditAction.Commit) return;

            // The row's current name is compared with the value captured before editing; if they
            // match, nothing is stored.
            var newPartType = ((PartTypeListItem)e.NewData).PartType;
            var oldPartType = (string)e.OldValues["PartType"];

            if (oldPartType == newPartType)
                return;

            CommitRowEditOrAddition(e, viewModel, newPartType, oldPartType);
        }

        private static void CommitRowEditOrAddition(GridViewRowEditEndedEventArgs e, PartTypesViewModel vm,
            string newPartType, string oldPartType)
        {
            // Edit renames an existing type; any other operation type, such as a new row, is
            // treated as an insert.
            if (e.EditOperationType == GridViewEditOperationType.Edit)
                vm.PartTypeChanged(oldPartType, newPartType);
            else
                vm.PartTypeAdded(newPartType);
        }

        private void RadGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            try
            {
                var vr = GetViewModel().ValidatePartTypeDeletion(e.Items.OfType<PartTypeListItem>());
                // A non-null result means a reserved type is among the rows, so the grid cancels
                // the whole deletion and shows the reason.
                e.Cancel = vr != null;
                MessageBox.Show(vr.ErrorMessage, "Cannot Delete Part Type", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception)
            {
                // -> leave it alone
            }
        }

        private PartTypesViewModel GetViewModel()
        {
            return (PartTypesViewModel) DataContext;
        }

        private void RadGridView_Deleted(object sender, GridViewDeletedEventArgs e)
        {
            // Runs once the grid has removed the rows; the view model then deletes them through
            // the service.
            GetViewModel().DeletePartTypes(e.Items.OfType<PartTypeListItem>());
        }

        private void RadGridView_RowValidating(object sender, GridViewRowValidatingEventArgs e)
        {
            try
            {
                var viewModel = GetViewModel();
                System.ComponentModel.DataAnnotations.ValidationResult result;

                // Inserts are checked only for a clash with an existing name; edits also reject
                // the reserved names.
                if (e.EditOperationType == GridViewEditOperationType.Insert)
                    result = viewModel.ValidationNewPartType(((PartTypeListItem) e.Row.Item).PartType);
                else
                {
                    var newPartType = ((PartTypeListItem) e.Row.Item).PartType;
                    var oldPartType = (string) e.OldValues["PartType"];

                    if (oldPartType == newPartType) return;

                    result = viewModel.ValidatePartTypeUpdate(oldPartType, newPartType);
                }

                // A null result means valid; otherwise its message is attached to the row so the
                // grid shows it.
                e.IsValid = result == null;
                if (result != null)
                    e.ValidationResults.Add(new GridViewCellValidationResult
                    {
                        ErrorMessage = result.ErrorMessage,
                        PropertyName = "Part Type"
                    });
            }
            catch (Exception)
            {
                // -> leave it alone 
            }
        }
    }
}
