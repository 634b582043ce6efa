/*
 * View model for the merges tool tab. It mirrors the active elevation's MergeCommand entries as
 * MergeDataRow rows, flags rows whose Id appears in the metadata's invalid commands, and resolves
 * the job's vendor. Activate, OnActiveElevationChanged and OnActiveElevationMetadataChanged all
 * reload the rows through LoadItems. A highlight drawing behavior is installed on Activate and
 * removed on Deactivate, and while it exists a change of SelectedMerge drives it. Merges are
 * removed in two ways: a row's DeleteCommand rewrites the model's merge commands from Merges
 * through SaveMerges, and the deletion view installs a selection behavior whose lite clicks remove
 * the matching command directly.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Windows.Controls.Docking;
using FendeVio.Core.Processing;
using Telerik.Windows.Data;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Help;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge
{
    public class MergeToolTabViewModel : ActiveToolViewModel, IPaneModel, IWindowManagerAware, IRegionManagerAware, INavigationAware
    {
        private readonly IAppService _appService;
        private readonly IMessageDialog _messageDialog;
        private readonly IApiClient _apiClient;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        /// <summary>
        /// Created lazily by InitializeMergeHighlighting and set back to null by
        /// CleanupMergeHighlighting; while it is null, OnSelectedMergeChanged returns without
        /// drawing anything.
        /// </summary>
        private MergeHighlightDrawingBehavior _mergeHighlightBehavior;
        
        // Initialize merge highlight behavior
        private void InitializeMergeHighlighting()
        {
            // Keeps the existing instance across repeated Activate calls, so only one highlight
            // behavior object exists at a time.
            if (_mergeHighlightBehavior == null)
            {
                _mergeHighlightBehavior = new MergeHighlightDrawingBehavior();
            }
            
            // The Contains check stops the same instance from being registered twice, and it
            // re-registers the instance after SaveMerges or ShowDeleteView have called RemoveAll.
            if (!_drawingBehaviorsService.Contains(_mergeHighlightBehavior))
            {
                _drawingBehaviorsService.AddBehavior(_mergeHighlightBehavior);
            }
            
            // Leaves the tab in a known state, with no highlight drawn and no merge selected.
            RefreshMergeHighlightingForNewElevation();
        }
        
        // Refresh merge highlighting when switching elevations
        private void RefreshMergeHighlightingForNewElevation()
        {
            // Highlights are cleared before the selection is reset; if SelectedMerge was already
            // null, SetProperty reports no change and OnSelectedMergeChanged does not run a second
            // time.
            if (_mergeHighlightBehavior != null)
            {
                // Clear any existing highlighting
                _mergeHighlightBehavior.ClearMergeHighlights();
                
                // Clear selected merge
                SelectedMerge = null;
            }
        }
        
        // Cleanup merge highlighting when deactivating
        private void CleanupMergeHighlighting()
        {
            if (_mergeHighlightBehavior != null)
            {
                _drawingBehaviorsService.RemoveBehavior(_mergeHighlightBehavior);
                // Dropping the reference makes the next InitializeMergeHighlighting build a new
                // behavior, and it disables highlighting until then.
                _mergeHighlightBehavior = null;
            }
        }
        public string Header { get; set; } = "Merges";
        /// <summary>
        /// LoadItems rebuilds this list from the model, and SaveMerges then treats it as the source
        /// of truth, writing every row's Model back into the elevation in list order.
        /// </summary>
        public ObservableCollection<MergeDataRow> Merges { get; set; } = new ObservableCollection<MergeDataRow>();
        public ObservableCollection<HorizontalCommand> HorizontalCommands { get; set; } = new ObservableCollection<HorizontalCommand>();

        /// <summary>
        /// Toggled by DisableControlsOnAsyncActionExecute and EnableControlsAfterAsyncActionExecute
        /// around async work.
        /// </summary>
        private bool _isEnabledAddCommand = true;



        /// <summary>  
        /// Initializes a new instance of the <see cref="MergeToolTabViewModel"/> class.  
        /// </summary>  
        /// <param name="appService">The AppService instance</param>  
        public MergeToolTabViewModel(IAppService appService, IEventAggregator eventAggregator, IMessageDialog messageDialog, ILocalUserSettingsService localUserSettingsService, IApiClient apiClient, IDrawingBehaviorsService drawingBehaviorsService, IEditorPermissionContext editorPermissionContext)
        : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, null)
        {
            _appService = appService;
            _messageDialog = messageDialog;
            _apiClient = apiClient;
            _drawingBehaviorsService = drawingBehaviorsService;



            


            Position = DockState.DockedBottom;
        }

       

        public DockState Position { get; set; }
        /// <summary>
        /// The initializer only silences null warnings, so this must be assigned from outside
        /// before ShowAddView runs.
        /// </summary>
        public IRegionManager RegionManager { get; set; } = null!;

        public IWindowManager WindowManager { get; set; } = null!;

        


        private Vendor _vendor;
        /// <summary>
        /// Filled at the end of LoadItems, either from the job or from the vendors API.
        /// </summary>
        public Vendor Vendor
        {
            get
            {
                return _vendor;
            }
            set
            {
                SetProperty(ref _vendor, value);
            }
        }

        /// <summary>  
        /// Indicates whether selection mode is active.  
        /// </summary>  
        private bool _isSelectionMode;
        public bool IsSelectionMode
        {
            get => _isSelectionMode;
            set
            {
                SetProperty(ref _isSelectionMode, value);
            }
        }

        public bool IsEnabledAddCommand
        {
            get => _isEnabledAddCommand;
            set
            {
                SetProperty(ref _isEnabledAddCommand, value);
            }
        }

        /// <summary>  
        /// Indicates whether the merges list is empty.  
        /// </summary>  
        private bool _isMergesListEmpty;
        /// <summary>
        /// Recomputed at the end of LoadItems and again inside SaveMerges after processing.
        /// </summary>
        public bool IsMergesListEmpty
        {
            get => _isMergesListEmpty;
            set => SetProperty(ref _isMergesListEmpty, value);
        }

        /// <summary>  
        /// Indicates whether a new merge is currently being added.  
        /// </summary>  
        private bool _isAddingNewMerge;
        public bool IsAddingNewMerge
        {
            get => _isAddingNewMerge;
            set => SetProperty(ref _isAddingNewMerge, value);
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                SetProperty(ref _isBusy, value);
            }
        }

        private bool _elevationHasMetadata;
        /// <summary>
        /// Reset to false when the elevation changes, then set to true by LoadItems, by a metadata
        /// change that carries metadata, or by ActiveElevationHasMetadata. It is the gate that
        /// ShowAddViewCommand checks.
        /// </summary>
        public bool ElevationHasMetadata
        {
            get
            {
                return _elevationHasMetadata;
            }
            set
            {
                SetProperty(ref _elevationHasMetadata, value);
            }
        }

        private string _busyMessage;
        public string BusyMessage
        {
            get
            {
                return _busyMessage;
            }
            set
            {
                SetProperty(ref _busyMessage, value);
            }
        }

        /// <summary>
        /// Cleared after DeleteExistingMerge removes a merge.
        /// </summary>
        private ObservableCollection<MetaLite> _selectedLites = new ObservableCollection<MetaLite>();
        public ObservableCollection<MetaLite> SelectedLites { get => _selectedLites; set => SetProperty(ref _selectedLites, value);}
        
        public List<MetaVertical> Verticals { get; set; }

        /// <summary>
        /// Indicates whether the current elevation has merges that can't be placed on the drawing.  If true, a warning should be displayed.
        /// </summary>
        private bool _hasInvalidMerges;
        public bool HasInvalidMerges
        {
            get
            {
                return _hasInvalidMerges;
            }
            set
            {
                SetProperty(ref _hasInvalidMerges, value);
            }
        }

        private MergeDataRow _newMerge;
        public MergeDataRow NewMerge
        {
            get
            {
                return _newMerge;
            }
            set
            {
                SetProperty(ref _newMerge, value);
            }
        }

        private MergeDataRow _selectedMerge;
        public MergeDataRow SelectedMerge 
        { 
            get => _selectedMerge;
            set
            {
                // SetProperty returns true only when the value actually changes, so assigning the
                // same row again does not redraw its highlight.
                if (SetProperty(ref _selectedMerge, value))
                {
                    OnSelectedMergeChanged();
                }
            }
        }

        /// <summary>
        /// Applies the current selection to the highlight behavior, and does nothing until both the
        /// behavior and the elevation metadata exist.
        /// </summary>
        private void OnSelectedMergeChanged()
        {
            // Don't do anything if merge highlighting isn't initialized or elevation isn't loaded
            if (_mergeHighlightBehavior == null || ElevationMetadata == null)
            {
                return;
            }

            // A null selection, or a row without a model, clears every highlight rather than
            // leaving the last one drawn.
            if (SelectedMerge?.Model != null)
            {
                _mergeHighlightBehavior.HighlightMerge(SelectedMerge.Model);
            }
            else
            {
                _mergeHighlightBehavior.ClearMergeHighlights();
            }
        }



        /// <summary>
        /// The flag is reset before the base call, and CanExecute is raised straight after, so the
        /// add button is disabled until LoadItems or a metadata change sets the flag again.
        /// Highlights and the selection are cleared only after the load finishes.
        /// </summary>
        public override async void OnActiveElevationChanged(ElevationWrapper elevation)
        {
            ElevationHasMetadata = false;
            base.OnActiveElevationChanged(elevation);
            ShowAddViewCommand.RaiseCanExecuteChanged();

            await LoadItems(elevation);
           
            // Refresh merge highlighting for the new elevation
            RefreshMergeHighlightingForNewElevation();
        }

        public override async void Activate()
        {
            base.Activate();
            ShowAddViewCommand.RaiseCanExecuteChanged();
            // Points the help system at the merges page when this tab becomes active.
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs("/docs/tooltabs-merges.md", "ToolTabChanged"));

            if (!ElevationHasMetadata)
            {
                ElevationHasMetadata = false;
            }

            // Initialize merge highlighting when tab becomes active
            InitializeMergeHighlighting();
            
            // Only load merges if there's an active elevation
            if (ActiveElevation != null)
            {
                // With no active elevation, the rows from the previous load stay in place.
                await LoadItems(ActiveElevation);
            }
        }

        protected override async void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);

            // Only load merges if there's an active elevation
            if (ActiveElevation == null || ActiveElevation.Model == null)
            {
                return;
            }

            // LoadItems replaces this collection again from elevation.ElevationCommands, or clears
            // it if there is no job.
            HorizontalCommands = new ObservableCollection<HorizontalCommand>(ActiveElevation.Model.Commands.OfType<HorizontalCommand>().ToList());
            await LoadItems(ActiveElevation);

            // Refresh merge highlighting after metadata changes (e.g., after drag & drop)
            if (args.ElevationMetadata != null)
            {
                // The event itself carries metadata here, so the flag is set without waiting for
                // LoadItems.
                ElevationHasMetadata = true;

                // Reinitialize highlighting if not already done
                if (_mergeHighlightBehavior == null)
                {
                    InitializeMergeHighlighting();
                }
                else
                {
                    // Refresh highlighting for new/updated metadata
                    // This will clear any stale highlights and re-apply for the selected merge
                    RefreshMergeHighlightingForNewElevation();
                }
                
                // If there's already a selected merge, apply its highlight now that metadata is available
                // This handles the case where a merge was selected before metadata loaded
                if (SelectedMerge?.Model != null)
                {
                    OnSelectedMergeChanged();
                }
            }
        }

        /// <summary>
        /// Rebuilds Merges from elevation.Model.Commands, flags invalid rows and resolves the
        /// vendor. It needs a non-null elevation.Model once the elevation and the job have passed
        /// the null check.
        /// </summary>
        private async Task LoadItems(ElevationWrapper elevation)
        {
            // With no elevation or no job, both lists are emptied, so the tab shows nothing rather
            // than rows from a previous elevation.
            if (elevation == null || _appService.Job == null)
            {
                HorizontalCommands.Clear();
                Merges.Clear();
                return;
            }

            // Built from the wrapper's ElevationCommands, not from Model.Commands.
            HorizontalCommands = new ObservableCollection<HorizontalCommand>(elevation.ElevationCommands.OfType<HorizontalCommand>().ToList());

            Merges.Clear();

            // Check for metadata availability - both FramingSystem and ElevationMetadata
            if (elevation.FramingSystem != null && ElevationMetadata != null)
            {
                // Only ever sets the flag to true; a missing framing system or missing metadata
                // leaves the earlier value in place.
                ElevationHasMetadata = true;
            }
            
            // Always load merges from the model, regardless of metadata availability
            foreach (var modelMerge in elevation.Model.Commands.OfType<MergeCommand>())
            {
                // Merges was just cleared, so this skips only those model commands that are Equal
                // to one already added in this loop.
                if (!Merges.Any(x => x.Model.Equals(modelMerge)))
                {
                    Merges.Add(new MergeDataRow(modelMerge));
                }
            }

            // Remove any merges that are no longer in the model
            var staleMerges = new List<MergeDataRow>();
            // Stale rows are gathered in a separate list first, because removing items from an
            // ObservableCollection while enumerating it throws InvalidOperationException.
            foreach (var row in Merges)
            {
                if (!elevation.Model.Commands.OfType<MergeCommand>().Contains(row.Model))
                {
                    staleMerges.Add(row);
                }
            }
            foreach (var stale in staleMerges)
            {
                Merges.Remove(stale);
            }

            // Invalid commands are matched by Id, not by Equals. For example, an invalid
            // MergeCommand with Id 7 flags the row whose Model.Id is 7, even if the two objects
            // are different instances.
            List<MergeCommand> invalidMerges = ElevationMetadata?.InvalidCommands?.OfType<MergeCommand>().ToList();
            HasInvalidMerges = invalidMerges?.Any() ?? false;
            // Mark merges that are in invalid commands — they exist in the model but couldn't be placed on the drawing
            if (HasInvalidMerges)
            {
                foreach (var invalidMerge in invalidMerges)
                {
                    // FirstOrDefault flags only the first row with that Id.
                    var matchingMerge = Merges.FirstOrDefault(x => x.Model.Id == invalidMerge.Id);
                    if (matchingMerge != null)
                    {
                        matchingMerge.IsNotInDrawing = true;
                    }
                }
            }

            // Snapshotting, clearing and re-adding the same rows raises a reset notification
            // followed by add notifications, after the IsNotInDrawing flags have been set.
            List<MergeDataRow> copyMerges = new List<MergeDataRow>();
            copyMerges.AddRange(Merges); 
            Merges.Clear(); 
            Merges.AddRange(copyMerges);

            IsMergesListEmpty = Merges.Count == 0;



            // The vendor is fetched by VendorId only once and then stored on the job, so later
            // loads reuse it without another API call.
            if (_appService.Job.Vendor != null)
            {
                Vendor = _appService.Job.Vendor;
            }
            else
            {
                Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                _appService.Job.Vendor = Vendor;
            }


        }


        
        private DelegateCommand<MergeDataRow> _deleteCommand;
        public DelegateCommand<MergeDataRow> DeleteCommand
        {
            get
            {
                // Created on first access and then reused.
                return _deleteCommand ??= new DelegateCommand<MergeDataRow>(DeleteCommandAction);
            }
        }

        /// <summary>
        /// The selection behavior is unregistered, and its handler is detached before the reference
        /// is dropped, so DeleteExistingMerge stops receiving its events.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            if (mergeSelectionDrawingBehavior != null)
            {
                _drawingBehaviorsService.RemoveBehavior(mergeSelectionDrawingBehavior);
                mergeSelectionDrawingBehavior.SelectedLitesChanged -= DeleteExistingMerge;
                mergeSelectionDrawingBehavior = null;
            }
            // Cleanup merge highlighting
            CleanupMergeHighlighting();
            HintMessage = null;
        }

        /// <summary>
        /// A null row is ignored. Otherwise the row leaves Merges, and SaveMerges writes the
        /// remaining rows back to the elevation.
        /// </summary>
        private void DeleteCommandAction(MergeDataRow merge)
        {
            if(merge is null)
            { 
                return; 
            }
            Merges.Remove(merge);
            SaveMerges();
        }



       /// <summary>
       /// Replaces every MergeCommand in both Model.Commands and ElevationCommands with the models
       /// of the current Merges rows, then processes the elevation and patches the job inside
       /// ExecuteAsyncAction. It requires a non-null ActiveElevation. Removing all drawing
       /// behaviors afterwards also unregisters the highlight behavior, while the field keeps its
       /// reference.
       /// </summary>
       public async void SaveMerges()
        {
            // ToList takes a snapshot, so commands can be removed from the collection being read.
            foreach (var merge in ActiveElevation.Model.Commands.OfType<MergeCommand>().ToList())
            {
                ActiveElevation.Model.Commands.Remove(merge);
                ActiveElevation.ElevationCommands.Remove(merge);
            }

            foreach (var merge in Merges)
            {
                ActiveElevation.Model.Commands.Add(merge.Model);
                ActiveElevation.ElevationCommands.Add(merge.Model);
            }

            ActiveElevation.UpdateModel();

            await ExecuteAsyncAction (async () =>
            {
                await _appService.ProcessElevation(this.ActiveElevation.Model);
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                IsMergesListEmpty = Merges.Count == 0;
                // Announces the same elevation again, so subscribers pick up the reprocessed
                // model.
                _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(ActiveElevation);
            });
            _drawingBehaviorsService.RemoveAll();
            IsBusy = false;
        }

        /// <summary>
        /// The argument is not used; every row in Merges is saved.
        /// </summary>
        public void SaveMerge(MergeDataRow centerLine)
        {
            SaveMerges();
        }

        
        private DelegateCommand _cancelAddingMergeCommand;
      
        public DelegateCommand CancelAddingMergeCommand
        {
            get
            {
                return _cancelAddingMergeCommand ??= new DelegateCommand(CancelAddingMergeCommandAction);
            }
        }

        /// <summary>
        /// Acts only while selection mode is on: it switches the mode off and publishes the cancel
        /// event. Any exception is shown in the message dialog.
        /// </summary>
        private void CancelAddingMergeCommandAction()
        {
            try
            {
                if (IsSelectionMode)
                {
                    IsSelectionMode = false;
                    _eventAggregator.GetEvent<CancelMergeSelectionEvent>().Publish();
                }
            }
            catch (Exception ex)
            {
                _messageDialog.ShowException(ex);
            }
        }

        private DelegateCommand _showAddViewCommand;
        public DelegateCommand ShowAddViewCommand
        {
            get
            {
                // ActiveElevationHasMetadata is the can-execute predicate; RaiseCanExecuteChanged
                // in Activate and OnActiveElevationChanged makes the button re-evaluate it.
                return _showAddViewCommand ??= new DelegateCommand(ShowAddView, ActiveElevationHasMetadata);
            }
        }

        public void ShowAddView()
        {
            NavigationParameters parameters = new NavigationParameters();
            // Passes deletionMode as false to MergeToolTabAddView when it is navigated into
            // MergeToolTabRegion.
            parameters.Add("deletionMode", false);
            RegionManager.RequestNavigate("MergeToolTabRegion", "MergeToolTabAddView", NavigationCompleted, parameters);
        }

        /// <summary>
        /// Decides whether the add command may run. A set flag wins at once. A missing active
        /// elevation in either this view model or the app service returns false. Otherwise a
        /// non-null JobDataCache sets the flag, so later evaluations take the first branch, while
        /// this call's result still depends on whether ElevationMetadata is null.
        /// </summary>
        private bool ActiveElevationHasMetadata()
        {
            string elevationId = this._appService.ActiveElevation?.Id;

            if (ElevationHasMetadata)
            {
                return true;
            }
            else if (ActiveElevation == null || elevationId == null)
            {
                return false;
            }
            else
            {
                if (_appService.JobDataCache != null)
                {
                    this.ElevationHasMetadata = true;
                    return ElevationMetadata != null;
                }
                else
                {
                    return false;
                }
            }
        }


        private DelegateCommand _showDeleteViewCommand;
        public DelegateCommand ShowDeleteViewCommand
        {
            get
            {
                return _showDeleteViewCommand ??= new DelegateCommand(ShowDeleteView);
            }
        }

        /// <summary>
        /// Non-null only while the deletion view is active; Deactivate and DeleteExistingMerge
        /// check it.
        /// </summary>
        MergeSelectionDrawingBehavior mergeSelectionDrawingBehavior;

        /// <summary>
        /// Builds a new selection behavior in deletion mode and makes it the only registered
        /// behavior, which also removes the highlight behavior from the service.
        /// </summary>
        public void ShowDeleteView()
        {
            mergeSelectionDrawingBehavior = new MergeSelectionDrawingBehavior();
            mergeSelectionDrawingBehavior.SelectedLitesChanged += DeleteExistingMerge;
            mergeSelectionDrawingBehavior.DeletionMode = true;
            _drawingBehaviorsService.RemoveAll();
            _drawingBehaviorsService.AddBehavior(mergeSelectionDrawingBehavior);
        }

        /// <summary>
        /// Handles a lite click from the selection behavior. Missing data is raised as
        /// NullReferenceException and reported through the message dialog. If a matching merge is
        /// found, its command is removed and the elevation is reprocessed and saved; if none
        /// matches, nothing changes.
        /// </summary>
        public async void DeleteExistingMerge(object sender, LiteSelectionChangedEventArgs e)
        {
            try
            {
                // An empty SelectedLites list throws here, and is reported below.
                MetaLite selectedLite = e.SelectedLites[0];
                if(_appService.ActiveElevation == null)
                {
                    throw new NullReferenceException("ActiveElevation");
                }
                if (selectedLite.BottomHorizontal == null)
                {
                    throw new NullReferenceException("BottomHorizontal");
                }
                if (selectedLite.TopHorizontal == null)
                {
                    throw new NullReferenceException("TopHorizontal");
                }

                /* Get a merge that is connected to at least one of the horizontals that bound the lite. */

                ElevationCommand merge = null;
                // The loop does not stop at a match, so when several commands qualify, the last
                // one in ElevationCommands is removed.
                foreach (var commnad in _appService.ActiveElevation.ElevationCommands)
                {
                    if (commnad is MergeCommand)
                    {
                        MergeCommand mergeCommand = commnad as MergeCommand;
                        if (mergeCommand != null)
                        {
                            // One matching horizontal is enough, and the panel span must also
                            // match the lite's first and last panel numbers. For example, a lite
                            // bounded by rows 2 and 3 over panels [1, 2, 3] matches a merge with
                            // FromHorizontal 2, ToHorizontal 5, FromPanel 1 and ToPanel 3.
                            if (mergeCommand.FromHorizontal == selectedLite.BottomHorizontal.RowNumber || mergeCommand.ToHorizontal == selectedLite.TopHorizontal.RowNumber)
                            {
                                /* We know we have the connected merge. Now, check the number of panels aligns.*/

                                if (mergeCommand.FromPanel == selectedLite.PanelNumbers[0] && mergeCommand.ToPanel == selectedLite.PanelNumbers[selectedLite.PanelNumbers.Count() - 1])
                                {
                                    merge = commnad;
                                }
                            }
                        }
                    }
                }

                if (merge != null)
                {

                    // Only the wrapper's ElevationCommands is edited here, unlike SaveMerges;
                    // UpdateModel runs next, and the model is marked dirty before all elevations
                    // are processed.
                    _appService.ActiveElevation.ElevationCommands.Remove(merge);
                    _appService.ActiveElevation.UpdateModel();
                    _appService.ActiveElevation.Model.IsDirty = true;

                    await _appService.ProcessElevations(0, false);
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                    SelectedLites.Clear();
                    if (mergeSelectionDrawingBehavior != null)
                    {
                        // If deletion mode is still active after the awaits, a fresh selection
                        // behavior is installed so that another merge can be picked.
                        ShowDeleteView();
                    }
                }
            }
            catch (Exception ex)
            {
                _messageDialog.ShowException(ex);
            }
        }


        /// <summary>
        /// The navigation result is ignored.
        /// </summary>
        private void NavigationCompleted(NavigationResult result)
        {
        }

       

        /// <summary>
        /// Base-class hook that disables the add command while an async action runs; the matching
        /// enable hook follows.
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
