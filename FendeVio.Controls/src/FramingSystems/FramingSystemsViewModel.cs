/*
 * A WPF dialog view model for a catalog of framing systems, where the user can list, add, edit,
 * delete, copy, import and export them, and also pick one. The dialog host calls OnDialogOpening
 * first, which loads the systems and the combo box lists. Each command then works on
 * SelectedSystem and calls the services. After a change that goes through the store, the list is
 * reloaded with RefreshSystems and the item is selected again by Id. The dialog ends through
 * RequestClose, which passes null when nothing was picked or the chosen system's Id.
 */
using FendeVio.UIFramework.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Exports;
using FendeVio.UIFramework.Dialogs;
using FendeVio.Controls.Common;

namespace FendeVio.Controls.FramingSystems
{
    public class FramingSystemsViewModel 
        : ViewModelBase, IDialogAware
    {
        /// <summary>
        /// The services are set only by the injecting constructor. The design-time constructor
        /// leaves them all null, so OnDialogOpening and the commands cannot run on a design-time
        /// instance.
        /// </summary>
        readonly IFramingSystemService framingSystemService;
        readonly IFramingSystemCopyService framingSystemCopyService;
        readonly IFramingSystemExportService framingSystemExportService;
        readonly IFormNavigationService navigationService;
        readonly ILaborFrameTypeService laborFrameTypeService;
        readonly IFileService fileService;
        readonly IMessageDialog messageDialog;

        public ObservableCollection<FramingSystem> SelectedItems { get; set; }
            = new ObservableCollection<FramingSystem>();
        public string Title { get; set; } = "Framing Sytems";

        #region Design Time Constructor

        /// <summary>
        /// This is sample data for the designer: one system, one frame type and selecting mode on.
        /// No services are used and GlazingMethods and GlassPositions stay null.
        /// </summary>
        public FramingSystemsViewModel()
        {
            Systems = new ObservableCollection<FramingSystem>();
            Systems.Add(
                new FramingSystem
                {
                    Id = 1,
                    Description = "FS-300 1-1/2 x 4-1/2 Impact System",
                    FrameType = "Screw Spline",
                    Profile = 1.75,
                    Depth = 4.5,
                    GlazingMethod = "Inside",
                    GlassThickness = 0.5625,
                    GlassPosition = "Offset",
                    LastModified = DateTime.Now
                });
            InSelectingMode = true;

            FrameTypes = new List<ComboBoxStringItem>()
            {
                new ComboBoxStringItem("Screw Spline")
            };
        }

        #endregion

        /// <summary>
        /// The constructor only stores the dependencies. No data is loaded until the host calls
        /// OnDialogOpening.
        /// </summary>
        public FramingSystemsViewModel(IFramingSystemService framingSystemService,
            IFramingSystemCopyService framingSystemCopyService,
            IFramingSystemExportService framingSystemExportService,
            IFormNavigationService navigationService,
            ILaborFrameTypeService laborFrameTypeService,
            IFileService fileService,
            IMessageDialog messageDialog)
        {
            this.framingSystemService = framingSystemService;
            this.framingSystemCopyService = framingSystemCopyService;
            this.framingSystemExportService = framingSystemExportService;
            this.navigationService = navigationService;
            this.laborFrameTypeService = laborFrameTypeService;
            this.fileService = fileService;
            this.messageDialog = messageDialog;
        }

        #region Vars

        private ObservableCollection<FramingSystem> _Systems;
        private List<ComboBoxStringItem> _FrameTypes;
        private List<ComboBoxStringItem> _GlazingMethods;
        private List<ComboBoxStringItem> _GlassPositions;
        private FramingSystem _SelectedSystem;
        private bool _InSelectingMode;

        #endregion

        #region Properties

        public ObservableCollection<FramingSystem> Systems
        {
            get => _Systems;
            set => Set(ref _Systems, value);
        }

        public List<ComboBoxStringItem> FrameTypes
        {
            get => _FrameTypes;
            set => Set(ref _FrameTypes, value);
        }

        public List<ComboBoxStringItem> GlazingMethods
        {
            get => _GlazingMethods;
            set => Set(ref _GlazingMethods, value);
        }

        public List<ComboBoxStringItem> GlassPositions
        {
            get => _GlassPositions;
            set => Set(ref _GlassPositions, value);
        }

        public FramingSystem SelectedSystem
        {
            get => _SelectedSystem;
            set
            {
                // The value is stored first, and then Edit and Delete are told to re-query
                // CanExecute, so their buttons follow the selection. Only EditCommand has a
                // CanExecute that reads SelectedSystem.
                Set(ref _SelectedSystem, value);
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }

        public bool InSelectingMode
        {
            get => _InSelectingMode;
            set => Set(ref _InSelectingMode, value);
        }

        #endregion

        #region Command Actions

        /// <summary>
        /// The argument is the dialog result. CloseCommand sends null and SelectCommand sends the
        /// selected system's int Id.
        /// </summary>
        public event Action<object> RequestClose;

        public bool CanCloseDialog()
        {
            // The dialog never vetoes closing.
            return true;
        }


        public void OnDialogOpening(DialogParameters parameters)
        {   
            // The systems are loaded before the mode and lists are set, so the grid has data when
            // the view binds.
            RefreshSystems();

            // Any mode value other than exactly "select" turns selecting mode off.
            InSelectingMode = parameters.GetValue<string>("mode") == "select";

            // Frame types come from the labor frame type service, one item per record. The glazing
            // method and glass position choices are fixed lists.
            FrameTypes = laborFrameTypeService.FindAll().Select(ft => new ComboBoxStringItem(ft.FrameType)).ToList();
            GlazingMethods = new List<ComboBoxStringItem>
            {
                new ComboBoxStringItem("Inside"),
                new ComboBoxStringItem("Outside"),
                new ComboBoxStringItem("Other"),
            };
            GlazingMethods = new List<ComboBoxStringItem>
            {
                new ComboBoxStringItem("Inside"),
                new ComboBoxStringItem("Outside"),
                new ComboBoxStringItem("Other"),
            };
            GlassPositions = new List<ComboBoxStringItem>
            {
                new ComboBoxStringItem("Center"),
                new ComboBoxStringItem("Offset"),
                new ComboBoxStringItem("Flush"),
                new ComboBoxStringItem("Other"),
            };
        }

        void RefreshSystems()
        {
            // The whole collection is replaced instead of being refilled, so Set raises a change
            // for Systems and bindings move to the new instances. Old SelectedSystem references
            // are then no longer in the list, which is why callers select again by Id.
            Systems = new ObservableCollection<FramingSystem>(framingSystemService.Find());
        }

        RelayCommand _closeCommand;

        /// <summary>
        /// Close the dialog and return showing NO SELECTION
        /// </summary>
        public RelayCommand CloseCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned after
                // that. The same pattern is used by every command property below.
                return _closeCommand ?? (_closeCommand = new RelayCommand(
                    () =>
                    {
                        RequestClose?.Invoke(null);
                    }));
            }
        }

        RelayCommand _selectCommand;
        /// <summary>
        /// Close the dialog and return the SELECTED system
        /// </summary>
        public RelayCommand SelectCommand
        {
            get
            {
                return _selectCommand ?? (_selectCommand = new RelayCommand(
                   ExecuteSelectCommand ));
            }
        }

        void ExecuteSelectCommand()
        {
            // Passes the id, not the entity, to the caller. Nothing happens if no system is
            // selected, because SelectCommand has no CanExecute guard.
            if (SelectedSystem == null)
            {
                return;
            }
            RequestClose?.Invoke(SelectedSystem.Id);
        }

        RelayCommand _addCommand;

        public RelayCommand AddCommand
        {
            get
            {
                return _addCommand ?? (_addCommand = new RelayCommand(
                    ExecuteAddCommand));
            }
        }

        void ExecuteAddCommand()
        {
            try
            {
                // An id of 0 asks the editor dialog for a new system.
                var parameters = new DialogParameters();
                parameters.Add("id", 0);
                int? fsId = null;
                // The callback stores the dialog result only when it is an int. fsId is read as
                // soon as ShowDialog returns, so this relies on the callback having run by then.
                navigationService.ShowDialog("FramingSystemView", parameters, result => fsId = result as int?);
                // A null result means the editor closed without saving, and the list is left
                // unchanged.
                if (fsId == null)
                {
                    return;
                }

                RefreshSystems();
                // The selection is found by Id in the reloaded list. If the new Id is not there,
                // the selection becomes null.
                SelectedSystem = Systems.FirstOrDefault(fs => fs.Id == fsId.Value);
            }
            catch (Exception error)
            {
                messageDialog.ShowError("Error Adding New System", error);
            }
        }
        
        RelayCommand _editCommand;

        public RelayCommand EditCommand
        {
            get
            {
                return _editCommand ?? (_editCommand = new RelayCommand(
                    ExecuteEditCommand, () => SelectedSystem != null));
            }
        }
        
        void ExecuteEditCommand()
        {
            try
            {
                var parameters = new DialogParameters();
                // The id of the selected system makes the editor load that record.
                parameters.Add("id", SelectedSystem.Id);
                int? fsId = null;
                navigationService.ShowDialog("FramingSystemView", parameters, result => fsId = result as int?);
                // Unlike adding, an edit result of 0 is also treated as nothing saved.
                if (fsId == null || fsId == 0)
                {
                    return;
                }

                RefreshSystems();
                SelectedSystem = Systems.FirstOrDefault(fs => fs.Id == fsId.Value);
            }
            catch (Exception error)
            {
                messageDialog.ShowError("Error Editing a System", error);
            }
        }

        RelayCommand _deleteCommand;

        public RelayCommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new RelayCommand(
                    ExecuteDeleteCommand));
            }
        }

        void ExecuteDeleteCommand()
        {
            try
            {
                // The description is shown so the user can confirm which system is being deleted.
                // Any answer other than Yes stops the delete.
                var result = messageDialog.Show("Delete this frame?", $"Are you sure you'd like to delete '{SelectedSystem.Description}' from this catalog permanently?", MessageBoxButton.YesNo);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                
                // The delete is permanent once the user confirms, and the list is reloaded from
                // the store afterwards and the selection cleared.
                framingSystemService.Delete(SelectedSystem.Id);
                RefreshSystems();
                SelectedSystem = null;
            }
            catch (Exception error)
            {
                messageDialog.ShowError("Error Deleting A System", error);
            }
        }

        RelayCommand _copyCommand;

        public RelayCommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (_copyCommand = new RelayCommand(
                    ExecuteCopyCommand));
            }
        }
        
        void ExecuteCopyCommand()
        {
            try
            {
                // The full record is loaded from the service so the copy service works from stored
                // data and not from the grid row.
                var system = framingSystemService.FindOne(SelectedSystem.Id, true);
                var copiedSystem = framingSystemCopyService.CopyMasterSystem(system);
                // The copy is appended to the current collection without a reload, so it appears
                // at the end until the next RefreshSystems.
                Systems.Add(copiedSystem);
                SelectedSystem = copiedSystem;
            }
            catch (Exception error)
            {
                messageDialog.ShowError("Error Copying Framing System", error);
            }
        }

        RelayCommand _importCommand;

        public RelayCommand ImportCommand
        {
            get
            {
                return _importCommand ?? (_importCommand = new RelayCommand(
                    ExecuteImportCommand));
            }
        }

        void ExecuteImportCommand()
        {
            try
            {
                // A result of zero or less is treated as nothing imported, and the list and
                // selection stay unchanged.
                int importedId = framingSystemExportService.ImportFromFile();
                if (importedId <= 0)
                {
                    return;
                }

                RefreshSystems();
                // After import the list is reloaded and the new system is selected by its returned
                // Id.
                SelectedSystem = Systems.FirstOrDefault(fs => fs.Id == importedId);
            }
            catch (Exception error)
            {
                messageDialog.ShowError("Error Importing Framing System", error);
            }
        }
        
        RelayCommand _exportCommand;

        public RelayCommand ExportCommand
        {
            get
            {
                return _exportCommand ?? (_exportCommand = new RelayCommand(
                    ExecuteExportCommand));
            }
        }

        void ExecuteExportCommand()
        {
            try
            {
                // The selected description, made valid as a file name, is the suggested file name.
                // A null path means nothing was written. Otherwise the folder of the written file
                // is opened.
                string filePath = framingSystemExportService.ExportToFile(SelectedSystem.Id, fileService.CoerceValidFileName(SelectedSystem.Description));
                if (filePath == null)
                {
                    return;
                }
                else
                {
                    fileService.OpenFileLocation(filePath);
                }
            }
            catch (Exception error)
            {
                messageDialog.ShowError("Error Exporting Framing System", error);
            }
        }

        RelayCommand<GridViewRowEditEndedEventArgs> _updateSystemCommand;

        public RelayCommand<GridViewRowEditEndedEventArgs> UpdateSystemCommand
        {
            get
            {
                // This command is bound to the grid's row edit ended event. It saves a row after
                // the user finishes editing it in place.
                return _updateSystemCommand ?? (_updateSystemCommand = new RelayCommand<GridViewRowEditEndedEventArgs>(
                    ExecuteUpdateSystemCommand));
            }
        }

        void ExecuteUpdateSystemCommand(GridViewRowEditEndedEventArgs e)
        {
            try
            {
                // A cancelled edit is not saved. Any other edit action sends the row to Update.
                if (e.EditAction == GridViewEditAction.Cancel)
                {
                    return;
                }
                
                // The edited item is the same FramingSystem instance held in Systems, so the grid
                // already shows the values that are being saved.
                var editItem = (FramingSystem)e.EditedItem;
                framingSystemService.Update(editItem);
            }
            catch (Exception error)
            {
                messageDialog.ShowError("Error saving catalog item", error);
            }
        }

        RelayCommand<GridViewRowValidatingEventArgs> _validateSystemCommand;

        public RelayCommand<GridViewRowValidatingEventArgs> ValidateSystemCommand
        {
            get
            {
                // This command is bound to the grid's row validating event. Setting IsValid to
                // false keeps the row from being committed.
                return _validateSystemCommand ?? (_validateSystemCommand = new RelayCommand<GridViewRowValidatingEventArgs>(
                    ExecuteValidateSystemCommand));
            }
        }

        void ExecuteValidateSystemCommand(GridViewRowValidatingEventArgs e)
        {
            try
            {
                // Only inserted rows are checked here, and edits to existing rows pass without
                // these checks.
                if (e.EditOperationType == GridViewEditOperationType.Insert)
                {
                    var item = (FramingSystem)e.Row.Item;
                    // The checks are independent, so all failing fields are reported together. For
                    // example, a row with an empty Description and a Depth of -1 gets two results.
                    if (string.IsNullOrWhiteSpace(item.Description))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = nameof(item.Description),
                            ErrorMessage = "Description is required."
                        });
                    }

                    if (string.IsNullOrWhiteSpace(item.FrameType))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = nameof(item.FrameType),
                            ErrorMessage = "Frame Type is required"
                        });
                    }

                    // Zero is accepted for Profile, Depth and GlassThickness, and only negative
                    // values fail.
                    if (item.Profile < 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = nameof(item.Profile),
                            ErrorMessage = "Profile cannot be negative"
                        });
                    }

                    if (item.Depth < 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = nameof(item.Depth),
                            ErrorMessage = "Depth cannot be negative"
                        });
                    }

                    if (item.GlassThickness < 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = nameof(item.GlassThickness),
                            ErrorMessage = "Glass Thickness cannot be negative"
                        });
                    }
                    
                }
            }
            catch (Exception error)
            {
                messageDialog.ShowError("Error validating catalog row", error);
                // If validation throws, the row is marked invalid so that no unchecked row is
                // committed.
                e.IsValid = false;
            }
        }
        #endregion
    }
}
