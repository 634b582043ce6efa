/*
 * Shows the entrances placed on the active elevation as a docked list and lets the user add,
 * delete and edit them, along with their door frames and door leaves. Each change edits the
 * elevation's EntranceCommand list or the job's shared Entrance objects. It then reprocesses the
 * elevation or the whole job, sends the job back through the API client and reloads the list. When
 * an entrance is used by more than one placement, a prompt lets the user either change it
 * everywhere or split off a copy for the active elevation only. Activate subscribes to the reload,
 * drawing and settings events and Deactivate unsubscribes from them. The view model also keeps a
 * drawing behavior that highlights the selected entrance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using CalvaVex.MVVM.Dialogs;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Core.Entrances;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Helpers;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.UI.QuickFilter;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Cascades;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Entrances;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Doors;
using FendeVio.Modules.Main.UI.Entrances.Uber;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.Modules.Main.UI.DoorLeaves;
using FendeVio.Help;
using FendeVio.UI.Main.Modules.EntranceModeling.ViewModels;
using FendeVio.UI.Main.Modules.EntranceModeling.Views;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    /// <summary>
    /// Docking pane view model whose region and window managers are injected through properties
    /// after construction. Methods that navigate or open dialogs use those properties, so they
    /// depend on that injection having happened.
    /// </summary>
    public class DoorsToolTabViewModel : ActiveToolViewModel, FendeVio.Modules.Main.Docking.IPaneModel, IRegionManagerAware, IWindowManagerAware
    {
        private readonly IMessageDialog _messageDialog;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IErrorLogger _errorLogger;
        private readonly IApiClient _apiClient;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        private readonly IUserSettingsService _userSettingsService;
        /// <summary>
        /// Created lazily by InitializeEntranceHighlighting and set back to null by
        /// CleanupEntranceHighlighting. Every highlight call checks for null first, so highlighting
        /// does nothing while the tab is inactive.
        /// </summary>
        private EntranceHighlightDrawingBehavior _entranceHighlightBehavior;

        public DoorsToolTabViewModel(
            IAppService appService,
            IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IMessageDialog messageDialog,
            IJobOperationsService jobOperationsService,
            IErrorLogger errorLogger,
            IApiClient apiClient,
            IDrawingBehaviorsService drawingBehaviorsService,
            IEditorPermissionContext editorPermissionContext,
            IUserSettingsService userSettingsService)
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
        {
            _messageDialog = messageDialog;
            _jobOperationsService = jobOperationsService;
            _errorLogger = errorLogger;
            _apiClient = apiClient;
            _drawingBehaviorsService = drawingBehaviorsService;
            _userSettingsService = userSettingsService;
            // The pane docks at the bottom unless Position is changed later.
            Position = DockState.DockedBottom;
            DoorSelectionCommand = new DelegateCommand(OpenDoorSelection);
            DeleteEntranceCommand = new DelegateCommand<int?>(DeleteEntrance);
            DeleteDoorLeafCommand = new DelegateCommand<int?>(DeleteDoorLeaf);
            EditDoorFrameCommand = new DelegateCommand<int?>(EditDoorFrame);
            OpenVisualEntranceCommand = new DelegateCommand<int?>(OpenVisualEntrance);
            SaveDescriptionCommand = new DelegateCommand<EntranceToolTabWrapper>(SaveDescriptionAction);

            // Each Pivot enum value becomes one hinge option for the quick filter defined just
            // below.
            foreach (EnumItem pivot in typeof(Pivot).ToList())
            {
                Pivots.Add(pivot);
            }

            // Filters the entrance rows by their HingeName member, with the pivot values as the
            // choices.
            FilterableFieldsList.Add(new FilterField<EnumItem>
            {
                Header = "Hinge",
                FilterDescriptorMemberName = "HingeName",
                Items = Pivots,
                Type = typeof(Pivot)
            });
            // EntrancesCount is computed from Entrances, so any add, remove or clear raises its
            // change notice here, including the Clear at the start of LoadEntrances.
            Entrances.CollectionChanged += (s, e) => { base.RaisePropertyChanged("EntrancesCount"); };
        }

        /// <summary>
        /// Runs on Activate. The behavior object is reused across activations and registered only
        /// once. Then any old highlights are cleared.
        /// </summary>
        private void InitializeEntranceHighlighting()
        {
            if (_entranceHighlightBehavior == null)
            {
                _entranceHighlightBehavior = new EntranceHighlightDrawingBehavior();
            }

            // The Contains check keeps a second activation from registering the same behavior
            // twice.
            if (!_drawingBehaviorsService.Contains(_entranceHighlightBehavior))
            {
                _drawingBehaviorsService.AddBehavior(_entranceHighlightBehavior);
            }

            RefreshEntranceHighlightingForNewElevation();
        }

        /// <summary>
        /// Clears highlights only. It does not re-highlight SelectedEntrance;
        /// OnSelectedEntranceChanged does that.
        /// </summary>
        private void RefreshEntranceHighlightingForNewElevation()
        {
            if (_entranceHighlightBehavior != null)
            {
                // Clear any existing highlights when switching elevations
                _entranceHighlightBehavior.ClearEntranceHighlights();
            }
        }

        /// <summary>
        /// Runs on Deactivate. The behavior is unregistered and dropped, so the next Activate
        /// builds a new one.
        /// </summary>
        private void CleanupEntranceHighlighting()
        {
            if (_entranceHighlightBehavior != null)
            {
                _drawingBehaviorsService.RemoveBehavior(_entranceHighlightBehavior);
                _entranceHighlightBehavior = null;
            }
        }

        public string Header { get; set; } = "Entrances";

        public DockState Position { get; set; }

        public IWindowManager WindowManager { get; set; }

        /// <summary>
        /// Fed to the quick filter control. The constructor adds the only entry, the hinge filter.
        /// </summary>
        public List<FendeVio.UI.Common.UI.QuickFilter.FilterField<EnumItem>> FilterableFieldsList { get; set; } = new List<FendeVio.UI.Common.UI.QuickFilter.FilterField<EnumItem>>();

        public ObservableCollection<EnumItem> Pivots { get; } = new ObservableCollection<EnumItem>();

        public IRegionManager RegionManager { get; set; }

        /// <summary>
        /// Vertical data from the latest DrawingFinishedEvent. RefreshCenterlines reads it to put
        /// centerlines back in place, and it stays empty until a drawing finishes after activation.
        /// </summary>
        public List<MetaVertical> Verticals { get; set; } = new List<MetaVertical>();

        /// <summary>
        /// One row per EntranceCommand on the active elevation whose entrance is found in the job.
        /// LoadEntrances rebuilds it from scratch each time.
        /// </summary>
        public ObservableCollection<EntranceToolTabWrapper> Entrances { get; set; } = new ObservableCollection<EntranceToolTabWrapper>();

        public ICommand DoorSelectionCommand { get; set; }

        public ICommand DeleteEntranceCommand { get; set; }

        public ICommand DeleteDoorLeafCommand { get; set; }

        public ICommand EditDoorFrameCommand { get; set; }

        public ICommand OpenVisualEntranceCommand { get; set; }

        public ICommand SaveDescriptionCommand { get; set; }

        private bool _isBetaEnabled;
        /// <summary>
        /// True when the user opts into betas
        /// and the "Enable Visual Entrance Editor" editor setting is true.
        /// </summary>
        public bool IsBetaEnabled
        {
            get { return _isBetaEnabled; }
            private set { SetProperty(ref _isBetaEnabled, value); }
        }

        /// <summary>
        /// Called with no argument on Activate and with the new settings when
        /// EditorSettingsUpdatedEvent fires. Given settings take precedence over the ones cached in
        /// the user settings service.
        /// </summary>
        private void RefreshVisualEntranceEditorFlag(RoamingUserSettings settings = null)
        {
            var editorSettings = settings?.EditorSettings ?? _userSettingsService.RoamingUserSettings?.EditorSettings;
            // With no editor settings at all, the beta opt-in falls back to the global BetaBadge
            // flag.
            var betasOptedIn = editorSettings?.EnableBetaFeatures ?? FendeVio.UI.Common.UI.BetaBadge.IsEnabled;
            // The visual editor setting must be explicitly true. A missing setting counts as off,
            // so with no settings IsBetaEnabled is always false.
            var visualEditorEnabled = editorSettings?.EnableVisualEntranceEditorOnDoorsToolTab == true;
            IsBetaEnabled = betasOptedIn && visualEditorEnabled;
        }

        /// <summary>
        /// Subscribed on the UI thread in Activate, because it sets a bound property.
        /// </summary>
        private void OnEditorSettingsUpdated(RoamingUserSettings settings) => RefreshVisualEntranceEditorFlag(settings);

        /// <summary>
        /// Copied from the active elevation in LoadEntrances. When true, DeleteEntrance refuses to
        /// remove the entrance.
        /// </summary>
        private bool _isPunchOpening;
        public bool IsPunchOpening
        {
            get { return _isPunchOpening; }
            set { SetProperty(ref _isPunchOpening, value); }
        }

        private EntranceToolTabWrapper _selectedEntrance;
        public EntranceToolTabWrapper SelectedEntrance
        {
            get { return _selectedEntrance; }
            set 
            { 
                // Highlighting is updated only when SetProperty reports a real change. Setting the
                // same row again does nothing.
                if (SetProperty(ref _selectedEntrance, value))
                {
                    OnSelectedEntranceChanged();
                }
            }
        }

        /// <summary>
        /// Highlights the selected row's entrance, or clears highlights when nothing is selected.
        /// Both steps are skipped while no behavior exists or the active elevation has no metadata.
        /// </summary>
        private void OnSelectedEntranceChanged()
        {
            // Handle entrance highlighting when selection changes
            if (_entranceHighlightBehavior != null && ElevationMetadata != null)
            {
                if (SelectedEntrance != null)
                {
                    _entranceHighlightBehavior.HighlightEntrance(SelectedEntrance);
                }
                else
                {
                    _entranceHighlightBehavior.ClearEntranceHighlights();
                }
            }
        }
        
        public int EntrancesCount => Entrances.Count;

        /// <summary>
        /// Starts true. HasValidMetadata resets it on activation and on elevation or metadata
        /// changes, and the async-action hooks at the end of the class switch it off and back on.
        /// </summary>
        private bool _isEnabledAddCommand = true;

        public bool IsEnabledAddCommand
        {
            get
            {
                return _isEnabledAddCommand;
            }
            set
            {
                SetProperty(ref _isEnabledAddCommand, value);
            }
        }

        private string _validationMessage;
        public string ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty(ref _validationMessage, value);
        }

        /// <summary>
        /// Navigates the tab's region to the add view. It does nothing when no elevation is active,
        /// and a navigation failure is logged and shown instead of thrown.
        /// </summary>
        private void OpenDoorSelection()
        {
            if (_appService.ActiveElevation == null)
            {
                return;
            }

            try
            {
                RegionManager.RequestNavigate("EntranceToolTabRegion", "DoorsToolTabAddView");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Add is only possible with a loaded job cache, an active elevation and metadata for it.
        /// Any one missing gives false.
        /// </summary>
        public bool HasValidMetadata()
        {
            if (_appService.JobDataCache == null || _appService.ActiveElevation == null)
            {
                return false;
            }
            if (ElevationMetadata == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the specified entrance mark is already used by another Entrance Command
        /// in the active elevation (excluding the command being edited, if any).
        /// </summary>
        public bool IsMarkInUse(string? mark, EntranceCommand? excludeCommand)
            => EntranceMarkValidator.IsMarkInUse(_appService.Job, ActiveElevation, mark, excludeCommand);
        /// <summary>
        /// The row is only checked for null and is not read. The whole job is sent, so the edited
        /// description must already be on the job's Entrance object when this runs.
        /// </summary>
        private async void SaveDescriptionAction(EntranceToolTabWrapper row)
        {
            try
            {
                if (row == null)
                {
                    return;
                }

                // Persist the updated entrance list so the description change is retained.
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }
        /// <summary>
        /// The panel number is the one carried by the row's command parameter; a null parameter
        /// does nothing. Punched openings keep their entrance, so the user gets a message instead.
        /// </summary>
        private async void DeleteEntrance(int? panelNumber)
        {
            try
            {
                if (panelNumber.HasValue)
                {
                    if (IsPunchOpening)
                    {
                        _messageDialog.ShowMessage("This elevation is a punched opening. An entrance is required. To replace the entrance, right click the elevation in the job explorer and edit it's details.", "Door Frame Required");
                        return;
                    }

                    // Runs inside the base class's async-action wrapper, which in this class also
                    // toggles IsEnabledAddCommand through the hooks at the bottom.
                    await ExecuteAsyncAction(async () =>
                    {
                        // Drops the row for that panel right away, so the list updates before
                        // processing finishes.
                        Entrances.Remove(Entrances.FirstOrDefault(en => en.PanelNumber == panelNumber.Value));
                        // The command is removed from both the wrapper's command list and the
                        // model's command list. Every EntranceCommand that covers the panel goes,
                        // not only the first, and the two lists stay in step for the processing
                        // that follows.
                        ActiveElevation.ElevationCommands.RemoveAll(cmd => cmd is EntranceCommand entranceCommand && entranceCommand.AppliesToPanel(panelNumber.Value));
                        ActiveElevation.Model.Commands.RemoveAll(cmd => cmd is EntranceCommand entranceCommand && entranceCommand.AppliesToPanel(panelNumber.Value));
                        await _appService.ProcessActiveElevation();
                        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                    });

                    // maybe not elegant. but in any case we have to refresh centerlines positions because a horizontal intersects de entrance
                    RefreshCenterlines();
                    // Rebuilds the model after the deletion so that listeners to the published
                    // change event see the elevation without the entrance.
                    ActiveElevation.UpdateModel();
                    _eventAggregator.GetEvent<FendeVio.Modules.Main.UI.Common.ActiveElevationChangedEvent>().Publish(ActiveElevation);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Removes the first door leaf from the entrance placed on this panel. The change is
        /// applied through PromptUserAboutChangeImpact with a null leaf, which either clears the
        /// leaf on the shared entrance or gives this elevation a leafless copy.
        /// </summary>
        private async void DeleteDoorLeaf(int? panelNumber)
        {
            try
            {
                if (panelNumber.HasValue)
                {
                    await ExecuteAsyncAction(async () =>
                    {

                        // Fetch the entrance & door leaf from the cache for the active elevation
                        var entranceCommand = ActiveElevation.ElevationCommands
                            .OfType<EntranceCommand>()
                            .FirstOrDefault(ec => ec.AppliesToPanel(panelNumber.Value));

                        // Fetched before the prompt, because the prompt may swap the command over
                        // to a new entrance.
                        var entrance = _appService.Job.Entrances.FirstOrDefault(e => e.Id == entranceCommand.EntranceId);

                        var result = await PromptUserAboutChangeImpact(entranceCommand, null);

                        if (result == ModalReturn.Cancel)
                        {
                            return;
                        }
                        // After Yes, the command's EntranceId points at the new copy. Fetching
                        // again by that id makes the dirty marking below target the copy instead
                        // of the original.
                        if (result == ModalReturn.Yes)
                        {
                            entrance = _appService.Job.Entrances.FirstOrDefault(en => en.Id == entranceCommand.EntranceId);
                        }

                        // Blast out the update throughout the job
                        var impactedElevationsWithEntrance = _appService.Job.Elevations
                            .Where(e => e.Commands
                                .OfType<EntranceCommand>()
                                .Any(ec => ec.EntranceId == entrance.Id));
                        // Every job elevation with a command that uses this entrance is marked
                        // dirty, so ProcessElevations rebuilds each of them and not only the
                        // active one.
                        impactedElevationsWithEntrance.ToList().ForEach(e => e.IsDirty = true);

                        await _appService.ProcessElevations();
                        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                        LoadEntrances();
                    });

                    
                    // maybe not elegant. but in any case we have to refresh centerlines positions because a horizontal intersects de entrance
                    RefreshCenterlines();
                    _eventAggregator.GetEvent<FendeVio.Modules.Main.UI.Common.ActiveElevationChangedEvent>().Publish(ActiveElevation);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Beta path: opens the combined entrance editor for the entrance on the given panel. It
        /// does nothing unless IsBetaEnabled is true and a panel is given.
        /// </summary>
        private async void OpenVisualEntrance(int? panelNumber)
        {
            try
            {
                if (!IsBetaEnabled || !panelNumber.HasValue)
                    return;

                var entranceCommand = ActiveElevation.ElevationCommands
                    .OfType<EntranceCommand>()
                    .FirstOrDefault(ec => ec.AppliesToPanel(panelNumber.Value));
                if (entranceCommand == null)
                {
                    _messageDialog.ShowMessage($"A door does not appear in panel {panelNumber}.");
                    return;
                }

                var entrance = _appService.Job.Entrances.FirstOrDefault(en => en.Id == entranceCommand.EntranceId);
                if (entrance == null)
                {
                    _messageDialog.ShowMessage("The entrance definition was not found in the job.");
                    return;
                }

                // Edits the job's own copy of the entrance, passing along its frame, its first
                // leaf (either may be null) and the placing command.
                var request = new UberEntranceViewerRequest(
                    vendorId: _appService.Job.VendorId,
                    mode: ModificationMode.Edit,
                    scope: ObjectScope.Job,
                    editorMode: EntranceEditorMode.Entrance,
                    copySource: VendorObjectCopySource.Job,
                    entranceId: entrance.Id,
                    doorFrameId: entrance.DoorFrame?.Id,
                    doorLeafId: entrance.DoorLeaf1?.Id,
                    jobCommand: entranceCommand);

                // A null dialog result means the user cancelled, and then nothing is reprocessed
                // or saved.
                if (WindowManager.ShowDialog("UberEntranceViewer", request) == null)
                    return; // cancelled

                // All elevations are reprocessed, because the edited entrance may be placed on
                // several of them.
                await _appService.ProcessElevations();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                LoadEntrances();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Opens the frame editor for the entrance on the given panel. The entrance must exist in
        /// the job and have a frame; otherwise the user gets a message and nothing changes.
        /// </summary>
        private async void EditDoorFrame(int? panelNumber)
        {
            try
            {
                if (panelNumber.HasValue)
                {
                    // Fetch the door frame from the cache for the active elevation
                    var entranceCommand = ActiveElevation.ElevationCommands
                                                    .OfType<EntranceCommand>()
                                                    .FirstOrDefault(ec => ec.AppliesToPanel(panelNumber.Value));

                    if (entranceCommand == null)
                    {
                        _messageDialog.ShowMessage($"A door does not appear in panel {panelNumber}.");
                        return;
                    }

                    var entranceSystem = _appService.Job.Entrances.FirstOrDefault(en => en.Id == entranceCommand.EntranceId);

                    if (entranceSystem == null || entranceSystem.DoorFrame == null)
                    {
                        _messageDialog.ShowMessage("Invalid door frame");
                        return;
                    }

                    var doorFrame = entranceSystem.DoorFrame!;

                    // The command is passed so the editor knows which placement started the edit.
                    var request = new EditDoorFrameNavigationRequest(_appService.Job.VendorId, ModificationMode.Edit, ObjectScope.Job, doorFrame.Id, VendorObjectCopySource.Job, entranceId: entranceSystem.Id, jobCommand: entranceCommand!);
                    // The dialog returns the edited frame, or null on cancel, in which case the
                    // method returns before any processing.
                    var editedDoorFrame = (DoorFrame?)WindowManager.ShowDialog("EditDoorFrameView", request);
                    if (editedDoorFrame == null)
                    {
                        return;
                    }

                    // keep the size in sync with the door leaf
                    if (entranceSystem.DoorLeaf1 != null)
                    {
                        // Leaf opening sizes follow the returned frame. For example, a frame
                        // returned as 84 by 36 with a leaf at 80 by 36 gives the leaf an
                        // OpeningHeight of 84. Without a first leaf, nothing is synced.
                        if (entranceSystem.DoorLeaf1.OpeningHeight != editedDoorFrame.Height || entranceSystem.DoorLeaf1.OpeningWidth != editedDoorFrame.Width)
                        {
                            entranceSystem.DoorLeaf1.OpeningHeight = editedDoorFrame.Height;
                            entranceSystem.DoorLeaf1.OpeningWidth = editedDoorFrame.Width;
                        }
                    }

                    // Reprocesses and saves the whole job, then reloads the rows so they show the
                    // new sizes.
                    await _appService.ProcessElevations();
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                    LoadEntrances();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        private ICommand? _editDoorLeafCommand;
        /// <summary>
        /// Created on first use rather than in the constructor. It handles both adding and editing
        /// a leaf.
        /// </summary>
        public ICommand EditDoorLeafCommand => _editDoorLeafCommand ??= new DelegateCommand<int?>(AddOrEditDoorLeaf);

        /// <summary>
        /// Adds a first door leaf when the entrance has none and edits it when it has one. Both
        /// paths go through PromptUserAboutChangeImpact, so a shared entrance can be changed
        /// everywhere or copied for this elevation only.
        /// </summary>
        private async void AddOrEditDoorLeaf(int? panelNumber)
        {
            try
            {
                if (panelNumber.HasValue)
                {
                    // Fetch the door frame from the cache for the active elevation
                    var entranceCommand = ActiveElevation.ElevationCommands
                                                    .OfType<EntranceCommand>()
                                                    .FirstOrDefault(ec => ec.AppliesToPanel(panelNumber.Value));

                    if (entranceCommand == null)
                    {
                        _messageDialog.ShowMessage($"An entrance is not assigned to panel {panelNumber}.");
                        return;
                    }

                    var entranceSystem = _appService.Job.Entrances.FirstOrDefault(en => en.Id == entranceCommand.EntranceId);

                    if (entranceSystem == null)
                    {
                        _messageDialog.ShowMessage("The entrance definition was not found in the job.");
                        return;
                    }

                    var doorFrame = entranceSystem.DoorFrame;
                    if (doorFrame == null)
                    {
                        _messageDialog.ShowMessage("Entrance does not have a door frame assigned.");
                        return;
                    }

                    // A null leaf means add mode: the picker only offers leaves for this
                    // entrance's frame.
                    var doorLeaf = entranceSystem.DoorLeaf1;
                    if (doorLeaf == null)
                    {
                        // display a modal to select a door leaf then return the selected door leaf system
                        var request = new DoorLeavesPickerRequest(_appService.Job.VendorId, doorFrame);
                        // The picker returns the chosen leaf, or null on cancel.
                        var selectedDoorLeafSystem = (DoorLeaf?)WindowManager.ShowDialog("DoorLeavesPickerView", request);
                        if (selectedDoorLeafSystem == null)
                        {
                            return;
                        }

                        // Attaches the chosen leaf, either to the shared entrance or to a new
                        // copy. Cancel leaves the entrance unchanged.
                        var result = await PromptUserAboutChangeImpact(entranceCommand, selectedDoorLeafSystem);

                        if (result == ModalReturn.Cancel)
                        {
                            return;
                        }
                        if (result == ModalReturn.Yes)
                        {
                            // Since the _doorLeaveSystem was null before prompting the user, and the user responded "Yes" to creating a copy, we need to 
                            // assign that copy to the local doorLeaveSystem, otherwise the copy would get assigned to older doorLeaveSystem object, which
                            // would mean that the newly created copy would never get persisted to the database.
                            entranceSystem = _appService.Job.Entrances.FirstOrDefault(en => en.Id == entranceCommand.EntranceId);
                        }

                        // Makes sure the job data cache holds the parts the new leaf needs before
                        // the elevations are processed.
                        await _jobOperationsService.EnsureDoorLeafPartsAreInJob(_appService.JobDataCache, entranceSystem.DoorLeaf1);

                        // Blast out the update throughout the job
                        var impactedElevationsWithSharedDoorLeaf = _appService.Job.Elevations.Where(e => e.Commands.OfType<EntranceCommand>().Any(c => c.EntranceId == entranceSystem.Id));
                        // Marks every elevation that places this entrance as dirty, so
                        // ProcessElevations regenerates them with the added leaf.
                        impactedElevationsWithSharedDoorLeaf.ToList().ForEach(e => e.IsDirty = true);

                        await _appService.ProcessElevations();
                        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                        LoadEntrances();
                    }
                    else
                    {
                        // Edit mode: opens the leaf editor on the job's existing leaf. A null
                        // result means cancel.
                        var request = new EditDoorLeafNavigationRequest(_appService.Job.VendorId, ModificationMode.Edit, ObjectScope.Job, doorLeaf.Id, VendorObjectCopySource.Job, entranceId: entranceSystem.Id);
                        var editedDoorLeaf = (DoorLeaf?)WindowManager.ShowDialog("EditDoorLeafView", request);
                        if (editedDoorLeaf == null)
                        {
                            return;
                        }

                        // Passes the edited leaf, so a No or a single placement puts it straight
                        // onto the entrance, and a Yes puts it onto the new copy.
                        var result = await PromptUserAboutChangeImpact(entranceCommand, editedDoorLeaf);

                        if (result == ModalReturn.Cancel)
                        {
                            return;
                        }
                        // After Yes the command points at the copy, whose frame is the one to resize.
                        if (result == ModalReturn.Yes)
                        {
                            entranceSystem = _appService.Job.Entrances.FirstOrDefault(en => en.Id == entranceCommand.EntranceId);
                        }

                        // resize the opening per the new door leave sizes, if the user opted to save the changes applied to the door leaf
                        if (entranceSystem.DoorFrame.Height != editedDoorLeaf.OpeningHeight || entranceSystem.DoorFrame.Width != editedDoorLeaf.OpeningWidth)
                        {
                            // The frame takes on the leaf's opening size. For example, a leaf
                            // opening of 80 by 36 on an 84 by 36 frame sets the frame Height to
                            // 80.
                            entranceSystem.DoorFrame.Height = editedDoorLeaf.OpeningHeight;
                            entranceSystem.DoorFrame.Width = editedDoorLeaf.OpeningWidth;
                        }

                        // Rows are reloaded before processing starts, so the list shows the new
                        // sizes right away. Only the active elevation is then reprocessed and the
                        // job saved.
                        LoadEntrances();
                        await ExecuteAsyncAction(async () =>
                        {
                            await _appService.ProcessActiveElevation();
                            await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Applies a leaf choice (null means remove the leaf) to the entrance placed by
        /// entranceCommand and returns the user's answer. When the entrance is placed more than
        /// once, the user chooses: Yes makes a new entrance for this placement only, No changes the
        /// shared one and Cancel changes nothing. With a single placement the leaf is applied
        /// without asking and No is returned. Callers fetch the entrance again by the command's
        /// EntranceId after Yes.
        /// </summary>
        public async Task<ModalReturn> PromptUserAboutChangeImpact(EntranceCommand entranceCommand, DoorLeaf selectedDoorLeafSystem)
        {
            var entranceSystem = _appService.Job.Entrances.FirstOrDefault(en => en.Id == entranceCommand.EntranceId);

            // The elevations whose metadata lists this entrance, taken from the job data cache and
            // not from the job, are passed to the confirmation prompt.
            var elevationsReferencingEntrance = _appService.JobDataCache.Elevations
                .Where(e => e.Value.Metadata!.Entrances.Any(c => c.Id == entranceSystem.Id))
                .Select(k => k.Value)
                .Select(ec => ec.Model)
                .ToList()!;
            // Counts placements, not elevations. For example, one elevation with two doors using
            // the same entrance gives a list of one elevation but a count of 2, so the prompt is
            // still shown.
            int elevationsReferencingEntranceCount = _appService.JobDataCache.Elevations.Sum(e => e.Value.Metadata!.Entrances.Where(c => c.Id == entranceSystem.Id).Count())!;

            // ensure that the update operation doesn't change the selected entrance for any other elevation, only for that selected
            if (elevationsReferencingEntranceCount > 1)
            {
                var result = ConfirmElevationsImpactedModal(elevationsReferencingEntrance, entranceSystem);
                if (result == ModalReturn.Yes)
                {
                    // Update elevations that are referencing the entrance and has been edited with the new door frame
                    var activeElevationWrapper = ActiveElevation ?? throw new NullReferenceException("activeElevation was unexpectedly null while editing a job door frame.");

                    // The copy gets new ids for the entrance and its frame so it is stored as a
                    // separate object. The frame id is mirrored into DoorFrameId.
                    var newInSystemEntrance = entranceSystem.DeepCopy();
                    newInSystemEntrance.Id = ObjectId.GenerateNewId().ToString();
                    newInSystemEntrance.DoorFrame.Id = ObjectId.GenerateNewId().ToString();
                    newInSystemEntrance.DoorFrameId = newInSystemEntrance.DoorFrame.Id;

                    // A null leaf means the copy has no first leaf. This is the path
                    // DeleteDoorLeaf uses.
                    if (selectedDoorLeafSystem == null)
                    {
                        newInSystemEntrance.DoorLeaf1 = null;
                        newInSystemEntrance.DoorLeaf1Id = null;
                    }
                    else
                    {
                        // Makes a copy of the door leaf and assign it to those elevations that needs it. elevations already having 
                        // this door leaf assigned will keep it.
                        newInSystemEntrance.DoorLeaf1 = selectedDoorLeafSystem;
                        // The leaf object passed in becomes the copy's leaf and is given a new id
                        // itself, so the caller's object now carries that id as well.
                        newInSystemEntrance.DoorLeaf1.Id = ObjectId.GenerateNewId().ToString();
                        newInSystemEntrance.DoorLeaf1Id = newInSystemEntrance.DoorLeaf1.Id;
                    }

                    // The copy's second leaf also gets a new id, so it is separate from the one on
                    // the original entrance.
                    if (newInSystemEntrance.DoorLeaf2 != null)
                    {
                        newInSystemEntrance.DoorLeaf2.Id = ObjectId.GenerateNewId().ToString();
                        newInSystemEntrance.DoorLeaf2Id = newInSystemEntrance.DoorLeaf2.Id;
                    }

                    var elevationRequestingCopy = _appService.Job.Elevations.FirstOrDefault(e => e.Id == ActiveElevation?.Id);
                    if (entranceCommand != null)
                    {
                        // Repointing the command at the copy makes only this placement use it.
                        // Other placements keep the original entrance.
                        entranceCommand.EntranceId = newInSystemEntrance.Id;
                    }
                    // When a job entrance already has the copy's description, " - copy" is
                    // appended once. For example, "Front Door" becomes "Front Door - copy".
                    var copyHasAlreadyBeenCreated = _appService.Job.Entrances.FirstOrDefault(e => e.Description == newInSystemEntrance.Description);
                    if (copyHasAlreadyBeenCreated != null)
                    {
                        newInSystemEntrance.Description = newInSystemEntrance.Description + " - copy";
                    }

                    entranceSystem = newInSystemEntrance;

                    // The copy is added to the job's entrances, and the active elevation's model
                    // is rebuilt and processed so it picks up the new entrance right away.
                    _appService.Job.Entrances.Add(newInSystemEntrance);
                    activeElevationWrapper.UpdateModel();

                    await _appService.ProcessActiveElevation();
                }
                else if (result == ModalReturn.No)
                {
                    // No: the leaf is put on the shared entrance and in the job data cache, so
                    // every placement gets it.
                    entranceSystem!.DoorLeaf1 = selectedDoorLeafSystem;
                    entranceSystem!.DoorLeaf1Id = selectedDoorLeafSystem?.Id;
                    _appService?.JobDataCache?.UpdateEntranceDoorLeaf(entranceSystem!.Id, selectedDoorLeafSystem!);
                }

                return result;
            }

            // Single placement: the leaf is set or cleared directly, in both the job and the job
            // data cache, without any prompt.
            if (selectedDoorLeafSystem == null)
            {
                entranceSystem!.DoorLeaf1 = null;
                entranceSystem!.DoorLeaf1Id = null;
                _appService?.JobDataCache?.UpdateEntranceDoorLeaf(entranceSystem!.Id, null!);
            }
            else
            {
                entranceSystem!.DoorLeaf1 = selectedDoorLeafSystem;
                entranceSystem!.DoorLeaf1Id = selectedDoorLeafSystem.Id;
                _appService?.JobDataCache?.UpdateEntranceDoorLeaf(entranceSystem!.Id, selectedDoorLeafSystem);
            }
            return ModalReturn.No;
        }

        /// <summary>
        /// Builds the prompt listing at most five elevation identities. For example, seven
        /// elevations give five names and a moreCount of 2. The prompt also counts every
        /// EntranceCommand in those elevations that uses the entrance, and returns the user's
        /// answer.
        /// </summary>
        private ModalReturn ConfirmElevationsImpactedModal(List<Elevation> elevationsReferencingEntrance, Entrance? entranceSystem)
        {
            int commandsAffected = 0;
            foreach (var e in elevationsReferencingEntrance)
            {
                commandsAffected += e.Commands.OfType<EntranceCommand>().Count(c => c.EntranceId == entranceSystem.Id);
            }

            var elevationNames = elevationsReferencingEntrance
                .Take(5)
                .Select(e => (e.Code, e.Name));

            var moreCount = Math.Max(0, elevationsReferencingEntrance.Count - 5);

            var joinedNames = SharedSystemChangeImpact.JoinElevationIdentities(elevationNames, moreCount);

            var currentElevation = _appService?.ActiveElevation;
            return _messageDialog.PromptModal(
                SharedSystemChangeImpact.ForEntranceSystem(
                    commandsAffected,
                    joinedNames,
                    currentElevation?.Code,
                    currentElevation?.Name));
        }

        /// <summary>
        /// Public entry for replacing an existing EntranceCommand with an edited one that has the
        /// same Id. The elevation's generated sill receptor and vertical splice commands around the
        /// entrance are removed, then the elevation is rebuilt, processed and saved. Nothing
        /// happens without an active elevation.
        /// </summary>
        public async void UpdateAssemblyCommand(EntranceCommand entranceCommand)
        {
            if (ActiveElevation == null)
            {
                return;
            }

            // The edited command replaces the original by Id. It is added at the end of the list,
            // which does not affect the rows because LoadEntrances sorts them by StartPanel.
            var originalCommand = ActiveElevation.ElevationCommands.FirstOrDefault(c => c.Id == entranceCommand.Id);
            ActiveElevation.ElevationCommands.Remove(originalCommand);
            ActiveElevation.ElevationCommands.Add(entranceCommand);

            // Generated sill receptor commands are removed across the whole elevation, not only
            // within the entrance's span.
            SpliceCascades.RemoveGeneratedSillReceptorCommands(ActiveElevation);
            // Enumerable.Range takes a count as its second argument: the verticals from the span's
            // left edge to its right edge. For panels 3 to 4 this gives Range(2, 3), which is 2, 3, 4.
            List<int> secondPanelInAPair = Enumerable.Range(Math.Min(entranceCommand.StartPanel, entranceCommand.EndPanel) - 1, Math.Abs(entranceCommand.EndPanel - entranceCommand.StartPanel) + 2).ToList();
            // Only vertical splice commands on the verticals in the span computed above are
            // removed.
            SpliceCascades.RemoveGeneratedVerticalSpliceCommands(ActiveElevation, secondPanelInAPair);


            ActiveElevation.UpdateModel();
            await _appService.ProcessActiveElevation();
            await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
        }

        /// <summary>
        /// Moves centerlines back to where the latest drawing put the verticals, then processes and
        /// saves the elevation. DeleteEntrance and DeleteDoorLeaf call it after their own changes.
        /// </summary>
        private async void RefreshCenterlines()
        {
            // Works on clones, then clears the model's list and adds the clones back.
            var originalVerticals = ActiveElevation.Model.CenterLines.Select(x => (CenterLine)x.Clone()).ToList();
            // This filter holds the same clone objects as originalVerticals. Positions changed
            // through it show up when all clones, including those not in the drawing, are added
            // back below.
            var onlyInDrawingVerticals = originalVerticals.Where(x => !x.IsNotInDrawing).ToList();

            ActiveElevation.Model.CenterLines.Clear();
            // return back centerlines to their original position
            foreach (var centerLine in onlyInDrawingVerticals)
            {
                // The vertical positions come from the most recent DrawingFinishedEvent. If no
                // vertical with that number exists, the line keeps its position.
                var vm = Verticals.FirstOrDefault(x => x.VerticalNumber == centerLine.VerticalNumber)?.CenterX ?? centerLine.OriginalPosition;
                // For example, a centerline for vertical 3, when the latest drawing put vertical 3
                // at a CenterX of 120, gets an OriginalPosition of 120.
                centerLine.OriginalPosition = vm;
            }

            ActiveElevation.Model.CenterLines.AddRange(originalVerticals);
            await _appService.ProcessActiveElevation();
            await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
        }

        /// <summary>
        /// Undoes Activate: the highlight behavior is removed and all three subscriptions are
        /// dropped, so an inactive tab no longer reloads or reads drawings.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            CleanupEntranceHighlighting();
            _eventAggregator.GetEvent<ReloadEntrancesEvent>().Unsubscribe(LoadEntrances);
            _eventAggregator.GetEvent<DrawingFinishedEvent>().Unsubscribe(GetVerticalsInformation);
            _eventAggregator.GetEvent<FendeVio.Modules.Main.UI.Settings.EditorSettingsUpdatedEvent>().Unsubscribe(OnEditorSettingsUpdated);
        }

        /// <summary>
        /// Loads the rows and flags for the current elevation, starts highlighting, subscribes to
        /// reload, drawing-finished and settings events, and points help at the entrances page.
        /// Each subscription is removed again in Deactivate.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            LoadEntrances();
            IsEnabledAddCommand = HasValidMetadata();
            RefreshVisualEntranceEditorFlag();
            InitializeEntranceHighlighting();
            _eventAggregator.GetEvent<ReloadEntrancesEvent>().Subscribe(LoadEntrances);
            _eventAggregator.GetEvent<DrawingFinishedEvent>().Subscribe(GetVerticalsInformation);
            // UI thread, because the handler sets the bound IsBetaEnabled property.
            _eventAggregator.GetEvent<FendeVio.Modules.Main.UI.Settings.EditorSettingsUpdatedEvent>().Subscribe(OnEditorSettingsUpdated, ThreadOption.UIThread);
            ValidationMessage = null;
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(
                new HelpContextChangedEventArgs("/docs/tooltabs-entrances.md", "ToolTabChanged"));
        }

        /// <summary>
        /// The Add button's state is recomputed whenever metadata arrives or changes. Old
        /// highlights are cleared, then the current selection is highlighted again against the new
        /// metadata.
        /// </summary>
        protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);
            IsEnabledAddCommand = HasValidMetadata();

            // Clear entrance highlights when metadata changes (likely due to elevation switch)
            if (_entranceHighlightBehavior != null)
            {
                RefreshEntranceHighlightingForNewElevation();
            }

            // Refresh the selected entrance highlighting if there is one
            if (SelectedEntrance != null)
            {
                OnSelectedEntranceChanged();
            }
        }

        /// <summary>
        /// Keeps the MetaVertical data of every entity in the finished drawing. Entities with other
        /// data are ignored.
        /// </summary>
        private void GetVerticalsInformation(DrawingFinishedEventArgs args)
        {
           var verticalEntities = args.Entities.Where(x => x.EntityData is MetaVertical);
            Verticals = verticalEntities.Select(verticalEntity => verticalEntity.EntityData as MetaVertical).
                    Where(v => v != null).Cast<MetaVertical>().ToList();
        }
        
        /// <summary>
        /// On an elevation switch, highlights and the selection are cleared. The rows are rebuilt
        /// for the new elevation and the Add button is re-enabled only if its metadata is valid.
        /// </summary>
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);

            // Clear entrance highlights when switching elevations
            if (_entranceHighlightBehavior != null)
            {
                _entranceHighlightBehavior.ClearEntranceHighlights();
                // Clearing the selection goes through the setter, so OnSelectedEntranceChanged
                // runs whenever a row was selected.
                SelectedEntrance = null;
            }

            RefreshEntranceHighlightingForNewElevation();
            LoadEntrances();
            IsEnabledAddCommand = HasValidMetadata();
        }
        
        /// <summary>
        /// Rebuilds the rows from the active elevation's EntranceCommands, sorted by StartPanel.
        /// With no active elevation the list stays empty and IsPunchOpening keeps its old value.
        /// Errors are logged and shown, not thrown, leaving the rows built up to that point.
        /// </summary>
        internal void LoadEntrances()
        {
            try
            {
                Entrances.Clear();
                if (ActiveElevation != null)
                {
                    IsPunchOpening = ActiveElevation.IsPunchOpening;

                    foreach (var panel in ActiveElevation.ElevationCommands.OfType<EntranceCommand>().OrderBy(ec => ec.StartPanel).ToList())
                    {
                        var entrance = _appService.Job.Entrances.FirstOrDefault(e => e.Id == panel.EntranceId);
                        if (entrance != null && entrance.Description == null)
                        {
                            // This changes the job's own Entrance object, not only the row, so the
                            // next job save sends the placeholder.
                            entrance.Description = "No Description";// it can be null if legacy version save it
                        }
                        if (entrance != null)
                        {
                            // Commands whose entrance id is not among the job's entrances get no
                            // row.
                            Entrances.Add(new EntranceToolTabWrapper(entrance, panel));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Base-class hooks around async actions. In this class they only switch
        /// IsEnabledAddCommand off and then back on; HasValidMetadata is not consulted at that
        /// point.
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {
            IsEnabledAddCommand = false;
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledAddCommand = true;
        }
    }
}
