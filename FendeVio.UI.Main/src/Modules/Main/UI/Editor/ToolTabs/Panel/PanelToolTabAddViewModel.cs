/*
 * Drives the panel editing tab of the elevation editor, which adds or edits one of three elevation
 * commands on a set of selected panels: a fixed width, a panel height, or a bulkhead. Activate
 * builds the EditedPanelsWrapper and installs a PanelSelectionBehavior whose selected-panel
 * collection becomes SelectedPanels. OnNavigatedTo must run after Activate, and it either loads an
 * existing command by id for editing or picks the sub-command to add. Selection and input changes
 * run ValidateCommandInputs, which sets ValidationMessage and the wrapper's CanEdit flags that
 * CanEditPanel reads for Save. EditPanel writes the command into the active elevation, reprocesses
 * the elevation and patches the job through the API, while height entry can be typed as a height
 * or as a distance from the top and is converted against the rough opening height.
 */
using DryIoc;
using Microsoft.AspNetCore.SignalR.Client;
using MongoDB.Bson;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Cascades;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    public class PanelToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        private readonly IApiClient _apiClient;
        private readonly IDrawingBehaviorsService _drawingBehaviorService;
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        /// names of the 3 tabs in the tool panel
        /// <c>width</c>, <c>height</c>, <c>bulkhead</c>
        /// </summary>
        public IEnumerable<string> CommandNames { get; set; } = new[] { "Width", "Height", "Bulkhead" };

        /// <summary>
        /// Id of the elevation command being edited; it stays null while adding a new one, and
        /// IsInEditMode tests exactly that.
        /// </summary>
        private string? _commandId;
        private string? _selectedSubCommand;

        /// <summary>
        /// How HeightInput is read: either as the panel height itself or as a distance down from
        /// the top of the opening.
        /// </summary>
        private PanelHeightMeasure _heightMeasure;
        /// <summary>
        /// True while RestoreHeightMeasure applies the saved setting, so the HeightMeasure setter
        /// neither writes the setting back nor reconverts and revalidates the entry.
        /// </summary>
        private bool _restoringHeightMeasure;
        /// <summary>
        /// The number shown in the height box, in the units of HeightMeasure; the wrapper's Height
        /// holds the converted stored top instead.
        /// </summary>
        private double? _heightInput;
        /// <summary>
        /// True while code rather than the user sets HeightInput; the setter then skips converting
        /// the value onto the wrapper and skips validation, which avoids a round trip back onto
        /// PanelsWrapper.Height.
        /// </summary>
        private bool _syncingHeightInput;

        /// <summary>
        /// The choices offered for HeightMeasure, pairing each enum value with its display text.
        /// </summary>
        public IReadOnlyList<PanelHeightMeasureOption> HeightMeasureOptions { get; } = new[]
        {
            new PanelHeightMeasureOption(PanelHeightMeasure.Height, "Height"),
            new PanelHeightMeasureOption(PanelHeightMeasure.FromTop, "From top")
        };

        private bool _isBetaEnabled;
        /// <summary>
        /// Changing the beta flag also changes whether the bulkhead fill control is shown, so
        /// ShowBulkheadFill is raised with it.
        /// </summary>
        public bool IsBetaEnabled { get => _isBetaEnabled; set => SetProperty(ref _isBetaEnabled, value, () => RaisePropertyChanged(nameof(ShowBulkheadFill))); }

        /// <summary>
        /// Cancel and EditPanel throw when this is still null, because both navigate the
        /// PanelToolTabRegion through it.
        /// </summary>
        public IRegionManager? RegionManager { get; set; }
        public IWindowManager? WindowManager { get; set; }

        /// <summary>
        /// Edit mode means a command id arrived through navigation; EditPanel then updates that
        /// command in place instead of adding a new one.
        /// </summary>
        public bool IsInEditMode => CommandId != null;

        public string? CommandId
        {
            get => _commandId;
            set
            {
                // IsInEditMode is derived from CommandId, so its change is raised by hand on every
                // set.
                SetProperty(ref _commandId, value);
                RaisePropertyChanged(nameof(IsInEditMode));
            }
        }

        public string? SelectedSubCommand
        {
            get => _selectedSubCommand;
            set
            {
                // Null or empty values are ignored, so the current sub-command survives a binding
                // that clears its selection.
                if (string.IsNullOrEmpty(value))
                    return;

                // Only a real change refreshes the fill and hint visibility, revalidates and
                // requeries Save.
                if (SetProperty(ref _selectedSubCommand, value))
                {
                    RaisePropertyChanged(nameof(ShowBulkheadFill));
                    RaisePropertyChanged(nameof(ShowSelectPanelsHint));
                    UpdateHintMessage();
                    ValidateCommandInputs();
                    EditPanelCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public PanelHeightMeasure HeightMeasure
        {
            get => _heightMeasure;
            set
            {
                // Setting the same measure again does nothing at all.
                if (!SetProperty(ref _heightMeasure, value))
                    return;

                // The tooltip text depends on the measure, so it is refreshed even during a
                // restore.
                RaisePropertyChanged(nameof(HeightInputToolTip));

                // During RestoreHeightMeasure the value came from the saved setting, so nothing is
                // saved back, redisplayed or revalidated.
                if (_restoringHeightMeasure)
                    return;

                // Persists the user's choice, then redisplays the stored top in the new measure;
                // e.g. with an opening height of 100 and a stored top of 70, switching to FromTop
                // makes the box show 30.
                _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.PanelHeightMeasure, value.ToString());
                ShowStoredHeight();
                ValidateCommandInputs();
            }
        }

        public double? HeightInput
        {
            get => _heightInput;
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already empty box
                // raises nothing.
                if (Nullable.Equals(_heightInput, value))
                    return;

                _heightInput = value;
                // A user edit is converted into the stored top on the wrapper before listeners
                // hear about the new entry value.
                if (!_syncingHeightInput)
                    ApplyHeightInputToStoredTop();

                RaisePropertyChanged(nameof(HeightInput));

                // Programmatic updates skip validation here; the HeightMeasure setter and
                // OnNavigatedTo run ValidateCommandInputs after their own ShowStoredHeight call.
                if (!_syncingHeightInput)
                    ValidateCommandInputs();
            }
        }

        public string HeightInputToolTip => HeightMeasure == PanelHeightMeasure.FromTop
            ? "How far down from the top of the frame the panel head sits. A bulkhead is the same kind of measurement from the bottom."
            : "Change the height of selected panels to a fixed value.";

        /// <summary>
        /// The fill option shows only for the bulkhead sub-command and only when beta features are
        /// on.
        /// </summary>
        public bool ShowBulkheadFill => SelectedSubCommand == "Bulkhead" && IsBetaEnabled;

        public bool ShowSelectPanelsHint => !AtLeastOnePanelIsSelected;

        /// <summary>
        /// Centerline data indexed from 0 to the elevation's NumberOfPanels; the width checks read
        /// entries at both ends, so the list needs NumberOfPanels + 1 items.
        /// </summary>
        public List<MetaVertical>? Verticals { get; set; }
        /// <summary>
        /// Panel metadata where panel number n sits at index n - 1.
        /// </summary>
        public List<MetaPanel>? Panels { get; set; }
        /// <summary>
        /// The drawing behavior that owns the selected-panel collection; it is null before Activate
        /// and after Deactivate, and ValidateCommandInputs does nothing while it is null.
        /// </summary>
        internal PanelSelectionBehavior? PanelSelectionBehavior { get; private set; }

        private bool _atLeastOnePanelIsSelected;
        /// <summary>
        /// Set by ValidateCommandInputs from the wrapper's selection; it drives
        /// ShowSelectPanelsHint.
        /// </summary>
        public bool AtLeastOnePanelIsSelected
        {
            get => _atLeastOnePanelIsSelected;
            set
            {
                if (SetProperty(ref _atLeastOnePanelIsSelected, value))
                {
                    RaisePropertyChanged(nameof(ShowSelectPanelsHint));
                }
            }
        }

        private Vendor? _vendor;
        /// <summary>
        /// Loaded in Activate, from the job when the job already holds it, otherwise from the API.
        /// </summary>
        public Vendor? Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        private ObservableCollection<int> _selectedPanels = [];
        /// <summary>
        /// Panel numbers picked in the drawing; after LoadPanelBehavior this is the behavior's own
        /// collection, not the empty one created here.
        /// </summary>
        public ObservableCollection<int> SelectedPanels
        {
            get => _selectedPanels;
            set => SetProperty(ref _selectedPanels, value);
        }

        private string? _validationMessage;
        /// <summary>
        /// Set by ValidateCommandInputs; any non-null message blocks Save through CanEditPanel.
        /// </summary>
        public string? ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty(ref _validationMessage, value);
        }

        private EditedPanelsWrapper? _panel;
        /// <summary>
        /// Holds the values being entered together with the CanEdit flags and tooltips; a new one
        /// with a fresh ObjectId is built on every Activate.
        /// </summary>
        public EditedPanelsWrapper? PanelsWrapper
        {
            get => _panel;
            set => SetProperty(ref _panel, value);
        }

        private bool _isEnabledCancelCommand = true;
        /// <summary>
        /// Turned off and back on by the async-action overrides at the end of the class, together
        /// with the Save flag.
        /// </summary>
        public bool IsEnabledCancelCommand
        {
            get => _isEnabledCancelCommand;
            set => SetProperty(ref _isEnabledCancelCommand, value);
        }

        private bool _isEnabledSaveCommand = true;
        public bool IsEnabledSaveCommand
        {
            get => _isEnabledSaveCommand;
            set => SetProperty(ref _isEnabledSaveCommand, value);
        }

        public PanelToolTabAddViewModel(IAppService appService, IEventAggregator eventAggregator, ILocalUserSettingsService localUserSettingsService, IApiClient apiClient, IDrawingBehaviorsService drawingBehaviorService, IErrorLogger errorLogger, IEditorPermissionContext editorPermissionContext, IErrorContext errorContext) : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _apiClient = apiClient;
            _drawingBehaviorService = drawingBehaviorService;
            _errorLogger = errorLogger;

            // Listens to the initial collection; LoadPanelBehavior later moves this handler onto
            // the behavior's collection.
            SelectedPanels.CollectionChanged += OnSelectedPanelChanged;

            // Prism requeries CanEditPanel whenever one of the observed properties raises a
            // change; wrapper errors reach the command through Panel_PropertyChanged instead.
            EditPanelCommand = new DelegateCommand(EditPanel, CanEditPanel)
                .ObservesProperty(() => SelectedPanels.Count)
                .ObservesProperty(() => ValidationMessage)
                .ObservesProperty(() => SelectedSubCommand)
                .ObservesProperty(() => HeightInput);

            WindowManager = null;
            RegionManager = null;
        }

        /// <summary>
        /// Null when no behavior is loaded, and "Panel" once the panel selection behavior is
        /// installed.
        /// </summary>
        private string? _drawingMode;

        public override async void Activate()
        {
            try
            {
                // Starts from an empty drawing-behavior set and a null mode, so
                // SyncDrawingBehavior below installs a fresh selection behavior.
                _drawingBehaviorService.RemoveAll();
                _drawingMode = null;

                base.Activate();

                var cache = _appService.JobDataCache;
                var job = _appService.Job;

                // Each of these four preconditions throws, and the catch below reports it, leaving
                // the tab without a new wrapper.
                if (cache is null)
                    throw new InvalidOperationException("Cannot activate the PanelToolTabAddView. The JobDataCache is null.");
                if (job is null)
                    throw new InvalidOperationException("Cannot activate the PanelToolTabAddView. The Job is null.");
                if (ActiveElevation is null)
                    throw new InvalidOperationException("Cannot activate the PanelToolTabAddView. The ActiveElevation is null.");

                if (ElevationMetadata is null)
                    throw new InvalidOperationException("Error activating the PanelToolTabAddView. The elevation metadata is null.");

                // The wrapper gets a new id and the current SelectedPanels; SyncDrawingBehavior
                // afterwards swaps SelectedPanels for the behavior's collection, and the
                // behavior's selection events then feed the wrapper.
                PanelsWrapper = new EditedPanelsWrapper(ObjectId.GenerateNewId().ToString(), SelectedPanels, null, null, null, SelectedPanels, ElevationMetadata, ActiveElevation);

                // Lets HasErrors changes on the wrapper requery the Save command.
                PanelsWrapper.PropertyChanged += Panel_PropertyChanged;
                // Empties the height box and the wrapper's height without converting anything
                // back.
                ClearHeightEntry();

                Verticals = ElevationMetadata.Verticals;
                Panels = ElevationMetadata.Panels;

                PanelsWrapper.MetaPanels = Panels;
                PanelsWrapper.Verticals = Verticals;

                // Both handlers run on the UI thread; Deactivate removes them again.
                _eventAggregator.GetEvent<DrawingFinishedEvent>().Subscribe(GetVerticalsInformation, ThreadOption.UIThread);
                _eventAggregator.GetEvent<CancelSelectionEvent>().Subscribe(Cancel, ThreadOption.UIThread);

                // Metadata was checked above and the mode was reset, so this call loads the panel
                // selection behavior.
                SyncDrawingBehavior();
                UpdateHintMessage();

                // The vendor is fetched once and cached on the job; this is the only await, so the
                // tool is already set up before the request finishes.
                if (job.Vendor is null)
                {
                    Vendor = await _apiClient.Vendors.GetByIdAsync(job.VendorId);
                    job.Vendor = Vendor;
                }
                else
                {
                    Vendor = job.Vendor;
                }
            }
            catch (Exception e)
            {
                // Activate is async void, so failures are reported here because no caller awaits
                // it.
                await _errorLogger.Catch(e, true);
            }
        }

        private void SyncDrawingBehavior()
        {
            // Without metadata there is nothing to select; if a behavior was active the tab
            // cancels back to the panel list.
            if (ElevationMetadata == null)
            {
                if (_drawingMode != null)
                    Cancel();
                return;
            }

            // Already in panel mode, so the existing behavior and its selection are kept.
            if (_drawingMode == "Panel") 
                return;
            DetachBehaviors();
            LoadPanelBehavior();
            _drawingMode = "Panel";
        }

        private void DetachBehaviors()
        {
            // The handler is unhooked before the behavior is dropped, so later events from the old
            // behavior no longer reach this view model.
            if (PanelSelectionBehavior != null)
            {
                PanelSelectionBehavior.SelectedEntitiesChanged -= PanelSelectionBehavior_SelectedEntitiesChanged;
                PanelSelectionBehavior = null;
            }
            // Removes every drawing behavior, not only the panel one.
            _drawingBehaviorService.RemoveAll();
            _drawingMode = null;
        }

        private void LoadPanelBehavior()
        {
            PanelSelectionBehavior = new PanelSelectionBehavior();
            PanelSelectionBehavior.SelectedEntitiesChanged += PanelSelectionBehavior_SelectedEntitiesChanged;
            PanelSelectionBehavior.IsInitializing = true;
            _drawingBehaviorService.AddBehavior(PanelSelectionBehavior);
            PanelSelectionBehavior.IsInitializing = false;
            SelectedPanels.CollectionChanged -= OnSelectedPanelChanged; // unsubscribe from the old list of selected panels
            // The old collection is cleared only after its handler was removed, so clearing it
            // triggers no validation here.
            SelectedPanels.Clear();
            SelectedPanels = PanelSelectionBehavior.SelectedPanelNumbers; // set the added behavior's list of selected panels as this viewmodel's list of selected panels
            SelectedPanels.CollectionChanged += OnSelectedPanelChanged; // resubscribe to the new list of selected panels
        }

        private void UpdateHintMessage()
        {
            HintMessage = "Left click to select/deselect the panel which you want to edit.";
            ShowHint();
        }
        
        /// <summary>
        /// Handle drawing selected events sent using <see cref="PanelSelectionBehavior"/>
        /// </summary>
        private void PanelSelectionBehavior_SelectedEntitiesChanged(object? sender, PanelSelectionEventArgs e)
        {
            try
            {
                // A missing wrapper means Activate did not finish; the exception is only logged
                // through Catch2.
                if (PanelsWrapper is null)
                {
                    throw new InvalidOperationException("Cannot handle SelectedEntitiesChanged event in PanelToolTabAddViewModel. PanelsWrapper is null. The tool likely did not activate properly.");
                }

                // The wrapper takes the selection carried by the event rather than reading
                // SelectedPanels.
                PanelsWrapper.SelectedPanels = e.SelectedPanels;

                // Refresh input rules so HeightInput / width / bulk highlight
                // the new selection immediately instead of pinning to the
                // first selection that existed when the ViewModel was opened.
                ValidateCommandInputs();
            }
            catch (Exception e2)
            {
                _errorLogger.Catch2(e2, true);
            }
        }

        private void ValidateCommandInputs()
        {
            try
            {
                // Before Activate and after Deactivate there is no behavior, so nothing is
                // validated and all flags keep their values.
                if (PanelSelectionBehavior == null)
                    return;

                if (PanelsWrapper == null)
                    return;

                var elevationWrapper = _appService.ActiveElevation;
                if (elevationWrapper == null)
                    return;

                var selectedPanels = PanelsWrapper.SelectedPanels;
                // Kept in step here so the select-panels hint follows every validation pass.
                AtLeastOnePanelIsSelected = selectedPanels.Any();

                if (SelectedSubCommand == "Width")
                {
                    if (ElevationMetadata is not null)
                    {
                        // Only the width branch depends on metadata; without it the previous
                        // message and CanEditWidth stay as they were.
                        ValidationMessage = null;

                        // Check if any selected panel already has a fixed width command
                        foreach (var fixedWidthCommand in elevationWrapper.ElevationCommands.OfType<FixedWidthCommand>())
                        {
                            // The command being edited is skipped, so its own panels never count
                            // as a conflict.
                            if (fixedWidthCommand.Id == CommandId)
                                continue;

                            var commandPanels = fixedWidthCommand.Panels;
                            // Takes the first panel of the existing command that is also selected;
                            // no match, or a panel number of 0 or less, becomes 0, meaning no
                            // conflict. E.g. existing panels [2, 5] and selection [5, 6] give 5.
                            var conflict = commandPanels?.FirstOrDefault(panelOfExistingCommand => selectedPanels.Contains(panelOfExistingCommand)) is > 0 and var p ? p : 0;
                            if (conflict <= 0) 
                                continue;

                            // Only the first conflicting command is reported, then the search
                            // stops.
                            ValidationMessage = $"Panel {conflict} already has a fixed width.";
                            break;
                        }

                        PanelsWrapper.CanEditWidth = ValidationMessage == null;
                    }
                }
                else if (SelectedSubCommand == "Height")
                {
                    ValidationMessage = null;
                    // Any other height command that shares a selected panel blocks this one.
                    if (elevationWrapper.ElevationCommands.OfType<PanelHeightCommand>()
                            .Any(c => c.Id != CommandId && c.Panels.Any(p => selectedPanels.Contains(p))))
                    {
                        ValidationMessage = "One or more selected panels already has a height command.";
                    }
                    else if (HeightMeasure == PanelHeightMeasure.FromTop)
                    {
                        // For this one, we are to measure distance from the top of the panel, so we are not restricted by the height of the elevation here
                        ValidationMessage = FromTopValidationMessage();
                    }
                    else
                    {
                        // Height is the stored top; with a null height the comparison is false, so
                        // no message is set.
                        var height = PanelsWrapper.Height;
                        var openingHeight = PanelsWrapper.ElevationWrapper.OriginalHeight;
                        if (height >= openingHeight)
                        {
                            ValidationMessage = "A panels height can only be adjusted to be less than its rough opening height";
                        }
                    }
                    PanelsWrapper.CanEditHeight = ValidationMessage == null;
                }
                else if (SelectedSubCommand == "Bulkhead")
                {
                    ValidationMessage = null;
                    if (elevationWrapper.ElevationCommands.OfType<BulkheadCommand>()
                            .Any(c => c.Id != CommandId && c.PanelList.Any(p => selectedPanels.Contains(p))))
                    {
                        ValidationMessage = "One or more selected panels already has a bulkhead.";
                    }
                    else
                    {
                        // An empty bulkhead counts as 0, which passes against any positive opening
                        // height.
                        var bulk = PanelsWrapper.Bulk;
                        var openingHeight = PanelsWrapper.ElevationWrapper.OriginalHeight;
                        if ((bulk ?? 0) >= openingHeight)
                        {
                            ValidationMessage = "A bulkhead must be less than the panels rough opening height";
                        }
                    }
                    PanelsWrapper.CanEditBulk = ValidationMessage == null;
                }

                // The section and entrance rules run after the flags above, which would otherwise
                // re-enable width and bulkhead for a selection those rules block.
                if (ValidationMessage == null)
                    ValidateSelectionForWidth();

                // Refreshes the error-report context built in BuildErrorScopeData after every
                // pass.
                RefreshErrorScope();
            }
            catch (Exception e)
            {
                _errorLogger.Catch2(e, true);
            }
        }

        public override async void Deactivate()
        {
            try
            {
                base.Deactivate();

                // Removes the selection behavior and resets the mode, so the next Activate
                // installs a fresh one.
                DetachBehaviors();

                HintMessage = null;
                // Matches the two subscriptions made in Activate.
                _eventAggregator.GetEvent<CancelSelectionEvent>().Unsubscribe(Cancel);
                _eventAggregator.GetEvent<DrawingFinishedEvent>().Unsubscribe(GetVerticalsInformation);
            }
            catch (Exception e)
            {
                await _errorLogger.Catch(e, true);
            }
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // Read on each navigation so the fill option follows the current beta flag.
                IsBetaEnabled = FendeVio.UI.Common.UI.BetaBadge.IsEnabled;

                var elevationWrapper = _appService.ActiveElevation;
                if (elevationWrapper is null)
                    throw new InvalidOperationException("Cannot navigate to view while ActiveElevation is null");

                // Restore the remembered measurement before any command is bound.
                RestoreHeightMeasure();

                // The commandId parameter is optional; when present it switches the tab into edit
                // mode.
                CommandId = navigationContext.Parameters.GetValue<string>("commandId");

                if (CommandId is not null)
                {
                    // Editing selects panels through the behavior and writes into the wrapper, and
                    // Activate creates both.
                    if (PanelSelectionBehavior == null)
                    {
                        throw new InvalidOperationException("OnNavigatedTo() was called before Activate() for the add tool tab view");
                    }
                    if (PanelsWrapper == null)
                    {
                        throw new InvalidOperationException("OnNavigatedTo() was called before Activate() for the add tool tab view");
                    }

                    // A missing id, or a command of any other type, ends in the throw below.
                    var result = elevationWrapper.ElevationCommands.FirstOrDefault(ec => ec.Id == CommandId);

                    if (result is BulkheadCommand bulkheadCommand)
                    {
                        // Selects the command's panels in the drawing so the edit starts from the
                        // saved selection.
                        PanelSelectionBehavior.SelectPanels(bulkheadCommand.PanelList);
                        PanelsWrapper.Bulk = bulkheadCommand.BulkheadHeight;
                        PanelsWrapper.Fill = bulkheadCommand.Fill;
                        // The sub-command is set after the values so its setter validates the
                        // loaded values rather than empty ones.
                        SelectedSubCommand = "Bulkhead";
                    }
                    else if (result is PanelHeightCommand panelHeightCommand)
                    {
                        PanelSelectionBehavior.SelectPanels(panelHeightCommand.Panels);

                        // The wrapper takes the top as saved on the command; ShowStoredHeight
                        // converts it for the box using the restored HeightMeasure, which is why
                        // RestoreHeightMeasure ran first.
                        PanelsWrapper.Height = panelHeightCommand.Height;
                        ShowStoredHeight();

                        SelectedSubCommand = "Height";
                    }
                    else if (result is FixedWidthCommand fixedWidthCommand)
                    {
                        PanelSelectionBehavior.SelectPanels(fixedWidthCommand.Panels);
                        PanelsWrapper.Width = fixedWidthCommand.Width;
                        SelectedSubCommand = "Width";
                    }
                    else
                    {
                        throw new InvalidOperationException($"The command '{CommandId}' is invalid for this tool tab.");
                    }

                    // Runs even when SelectedSubCommand did not change, since its setter validates
                    // only on a change.
                    ValidateCommandInputs();
                }
                else
                {
                    var subCommand = navigationContext.Parameters.GetValue<string>("subCommand");
                    // Without a parameter the first name, Width, is used.
                    SelectedSubCommand = string.IsNullOrEmpty(subCommand) ? CommandNames.First() : subCommand;
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch2(e, true);
            }
        }

        /// <summary>
        /// Mirrors SelectedPanels into the wrapper and resets the CanEdit flags: with panels
        /// selected, width is decided by ValidateSelectionForWidth while height and bulkhead are
        /// enabled; with none, all three are disabled and their tooltips ask for a selection first.
        /// </summary>
        private async void SelectedPanels_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (PanelsWrapper is null)
                {
                    throw new InvalidOperationException("Cannot handle SelectedPanels_CollectionChanged event in PanelToolTabAddViewModel. PanelsWrapper is null. The tool likely did not activate properly.");
                }

                PanelsWrapper.SelectedPanels = SelectedPanels;
                if (SelectedPanels.Count != 0)
                {
                    ValidateSelectionForWidth();
                    PanelsWrapper.CanEditHeight = true;
                    PanelsWrapper.CanEditBulk = true;
                } 
                else
                {
                    PanelsWrapper.CanEditWidth = false;
                    PanelsWrapper.CanEditHeight = false;
                    PanelsWrapper.CanEditBulk = false;

                    PanelsWrapper.HeightToolTipText = "First select panels to edit their height";
                    PanelsWrapper.BulkToolTipText = "First select panels to edit their bulkhead";
                    PanelsWrapper.WidthToolTipText = "First select panels to edit their width";

                }
            }
            catch (Exception e2)
            {
                await _errorLogger.Catch(e2, true);
            }
        }

        /// <summary>
        /// Walks the elevation in segments between fixed centerlines and decides whether the
        /// selected panels may get a fixed width. A segment runs from one centerline to the next
        /// fixed one, or to the last one at NumberOfPanels; e.g. with 4 panels and only centerline
        /// 2 fixed, the segments are 0 to 2 (panels 1, 2) and 2 to 4 (panels 3, 4).
        /// </summary>
        private void ValidateSelectionForWidth()
        {
            if (PanelsWrapper is null)
            {
                throw new InvalidOperationException("Cannot handle SelectedPanels_CollectionChanged event in PanelToolTabAddViewModel. PanelsWrapper is null. The tool likely did not activate properly.");
            }

            // Width is disabled without an elevation, and the segment loop below is then skipped.
            if (_appService.ActiveElevation is null)
            {
                PanelsWrapper.CanEditWidth = false;
            }
            var endCenterlineIndex = 0;
            var startCenterlineIndex = 0;
            var elevationWrapper = _appService.ActiveElevation;

            // Only check if Verticals and Panels are not null
            if (Verticals is not null && Panels is not null && elevationWrapper is not null)
            {
                // While endCenterlineIndex != NumberOfPanels
                // Count total R values between startCenterlineIndex and endCenterlineIndex from Verticals
                while (endCenterlineIndex != elevationWrapper.NumberOfPanels)
                {
                    startCenterlineIndex = endCenterlineIndex;

                    // Loop through Verticals for next endCenterlineIndex
                    for (int i = endCenterlineIndex + 1; i <= elevationWrapper.NumberOfPanels; i++)
                    {
                        // Stops at the first fixed centerline after the start, or at the last one,
                        // so every pass advances and the outer loop ends exactly at
                        // NumberOfPanels.
                        if (Verticals[i].IsFixed || i == elevationWrapper.NumberOfPanels)
                        {
                            endCenterlineIndex = i;
                            break;
                        }
                    }

                    // Get V start and V end
                    var vStart = Verticals[startCenterlineIndex];
                    var vEnd = Verticals[endCenterlineIndex];

                    var totalVertical = 0.0; // T
                    for (int i = startCenterlineIndex; i <= endCenterlineIndex; i++)
                    {
                        var vertical = Verticals[i];
                        if (i == startCenterlineIndex || i == endCenterlineIndex)
                        {
                            totalVertical += vertical.Profile / 2; // Half profile for the start and end verticals
                        }
                        else
                        {
                            totalVertical += vertical.Profile; // Full profile for others
                        }
                    }

                    // Loop through Panels
                    var totalFixedPanelWidth = 0.0; // P
                    var totalVariablePanels = 0; // p
                    for (int i = startCenterlineIndex + 1; i <= endCenterlineIndex; i++)
                    {
                        // Panel n lies between centerlines n - 1 and n, so the segment's panels
                        // are start + 1 through end.
                        var panel = Panels[i - 1]; // Panel corresponding to the panel index

                        if (panel.IsFixedWidth)
                        {
                            totalFixedPanelWidth += panel.Width; // Adding fixed width of panel
                        }
                        else
                        {
                            totalVariablePanels++; // Counting variable panels
                        }
                    }

                    // Calculate the result for this pair of verticals
                    var leftCenter = vStart.CenterX;
                    var rightCenter = vEnd.CenterX;
                    var openingWidth = rightCenter - leftCenter;

                    // Only segments that contain a selected panel are judged; each of them can
                    // overwrite CanEditWidth, so the last one checked decides unless an early
                    // return happens.
                    if (SelectedPanels.Any(x => x <= endCenterlineIndex && x > startCenterlineIndex))
	                {
                        var startEndIntwn = SelectedPanels.Where(x => x <= endCenterlineIndex && x > startCenterlineIndex).ToList();
                        // When every variable panel in the segment is selected, fixing them all
                        // leaves nothing to absorb the segment width. In the last segment that
                        // only changes the elevation width, allowed unless the user already
                        // answered No in ValidateWithMessageBox; in any other segment it is
                        // refused.
                        if (totalVariablePanels == startEndIntwn.Count)
                        {
                            PanelsWrapper.CanEditWidth = true;
                            if(endCenterlineIndex == elevationWrapper.NumberOfPanels)
                            {
                                if(PanelsWrapper.ConfirmedElevationWidthChange){
                                    if(PanelsWrapper.AllowElevationWidthChange){
                                        PanelsWrapper.CanEditWidth = true;
                                    }else{
                                        PanelsWrapper.CanEditWidth = false;
                                        PanelsWrapper.WidthToolTipText = $"Panels between center lines {startCenterlineIndex} and {endCenterlineIndex} cannot be of fixed width without affecting elevation width";
                                    }
                                }else{
                                    PanelsWrapper.CanEditWidth = true;
                                }
                            }
                            else
                            {
                                PanelsWrapper.WidthToolTipText = $"All the panels between center lines {startCenterlineIndex} and {endCenterlineIndex} cannot be of fixed width, try freeing up a panel, adjusting a centerline, or change the elevation width";
                                PanelsWrapper.CanEditWidth = false;
                                // Returning here skips the later segments and the entrance checks.
                                return;
                            }
                        }
                        else
                        {
                            PanelsWrapper.CanEditWidth = true;
                        }

                        // Entrance commands are read from the elevation model's commands, not from
                        // ElevationCommands.
                        var entranceDetailsIntwn = elevationWrapper.Model.Commands.OfType<EntranceCommand>();

                        foreach(var cad in entranceDetailsIntwn)
                        {
                            // Covers panels StartPanel through EndPanel inclusive, e.g. 3 to 5
                            // gives 3, 4, 5. Selecting all of an entrance blocks width; selecting
                            // any part of it blocks bulkhead.
                            var panelNumbersInEntranceIntwn = Enumerable.Range(cad.StartPanel, cad.EndPanel - cad.StartPanel + 1);
                            if (panelNumbersInEntranceIntwn.All(x => SelectedPanels.Contains(x)))
                            {
                                PanelsWrapper.CanEditWidth = false;
                            }
                            if (panelNumbersInEntranceIntwn.Any(x => SelectedPanels.Contains(x)))
                            {
                                PanelsWrapper.CanEditBulk = false;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles DrawingFinishedEvent: reloads centerlines from the cached elevation metadata and
        /// rebuilds Panels from the drawn entities, keeping the wrapper's copies in step.
        /// </summary>
        private void GetVerticalsInformation(DrawingFinishedEventArgs args)
        {
            try
            {
                if (PanelsWrapper is null)
                {
                    throw new InvalidOperationException("Cannot handle DrawingFinishedEvent in PanelToolTabAddViewModel. PanelsWrapper is null. The tool tab likely did not activate properly.");
                }

                var cache = _appService.JobDataCache;
                var elevationWrapper = _appService.ActiveElevation;

                // Without a cache or an active elevation the current lists stay.
                if (cache is null)
                    return;

                if (elevationWrapper is null)
                    return;

                var elevationMetadata = cache.Elevations[elevationWrapper.Model.Id].Metadata;

                // No metadata clears both lists here, while the wrapper's copies keep their
                // earlier values.
                if (elevationMetadata is null)
                {
                    Verticals = null;
                    Panels = null;
                    return;
                }

                Verticals = elevationMetadata.Verticals;
                PanelsWrapper.Verticals = Verticals;

                // Panels come from drawn LinearPath entities carrying MetaPanel data, in the order
                // the event lists them; the width checks index this list by panel number minus 1.
                Panels = args.Entities
                    .Where(x => x.EntityData is MetaPanel && x is devDept.Eyeshot.Entities.LinearPath)
                    .Select(panelEntity => (MetaPanel)panelEntity.EntityData!)
                    .ToList();

                PanelsWrapper.MetaPanels = Panels;
            }
            catch (Exception e)
            {
                _errorLogger.Catch2(e, true);
            }
        }

        private void Panel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // This fires whenever HasErrors on the wrapper fires, due to user changing width/height/etc.
            if (e.PropertyName == "HasErrors")
            {
                // Updates the Save button.
                EditPanelCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Asks the user with a Yes/No box whether a fixed width may change the elevation width,
        /// and records the answer on the wrapper. It splits the elevation into the same centerline
        /// segments as ValidateSelectionForWidth, and asks at most once per wrapper because either
        /// answer sets ConfirmedElevationWidthChange.
        /// </summary>
        public void ValidateWithMessageBox(EditedPanelsWrapper wrapper, double width)
        {
            if (Verticals is null || Panels is null)
                return;

            var elevationWrapper = _appService.ActiveElevation;
            if (elevationWrapper is null)
                return;

            var endCenterlineIndex = 0;
            var startCenterlineIndex = 0;

            while (endCenterlineIndex != elevationWrapper.NumberOfPanels)
            {
                startCenterlineIndex = endCenterlineIndex;

                for (int i = endCenterlineIndex + 1; i <= elevationWrapper.NumberOfPanels; i++)
                {
                    if (Verticals[i].IsFixed || i == elevationWrapper.NumberOfPanels)
                    {
                        endCenterlineIndex = i;
                        break;
                    }
                }

                var vStart = Verticals[startCenterlineIndex];
                var vEnd = Verticals[endCenterlineIndex];

                var totalVertical = 0.0;
                for (int i = startCenterlineIndex; i <= endCenterlineIndex; i++)
                {
                    var vertical = Verticals[i];
                    totalVertical += i == startCenterlineIndex || i == endCenterlineIndex
                        ? vertical.Profile / 2
                        : vertical.Profile;
                }

                var totalFixedPanelWidth = 0.0;
                var totalVariablePanels = 0;
                for (int i = startCenterlineIndex + 1; i <= endCenterlineIndex; i++)
                {
                    var panel = Panels[i - 1];
                    if (panel.IsFixedWidth)
                        totalFixedPanelWidth += panel.Width;
                    else
                        totalVariablePanels++;
                }

                var leftCenter = vStart.CenterX;
                var rightCenter = vEnd.CenterX;
                // The width left for variable panels: centre-to-centre distance minus half
                // profiles at both ends, full profiles between, and fixed panel widths. E.g.
                // centres at 0 and 120, four centerlines of profile 2 (1 + 2 + 2 + 1 = 6) and no
                // fixed panels give 114.
                var openingWidth = rightCenter - leftCenter - totalVertical - totalFixedPanelWidth;

                if(wrapper.SelectedPanels.Any(x => x <= endCenterlineIndex && x > startCenterlineIndex))
                {
                    var selectedPanelsInBetweenCenterlines = wrapper.SelectedPanels.Where(x => x <= endCenterlineIndex && x > startCenterlineIndex).ToList();
                    // All variable panels in the segment are selected: the question is asked in
                    // any segment, and No also disables width with an explanatory tooltip.
                    if (totalVariablePanels == selectedPanelsInBetweenCenterlines.Count)
                    {
                        if (!wrapper.ConfirmedElevationWidthChange)
                        {
                            if (MessageBox.Show("Editing width of selected panels will change elevation width. Do you want to proceed?",
                                "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                            {
                                wrapper.ConfirmedElevationWidthChange = true;
                                wrapper.AllowElevationWidthChange = false;
                                wrapper.CanEditWidth = false;
                                wrapper.WidthToolTipText = $"Panels between center lines {startCenterlineIndex} and {endCenterlineIndex} cannot be of fixed width without affecting elevation width";
                            }
                            else
                            {
                                wrapper.AllowElevationWidthChange = true;
                                wrapper.ConfirmedElevationWidthChange = true;
                                wrapper.CanEditWidth = true;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise it asks only in the last segment and only when the new widths
                        // overflow; with the 114 above, two panels at 60 (120) ask, two at 55
                        // (110) do not.
                        if (endCenterlineIndex == elevationWrapper.NumberOfPanels && width * selectedPanelsInBetweenCenterlines.Count > openingWidth)
                        {
                            if (!wrapper.ConfirmedElevationWidthChange)
                            {
                                if (MessageBox.Show("Editing width of selected panels will change elevation width. Do you want to proceed?",
                                    "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                                {
                                    wrapper.AllowElevationWidthChange = false;
                                    wrapper.ConfirmedElevationWidthChange = true;
                                }
                                else
                                {
                                    wrapper.AllowElevationWidthChange = true;
                                    wrapper.ConfirmedElevationWidthChange = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        public DelegateCommand EditPanelCommand { get; set; }

        /// <summary>
        /// Save is allowed only with a selection, no validation message, at least one usable value
        /// (width 0 or more, height or bulkhead above 0), and a wrapper with no errors and a null
        /// Error.
        /// </summary>
        private bool CanEditPanel()
        {
            if (PanelsWrapper is null)
                return false;

            if (SelectedPanels.Count() > 0 && ValidationMessage == null)
            {
                if ((PanelsWrapper.Width is not null && PanelsWrapper.Width >= 0) ||
                    (PanelsWrapper.Height is not null && PanelsWrapper.Height > 0) ||
                    (PanelsWrapper.Bulk is not null && PanelsWrapper.Bulk > 0))
                {
                    // Must still ensure there are no errors on the wrapper, otherwise Save remains clickable even if a mandatory input is missing.
                    if (!PanelsWrapper.HasErrors)
                        return PanelsWrapper.Error == null;
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the chosen sub-command: updates the command named by CommandId in edit mode or
        /// adds a new one with a fresh ObjectId, then reprocesses the elevation and patches the
        /// job.
        /// </summary>
        private async void EditPanel()
        {
            try
            {
                if (RegionManager is null)
                {
                    throw new Exception("RegionManager not set.");
                }

                // Revalidates against the current selection and inputs, and stops if Save would
                // now be disabled.
                ValidateCommandInputs();
                if (!CanEditPanel())
                    return;

                var elevationWrapper = _appService.ActiveElevation;
                if (elevationWrapper is null)
                    return;

                if (PanelSelectionBehavior == null)
                {
                    throw new InvalidOperationException("PanelSelectionBehavior is null");
                }

                if (PanelsWrapper == null)
                    return;

                // A new list, so later clicks in the drawing do not change the panels stored on
                // the command.
                var panels = SelectedPanels.ToList();

                if (SelectedSubCommand == "Width" && PanelsWrapper.Width >= 0)
                {
                    if (IsInEditMode)
                    {
                        // First throws if no command has this id, and the cast throws if the id
                        // names another type; both end in the catch below.
                        var fixedWidthCommand = (FixedWidthCommand)elevationWrapper.ElevationCommands.First(ec => ec.Id == CommandId);
                        fixedWidthCommand.Width = (double)PanelsWrapper.Width;
                        fixedWidthCommand.Panels = panels;
                    }
                    else
                    {
                        elevationWrapper.ElevationCommands.Add(new FixedWidthCommand
                        {
                            Id = ObjectId.GenerateNewId().ToString(),
                            Width = (double)PanelsWrapper.Width,
                            Panels = panels
                        });
                    }
                }
                else if (SelectedSubCommand == "Bulkhead" && PanelsWrapper.Bulk > 0)
                {
                    if (IsInEditMode)
                    {
                        var command = (BulkheadCommand)elevationWrapper.ElevationCommands.First(ec => ec.Id == CommandId);
                        command.BulkheadHeight = (double)PanelsWrapper.Bulk;
                        // Fill changes only with beta features on; otherwise an edit keeps the old
                        // fill and a new bulkhead gets None.
                        if(IsBetaEnabled) { 
                            command.Fill = PanelsWrapper.Fill;
                        }
                        command.PanelList = panels;
                    }
                    else
                    {
                        elevationWrapper.ElevationCommands.Add(new BulkheadCommand
                        {
                            Id = ObjectId.GenerateNewId().ToString(),
                            BulkheadHeight = (double)PanelsWrapper.Bulk,
                            Fill = IsBetaEnabled ? PanelsWrapper.Fill : PanelInfill.None,
                            PanelList = panels
                        });

                    }

                    // Generated sill receptor commands are removed after any bulkhead change,
                    // before the elevation is reprocessed.
                    SpliceCascades.RemoveGeneratedSillReceptorCommands(ActiveElevation);
                }
                else if (SelectedSubCommand == "Height" && PanelsWrapper.Height > 0)
                {
                    if (IsInEditMode)
                    {
                        var command = (PanelHeightCommand)elevationWrapper.ElevationCommands.First(ec => ec.Id == CommandId);
                        command.Height = (double)PanelsWrapper.Height;
                        command.Panels = panels;
                    }
                    else
                    {
                        elevationWrapper.ElevationCommands.Add(new PanelHeightCommand
                        {
                            Id = ObjectId.GenerateNewId().ToString(),
                            Height = (double)PanelsWrapper.Height,
                            Panels = SelectedPanels.ToList()
                        });
                    }

                    // Generated head receptor commands are removed after any height change, before
                    // the elevation is reprocessed.
                    SpliceCascades.RemoveGeneratedHeadReceptorCommands(ActiveElevation);
                }
                else
                {
                    // A sub-command whose value fails its guard saves nothing and keeps the tab as
                    // it is.
                    return;
                }

                // Model update, elevation processing and the job patch run in this order inside
                // ExecuteAsyncAction.
                await ExecuteAsyncAction(async () =>
                {
                    elevationWrapper.UpdateModel();
                    await _appService.ProcessActiveElevation();
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                });

                // Resets the inputs so the next entry starts empty.
                ClearHeightEntry();
                PanelsWrapper.Width = 0;
                PanelsWrapper.Bulk = 0;
                PanelsWrapper.Fill = PanelInfill.None;

                // After an edit, or without metadata, the tab returns to the panel list; when
                // adding it stays open and refreshes the behavior's panel states from the updated
                // metadata so another command can be added.
                if (IsInEditMode || ElevationMetadata is null)
                {
                    RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabView");
                }
                else
                {
                    PanelSelectionBehavior!.RefreshPanelStates(ElevationMetadata.Panels);
                    PanelSelectionBehavior.Redraw();
                    ValidationMessage = null;
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch2(e, true);
            }
        }

        private DelegateCommand? _cancelCommand;

        /// <summary>
        /// Created on first use and reused afterwards.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);

        /// <summary>
        /// Returns to PanelToolTabView; it also runs on CancelSelectionEvent and when
        /// SyncDrawingBehavior finds no metadata.
        /// </summary>
        private void Cancel()
        {
            try
            {
                if (RegionManager is null)
                {
                    throw new Exception("RegionManager not set.");
                }

                RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabView");
            }
            catch (Exception e)
            {
                _errorLogger.Catch2(e, true);
            }
        }

        /// <summary>
        /// Applies the remembered user setting onto <see cref="HeightMeasure"/> without
        /// writing it back.
        /// </summary>
        private void RestoreHeightMeasure()
        {
            // Falls back to Height when nothing is stored or the saved text does not parse.
            var savedSetting = _localUserSettingsService.LoadLocalSetting(LocalSettingConstants.PanelHeightMeasure, "Height");
            var measure = Enum.TryParse<PanelHeightMeasure>(savedSetting?.ToString(), out var parsed) ? parsed : PanelHeightMeasure.Height;

            // The flag is reset in finally, so a throwing setter cannot leave later measure
            // changes unsaved.
            _restoringHeightMeasure = true;
            try
            {
                HeightMeasure = measure;
            }
            finally
            {
                _restoringHeightMeasure = false;
            }
        }

        /// <summary>
        /// Puts the stored panel top into <see cref="HeightInput"/> using the
        /// per-panel conversion for the selected <see cref="HeightMeasure"/>.
        /// </summary>
        private void ShowStoredHeight()
        {
            if (PanelsWrapper == null)
                return;

            // A wrapper without a height gives a null entry, since ToEntry returns null.
            var entryValue = ToEntry(PanelsWrapper.Height, HeightMeasure, PanelsWrapper.ElevationWrapper.OriginalHeight);

            _syncingHeightInput = true;
            try
            {
                HeightInput = entryValue;
            }
            finally
            {
                _syncingHeightInput = false;
            }
        }

        /// <summary>
        /// Empties the height entry without pushing the change onto the panels.
        /// </summary>
        private void ClearHeightEntry()
        {
            if (PanelsWrapper != null)
                PanelsWrapper.Height = null;

            _syncingHeightInput = true;
            try
            {
                HeightInput = null;
            }
            finally
            {
                _syncingHeightInput = false;
            }
        }

        /// <summary>
        /// Pushes the current entry value back onto the panel as its stored top.
        /// Driven by user edits to <see cref="HeightInput"/>.
        /// </summary>
        private void ApplyHeightInputToStoredTop()
        {
            if (PanelsWrapper == null)
                return;

            // E.g. FromTop with an opening height of 100 and an entry of 30 stores 70; with Height
            // the entry is stored as typed.
            PanelsWrapper.Height = ToStoredTop(HeightInput, HeightMeasure, PanelsWrapper.ElevationWrapper.OriginalHeight);
        }

        /// <summary>
        /// The "From top" check, written from scratch rather than through the base
        /// height method. That method can only rule on "less than the opening height",
        /// which lets zero and negatives through here.
        /// </summary>
        private string? FromTopValidationMessage()
        {
            // An empty entry produces no message here.
            if (PanelsWrapper == null || HeightInput == null)
                return null;

            if ((double)HeightInput <= 0)
                return "From top must be greater than zero.";

            if ((double)HeightInput >= PanelsWrapper.ElevationWrapper.OriginalHeight)
                return "From top must be less than the opening height.";

            // Still run the raw-value checks in case anything else lands in here.
            var baseMessage = PanelsWrapper.ValidateHeight();
            // These two base messages are phrased for a height, so they are reworded for the
            // from-top entry; other messages pass through and an empty one counts as none.
            if (baseMessage is "Height must be positive value." or "Height can't be greater than the height of the elevation.")
                return "From top must be less than the opening height.";
            return string.IsNullOrEmpty(baseMessage) ? null : baseMessage;
        }

        /// <summary>
        /// Turns a panel's top into what the entry should show. Only
        /// <see cref="PanelHeightMeasure.FromTop"/> changes the number; the other
        /// measures the panel is already in.
        /// </summary>
        private static double? ToEntry(double? storedTop, PanelHeightMeasure measure, double openingHeight)
        {
            if (storedTop is not { } top)
                return null;
            // Subtracting from the opening height is its own inverse, so ToStoredTop uses the same
            // formula: a top of 70 in 100 shows as 30, and 30 stores as 70.
            return measure == PanelHeightMeasure.FromTop ? openingHeight - top : top;
        }

        /// <summary>
        /// Turns what the user typed back into the value the panel stores.
        /// </summary>
        private static double? ToStoredTop(double? input, PanelHeightMeasure measure, double openingHeight)
        {
            if (input is not { } value)
                return null;
            return measure == PanelHeightMeasure.FromTop ? openingHeight - value : value;
        }

        /// <summary>
        /// Runs for changes to whichever collection SelectedPanels currently is;
        /// ValidateCommandInputs also refreshes the error scope when it gets that far.
        /// </summary>
        private void OnSelectedPanelChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            ValidateCommandInputs();
            EditPanelCommand.RaiseCanExecuteChanged();
            RefreshErrorScope();
        }

        protected override IReadOnlyDictionary<string, object?> BuildErrorScopeData()
        {
            // Extends a copy of the base scope data; if a later step fails, the catch returns the
            // entries added so far.
            var data = new Dictionary<string, object?>(base.BuildErrorScopeData());
            try
            {
                data["Panel.IsInEditMode"] = IsInEditMode;
                if (SelectedSubCommand != null) data["Panel.SubCommand"] = SelectedSubCommand;

                // Names the per-panel conversion that was in effect, so an error report shows which
                // reading HeightInput and the stored top were being translated between.
                data["Panel.HeightMeasure"] = HeightMeasure.ToString();
                if (HeightInput != null) data["Panel.HeightInput"] = HeightInput.Value;
                if (CommandId != null) data["Panel.CommandId"] = CommandId;
                // Joined as text, e.g. panels 1, 3 and 4 give "1,3,4".
                data["Panel.SelectedPanels"] = string.Join(",", SelectedPanels);
                if (ValidationMessage != null) data["Panel.ValidationMessage"] = ValidationMessage;

                if (PanelsWrapper != null)
                {
                    if (PanelsWrapper.Width.HasValue) data["Panel.Width"] = PanelsWrapper.Width.Value;
                    if (PanelsWrapper.Height.HasValue) data["Panel.Height"] = PanelsWrapper.Height.Value;
                    if (PanelsWrapper.Bulk.HasValue) data["Panel.Bulk"] = PanelsWrapper.Bulk.Value;
                }
            }
            catch { }
            return data;
        }

        // Reset the drawing mode whenever the active elevation changes. Other flows can replace
        // the panel collection without going through Deactivate(), so the panel behavior is
        // detached and reinitialized unconditionally.
        public override void OnActiveElevationChanged(ElevationWrapper? elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);
            // Without metadata the mode is left as is, so SyncDrawingBehavior can see that a
            // behavior was active and cancel.
            if (ElevationMetadata != null)
                _drawingMode = null; // force LoadPanelBehavior() to run
            SyncDrawingBehavior();
        }

        /// <summary>
        /// Wires EditPanelCommand to ActiveJob permission changes. Lets the command disable
        /// immediately when a job becomes archived and re-enable when it becomes Estimating,
        /// without requiring the user to re-select an elevation.
        /// </summary>
        protected override void OnActiveJobPermissionChanged()
        {
            EditPanelCommand.RaiseCanExecuteChanged();
        }

        protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);
            // Only the view model's lists change here; the wrapper's lists are set in Activate and
            // GetVerticalsInformation.
            try
            {
                // Update Verticals & Panels from the new elevation's metadata.
                if (ElevationMetadata != null)
                {
                    Verticals = ElevationMetadata.Verticals;
                    Panels = ElevationMetadata.Panels;
                }
                else
                {
                    Verticals = null;
                    Panels = null;
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch2(e, true);
            }
        }

        /// <summary>
        /// Base-class hooks that turn the Cancel and Save flags off and back on.
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {
            IsEnabledCancelCommand = false;
            IsEnabledSaveCommand = false;
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledCancelCommand = true;
            IsEnabledSaveCommand = true;
        }
    }
}
