/*
 * Backs a dialog that lists hardware suppliers in an editable grid and lets the user add, rename
 * and delete them. Opening the dialog loads every supplier from the supplier service into
 * Suppliers as ContactViewModel wrappers. The grid's row-validating event arrives through
 * ValidateSupplierCommand, which checks the row and then writes an update or insert straight to
 * the service. SuppliersView's selection handler fills SelectedSuppliers, which drives the delete
 * command; that command then reloads the whole list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using log4net.Config;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Data.Services.MSAccess;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;
using FendeVio.ViewModels;

namespace FendeVio.Controls.Hardware
{
    public class SuppliersViewModel : FendeVio.UIFramework.Mvvm.ViewModelBase, IDialogAware
    {
        private readonly ILog logger;
        private readonly IHardwareSupplierService hardwareSupplierService;
        private readonly IMessageDialog messageDialog;
        public SuppliersViewModel(IHardwareSupplierService hardwareSupplierService, IMessageDialog messageDialog)
        {
            logger = LogManager.GetLogger("SuppliersViewModel");
            this.hardwareSupplierService = hardwareSupplierService;
            this.messageDialog = messageDialog;
        }

        /// <summary>
        /// Raised with a null result to ask the dialog host to close; only CloseCommand raises it
        /// here.
        /// </summary>
        public event Action<object> RequestClose;

        #region View Properties
        private string _Title = "Hardware Suppliers";
        public string Title { get { return _Title; } set { Set(ref _Title, value); } }
        private ObservableCollection<ContactViewModel> _Suppliers;
        public ObservableCollection<ContactViewModel> Suppliers { get { return _Suppliers; } set { Set(ref _Suppliers, value); } }
        /// <summary>
        /// Starts empty, so the delete command stays disabled until rows are selected in the grid.
        /// </summary>
        private ObservableCollection<ContactViewModel> _SelectedSuppliers = new ObservableCollection<ContactViewModel>();
        public ObservableCollection<ContactViewModel> SelectedSuppliers { get { return _SelectedSuppliers; } set { Set(ref _SelectedSuppliers, value); } }
        #endregion

        #region IDialogAware
        public void OnDialogOpening(DialogParameters parameters)
        {
            RefreshSuppliers();
        }

        /// <summary>
        /// Replaces the whole Suppliers collection with a fresh query result rather than editing it
        /// in place, so the grid rebinds to the reloaded list; called on opening and after
        /// deletions.
        /// </summary>
        private void RefreshSuppliers()
        {
            Suppliers = new ObservableCollection<ContactViewModel>(hardwareSupplierService.Find().Select(c => new ContactViewModel(c)));
        }

        public bool CanCloseDialog()
        {
            return true;
        }
        #endregion

        #region CloseCommand
        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                // Built on first access and cached, so every later read returns the same command
                // instance.
                return _CloseCommand ?? 
                    (_CloseCommand = new RelayCommand(() => { RequestClose?.Invoke(null); }));
            }
        }
        #endregion

        #region ValidateSupplierCommand
        private RelayCommand<GridViewRowValidatingEventArgs> _validateSupplierCommand;
        public RelayCommand<GridViewRowValidatingEventArgs> ValidateSupplierCommand
        {
            get
            {
                return _validateSupplierCommand ?? (_validateSupplierCommand = new RelayCommand<GridViewRowValidatingEventArgs>(ExecuteValidateSupplierCommand));
            }
        }

        /// <summary>
        /// Only edit and insert operations are handled, and any other operation type passes through
        /// unchanged. On each handled path the row is validated first, and the service is called
        /// only if the row stays valid, so a rejected row leaves the store untouched.
        /// </summary>
        private void ExecuteValidateSupplierCommand(GridViewRowValidatingEventArgs e)
        {
            try
            {
                if (e.EditOperationType == Telerik.Windows.Controls.GridView.GridViewEditOperationType.Edit)
                {
                    ValidateRow(e);

                    if (!e.IsValid)
                    {
                        return;
                    }

                    var supplier = (e.Row as GridViewRow).Item as ContactViewModel;
                    // The second argument is the Company value the row held before this edit, read
                    // from the grid's OldValues and passed alongside the updated model.
                    hardwareSupplierService.Update(supplier.Model(), (string)e.OldValues["Company"]);
                }
                else if (e.EditOperationType == Telerik.Windows.Controls.GridView.GridViewEditOperationType.Insert)
                {
                    ValidateRow(e);

                    if (!e.IsValid)
                    {
                        return;
                    }

                    var supplier = (e.Row as GridViewRow).Item as ContactViewModel;
                    hardwareSupplierService.Insert(supplier.Model());
                }
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error validating catalog row", ex);
                // A failure in validation or in the service call marks the row invalid, so the
                // grid does not accept the row as committed.
                e.IsValid = false;
            }
        }

        /// <summary>
        /// Adds Company errors and clears e.IsValid but never sets it back to true, and both checks
        /// can fail together, adding two results. The duplicate test skips the row's own item by
        /// reference and compares names case-sensitively: with 'Acme' already listed, a new row
        /// 'Acme' fails but 'acme' passes.
        /// </summary>
        private void ValidateRow(GridViewRowValidatingEventArgs e)
        {
            var supplier = (e.Row as GridViewRow).Item as ContactViewModel;

            if (string.IsNullOrWhiteSpace(supplier.Company))
            {
                e.IsValid = false;
                e.ValidationResults.Add(new GridViewCellValidationResult
                {
                    PropertyName = "Company",
                    ErrorMessage = "Supplier name is required."
                });
            }

            if (Suppliers.Any(s => s != supplier && s.Company == supplier.Company))
            {
                e.IsValid = false;
                e.ValidationResults.Add(new GridViewCellValidationResult
                {
                    PropertyName = "Company",
                    ErrorMessage = "Another job with this name already exists."
                });
            }
        }
        #endregion

        #region DeleteSuppliersCommand
        private RelayCommand _deleteSuppliersCommand;
        public RelayCommand DeleteSuppliersCommand
        {
            get
            {
                return _deleteSuppliersCommand ??
                    (_deleteSuppliersCommand = new RelayCommand(ExecuteDeleteSuppliersCommand, CanExecuteDeleteSuppliersCommand));
            }
        }

        /// <summary>
        /// Asks for confirmation with a count and a plural suffix (1 gives 'supplier', 3 gives '3
        /// suppliers'), then deletes each selected supplier by company name and reloads. If one
        /// delete throws, earlier deletions stay in the store, the list is not reloaded, and the
        /// error is logged and shown.
        /// </summary>
        private void ExecuteDeleteSuppliersCommand()
        {
            try
            {
                if (SelectedSuppliers.Count == 0)
                {
                    return;
                }

                string s = SelectedSuppliers.Count > 1 ? "s" : "";

                if (messageDialog.Show($"Are you sure you want to delete the selected {SelectedSuppliers.Count} supplier{s}?", "Delete suppliers?", MessageBoxButton.YesNo)
                                            != MessageBoxResult.Yes)
                {
                    return;
                }

                foreach (var supplier in SelectedSuppliers)
                {
                    hardwareSupplierService.DeleteOne(supplier.Company);
                }

                RefreshSuppliers();
            }
            catch (Exception e)
            {
                logger.Error("Error deleting 1 or more jobs.", e);
                messageDialog.ShowError("Error deleting 1 or more jobs.", e);
            }
        }

        /// <summary>
        /// SuppliersView's selection handler keeps SelectedSuppliers in step with the grid, so this
        /// check enables deletion only while at least one row is selected.
        /// </summary>
        private bool CanExecuteDeleteSuppliersCommand()
        {
            return SelectedSuppliers.Count > 0;
        }
        #endregion
    }
}
