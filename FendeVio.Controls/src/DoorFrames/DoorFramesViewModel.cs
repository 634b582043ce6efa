/*
 * Backs a dialog that lists door frame catalog entries and lets the user pick, add, edit, delete,
 * copy, import or export them. OnDialogOpening loads the list through doorFrameService and reads
 * the "mode" parameter to decide whether the dialog is picking a frame. Commands that change
 * stored data reload Systems afterwards and then reselect the affected frame by Id, because a
 * reload replaces every frame object. Changing SelectedSystem re-evaluates the commands that need
 * a selection. Closing raises RequestClose with null, or with the selected frame's Id when
 * picking. Grid row events drive saving and validation of inline edits.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using FendeVio.UIFramework.Mvvm;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.Controls.Common;
using FendeVio.Services;
using FendeVio.Services.Exports;
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using System.Windows;

namespace FendeVio.Controls.DoorFrames
{
    public class DoorFramesViewModel : ViewModelBase, IDialogAware
    {
        private readonly IDoorFrameService doorFrameService;
        private readonly IDoorFrameCopyService doorFrameCopyService;
        private readonly IDoorFrameExportService doorFrameExportService;
        private readonly IFormNavigationService navigationService;
        private readonly ILaborFrameTypeService laborFrameTypeService;
        private readonly IFileService fileService;
        private readonly IMessageDialog messageDialog;

        public ObservableCollection<DoorFrame> SelectedItems { get; set; } = new ObservableCollection<DoorFrame>();
        public string Title { get; set; } = "Door Frames";

        #region Constructors

        /// <summary>
        /// Fills Systems with one sample frame and starts in selecting mode; no service field is
        /// set on this path, so only the list and selection properties are backed by anything.
        /// </summary>
        public DoorFramesViewModel()
        {
            Systems = new ObservableCollection<DoorFrame>();
            // The option fields take the first entry of each option list, so the sample shows
            // "Frame Package", "Out", "Pair", "Surface Mount", the transom style and "Offset".
            Systems.Add(new DoorFrame
            {
                Id = 1,
                Description = "FS-300 1-1/2 x 4-1/2 Impact System",
                EntranceType = EntranceTypes[0].Value,
                Swing = SwingDirections[0].Value,
                Hinge = Hinges[0].Value,
                Closure = ClosureTypes[0].Value,
                Style = FrameStyles[0].Value,
                PivotType = PivotTypes[0].Value,
                IsSubFrame = true,
                IsFavorite = true,
                LeftJambProfile = 1,
                StopPositions = -1,
                TransomHeaderProfile = 1.75,
                Height = 84,
                Width = 36,
                LastModified = DateTime.Now
            });

            InSelectingMode = true;
        }

        /// <summary>
        /// Only stores the services; Systems stays null until OnDialogOpening calls RefreshSystems.
        /// </summary>
        public DoorFramesViewModel(
            IDoorFrameService doorFrameService,
            IDoorFrameCopyService doorFrameCopyService,
            IDoorFrameExportService doorFrameExportService,
            IFormNavigationService navigationService,
            ILaborFrameTypeService laborFrameTypeService,
            IFileService fileService,
            IMessageDialog messageDialog)
        {
            this.doorFrameService = doorFrameService;
            this.doorFrameCopyService = doorFrameCopyService;
            this.doorFrameExportService = doorFrameExportService;
            this.navigationService = navigationService;
            this.laborFrameTypeService = laborFrameTypeService;
            this.fileService = fileService;
            this.messageDialog = messageDialog;
        }

        #endregion

        #region DoorFrame List Properties

        private ObservableCollection<DoorFrame> _Systems;
        /// <summary>
        /// RefreshSystems assigns a new collection instead of changing the old one, so the setter's
        /// change notification is what makes bindings show a reload.
        /// </summary>
        public ObservableCollection<DoorFrame> Systems
        {
            get
            {
                return _Systems;
            }
            set
            {
                Set(ref _Systems, value);
            }
        }

        /// <summary>
        /// Each property forwards to EntranceEnums, whose getters build a new list on every read,
        /// so two reads give different list objects with the same entries.
        /// </summary>
        public List<ComboBoxStringItem> Hinges { get { return EntranceEnums.Hinges; } }
        public List<ComboBoxStringItem> SwingDirections { get { return EntranceEnums.SwingDirections; } }
        public List<ComboBoxStringItem> PivotTypes { get { return EntranceEnums.PivotTypes; } }
        public List<ComboBoxStringItem> ClosureTypes { get { return EntranceEnums.ClosureTypes; } }
        public List<ComboBoxStringItem> EntranceTypes { get { return EntranceEnums.EntranceTypes; } }
        public List<ComboBoxStringItem> BulkheadFillerHandlingOptions { get { return EntranceEnums.BulkheadFillerHandlingOptions; } }
        public List<ComboBoxStringItem> FrameStyles { get { return EntranceEnums.FrameStyles; } }

        private DoorFrame _SelectedSystem;
        /// <summary>
        /// The setter re-evaluates Edit, Delete, Select and Export, whose predicates all test
        /// SelectedSystem != null; Add, Copy and Import have no predicate and are not refreshed
        /// here.
        /// </summary>
        public DoorFrame SelectedSystem
        {
            get
            {
                return _SelectedSystem;
            }
            set
            {
                Set(ref _SelectedSystem, value);
                
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                SelectCommand.RaiseCanExecuteChanged();
                ExportCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _InSelectingMode;
        /// <summary>
        /// Set from the "mode" dialog parameter on every opening, and true after the parameterless
        /// constructor.
        /// </summary>
        public bool InSelectingMode
        {
            get
            {
                return _InSelectingMode;
            }
            set
            {
                Set(ref _InSelectingMode, value);
            }
        }


        #endregion

        #region IDialogAware

        /// <summary>
        /// Carries null from CloseCommand and the selected frame's Id from SelectCommand.
        /// </summary>
        public event Action<Object> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        /// <summary>
        /// The list is reloaded before the mode is read; only the exact string "select" turns
        /// selecting mode on, and any other value turns it off.
        /// </summary>
        public void OnDialogOpening(DialogParameters parameters)
        {
            RefreshSystems();
            InSelectingMode = parameters.GetValue<string>("mode") == "select";
        }

        /// <summary>
        /// The previously selected frame belongs to the old collection after this runs, which is
        /// why callers look up the new selection by Id.
        /// </summary>
        private void RefreshSystems()
        {
            Systems = new ObservableCollection<DoorFrame>(doorFrameService.Find());
        }

        #endregion

        #region Commands

        private RelayCommand _closeCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                // Created on first read and cached, so every binding shares one command instance.
                return _closeCommand ?? (_closeCommand = new RelayCommand(() =>
                {
                    RequestClose?.Invoke(null);
                }));
            }
        }

        private RelayCommand _selectCommand;
        public RelayCommand SelectCommand
        {
            get
            {
                return _selectCommand ?? (_selectCommand = new RelayCommand(ExecuteSelectCommand, () => SelectedSystem != null));
            }
        }

        /// <summary>
        /// CanExecute keeps this from running without a selection; the frame's Id, not the frame
        /// object, is the close result.
        /// </summary>
        private void ExecuteSelectCommand()
        {
            RequestClose?.Invoke(SelectedSystem.Id);
        }

        private RelayCommand _addCommand;
        public RelayCommand AddCommand
        {
            get
            {
                return _addCommand ?? (_addCommand = new RelayCommand(ExecuteAddCommand));
            }
        }

        /// <summary>
        /// Opens the configurator with doorFrameId 0 and expects an int Id back. fsId is read right
        /// after ShowDialog returns, so only a result delivered during that call counts; a non-int
        /// or missing result leaves fsId null and nothing is reloaded.
        /// </summary>
        private void ExecuteAddCommand()
        {
            try
            {
                var p = new DialogParameters();
                p.Add("doorFrameId", 0);
                int? fsId = null;
                navigationService.ShowDialog("DoorFrameConfiguratorView", p, result => fsId = result as int?);

                if (!fsId.HasValue)
                {
                    return;
                }

                RefreshSystems();
                // For example, a result of 12 reloads the list and selects frame 12; if no loaded
                // frame has that Id, the selection becomes null.
                SelectedSystem = Systems.FirstOrDefault(fs => fs.Id == fsId.Value);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Adding New System", ex);
            }
        }

        private RelayCommand _editCommand;
        public RelayCommand EditCommand
        {
            get
            {
                return _editCommand ?? (_editCommand = new RelayCommand(ExecuteEditCommand, () => SelectedSystem != null));
            }
        }

        /// <summary>
        /// Unlike Add, the configurator's result here is expected to be a DoorFrame; a null result
        /// or one with Id 0 leaves the list untouched.
        /// </summary>
        private void ExecuteEditCommand()
        {
            try
            {
                var p = new DialogParameters();
                p.Add("doorFrameId", SelectedSystem.Id);
                DoorFrame doorFrame = null;
                navigationService.ShowDialog("DoorFrameConfiguratorView", p, result => doorFrame = result as DoorFrame);

                if (doorFrame == null || doorFrame.Id == 0)
                {
                    return;
                }

                RefreshSystems();
                // The edited frame is found again by Id because the reload replaced the object
                // that was selected before.
                SelectedSystem = Systems.FirstOrDefault(fs => fs.Id == doorFrame.Id);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Editing a System", ex);
            }
        }

        private RelayCommand _deleteCommand;
        public RelayCommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new RelayCommand(ExecuteDeleteCommand, () => SelectedSystem != null));
            }
        }

        /// <summary>
        /// Asks for confirmation first. Only an explicit Yes deletes. After the reload the
        /// selection is cleared.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                // The prompt names the frame by Description; closing the box or choosing No
                // returns without deleting.
                var result = messageDialog.Show("Delete this frame?", "Are you sure you'd like to delete '" + SelectedSystem.Description + "' from this catalog permanently?", MessageBoxButton.YesNo);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                doorFrameService.DeleteById(SelectedSystem.Id);
                RefreshSystems();
                // Clearing the selection disables Edit, Delete, Select and Export through the
                // SelectedSystem setter.
                SelectedSystem = null;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Deleting A System", ex);
            }
        }

        private RelayCommand _copyCommand;
        public RelayCommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (_copyCommand = new RelayCommand(ExecuteCopyCommand));
            }
        }

        /// <summary>
        /// Loads the full frame with FindOne, passes it to the copy service, then appends the
        /// returned frame to the current collection without a reload and selects it.
        /// </summary>
        private void ExecuteCopyCommand()
        {
            try
            {
                var doorFrame = doorFrameService.FindOne(SelectedSystem.Id, true);

                var copiedDoorFrame = doorFrameCopyService.CopyMasterSystem(doorFrame);

                Systems.Add(copiedDoorFrame);
                SelectedSystem = copiedDoorFrame;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Copying Framing System", ex);
            }
        }

        private RelayCommand _importCommand;
        public RelayCommand ImportCommand
        {
            get
            {
                return _importCommand ?? (_importCommand = new RelayCommand(ExecuteImportCommand));
            }
        }

        /// <summary>
        /// An Id of zero or less means nothing was imported; for example 0 returns at once, while 7
        /// reloads the list and selects frame 7.
        /// </summary>
        private void ExecuteImportCommand()
        {
            try
            {
                int id = doorFrameExportService.ImportFromFile();

                if (id <= 0)
                {
                    return;
                }

                RefreshSystems();

                SelectedSystem = Systems.FirstOrDefault(fs => fs.Id == id);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Importing Framing System", ex);
            }
        }

        private RelayCommand _exportCommand;
        public RelayCommand ExportCommand
        {
            get
            {
                return _exportCommand ?? (_exportCommand = new RelayCommand(ExecuteExportCommand, () => SelectedSystem != null));
            }
        }

        /// <summary>
        /// The suggested file name comes from the frame's Description passed through
        /// CoerceValidFileName; a null path from the export service means no file was written, so
        /// no folder is opened.
        /// </summary>
        private void ExecuteExportCommand()
        {
            try
            {
                string file = doorFrameExportService.ExportToFile(SelectedSystem.Id, fileService.CoerceValidFileName(SelectedSystem.Description));

                if (file == null)
                {
                    return;
                }

                fileService.OpenFileLocation(file);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Exporting Framing System", ex);
            }
        }

        private RelayCommand<GridViewRowEditEndedEventArgs> _updateSystemCommand;
        public RelayCommand<GridViewRowEditEndedEventArgs> UpdateSystemCommand
        {
            get
            {
                return _updateSystemCommand ?? (_updateSystemCommand = new RelayCommand<GridViewRowEditEndedEventArgs>(ExecuteUpdateSystemCommand));
            }
        }

        /// <summary>
        /// Runs when a grid row edit ends; a cancelled edit is not saved, and otherwise the edited
        /// row object itself is passed to Update.
        /// </summary>
        private void ExecuteUpdateSystemCommand(GridViewRowEditEndedEventArgs e)
        {
            try
            {
                if (e.EditAction == Telerik.Windows.Controls.GridView.GridViewEditAction.Cancel)
                {
                    return;
                }

                var doorFrame = (DoorFrame)e.EditedItem;
                doorFrameService.Update(doorFrame);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error saving catalog item", ex);
            }
        }

        private RelayCommand<GridViewRowValidatingEventArgs> _validateSystemCommand;
        public RelayCommand<GridViewRowValidatingEventArgs> ValidateSystemCommand
        {
            get
            {
                return _validateSystemCommand ?? (_validateSystemCommand = new RelayCommand<GridViewRowValidatingEventArgs>(ExecuteValidateSystemCommand));
            }
        }

        /// <summary>
        /// Checks only rows being edited, not other edit operation types. Every check runs even
        /// after one fails, so all problems are reported together: a row with Height 0 and Width -5
        /// gets two results. Profile may be 0, while Height and Width must be above 0.
        /// </summary>
        private void ExecuteValidateSystemCommand(GridViewRowValidatingEventArgs e)
        {
            try
            {
                if (e.EditOperationType == Telerik.Windows.Controls.GridView.GridViewEditOperationType.Edit)
                {
                    var doorFrame = (DoorFrame)e.Row.Item;

                    if (String.IsNullOrWhiteSpace(doorFrame.Description))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult() { PropertyName = "Description", ErrorMessage = "Description is required." });
                    }

                    if (String.IsNullOrWhiteSpace(doorFrame.EntranceType))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult() { PropertyName = "FrameType", ErrorMessage = "Frame Type is required." });
                    }

                    if (doorFrame.Profile < 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult() { PropertyName = "Profile", ErrorMessage = "Profile cannot be negative." });
                    }

                    if (doorFrame.Height <= 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult() { PropertyName = "Height", ErrorMessage = "Height must greater than 0." });
                    }

                    if (doorFrame.Width <= 0)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult() { PropertyName = "Width", ErrorMessage = "Width must greater than 0." });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during the checks also marks the row invalid, as a failed check
                // would.
                messageDialog.ShowError("Error validating catalog row", ex);
                e.IsValid = false;
            }
        }

        #endregion
    }
}
