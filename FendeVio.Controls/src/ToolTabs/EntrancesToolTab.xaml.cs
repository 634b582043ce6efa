/*
 * Backs a tool tab that lists the current elevation's entrances, each a door frame plus an
 * optional door leaf in one panel, and edits them through dialogs and data services. Rows are
 * rebuilt from appService.CurrentElevation when the tab is activated and whenever
 * "CurrentElevationChanged" arrives while it is active. Multi-step edits run between BeginTrans
 * and CommitTrans on the vendor connection and roll back on any exception. Each successful edit
 * marks the elevation dirty and publishes "ElevationUpdated", and every command reports its errors
 * through messageDialog instead of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Telerik.Windows.Controls.GridView;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using FendeVio.Data.Services.MSAccess;

namespace FendeVio.Controls.ToolTabs
{
    public class EntrancesToolTabViewModel : ViewModelBase, IToolTab
    {
        private readonly IAppService appService;
        private readonly IFormNavigationService formNavigationService;
        private readonly IEventAggregator eventAggregator;
        private readonly IMessageDialog messageDialog;
        private readonly IDoorFrameService doorFrameService;
        private readonly IDoorService doorService;
        private readonly IElevationCommandService elevationCommandService;
        private readonly IElevationDoorFrameService elevationDoorFrameService;
        private readonly IElevationDoorService elevationDoorService;
        /// <summary>
        /// Provides the ADODB connection whose BeginTrans, CommitTrans and RollbackTrans bracket
        /// the service calls in the multi-step commands.
        /// </summary>
        private readonly IVendorConnectionProvider connectionProvider;

        /// <summary>
        /// True between Activate and Deactivate. The two calls must alternate: each throws
        /// InvalidOperationException when called twice in a row.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Raised with "AddEntrance" by AddEntranceCommand. Adding an entrance is left entirely to
        /// the subscriber.
        /// </summary>
        public event EventHandler<string> ButtonClicked;

        public EntrancesToolTabViewModel(
            IAppService appService,
            IFormNavigationService formNavigationService,
            IEventAggregator eventAggregator,
            IMessageDialog messageDialog,
            IDoorFrameService doorFrameService,
            IDoorService doorService,
            IElevationCommandService elevationCommandService,
            IElevationDoorFrameService elevationDoorFrameService,
            IElevationDoorService elevationDoorService,
            IVendorConnectionProvider connectionProvider)
        {
            this.appService = appService;
            this.formNavigationService = formNavigationService;
            this.eventAggregator = eventAggregator;
            this.messageDialog = messageDialog;
            this.doorFrameService = doorFrameService;
            this.doorService = doorService;
            this.elevationCommandService = elevationCommandService;
            this.elevationDoorFrameService = elevationDoorFrameService;
            this.elevationDoorService = elevationDoorService;
            this.connectionProvider = connectionProvider;
        }

        private void EventAggregator_EventFired(string eventName, string data)
        {
            if (!_isActive)
                new InvalidOperationException("Event handler within EntrancesToolTabViewModel was not unsubscribed properly.");

            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (eventName)
            {
                case "CurrentElevationChanged":
                    this.Refresh();
                    break;
            }
        }

        private void Refresh()
        {
            // Remembers the selected panel so the selection survives the rebuild. For example,
            // with panel 2 selected, the new row for panel 2 is reselected; 0 means nothing was
            // selected.
            int selectedPanel = this.SelectedEntrance?.PanelNumber ?? 0;
            var ele = this.appService.CurrentElevation;
            // With no elevation, the null Type is not equal to AddAndUpgrade, so IsDisabled
            // becomes false.
            this.IsDisabled = ele?.Type == ElevationType.AddAndUpgrade;
            if (ele == null)
            {
                // With no elevation the grid gets an empty list, not null, and the method returns
                // before the selection steps, so SelectedEntrance keeps its previous value.
                this.Entrances = new List<ElevationEntranceViewModel>();
                return;
            }
            var list = new List<ElevationEntranceViewModel>();
            // One row per door frame. The dictionary key becomes the row's PanelNumber, while the
            // leaf is looked up by the frame's own Panel value.
            foreach (var kvp in ele.DoorFrames)
            {
                var frame = kvp.Value;
                // A missing door leaves leaf null. The row then gets DoorLeafId 0 and StileType
                // "N/A", and DoorLeafIsSelected keeps the leaf commands disabled for it.
                ele.Doors.TryGetValue(frame.Panel, out Door leaf);

                // The description is two lines, frame then leaf, joined by CRLF; with no leaf it
                // is the frame description alone.
                var leafDesc = (leaf != null) ? $"\r\n{leaf.Description}" : string.Empty;
                var description = $"{frame.Description}{leafDesc}";
                
                list.Add(new ElevationEntranceViewModel() {
                    Description = description,
                    FrameType = frame.EntranceType,
                    PanelNumber = kvp.Key,
                    DoorFrameId = frame.Id,
                    DoorLeafId = leaf?.Id ?? 0,
                    Hinge = frame.Hinge,
                    StileType = leaf?.StileType ?? "N/A"
                });
            }

            this.Entrances = list;
            if(selectedPanel > 0)
                this.SelectedEntrance = this.Entrances.FirstOrDefault(e => e.PanelNumber == selectedPanel);
            // Falls back to the first row when the remembered panel is gone or nothing was
            // selected; an empty list leaves SelectedEntrance null.
            if(this.SelectedEntrance == null)
                this.SelectedEntrance = this.Entrances.FirstOrDefault();
        }

        public void Deactivate()
        {
            if (!_isActive)
                throw new InvalidOperationException("Cannot call Deactivate() on a tooltab if it is already inactive.");
            this._isActive = false;
            // Unsubscribing here is what stops an inactive tab from rebuilding on elevation
            // changes.
            this.eventAggregator.EventFired -= EventAggregator_EventFired;
        }

        public void Activate()
        {
            if (this._isActive)
                throw new InvalidOperationException("Cannot call Activate() on a tooltab if it is already active.");
            this._isActive = true;
            // Subscribes before the initial Refresh, so the list is built immediately on
            // activation and is then kept current by the event.
            this.eventAggregator.EventFired += EventAggregator_EventFired;
            this.Refresh();
        }


        /// <summary>
        /// Entrances
        /// </summary>
        private List<ElevationEntranceViewModel> _Entrances;
        public List<ElevationEntranceViewModel> Entrances
        {
            get { return _Entrances; }
            set { Set(ref _Entrances, value); }
        }
        private bool _IsDisabled;
        public bool IsDisabled
        {
            get { return _IsDisabled; }
            set { Set(ref _IsDisabled, value); }
        }

        /// <summary>
        /// SelectedEntrance
        /// </summary>
        private ElevationEntranceViewModel _SelectedEntrance;
        public ElevationEntranceViewModel SelectedEntrance
        {
            get { return _SelectedEntrance; }
            set
            {
                // Besides notifying the binding, the setter re-queries CanExecute on the remove
                // and edit commands and refreshes IsSelectedEntranceAPair, which is computed and
                // has no change notification of its own.
                Set(ref _SelectedEntrance, value);
                this.RemoveDoorCommand.RaiseCanExecuteChanged();
                this.RemoveEntranceCommand.RaiseCanExecuteChanged();
                this.EditDoorFrameCommand.RaiseCanExecuteChanged();
                this.EditDoorCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(nameof(IsSelectedEntranceAPair));
            }
        }
        /// <summary>
        /// True only when Hinge is exactly "Pair", compared case-sensitively; no selection gives
        /// false.
        /// </summary>
        public bool IsSelectedEntranceAPair => this.SelectedEntrance?.Hinge == "Pair";


        /// <summary>
        /// RemoveEntranceCommand
        /// </summary>
        private RelayCommand _RemoveEntranceCommand;
        public RelayCommand RemoveEntranceCommand
        {
            get
            {
                // Created on first access. CanExecute is EntranceIsSelected, so the button stays
                // disabled while no row is selected.
                return _RemoveEntranceCommand ?? (_RemoveEntranceCommand = new RelayCommand(
                    ExecuteRemoveEntranceCommand, EntranceIsSelected));
            }
        }
        /// <summary>
        /// Deletes the frame, its leaf if any, and the panel's "doorframe" command in one
        /// transaction. A failure inside it is rolled back and reported, and the elevation is not
        /// marked dirty or republished.
        /// </summary>
        private void ExecuteRemoveEntranceCommand()
        {
            // The outer catch also receives the exception rethrown after a rollback, so every
            // failure ends in ShowError rather than propagating.
            try
            {
                if (this.SelectedEntrance == null)
                {
                    return;
                }

                var userConfirmation = this.messageDialog.Show(
                    $"Delete the entrance in panel # {this.SelectedEntrance.PanelNumber}?",
                    "Delete Entrance?",
                    System.Windows.MessageBoxButton.YesNo);

                // Any answer other than Yes, including closing the dialog, aborts before the
                // transaction starts.
                if (userConfirmation != System.Windows.MessageBoxResult.Yes)
                    return;


                ADODB.Connection conn = this.connectionProvider.Connection;
                conn.BeginTrans();
                try
                {
                    this.doorFrameService.DeleteById(this.SelectedEntrance.DoorFrameId);

                    if (this.SelectedEntrance.DoorLeafId > 0)
                    {
                        this.doorService.DeleteById(this.SelectedEntrance.DoorLeafId);
                    }

                    // First throws when the elevation has no "doorframe" command for this panel;
                    // that throw rolls back the frame and leaf deletes made just above.
                    var doorFrameCommand = this.appService.CurrentElevation.Commands.First(c =>
                        c.CommandName == "doorframe" && 
                        c.Panel == this.SelectedEntrance.PanelNumber);
                    this.elevationCommandService.Delete(doorFrameCommand);

                    conn.CommitTrans();
                }
                catch (Exception)
                {
                    conn.RollbackTrans();
                    throw;
                }

                // Runs only after a successful commit, because the rethrow above skips it.
                this.appService.CurrentElevation.IsDirty = true;
                this.eventAggregator.Publish("ElevationUpdated");
            }
            catch (Exception err)
            {
                this.messageDialog.ShowError("Error deleting elevation door frame", err);
            }
        }

        /// <summary>
        /// RemoveDoorCommand
        /// </summary>
        private RelayCommand _RemoveDoorCommand;
        public RelayCommand RemoveDoorCommand
        {
            get
            {
                return _RemoveDoorCommand ?? (_RemoveDoorCommand = new RelayCommand(
                    ExecuteRemoveDoorCommand, DoorLeafIsSelected));
            }
        }
        /// <summary>
        /// Deletes only the door leaf, in a single call with no transaction; the frame and its
        /// command are kept. If DoorLeafId is 0 nothing is deleted, but the elevation is still
        /// marked dirty and republished.
        /// </summary>
        private void ExecuteRemoveDoorCommand()
        {
            try
            {
                if (this.SelectedEntrance == null)
                {
                    return;
                }

                var userConfirmation = this.messageDialog.Show($"Delete the door leaf in panel # {this.SelectedEntrance.PanelNumber}?\r\nNote: The door frame will remain.", "Delete Door Leaf?",
                    System.Windows.MessageBoxButton.YesNo);

                if (userConfirmation != System.Windows.MessageBoxResult.Yes)
                    return;

                if (this.SelectedEntrance.DoorLeafId > 0)
                {
                    this.doorService.DeleteById(this.SelectedEntrance.DoorLeafId);
                }

                this.appService.CurrentElevation.IsDirty = true;
                this.eventAggregator.Publish("ElevationUpdated");
            }
            catch (Exception err)
            {
                this.messageDialog.ShowError("Error deleting elevation door", err);
            }
        }
        /// <summary>
        /// EditDoorFrameCommand
        /// </summary>
        private RelayCommand _EditDoorFrameCommand;
        public RelayCommand EditDoorFrameCommand
        {
            get
            {
                return _EditDoorFrameCommand ?? (_EditDoorFrameCommand = new RelayCommand(
                    ExecuteEditDoorFrameCommand, EntranceIsSelected));
            }
        }
        private void ExecuteEditDoorFrameCommand()
        {
            try
            {
                // SelectedEntrance is read without a null check. The EntranceIsSelected guard
                // keeps the command disabled when nothing is selected, and any exception is shown
                // as an error.
                var parameters = new DialogParameters();
                parameters.Add("doorFrameId", this.SelectedEntrance.DoorFrameId);

                DoorFrame editedDoorFrame = null;
                // The check below relies on the callback having run by the time ShowDialog
                // returns. If the callback never runs, editedDoorFrame stays null.
                this.formNavigationService.ShowDialog("DoorFrameConfiguratorView", parameters,
                    result =>
                    {
                        editedDoorFrame = result as DoorFrame;
                    });

                // A null or non-DoorFrame result is treated as no change: the elevation is not
                // marked dirty and nothing is published.
                if(editedDoorFrame == null)
                    return;



                this.appService.CurrentElevation.IsDirty = true;
                this.eventAggregator.Publish("ElevationUpdated");
            }
            catch (Exception err)
            {
                this.messageDialog.ShowError("Error executing edit door frame command", err);
            }
        }

        /// <summary>
        /// EditDoorCommand
        /// </summary>
        private RelayCommand _EditDoorCommand;
        public RelayCommand EditDoorCommand
        {
            get
            {
                return _EditDoorCommand ?? (_EditDoorCommand = new RelayCommand(
                    ExecuteEditDoorCommand, DoorLeafIsSelected));
            }
        }
        private void ExecuteEditDoorCommand()
        {
            try
            {
                var parameters = new DialogParameters();
                // Guarded by DoorLeafIsSelected, so the dialog opens only for a row whose
                // DoorLeafId is above 0.
                parameters.Add("doorId", this.SelectedEntrance.DoorLeafId);

                Door editedDoor = null;
                this.formNavigationService.ShowDialog("DoorConfiguratorView", parameters,
                    result =>
                    {
                        editedDoor = result as Door;
                    });

                if (editedDoor == null)
                    return;


                this.appService.CurrentElevation.IsDirty = true;
                this.eventAggregator.Publish("ElevationUpdated");
            }
            catch (Exception err)
            {
                this.messageDialog.ShowError("Error executing edit door frame operation", err);
            }
        }

        /// <summary>
        /// SwapDoorFrameCommand
        /// </summary>
        private RelayCommand _SwapDoorFrameCommand;
        public RelayCommand SwapDoorFrameCommand
        {
            get
            {
                return _SwapDoorFrameCommand ?? (_SwapDoorFrameCommand = new RelayCommand(
                    ExecuteSwapDoorFrameCommand, EntranceIsSelected));
            }
        }
        /// <summary>
        /// The old frame is deleted and the chosen frame copied in one transaction, so a failing
        /// FindOne or copy leaves the old frame in place. The elevation command is left as
        /// it is.
        /// </summary>
        private void ExecuteSwapDoorFrameCommand()
        {
            try
            {
                // 0 stands for cancel as well as for an error in the list dialog; both end the
                // command with nothing changed.
                var doorFrameId = PromptUserToSelectADoorFrame();
                if(doorFrameId == 0)
                    return;

                ADODB.Connection conn = this.connectionProvider.Connection;
                conn.BeginTrans();
                try
                {
                    // The old frame is deleted before the replacement is loaded. A failure in
                    // FindOne or the copy rolls back the delete.
                    this.doorFrameService.DeleteById(SelectedEntrance.DoorFrameId);
                    var doorframe = this.doorFrameService.FindOne(doorFrameId, true);

                    // The chosen frame is copied into the selected entrance's panel, using the
                    // current job's Parts.
                    this.elevationDoorFrameService.CopyDoorFrameToElevation(this.appService.CurrentElevation, doorframe, this.appService.CurrentJob.Parts, this.SelectedEntrance.PanelNumber);

                    conn.CommitTrans();
                }
                catch (Exception)
                {
                    conn.RollbackTrans();
                    throw;
                }

                this.appService.CurrentElevation.IsDirty = true;
                this.eventAggregator.Publish("ElevationUpdated");
            }
            catch (Exception err)
            {
                this.messageDialog.ShowError("Error executing swap door frame operation", err);
            }
        }

        /// <summary>
        /// SwapDoorCommand
        /// </summary>
        private RelayCommand _SwapDoorCommand;
        public RelayCommand SwapDoorCommand
        {
            get
            {
                return _SwapDoorCommand ?? (_SwapDoorCommand = new RelayCommand(
                    ExecuteSwapDoorCommand, EntranceIsSelected));
            }
        }
        private void ExecuteSwapDoorCommand()
        {
            try
            {
                // The indexer throws if this panel has no frame; that is caught below and shown as
                // an error.
                var doorFrame = this.appService.CurrentElevation.DoorFrames[this.SelectedEntrance.PanelNumber];
                // The doors list is filtered by the frame's width, height, hinge, pivot type and
                // closure, copied into a Door used only as the filter.
                var filter = new Door() { Width = doorFrame.Width, Height = doorFrame.Height,  Hinge = doorFrame.Hinge, PivotType = doorFrame.PivotType, ClosureType = doorFrame.Closure };
                var doorId = PromptUserToSelectADoor(filter);
                if (doorId == 0)
                    return;

                ADODB.Connection conn = this.connectionProvider.Connection;
                conn.BeginTrans();
                try
                {
                    // The current leaf is optional, so an entrance without a door simply gains
                    // one.
                    if (this.SelectedEntrance.DoorLeafId > 0)
                    {
                        this.doorService.DeleteById(SelectedEntrance.DoorLeafId);
                    }
                    var door = this.doorService.FindOne(doorId, true);

                    this.elevationDoorService.CopyDoorToElevation(this.appService.CurrentElevation, door, this.appService.CurrentJob.Parts, this.SelectedEntrance.PanelNumber);

                    conn.CommitTrans();
                }
                catch (Exception)
                {
                    conn.RollbackTrans();
                    throw;
                }

                // The dirty flag and publish are queued on the current thread's dispatcher, so
                // they run after this handler returns, not immediately. An exception thrown by
                // them is not caught by the catch below.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    this.appService.CurrentElevation.IsDirty = true;
                    this.eventAggregator.Publish("ElevationUpdated");
                }));
            }
            catch (Exception err)
            {
                this.messageDialog.ShowError("Error executing swap door frame operation", err);
            }
        }

        /// <summary>
        /// CanExecute for the commands that act on a whole entrance.
        /// </summary>
        private bool EntranceIsSelected()
        {
            return this.SelectedEntrance != null;
        }
        /// <summary>
        /// CanExecute for the leaf commands: a row must be selected and it must have a door, so
        /// DoorLeafId must be above 0.
        /// </summary>
        private bool DoorLeafIsSelected()
        {
            return (this.SelectedEntrance != null && this.SelectedEntrance.DoorLeafId > 0);
        }

        /// <summary>
        /// Returns the id only when the dialog hands back a boxed int. Any other result, no
        /// callback, or an exception shown to the user gives 0.
        /// </summary>
        private int PromptUserToSelectADoorFrame()
        {
            try
            {
                var parameters = new DialogParameters();
                parameters.Add("mode", "select");

                int selectedId = 0;
                this.formNavigationService.ShowDialog("DoorFramesView", parameters, result =>
                {
                    selectedId = (result as int?) ?? 0;
                });
                return selectedId;
            }
            catch (Exception err)
            {
                this.messageDialog.ShowError("Error Opening Door Frames List", err);
                return 0;
            }
        }
        /// <summary>
        /// The filter is added to the dialog parameters only when one is given; without it the list
        /// gets just "mode" set to "select".
        /// </summary>
        private int PromptUserToSelectADoor(Door filter = null)
        {
            try
            {
                var parameters = new DialogParameters();
                parameters.Add("mode", "select");
                if(filter != null)
                    parameters.Add("filter", filter);

                int selectedId = 0;
                this.formNavigationService.ShowDialog("DoorsView", parameters, result =>
                {
                    selectedId = (result as int?) ?? 0;
                });
                return selectedId;
            }
            catch (Exception err)
            {
                this.messageDialog.ShowError("Error Opening Doors List", err);
                return 0;
            }
        }


        /// <summary>
        /// AddEntranceCommand
        /// </summary>
        private RelayCommand _addEntranceCommand;
        public RelayCommand AddEntranceCommand
        {
            get
            {
                return _addEntranceCommand ?? (_addEntranceCommand = new RelayCommand(
                    ExecuteAddEntranceCommand));
            }
        }
        /// <summary>
        /// No CanExecute, so the command is always enabled; an exception thrown by a subscriber is
        /// shown as an error.
        /// </summary>
        private void ExecuteAddEntranceCommand()
        {
            try
            {
                ButtonClicked?.Invoke(this, "AddEntrance");
            }
            catch (Exception err)
            {
                this.messageDialog.ShowError("Error invoking AddEntrance button event", err);
            }
        }


        /// <summary>
        /// ValidateEntranceCommand
        /// </summary>
        private RelayCommand<Telerik.Windows.Controls.GridViewCellValidatingEventArgs> _validateEntranceCommand;
        public RelayCommand<Telerik.Windows.Controls.GridViewCellValidatingEventArgs> ValidateEntranceCommand
        {
            get
            {
                return _validateEntranceCommand ?? (_validateEntranceCommand = new RelayCommand<Telerik.Windows.Controls.GridViewCellValidatingEventArgs>(
                    ExecuteValidateEntranceCommand));
            }
        }
        private void ExecuteValidateEntranceCommand(Telerik.Windows.Controls.GridViewCellValidatingEventArgs args)
        {
            // Only the PanelNumber column is checked; edits to any other column pass through
            // unchanged.
            if(args.Cell.Column.UniqueName == "PanelNumber")
            {
                // A value that is not a boxed int, such as null, counts as 0 and then fails the
                // range check below.
                var oldValue = (args.OldValue as int?) ?? 0;
                var newValue = (args.NewValue as int?) ?? 0;

                // An unchanged non-zero panel is accepted at once; otherwise the row's own panel
                // would be found in DoorFrames and reported as taken. For example, old 2 and new 2
                // pass.
                if(oldValue == newValue && oldValue != 0)
                {
                    return;
                }

                // Checked before the range test. With frames in panels 1 and 3, entering 3 gives
                // "already exists".
                if (this.appService.CurrentElevation.DoorFrames.ContainsKey(newValue))
                {
                    args.IsValid = false;
                    args.ErrorMessage = $"An entrance already exists in panel '{newValue}'";
                    return;
                }

                // Valid panels run from 1 to NumberOfPanels inclusive. With 4 panels, 5 or 0 is
                // rejected.
                if (newValue > this.appService.CurrentElevation.NumberOfPanels || newValue <= 0)
                {
                    args.IsValid = false;
                    args.ErrorMessage = $"'{newValue}' is not a valid panel number.";
                    return;
                }
            }
        }

        /// <summary>
        /// UpdateEntranceCommand
        /// </summary>
        private RelayCommand<Telerik.Windows.Controls.GridViewRowEditEndedEventArgs> _UpdateEntranceCommand;
        public RelayCommand<Telerik.Windows.Controls.GridViewRowEditEndedEventArgs> UpdateEntranceCommand
        {
            get
            {
                return _UpdateEntranceCommand ?? (_UpdateEntranceCommand = new RelayCommand<Telerik.Windows.Controls.GridViewRowEditEndedEventArgs>(
                           ExecuteUpdateEntranceCommand));
            }
        }
        /// <summary>
        /// Moves an entrance to a new panel by rewriting the panel on its "doorframe" command, on
        /// its frame and on its leaf in one transaction, so they all change together or not at all.
        /// </summary>
        private void ExecuteUpdateEntranceCommand(Telerik.Windows.Controls.GridViewRowEditEndedEventArgs args)
        {
            try
            {
                // A cancelled row edit makes no database change and publishes nothing.
                if (args.EditAction == GridViewEditAction.Cancel)
                    return;

                var elevation = this.appService.CurrentElevation;
                var conn = this.connectionProvider.Connection;
                conn.BeginTrans();
                try
                {
                    var updatedEntrance = (ElevationEntranceViewModel) args.NewData;
                    // The command is found by the panel value from before the edit, since NewData
                    // already holds the new number.
                    var oldPanel = (int) args.OldValues["PanelNumber"];
                    var cmd = elevation.Commands.FirstOrDefault(c => 
                        c.CommandName == "doorframe" && 
                        c.Panel == oldPanel);
                    if(cmd == null)
                        throw new Exception("Original DoorFrame command not found. Unable to update.");
                    cmd.Panel = updatedEntrance.PanelNumber;
                    this.elevationCommandService.Update(cmd);

                    // The frame is reloaded and its Panel set from the edited row.
                    var doorFrame = this.doorFrameService.FindOne(SelectedEntrance.DoorFrameId, false);
                    doorFrame.Panel = updatedEntrance.PanelNumber;
                    this.doorFrameService.Update(doorFrame);

                    if (SelectedEntrance.DoorLeafId > 0)
                    {
                        var door = this.doorService.FindOne(SelectedEntrance.DoorLeafId, false);
                        // The leaf takes the frame's new panel, so the door and the frame stay
                        // paired.
                        door.Panel = doorFrame.Panel;
                        this.doorService.Update(door);
                    }

                    conn.CommitTrans();
                }
                catch (Exception err)
                {
                    conn.RollbackTrans();
                    // Wraps the original error as the inner exception, so ShowError receives both
                    // the summary and the cause.
                    throw new Exception("Failed to complete entrance panel update.", err);
                }


                this.appService.CurrentElevation.IsDirty = true;
                this.eventAggregator.Publish("ElevationUpdated");
            }
            catch (Exception err)
            {
                this.messageDialog.ShowError("Error while updating door frame panel", err);
            }
        }
    }

    /// <summary>
    /// Plain row data for the grid, with no change notification. Refresh replaces all rows with new
    /// instances, and grid edits write straight into these properties.
    /// </summary>
    public class ElevationEntranceViewModel
    {
        public int DoorFrameId { get; set; }
        public int DoorLeafId { get; set; }

        public string Hinge { get; set; }
        public string StileType { get; set; }

        public string Description { get; set; }
        public int PanelNumber { get; set; }
        public string FrameType { get; set; }
    }
}
