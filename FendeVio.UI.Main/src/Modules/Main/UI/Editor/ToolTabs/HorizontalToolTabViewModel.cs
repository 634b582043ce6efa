/*
 * Backs a docked tool tab that lists the active elevation's horizontal commands and lets the user
 * add, edit and delete them. LoadCommands copies the elevation's HorizontalCommandBase entries
 * into HorizontalCommands and the framing system's ExtentionMember assemblies into
 * HorizontalAssemblies. Once elevation metadata exists, it builds one HorizontalPositionWrapper
 * per command. Each wrapper's PropertyChanged goes to HorizontalWrapperPropertyChanged, which
 * writes the edit back, reprocesses the elevation and saves the job; handlers are detached
 * wherever wrappers are cleared or removed. The selected wrapper drives a highlight drawing
 * behavior that Activate registers and Deactivate removes, and add and edit requests navigate a
 * Prism region to a separate view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ValvoTec.Controls.Properties;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Horizontal;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    /// <summary>
    /// Relies on the ActiveToolViewModel base for ActiveElevation, ElevationMetadata,
    /// ExecuteAsyncAction and the activation hooks it overrides.
    /// </summary>
    public class HorizontalToolTabViewModel : ActiveToolViewModel, IPaneModel, INavigationAware, IRegionManagerAware
    {
        /// <summary>
        /// Pane placement and caption exposed through IPaneModel; the tab starts docked on the
        /// right.
        /// </summary>
        public DockState Position { get; set; } = DockState.DockedRight;
        public string Header { get; set; } = "Horizontals";

        // Services
        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialog _messageDialog;
        private readonly IErrorLogger _errorLogger;
        private readonly IApiClient _apiClient;
        /// <summary>
        /// Service that the highlight behavior is registered with while the tab is active.
        /// </summary>
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;

        // Drawing behaviors
        private HorizontalHighlightDrawingBehavior _horizontalHighlightBehavior;

        // Region Manager
        public IRegionManager RegionManager { get; set; }

        // Properties
        private Vendor _vendor;
        /// <summary>
        /// Holds the command objects enumerated from ActiveElevation.ElevationCommands, ordered
        /// top-down by Y, or by Count for spaced commands.
        /// </summary>
        private ObservableCollection<HorizontalCommandBase> _horizontalCommands;
        /// <summary>
        /// One wrapper per positioned or spaced command; each carries a subscription to
        /// HorizontalWrapperPropertyChanged that has to be removed before the wrapper is dropped,
        /// or a discarded wrapper keeps triggering reprocessing and saves.
        /// </summary>
        private ObservableCollection<HorizontalPositionWrapper> _horizontalWrappers;
        private HorizontalPositionWrapper _selectedHorizontalWrapper;
        /// <summary>
        /// ExtentionMember assemblies of the active elevation's framing system; each wrapper
        /// receives its own list copy when it is created.
        /// </summary>
        private ObservableCollection<FramingSystemAssembly> _horizontalAssemblies;
        /// <summary>
        /// Starts true, switched off while an async action runs and back on afterwards.
        /// </summary>
        private bool _isEnabledAddCommand = true;
        private DelegateCommand<string> _editHorizontalCommand;
        private DelegateCommand<string> _deleteHorizontalCommand;
        private DelegateCommand<string> _showAddHorizontalViewCommand;

        /// <summary>
        /// The local settings service and permission context go only to the base class; the
        /// collections start empty rather than null, so later Clear and AddRange calls always have
        /// a list to work on.
        /// </summary>
        public HorizontalToolTabViewModel(
            IAppService appService,
            IEventAggregator eventAggregator,
            IMessageDialog messageDialog,
            ILocalUserSettingsService localUserSettingsService,
            IErrorLogger errorLogger,
            IApiClient apiClient,
            IDrawingBehaviorsService drawingBehaviorsService,
            IEditorPermissionContext editorPermissionContext) : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
        {
            _appService = appService;
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
            _errorLogger = errorLogger;
            _apiClient = apiClient;
            _drawingBehaviorsService = drawingBehaviorsService;

            // Initialize properties
            HorizontalCommands = [];
            HorizontalWrappers = [];
            HorizontalAssemblies = [];
        }

        #region Drawing behaviors

        /// <summary>
        /// Creates the highlight behavior on first use and registers it only if the service does
        /// not already hold it, so a repeated Activate does not add it twice; it then clears any
        /// stale highlights.
        /// </summary>
        private void InitializeHorizontalHighlighting()
        {
            // Create the behavior if it doesn't exist
            if (_horizontalHighlightBehavior == null)
            {
                _horizontalHighlightBehavior = new HorizontalHighlightDrawingBehavior();
            }

            // Add the behavior to the drawing behaviors service if not already added
            if (!_drawingBehaviorsService.Contains(_horizontalHighlightBehavior))
            {
                _drawingBehaviorsService.AddBehavior(_horizontalHighlightBehavior);
            }
            
            RefreshHorizontalHighlightingForNewElevation();
        }
        
        /// <summary>
        /// Refreshes horizontal highlighting when a new elevation is loaded
        /// </summary>
        private void RefreshHorizontalHighlightingForNewElevation()
        {
            // The behavior is null while the tab is inactive, because
            // CleanupHorizontalHighlighting drops it.
            if (_horizontalHighlightBehavior != null)
            {
                // Clear existing highlights
                _horizontalHighlightBehavior.ClearHorizontalHighlights();
            }
        }

        /// <summary>
        /// Unregisters and drops the behavior so the next InitializeHorizontalHighlighting creates
        /// a fresh one; while it is null, selection changes draw nothing.
        /// </summary>
        private void CleanupHorizontalHighlighting()
        {
            // Remove the behavior from the drawing behaviors service
            if (_horizontalHighlightBehavior != null)
            {
                _drawingBehaviorsService.RemoveBehavior(_horizontalHighlightBehavior);
                _horizontalHighlightBehavior = null;
            }
        }

        #endregion

        #region Behaviors

        /// <summary>
        /// Filled by LoadCommands from the job, which fetches it by VendorId when the job has none
        /// yet.
        /// </summary>
        public Vendor Vendor
        {
            get { return _vendor; }
            set { SetProperty(ref _vendor, value); }
        }

        public ObservableCollection<HorizontalCommandBase> HorizontalCommands
        {
            get { return _horizontalCommands; }
            set { SetProperty(ref _horizontalCommands, value); }
        }

        public ObservableCollection<HorizontalPositionWrapper> HorizontalWrappers
        {
            get { return _horizontalWrappers; }
            set { SetProperty(ref _horizontalWrappers, value); }
        }

        public HorizontalPositionWrapper SelectedHorizontalWrapper
        {
            get => _selectedHorizontalWrapper;
            set
            {
                // SetProperty returns true only when the value actually changes, so selecting the
                // same wrapper again does not redraw.
                if (SetProperty(ref _selectedHorizontalWrapper, value))
                {
                    OnSelectedHorizontalChanged();
                }
            }
        }

        /// <summary>
        /// Highlights the selected wrapper, or clears highlights when the selection is null; it
        /// returns early while the behavior is unregistered or no elevation metadata is available.
        /// </summary>
        private void OnSelectedHorizontalChanged()
        {
            if (_horizontalHighlightBehavior == null || ElevationMetadata == null)
                return;

            if (SelectedHorizontalWrapper != null)
            {
                _horizontalHighlightBehavior.HighlightHorizontal(SelectedHorizontalWrapper);
            }
            else
            {
                _horizontalHighlightBehavior.ClearHorizontalHighlights();
            }
        }

        public ObservableCollection<FramingSystemAssembly> HorizontalAssemblies
        {
            get { return _horizontalAssemblies; }
            set { SetProperty(ref _horizontalAssemblies, value); }
        }

        public bool IsEnabledAddCommand
        {
            get { return _isEnabledAddCommand; }
            set { SetProperty(ref _isEnabledAddCommand, value); }
        }

        #endregion

        #region Activation / Deactivation

        public override void Activate()
        {
            base.Activate();

            // Nothing is loaded here without an active elevation; OnActiveElevationChanged also
            // calls LoadCommands when one is set.
            if (ActiveElevation != null)
            {
                // Make sure the 'Highlight' button is toggled off
                _eventAggregator.GetEvent<HighlightAllPanelsEvent>().Publish(new HighlightEventArgs { Highlight = false });

                // LoadCommands is async void, so Activate continues before the vendor lookup
                // inside it finishes.
                LoadCommands();
            }
            
            // Initialize horizontal highlighting
            InitializeHorizontalHighlighting();

            // Paired with the Unsubscribe in Deactivate, so framing system updates are handled
            // only while the tab is active.
            _eventAggregator.GetEvent<JobFramingSystemChangedEvent>().Subscribe(OnFramingSystemUpdated);

            // Tells the help system which help page belongs to this tab.
            _eventAggregator.GetEvent<FendeVio.Help.HelpContextChangedEvent>().Publish(new FendeVio.Help.HelpContextChangedEventArgs("/docs/tooltabs-horizontals.md", "ToolTabChanged"));
        }

        /// <summary>
        /// Detaches wrapper handlers and removes the highlight behavior before the base
        /// deactivation, so neither wrapper edits nor selection highlights act on an inactive tab.
        /// </summary>
        public override void Deactivate()
        {
            ClearHorizontalWrappers();
            CleanupHorizontalHighlighting();

            base.Deactivate();

            _eventAggregator.GetEvent<JobFramingSystemChangedEvent>().Unsubscribe(OnFramingSystemUpdated);
        }

        /// <summary>
        /// Reacts to a changed job framing system. Only when its Id matches the active elevation's
        /// framing system does the elevation take the new object and HorizontalAssemblies get
        /// refilled. ActiveElevationChangedEvent is published in every case that does not throw,
        /// even with no active elevation. Exceptions are logged without a message.
        /// </summary>
        private void OnFramingSystemUpdated(FramingSystem framingSystem)
        {
            try
            {
                if (ActiveElevation != null && ActiveElevation.FramingSystem.Id == framingSystem.Id)
                {
                    ActiveElevation.FramingSystem = framingSystem;
                    HorizontalAssemblies.Clear();
                    // Existing wrappers were built with a ToList copy of the assemblies, so they
                    // keep their earlier list after this refill.
                    HorizontalAssemblies.AddRange(framingSystem.Assemblies.Where(a => a.Type == AssemblyType.ExtentionMember));
                }

                _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(ActiveElevation);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: false);
            }
        }

        /// <summary>
        /// Reconciles the horizontals with the current assemblies. Commands whose AssemblyId is not
        /// among HorizontalAssemblies go through DeleteHorizontal, the remaining commands are
        /// re-sorted top-down, and the wrappers are rebuilt. Example: with assemblies A and B and
        /// commands using A, C and B, only the command using C is deleted.
        /// </summary>
        private void DeleteHorizontalCommandWithDeletedHorizontalAssemblies()
        {
            List<string> horizontalAssemblyIds = new List<string>();
            foreach (FramingSystemAssembly horizontalAssembly in HorizontalAssemblies)
            {
                horizontalAssemblyIds.Add(horizontalAssembly.Id);
            }

            // Gather invalid horizontals
            List<HorizontalCommandBase> invalidHorizontals = new List<HorizontalCommandBase>();

            // Gather valid horizontals
            List<HorizontalCommandBase> validHorizontals = new List<HorizontalCommandBase>();

            // Get the list of invalid horizontal commands
            foreach (HorizontalCommandBase horizontalCommand in HorizontalCommands)
            {
                if (!horizontalAssemblyIds.Contains(horizontalCommand.AssemblyId))
                {
                    invalidHorizontals.Add(horizontalCommand);
                }
                else
                {
                    validHorizontals.Add(horizontalCommand);
                }
            }

            // Delete all invalid horizontals
            foreach (HorizontalCommandBase horizontalCommand in invalidHorizontals)
            {
                // Each call removes its command and wrapper synchronously, but reprocessing and
                // saving resume after its first await, so they can still run after this method
                // returns.
                DeleteHorizontal(horizontalCommand.Id);
            }

            // Reorder valid horizontals in top-down order
            validHorizontals = validHorizontals.OrderByDescending(x => x is HorizontalCommand horizontalCommand ? horizontalCommand.Y : x is SpacedHorizontalCommand spacedHorizontalCommand ? spacedHorizontalCommand.Count : 0).ToList();
            HorizontalCommands.Clear();
            HorizontalCommands.AddRange(validHorizontals);
            HorizontalCommands.OrderByDescending(x => x is HorizontalCommand horiztonal ? horiztonal.Y : x is SpacedHorizontalCommand spacedHorizontalCommand ? spacedHorizontalCommand.Count : 0);

            // Clear the existing wrappers
            ClearHorizontalWrappers();

            // Recreate the wrappers with valid horizontal commands
            CreateHorizontalWrappersFromCommands(ElevationMetadata);
        }

        /// <summary>
        /// Appends wrappers without clearing first, so callers clear the list beforehand to avoid
        /// duplicates. HorizontalCommandBase subtypes other than the two handled here get no
        /// wrapper.
        /// </summary>
        private void CreateHorizontalWrappersFromCommands(ElevationMetadata metadata)
        {
            // Without metadata no wrappers are built and the list stays as the caller left it.
            if (metadata == null)
                return;

            foreach (HorizontalCommandBase horizontalCommandBase in HorizontalCommands)
            {
                if (horizontalCommandBase is HorizontalCommand horizontalCommand)
                {
                    // A positioned horizontal is shown at its Y, measured from the bottom of the
                    // elevation.
                    HorizontalPositionWrapper wrapper = new HorizontalPositionWrapper(horizontalCommand, horizontalCommand.Id, horizontalCommand.Y, "from the bottom of the elevation", horizontalCommand.Panels, metadata, horizontalCommand.AssemblyId, HorizontalAssemblies.ToList());
                    // Subscribing only after construction means the values passed to the
                    // constructor do not fire a save.
                    wrapper.PropertyChanged += HorizontalWrapperPropertyChanged; // Add event handler
                    HorizontalWrappers.Add(wrapper);
                }
                else if (horizontalCommandBase is SpacedHorizontalCommand spacedHorizontalCommand)
                {
                    // A spaced horizontal has no single position, so it gets 0 and the "every"
                    // phrasing instead.
                    HorizontalPositionWrapper wrapper = new HorizontalPositionWrapper(spacedHorizontalCommand, spacedHorizontalCommand.Id, 0, "every", spacedHorizontalCommand.Panels, metadata, horizontalCommandBase.AssemblyId, HorizontalAssemblies.ToList());
                    // Set before the subscription below, so initialising these values does not
                    // fire HorizontalWrapperPropertyChanged and start a reprocess and save.
                    wrapper.NumberOfEqualHorizontals = spacedHorizontalCommand.Count;
                    wrapper.IsEqualHorizontal = true;
                    wrapper.PropertyChanged += HorizontalWrapperPropertyChanged; // Add event handler
                    HorizontalWrappers.Add(wrapper);
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Save command to be called by the Ribbon button
        /// </summary>
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Command to edit the selected horizontal
        /// </summary>
        public DelegateCommand<string> EditHorizontalCommand => _editHorizontalCommand ?? (_editHorizontalCommand = new DelegateCommand<string>(EditHorizontal));

        /// <summary>
        /// Used to edit a horizontal
        /// </summary>
        private void EditHorizontal(string horizontalId)
        {
            // The command parameter is a wrapper Id; a null Id does nothing.
            if (horizontalId == null)
                return;

            // The matching wrapper, or null if no wrapper has that Id, travels to the add view as
            // the "request" navigation parameter.
            EditHorizontalCommandRequest request = new EditHorizontalCommandRequest(HorizontalWrappers.FirstOrDefault(hw => hw.Id == horizontalId));

            RegionManager.RequestNavigate("HorizontalToolTabRegion", "HorizontalToolTabAddView", result =>
            {
                if (result.Error != null)
                {
                }
            }, new NavigationParameters { { "request", request } });
        }

        /// <summary>
        /// Command to be called when removing the selected horizontal using the Horizontals ToolTab
        /// </summary>
        public DelegateCommand<string> DeleteHorizontalCommand => _deleteHorizontalCommand ?? (_deleteHorizontalCommand = new DelegateCommand<string>(DeleteHorizontal));

        /// <summary>
        /// Remove the highlighting box and all panels from UI as well as the elevation command that it corresponds to
        /// </summary>
        private async void DeleteHorizontal(string horizontalId)
        {
            try
            {
                // Deletion runs in this order: shift the lite and merge indexes, remove the
                // command from the elevation and from HorizontalCommands, detach and remove the
                // wrapper, rebuild the model, then reprocess and save inside ExecuteAsyncAction.
                if (horizontalId != null)
                {
                    // Save Position before removing
                    double position = HorizontalWrappers.FirstOrDefault(hw => hw.Id == horizontalId).Position;

                    // Modify lite index if lite is before added horizontal
                    if (ElevationMetadata != null && _appService.ActiveElevation != null
                        && HorizontalCommands.FirstOrDefault(hc => hc.Id == horizontalId) is HorizontalCommand)
                    {
                        // These shifts run before the command leaves ElevationCommands, because
                        // ShiftMergeIndex looks the horizontal up there and does nothing once it
                        // is gone; spaced horizontals skip both shifts.
                        ShiftLiteIndex(position, ElevationMetadata, _appService.ActiveElevation);
                        ShiftMergeIndex(position, ElevationMetadata, _appService.ActiveElevation, horizontalId);
                    }

                    // UI
                    ActiveElevation.ElevationCommands.Remove(ActiveElevation.ElevationCommands.FirstOrDefault(ec => ec.Id == horizontalId));
                    HorizontalCommands.Remove(HorizontalCommands.FirstOrDefault(ec => ec.Id == horizontalId));

                    // UI
                    var wrapper = HorizontalWrappers.FirstOrDefault(hw => hw.Id == horizontalId);
                    // Detached before removal so the dropped wrapper can no longer trigger saves.
                    wrapper.PropertyChanged -= HorizontalWrapperPropertyChanged; // Remove handler
                    HorizontalWrappers.Remove(wrapper);

                    // Model
                    ActiveElevation.UpdateModel();

                    // The elevation is processed before the job is saved, so the saved job
                    // contains the removal; publishing last lets subscribers pick up the processed
                    // elevation.
                    await ExecuteAsyncAction(async () =>
                    {
                        await _appService.ProcessElevation(ActiveElevation.Model);
                        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                        _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(_appService.ActiveElevation);
                    });
                }
            }
            catch (Exception exc)
            {
                // Uses the logger's default message behaviour, unlike the silent logging elsewhere
                // in this class.
                _errorLogger.Catch(exc);
            }
        }
        
        /// <summary>
        /// Lowers RowIndex by one for glass commands whose lites lie at or above the removed
        /// horizontal. Lites are grouped by GlassCommandId and only the first lite of each group is
        /// compared, using Y at or above the position. Commands with IsAddToElevation set are left
        /// alone. Example: removing a horizontal at 48 turns RowIndex 2 into 1 for a glass command
        /// whose first lite has Y 60, but not for one at Y 30.
        /// </summary>
        private void ShiftLiteIndex(double horizontalYPosition, ElevationMetadata elevationMetadata, ElevationWrapper elevationWrapper)
        {
            IEnumerable<GlassCommand> glassCommands = elevationWrapper.ElevationCommands.OfType<GlassCommand>();
            foreach (IGrouping<string, MetaLite> liteGroup in elevationMetadata.Lites
                .Where(lite => lite.GlassCommandId != null)
                .GroupBy(lite => lite.GlassCommandId))
            {
                GlassCommand glassCommand = glassCommands.Where(
                    command => command.Id == liteGroup.Key).FirstOrDefault();
                if (glassCommand != null && !glassCommand.IsAddToElevation
                    && liteGroup.First().Y >= horizontalYPosition)
                {
                    glassCommand.RowIndex--;
                }
            }
        }

        /// <summary>
        /// Adjusts merge commands whose FromPanel is among the removed horizontal's panels, or
        /// every merge command when Panels is null. If the merge source row's MaxY is at or above
        /// the removed position, FromHorizontal drops by one, and ToHorizontal too unless it is -1;
        /// for example, From 3 and To 4 become 2 and 3. Otherwise a merge whose ToHorizontal is the
        /// panel's last row index has it set to -1.
        /// </summary>
        private void ShiftMergeIndex(double horizontalYPosition, ElevationMetadata elevationMetadata, ElevationWrapper elevationWrapper, string horizontalId)
        {
            IEnumerable<MergeCommand> mergeCommands = elevationWrapper.ElevationCommands.OfType<MergeCommand>();
            HorizontalCommand horizontalCommand = elevationWrapper.ElevationCommands.OfType<HorizontalCommand>().FirstOrDefault(command => command.Id == horizontalId);
            int horizontalRows = elevationMetadata.HorizontalRows.Count;

            // Check if the horizontal command was found
            if (horizontalCommand != null)
            {
                foreach (MergeCommand mergeCommand in mergeCommands)
                {
                    // Check if the merge command affects the panels of the horizontal command
                    if (horizontalCommand.Panels == null || horizontalCommand.Panels.Any(
                        panel => mergeCommand.FromPanel == panel))
                    {
                        MetaPanel mergedFrom = elevationMetadata.Panels.FirstOrDefault(
                            panel => panel.Number == mergeCommand.FromPanel);
                        if (mergedFrom != null)
                        {
                            MetaHorizontal mergedFromHorizontal = mergedFrom.Horizontals.FirstOrDefault(
                                horizontal => horizontal.RowNumber == mergeCommand.FromHorizontal);
                            if (mergedFromHorizontal != null && mergedFromHorizontal.MaxY >= horizontalYPosition)
                            {
                                mergeCommand.FromHorizontal--;
                                // -1 is left unchanged, so the code treats it as a marker rather
                                // than a row number.
                                if (mergeCommand.ToHorizontal != -1)
                                {
                                    mergeCommand.ToHorizontal--;
                                }
                            }
                            else if (mergeCommand.ToHorizontal == mergedFrom.Horizontals.Count - 1)
                            {
                                mergeCommand.ToHorizontal = mergeCommand.ToHorizontal = -1;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Command to be called on the click of the Mullion
        /// Muntin Grid
        /// Existing
        /// buttons
        /// </summary>
        public DelegateCommand<string> ShowAddHorizontalViewCommand => _showAddHorizontalViewCommand ?? (_showAddHorizontalViewCommand = new DelegateCommand<string>(ShowAddHorizontalView, ActiveElevationHasMetadata));

        /// <summary>
        /// Verify the active elevation has meta data
        /// </summary>
        private bool ActiveElevationHasMetadata(string commandName)
        {
            // Both the app service and the base class must report an active elevation.
            string elevationId = _appService.ActiveElevation?.Id;
            if (ActiveElevation == null || elevationId == null)
            {
                return false;
            }
            // The add command is enabled only when the job data cache and elevation metadata exist
            // as well; LoadCommands raises CanExecuteChanged so this check runs again whenever the
            // elevation changes.
            return _appService.JobDataCache != null && ElevationMetadata != null;
        }

        /// <summary>
        /// Replaces the Add Panel Layout tool tab with Add Horizontal or
        /// Add Vertical depending on the button that was pressed on the Ribbon tool tab
        /// using the Prism RegionManager to attach the new view to another view.
        /// Sets the horizontal position in Add Horizontal or the vertical position in Add Vertical.
        /// </summary>
        private void ShowAddHorizontalView(string commandName)
        {
            NavigationParameters parameters = new NavigationParameters();
            // A null or empty name is not passed at all, so the add view then receives no
            // "commandName" parameter.
            if (!string.IsNullOrEmpty(commandName))
            {
                parameters.Add("commandName", commandName);
            }
            // Uses the same region and view as EditHorizontal, but without a request, so the view
            // opens for adding.
            RegionManager.RequestNavigate("HorizontalToolTabRegion", "HorizontalToolTabAddView", parameters);
        }

        private bool CanDrawElevation()
        {
            return ActiveElevation != null
                && ActiveElevation.Quantity > 0
                && ActiveElevation.NumberOfPanels > 0
                && ActiveElevation.OriginalWidth > 0
                && ActiveElevation.OriginalHeight > 0;
        }

        #endregion

        #region Misc

        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            // The base runs first, so ActiveElevation already refers to the new elevation when
            // LoadCommands runs below.
            base.OnActiveElevationChanged(elevationWrapper);
            
            // Clear any existing horizontal highlights when switching elevations
            if (_horizontalHighlightBehavior != null)
            {
                _horizontalHighlightBehavior.ClearHorizontalHighlights();
                // Setting null runs OnSelectedHorizontalChanged, which clears only when metadata
                // exists; the explicit clear above covers the case without metadata.
                SelectedHorizontalWrapper = null; // This will trigger the null case
            }
            
            // Refresh highlighting for the new elevation
            RefreshHorizontalHighlightingForNewElevation();
            
            LoadCommands();
        }
        
        /// <summary>
        /// After metadata is regenerated, old highlights are cleared and the current selection, if
        /// any, is drawn again against the new metadata.
        /// </summary>
        protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);
            
            // Refresh horizontal highlighting when new metadata is generated
            if (_horizontalHighlightBehavior != null)
            {
                RefreshHorizontalHighlightingForNewElevation();
            }
            
            
            // Re-apply any selected horizontal highlighting if there is one
            if (SelectedHorizontalWrapper != null)
            {
                OnSelectedHorizontalChanged();
            }
        }

        /// <summary>
        /// Empties all three lists, re-evaluates the add command, then refills everything from the
        /// active elevation. Wrappers are built only when metadata exists. A missing Job or
        /// JobDataCache throws, and the catch logs it silently, leaving commands and assemblies
        /// filled but no wrappers and no vendor. The vendor is fetched by VendorId once and stored
        /// on the job, so later loads reuse it.
        /// </summary>
        private async void LoadCommands()
        {
            try
            {
                ClearHorizontalWrappers();
                HorizontalCommands.Clear();
                HorizontalAssemblies.Clear();
                // Lets bound controls query ActiveElevationHasMetadata again now that the
                // elevation may have changed.
                ShowAddHorizontalViewCommand.RaiseCanExecuteChanged();

                if (ActiveElevation != null)
                {
                    // Uses the same top-down key as the other sorts: Y for positioned horizontals,
                    // Count for spaced ones.
                    IEnumerable<HorizontalCommandBase> horizontalCommands = ActiveElevation.ElevationCommands.OfType<HorizontalCommandBase>().OrderByDescending(x => x is HorizontalCommand horizontalCommand ? horizontalCommand.Y : x is SpacedHorizontalCommand spacedHorizontalCommand ? spacedHorizontalCommand.Count : 0);
                    HorizontalCommands.AddRange(horizontalCommands);

                    if (ActiveElevation.FramingSystem != null)
                    {
                        HorizontalAssemblies.AddRange(ActiveElevation.FramingSystem.Assemblies.Where(a => a.Type == AssemblyType.ExtentionMember).ToList());
                    }

                    if (_appService.Job == null)
                    {
                        throw new ArgumentNullException("Job cannot be null in OnActiveElevationChanged");
                    }
                    else if (_appService.JobDataCache == null)
                    {
                        throw new ArgumentNullException("JobDataCache cannot be null in OnActiveElevationChanged");
                    }
                    else if (ElevationMetadata != null)
                    {
                        ClearHorizontalWrappers();
                        CreateHorizontalWrappersFromCommands(ElevationMetadata);

                        MarkInvalidHorizontalCommands();
                    }

                    if (_appService.Job.Vendor == null)
                    {
                        // The method yields at this await; Vendor and Job.Vendor are set only when
                        // the fetch completes.
                        Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                        _appService.Job.Vendor = Vendor;
                    }
                    else
                    {
                        Vendor = _appService.Job.Vendor;
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: false);
            }
        }

        /// <summary>
        /// Only changes to Position, NumberOfEqualHorizontals or AssemblyId are persisted; every
        /// other property change is ignored. The wrapper writes itself back and the model is
        /// flagged dirty, then the active elevation is reprocessed and the job saved. Failures are
        /// logged without a message.
        /// </summary>
        private async void HorizontalWrapperPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ActiveElevation == null)
                return;
            
            if (e.PropertyName == nameof(HorizontalPositionWrapper.Position) ||
                e.PropertyName == nameof(HorizontalPositionWrapper.NumberOfEqualHorizontals) ||
                e.PropertyName == nameof(HorizontalPositionWrapper.AssemblyId))
            {
                if (sender is HorizontalPositionWrapper wrapper)
                {
                    // Save wrapper info back to model
                    wrapper.SaveToModel();
                    
                    // Marks the model as changed without rebuilding it, so the wrappers and their
                    // subscriptions stay in place.
                    ActiveElevation.Model.IsDirty = true;
                    
                    // Don't call ActiveElevation.UpdateModel() as it would recreate the wrapper
                    
                    // Trigger elevation reprocessing
                    try
                    {
                        await _appService.ProcessActiveElevation();
                        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                    }
                    catch (Exception ex)
                    {
                        _errorLogger.Catch(ex, showMessage: false);
                    }
                }
            }
        }

        /// <summary>
        /// Unhooks every wrapper before clearing so none of them can trigger saves afterwards; does
        /// nothing when the list is null or already empty.
        /// </summary>
        private void ClearHorizontalWrappers()
        {
            if (HorizontalWrappers != null && HorizontalWrappers.Count > 0)
            {
                // Remove event handlers
                foreach (var wrapper in HorizontalWrappers)
                {
                    wrapper.PropertyChanged -= HorizontalWrapperPropertyChanged;
                }
                HorizontalWrappers.Clear();
            }
        }

        private void MarkInvalidHorizontalCommands()
        {
        }

        /// <summary>
        /// Disables controls while an async command is executing to prevent changes to the elevation
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {
            // Stays false until EnableControlsAfterAsyncActionExecute runs.
            IsEnabledAddCommand = false;
        }

        /// <summary>
        /// Enables controls after an async command is executed
        /// </summary>
        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledAddCommand = true;
        }

        #endregion
    }
}
