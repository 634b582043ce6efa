/*
 * Runs a dialog that lists doors from the door service and lets the user add, edit, copy, delete,
 * import, export, select or inline-edit them. The host opens it through OnDialogOpening, which
 * loads Systems and sets the selecting mode, and closes it when RequestClose is raised. Add and
 * edit open the "DoorConfiguratorView" dialog through the navigation service, then reload the
 * whole list and pick the changed door again by Id, because a reload replaces every Door instance.
 * SelectedSystem is the shared state: its setter re-evaluates the commands whose CanExecute tests
 * it. Grid row events reach the view model as UpdateSystemCommand and ValidateSystemCommand.
 */
namespace FendeVio.Controls.Doors
{
    using System;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Microsoft.Win32;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;
    using GalaSoft.MvvmLight.CommandWpf;
    using FendeVio.Data.Services.MSAccess;
    using FendeVio.Entities;
    using FendeVio.Services;
    using FendeVio.Services.Exports;
    using FendeVio.UIFramework.Dialogs;
    using FendeVio.UIFramework.Mvvm;
    using FendeVio.Controls.Common;
    using System.Collections.Generic;
    using FendeVio.Controls.DoorFrames;
    using ViewModelBase = FendeVio.UIFramework.Mvvm.ViewModelBase;
    using DialogParameters = FendeVio.UIFramework.Dialogs.DialogParameters;

    /// <summary>
    /// As an IDialogAware, the host passes parameters in through OnDialogOpening and reads the
    /// result from RequestClose, and CanCloseDialog never blocks closing.
    /// </summary>
    public class DoorsViewModel : ViewModelBase, IDialogAware
    {
        /// <summary>
        /// The services are set only by the injecting constructor and stay null when the
        /// parameterless constructor is used, so then only the in-memory list and the option lists
        /// work.
        /// </summary>
        private readonly IDoorService doorService;
        private readonly IDoorCopyService doorCopyService;
        private readonly IDoorExportService doorExportService;
        private readonly IFormNavigationService navigationService;
        private readonly ILaborFrameTypeService laborFrameTypeService;
        private readonly IFileService fileService;
        private readonly IMessageDialog messageDialog;

        public ObservableCollection<Door> SelectedItems { get; set; } = new ObservableCollection<Door>();
        public string Title { get; set; } = "Door Leaves";

        /// <summary>
        /// Replaced as a whole by RefreshSystems and extended in place by the copy command.
        /// </summary>
        ObservableCollection<Door> _Systems;

        Door _SelectedSystem;

        bool _InSelectingMode;

        /// <summary>
        /// Each command is created on first access to its property and cached in these fields, so
        /// bindings and RaiseCanExecuteChanged calls always refer to the same instance.
        /// </summary>
        RelayCommand _closeCommand, _selectCommand,
            _addCommand, _editCommand, _deleteCommand, _copyCommand, _importCommand, _exportCommand;

        RelayCommand<GridViewRowEditEndedEventArgs> _updateSystemCommand;
        RelayCommand<GridViewRowValidatingEventArgs> _validateSystemCommand;

        /// <summary>
        /// Builds one hard-coded sample door with no services. Its option fields take the Value of
        /// the first entry in each EntranceEnums list, so First() throws if any of those lists is
        /// empty.
        /// </summary>
        public DoorsViewModel()
        {
            Systems = new ObservableCollection<Door>();
            Systems.Add(new Door
            {
                Id = 1,
                Description = "FS-300 1-1/2 x 4-1/2 Impact System",
                Swing = SwingDirections.First().Value,
                Hinge = Hinges.First().Value,
                ClosureType = ClosureTypes.First().Value,
                PivotType = PivotTypes.First().Value,
                StileType = StileTypes.First().Value,
                StileProfile = 3.6875f,
                BottomRailProfile = 6.5f,
                TopRailProfile = 3.5f,
                MidRailProfile = 12f,
                MidRailCenterline = 43.25f,
                BottomDoorGap = 0.125f,
                IsFavorite = true,
                Height = 84f,
                Width = 36f,
                GlassStopProfile = 0.8f,
                HorizontalAddToDaylight = 1.5f,
                VerticalAddToDaylight = 1.5f,
                LastModified = DateTime.Now,
            });

            InSelectingMode = true;
        }

        /// <summary>
        /// Only stores the services and loads nothing: Systems stays null until OnDialogOpening
        /// calls RefreshSystems.
        /// </summary>
        public DoorsViewModel(
            IDoorService doorService,
            IDoorCopyService doorCopyService,
            IDoorExportService doorExportService,
            IFormNavigationService navigationService,
            ILaborFrameTypeService laborFrameTypeService,
            IFileService fileService,
            IMessageDialog messageDialog)
        {
            this.doorService = doorService;
            this.doorCopyService = doorCopyService;
            this.doorExportService = doorExportService;
            this.navigationService = navigationService;
            this.laborFrameTypeService = laborFrameTypeService;
            this.fileService = fileService;
            this.messageDialog = messageDialog;
        }

        /// <summary>
        /// Set raises change notification, so assigning a new collection makes bound views switch
        /// to it.
        /// </summary>
        public ObservableCollection<Door> Systems
        {
            get { return _Systems; }
            set { Set(ref _Systems, value); }
        }

        /// <summary>
        /// These lists are read from EntranceEnums on every access and supply the choices for the
        /// door's combo-box fields.
        /// </summary>
        public List<ComboBoxStringItem> Hinges => EntranceEnums.Hinges;
        public List<ComboBoxStringItem> PivotTypes => EntranceEnums.PivotTypes;
        public List<ComboBoxStringItem> SwingDirections => EntranceEnums.SwingDirections;
        public List<ComboBoxStringItem> ClosureTypes => EntranceEnums.ClosureTypes;
        public List<ComboBoxStringItem> StileTypes => EntranceEnums.StileTypes;

        /// <summary>
        /// After the value changes, the setter makes Edit, Delete, Select and Export re-query their
        /// predicates, which all require a non-null selection.
        /// </summary>
        public Door SelectedSystem
        {
            get { return _SelectedSystem; }
            set
            {
                Set(ref _SelectedSystem, value);
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                SelectCommand.RaiseCanExecuteChanged();
                ExportCommand.RaiseCanExecuteChanged();
            }
        }

        public bool InSelectingMode
        {
            get { return _InSelectingMode; }
            set { Set(ref _InSelectingMode, value); }
        }

        /// <summary>
        /// Assigned once per opening from the "filter" dialog parameter.
        /// </summary>
        public Door ContextFilter { get; private set; }

        /// <summary>
        /// The payload depends on how the dialog ends: CloseCommand passes null and SelectCommand
        /// passes the selected door's Id, an int, not the Door.
        /// </summary>
        public event Action<object> RequestClose;
        public bool CanCloseDialog() => true;

        /// <summary>
        /// The explicit cast throws InvalidCastException if "filter" holds anything other than a
        /// Door or null. The list is loaded before the mode is set. Only a mode value of exactly
        /// "select" turns selecting mode on.
        /// </summary>
        public void OnDialogOpening(DialogParameters parameters)
        {
            ContextFilter = (Door)parameters["filter"];
            RefreshSystems();
            InSelectingMode = parameters.GetValue<string>("mode") == "select";
        }

        /// <summary>
        /// Every call builds a new collection of new Door instances, so any previously held Door is
        /// no longer in the list, and callers look the selection up again by Id.
        /// </summary>
        private void RefreshSystems()
        {
            Systems = new ObservableCollection<Door>(doorService.Find());
        }

        #region Commands

        public RelayCommand CloseCommand => _closeCommand ?? (_closeCommand =
            new RelayCommand(() => RequestClose?.Invoke(null)));

        public RelayCommand SelectCommand => _selectCommand ?? (_selectCommand =
            new RelayCommand(ExecuteSelectCommand, () => SelectedSystem != null));
        private void ExecuteSelectCommand()
        {
            RequestClose?.Invoke(SelectedSystem.Id);
        }

        public RelayCommand AddCommand => _addCommand ?? (_addCommand =
            new RelayCommand(ExecuteAddCommand));
        /// <summary>
        /// Passes 0 as "doorId". The check after ShowDialog only sees a result if the callback ran
        /// before ShowDialog returned. Otherwise door stays null and nothing is reloaded.
        /// </summary>
        private void ExecuteAddCommand()
        {
            try
            {
                var p = new DialogParameters();
                p.Add("doorId", 0);

                Door door = null;
                // The "as" cast turns any result that is not a Door, including null, into null,
                // which ends the add without a reload.
                navigationService.ShowDialog("DoorConfiguratorView", p, result =>
                    door = result as Door);

                if (door == null)
                    return;

                RefreshSystems();
                // FirstOrDefault leaves the selection null if the reloaded list has no door with
                // that Id.
                SelectedSystem = Systems.FirstOrDefault(fs => fs.Id == door.Id);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Adding New System", ex);
            }
        }

        public RelayCommand EditCommand => _editCommand ?? (_editCommand =
            new RelayCommand(ExecuteEditCommand, () => SelectedSystem != null));
        /// <summary>
        /// Unlike add, which expects a Door back, edit expects a boxed int Id. A null, a 0 or a
        /// non-int result (a Door gives null through "as int?") means no change and skips the
        /// reload.
        /// </summary>
        private void ExecuteEditCommand()
        {
            try
            {
                var p = new DialogParameters();
                p.Add("doorId", SelectedSystem.Id);

                int? fsId = null;
                navigationService.ShowDialog("DoorConfiguratorView", p, result =>
                    fsId = result as int?);

                if (fsId == null || fsId == 0)
                    return;

                RefreshSystems();
                SelectedSystem = Systems.FirstOrDefault(fs => fs.Id == fsId.Value);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Editing a System", ex);
            }
        }

        public RelayCommand DeleteCommand => _deleteCommand ?? (_deleteCommand =
            new RelayCommand(ExecuteDeleteCommand, () => SelectedSystem != null));
        private void ExecuteDeleteCommand()
        {
            try
            {
                var message = $"Are you sure you'd like to delete '{SelectedSystem.Description}' from this catalog permanently?";
                // Any answer other than Yes, including closing the box, leaves the catalog
                // untouched.
                var result = messageDialog.Show("Delete this frame?", message, MessageBoxButton.YesNo);

                if (result != MessageBoxResult.Yes)
                    return;

                // Deletes by Id and then reloads. After the reload the selection is cleared.
                doorService.DeleteById(SelectedSystem.Id);
                RefreshSystems();
                SelectedSystem = null;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Deleting A System", ex);
            }
        }

        public RelayCommand CopyCommand => _copyCommand ?? (_copyCommand =
            new RelayCommand(ExecuteCopyCommand));
        /// <summary>
        /// Copies a copy of the stored door fetched by Id, not the grid's instance. The copy is
        /// appended to the current collection and selected without a reload, so the list is not
        /// re-read from the service.
        /// </summary>
        private void ExecuteCopyCommand()
        {
            try
            {
                var system = doorService.FindOne(SelectedSystem.Id, true);
                var copy = doorCopyService.CopyMasterSystem(system);
                Systems.Add(copy);
                SelectedSystem = copy;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Copying Framing System", ex);
            }
        }

        public RelayCommand ImportCommand => _importCommand ?? (_importCommand =
            new RelayCommand(ExecuteImportCommand));
        private void ExecuteImportCommand()
        {
            try
            {
                // A result of zero or less ends the import without reloading or changing the
                // selection.
                var id = doorExportService.ImportFromFile();
                if (id <= 0) return;

                RefreshSystems();
                SelectedSystem = Systems.FirstOrDefault(fs => fs.Id == id);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Importing Framing System", ex);
            }
        }

        public RelayCommand ExportCommand => _exportCommand ?? (_exportCommand =
            new RelayCommand(ExecuteExportCommand, () => SelectedSystem != null));
        private void ExecuteExportCommand()
        {
            try
            {
                // The export file name comes from the door's description after
                // CoerceValidFileName. A null result means no file to show, so the file location
                // is not opened.
                var file = doorExportService.ExportToFile(SelectedSystem.Id, fileService.CoerceValidFileName(SelectedSystem.Description));
                if (file == null) return;
                fileService.OpenFileLocation(file);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Exporting Framing System", ex);
            }
        }

        public RelayCommand<GridViewRowEditEndedEventArgs> UpdateSystemCommand => _updateSystemCommand ?? (_updateSystemCommand =
            new RelayCommand<GridViewRowEditEndedEventArgs>(ExecuteUpdateSystemCommand));
        /// <summary>
        /// Runs after a grid row edit ends. A cancelled edit is ignored, and any committed row,
        /// inserted or edited, is passed to Update.
        /// </summary>
        private void ExecuteUpdateSystemCommand(GridViewRowEditEndedEventArgs e)
        {
            try
            {
                if (e.EditAction == GridViewEditAction.Cancel)
                    return;

                var item = (Door)e.EditedItem;
                doorService.Update(item);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error saving catalog item", ex);
            }
        }

        public RelayCommand<GridViewRowValidatingEventArgs> ValidateSystemCommand => _validateSystemCommand ?? (_validateSystemCommand =
            new RelayCommand<GridViewRowValidatingEventArgs>(ExecuteValidateSystemCommand));
        /// <summary>
        /// Checks run only while a new row is being inserted, and edits to existing rows pass
        /// unchecked. Each failing rule adds its own result, so several errors show at once. For
        /// example, Height 0 with Width -1 gives two entries and IsValid false. Zero is accepted
        /// for the profiles but not for Height or Width.
        /// </summary>
        private void ExecuteValidateSystemCommand(GridViewRowValidatingEventArgs e)
        {
            try
            {
                // if new item is being entered
                if (e.EditOperationType == GridViewEditOperationType.Insert)
                {
                    // The new row's item is read from e.Row.Item, cast to Door.
                    var newItem = (Door)e.Row.Item;

                    // description must not be empty
                    if (string.IsNullOrWhiteSpace(newItem.Description))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = "Description",
                            ErrorMessage = "Description is required."
                        });
                    }

                    // stile type must not be empty
                    if (string.IsNullOrWhiteSpace(newItem.StileType))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = "StileType",
                            ErrorMessage = "Stile Type is required."
                        });
                    }

                    // stile profile must >= 0
                    if (newItem.StileProfile < 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = "StileProfile",
                            ErrorMessage = "Stile Profile cannot be negative."
                        });
                    }

                    // TopRailProfile profile must >= 0
                    if (newItem.TopRailProfile < 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = "TopRailProfile",
                            ErrorMessage = "Top Rail Profile cannot be negative."
                        });
                    }

                    // BottomRailProfile must >= 0
                    if (newItem.BottomRailProfile < 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = "BottomRailProfile",
                            ErrorMessage = "Bottom Rail Profile cannot be negative."
                        });
                    }

                    // Height must > 0
                    if (newItem.Height <= 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = "Height",
                            ErrorMessage = "Height must greater than 0."
                        });
                    }

                    // Width must > 0
                    if (newItem.Width <= 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            PropertyName = "Width",
                            ErrorMessage = "Width must greater than 0."
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error validating catalog row", ex);
                // An exception during the checks is shown and also marks the row invalid, so the
                // row does not pass validation.
                e.IsValid = false;
            }
        }

        #endregion
    }
}
