/*
 * Backs the part types dialog: on opening it loads every name from IPartTypeService into PartTypes
 * as PartTypeListItem rows, which the grid edits in place. The code-behind calls the Validate
 * methods before a change and PartTypeAdded, PartTypeChanged or DeletePartTypes after it, so
 * storage follows what the grid already shows. "Extrusion" and "Stock" are refused for editing and
 * deletion. When storing fails, the error is shown and the grid is brought back in line with
 * stored data.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using FendeVio.Data.Services.MSAccess;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Parts
{
    public class PartTypesViewModel : ViewModelBase, IDialogAware
    {
        private readonly IPartTypeService partTypeService;

        private PartTypeListItem _selectedItem;
        private string title = "Part Types";

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public PartTypesViewModel(IPartTypeService partTypeService)
        {
            this.partTypeService = partTypeService;
        }

        public ObservableCollection<PartTypeListItem> PartTypes { get; set; }

        /// <summary>
        /// Raised by CloseCommand with a null argument; exceptions thrown by handlers are ignored
        /// there.
        /// </summary>
        public event Action<object> RequestClose;

        public PartTypeListItem SelectedItem
        {
            get { return _selectedItem; }
            set { Set(ref _selectedItem, value); }
        }

        private RelayCommand _closeCommand;

        public RelayCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(
                    () =>
                    {
                        try
                        {
                            RequestClose?.Invoke(null);
                        }
                        catch
                        {
                            // -> ignore
                        }
                    }));
            }
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            RefreshPartTypes();
        }

        public void OnDialogOpened()
        {
        }

        private void RefreshPartTypes()
        {
            // Replaces the collection instead of clearing it, so rows added, renamed or deleted in
            // the grid give way to the service's data.
            PartTypes = new ObservableCollection<PartTypeListItem>(
                partTypeService.FindAll().Select(s => new PartTypeListItem {PartType = s})
            );
        }

        internal void PartTypeAdded(string newPartType)
        {
            try
            {
                // Server will throw if the part type already exists, which we could check for first but otherwise
                // the only effect would be to allow the already-exists situation to become visible, not prevent it.
                // Therefore we just take the exception if it happens.

                partTypeService.Insert(newPartType);

                // Find the item just added and set it as the new selected item..
                var item = PartTypes.FirstOrDefault(pt => pt.PartType == newPartType);
                // The row for the new name is looked up in PartTypes by exact match and selected;
                // with no match, SelectedItem becomes null.
                SelectedItem = item;
            }
            catch (Exception x)
            {
                MessageBox.Show("Unexpected error: " + x.Message);

                // On failure the unsaved row is taken back out of PartTypes so the grid stops
                // showing it; only the first row with that name is removed.
                var item = PartTypes.FirstOrDefault(pt => pt.PartType == newPartType);
                if (item != null) PartTypes.Remove(item);
            }
        }

        internal void PartTypeChanged(string oldPartType, string newPartType)
        {
            try
            {
                // "  Bolt " is stored as "Bolt"; whitespace-only input becomes empty and is
                // rejected, and the catch turns that into a message and a reload.
                newPartType = newPartType.Trim();
                if (string.IsNullOrEmpty(newPartType))
                    throw new ArgumentException("Part Type cannot be empty", "newPartType");

                partTypeService.Update(oldPartType, newPartType);
                // References are updated after the type itself; if this call throws, the rename
                // above stays stored and the reload shows the new name.
                partTypeService.UpdateAllReferences(oldPartType, newPartType);
            }
            catch (Exception x)
            {
                // -> restore updated item to original name
                MessageBox.Show(x.Message);
                RefreshPartTypes();
            }
        }

        internal void DeletePartTypes(IEnumerable<PartTypeListItem> partTypes)
        {
            try
            {
                foreach (var item in partTypes)
                {
                    // Reserved types are skipped silently: for rows "Screw" and "Stock", only
                    // "Screw" is deleted.
                    if (item.PartType != "Extrusion" && item.PartType != "Stock")
                        partTypeService.Delete(item.PartType);
                }
            }
            catch (Exception x)
            {
                // -> restore removed item because it was not deleted on the server
                MessageBox.Show(x.Message);
                // A failure stops the loop; items before it stay deleted, and the reload brings
                // back every row the service still has.
                RefreshPartTypes();
            }
        }

        /// <summary>
        /// Returns null when the name is free and a result naming it when it exists; it has no
        /// catch, so service errors reach the caller.
        /// </summary>
        internal ValidationResult ValidationNewPartType(string partType)
        {
            if (partTypeService.Exists(partType))
                return new ValidationResult(
                    string.Format("The Part Type '{0}' already exists.", partType));

            return null;
        }

        internal ValidationResult ValidatePartTypeUpdate(string oldPartType, string newPartType)
        {
            try
            {
                // Renaming a reserved type is refused before any service call, whatever the new
                // name.
                if (oldPartType == "Extrusion" || oldPartType == "Stock")
                    return new ValidationResult(
                        string.Format("Cannot edit Part Type '{0}' because it is handled specially by the system.",
                            oldPartType));

                if (partTypeService.Exists(newPartType))
                    return new ValidationResult(
                        string.Format("The Part Type '{0}' already exists.", newPartType));
                
                return null;
            }
            catch (Exception x)
            {
                MessageBox.Show("Unexpected error: " + x.Message);
                return new ValidationResult(x.Message);
            }
        }

        internal ValidationResult ValidatePartTypeDeletion(IEnumerable<PartTypeListItem> partTypes)
        {
            try
            {
                foreach (var item in partTypes)
                {
                    // Stops at the first reserved name: for rows "Screw" then "Stock", the result
                    // names "Stock" and the view cancels the whole deletion.
                    if (item.PartType == "Extrusion" || item.PartType == "Stock")
                        return new ValidationResult(
                            string.Format("Cannot delete Part Type '{0}' because it is handled specially by the system. The operation has been cancelled.",
                                item.PartType));
                }

                return null;
            }
            catch (Exception x)
            {
                MessageBox.Show("Unexpected error: " + x.Message);
                return new ValidationResult(x.Message);
            }
        }
    }
}
