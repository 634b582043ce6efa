/*
 * Drives a WPF tool tab where the user picks panels of the active elevation in the CAD view and
 * attaches a fixed width, panel height or bulkhead command to them, or changes an existing one.
 * Activate builds an EditedPanelsWrapper and, through SyncDrawingBehavior, a
 * PanelSelectionBehavior whose selected panel numbers become SelectedPanels. OnNavigatedTo then
 * either loads the command named by the "commandId" parameter or picks a sub-command. Each
 * selection or sub-command change runs ValidateCommandInputs, which sets ValidationMessage and the
 * wrapper's CanEdit flags that CanEditPanel reads. EditPanel writes the command into the
 * elevation, reprocesses it and saves the job; Deactivate removes the behavior and the event
 * subscriptions that Activate made.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using FluentValidation;
using CalvaVex.MVVM;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using FendeVio.Api.Models;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Canvas;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Wrappers;
using FendeVio.UI.Common.Notification;
using FendeVio.UI.Main.UI.Editor.BottomTrayTabs.History;
using FendeVio.Modules.Main.UI.AddToolTab;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Core.Metadata;
using FendeVio.Models.Commands;
using FendeVio.Core.Processing;
using FendeVio.Models.SimpleTypes;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Core.Infrastructure.Diesel;
using FendeVio.Core.Processing;
using FendeVio.UI.Common.Prism;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.SaveableObservableCollection;
using FendeVio.UI.Common.Notification;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Cascades;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Mappers;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Panel;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    /// <summary>
    ///     This ViewModel is used to add or modify one or multiple panels. It is activated when the add panel button of the
    ///     select tool tab is pressed.
    /// </summary>
    /// <seealso cref="FendeVio.UI.Common.Prism.IRegionManagerAware" />
    public class PanelToolTabAddViewModel
        : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        /// <summary>
        /// Used in Activate to fetch the job's vendor when the job has none loaded, and in
        /// EditPanel to send the updated job after the elevation has been reprocessed.
        /// </summary>
        private readonly IApiClient _apiClient;
        /// <summary>
        /// Holds the CAD drawing behaviors; Activate and DetachBehaviors clear it before this tool
        /// adds its own PanelSelectionBehavior, so behaviors left from earlier are removed first.
        /// </summary>
        private readonly IDrawingBehaviorsService _drawingBehaviorService;
        /// <summary>
        /// Receives the exceptions caught in this class; Catch is awaited in Activate and
        /// Deactivate, while the other handlers call Catch2 without awaiting it.
        /// </summary>
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        ///     Gets or sets the command names corresponding to different add and modify commands.
        /// </summary>
        public IEnumerable<string> CommandNames { get; set; } = new[]
        {
            "Width",
            "Height",
            "Bulkhead"
        };

        /// <summary>
        /// Starts as an empty collection so the constructor can hook CollectionChanged on it;
        /// LoadPanelBehavior later replaces it with the behavior's own SelectedPanelNumbers
        /// collection.
        /// </summary>
        private ObservableCollection<int> _selectedPanels = [];
        /// <summary>
        /// Both flags start true and are switched off and back on together by
        /// DisableControlsOnAsyncActionExecute and EnableControlsAfterAsyncActionExecute.
        /// </summary>
        private bool _isEnabledCancelCommand = true;
        private bool _isEnabledSaveCommand = true;

        /// <summary>
        ///     Initializes a new instance of the <see cref="PanelToolTabAddViewModel" /> class.
        /// </summary>
        /// <param name="appService">The application service.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="localUserSettingsService">The local user settings service.</param>
        /// <param name="apiClient">The API client.</param>
        /// <param name="drawingBehaviorService">The drawing behavior service.</param>
        /// <param name="errorLogger">The error logger.</param>
        /// <param name="editorPermissionContext">Editor permission context</param>
        /// <param name="errorContext">Error context</param>
        public PanelToolTabAddViewModel(
            IAppService appService,
            IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient,
            IDrawingBehaviorsService drawingBehaviorService,
            IErrorLogger errorLogger,
            IEditorPermissionContext editorPermissionContext,
            IErrorContext errorContext
        ) : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _apiClient = apiClient;
            _drawingBehaviorService = drawingBehaviorService;
            _errorLogger = errorLogger;

            // Hooked on the initial empty collection; LoadPanelBehavior moves this handler onto
            // the behavior's collection when it swaps SelectedPanels, so later selection changes
            // keep reaching validation.
            SelectedPanels.CollectionChanged += OnSelectedPanelChanged;

            // ObservesProperty makes Prism re-query CanEditPanel whenever the panel count, the
            // validation message or the sub-command change; wrapper HasErrors changes are
            // forwarded separately in Panel_PropertyChanged, and permission changes in
            // OnActiveJobPermissionChanged.
            EditPanelCommand = new DelegateCommand(EditPanel, CanEditPanel)
                .ObservesProperty(() => SelectedPanels.Count)
                .ObservesProperty(() => ValidationMessage)
                .ObservesProperty(() => SelectedSubCommand);

            // Both start null; EditPanel and Cancel throw when RegionManager is still null at the
            // moment they run, and that exception is logged rather than rethrown.
            WindowManager = null;
            RegionManager = null;
        }

        /// <summary>
        ///     Gets or sets the instance of the region manager.
        /// </summary>
        /// <value>
        ///     The region manager.
        /// </value>
        public IRegionManager RegionManager { get; set; }

        /// <summary>
        ///     Gets or sets the WindowManager
        /// </summary>
        public IWindowManager WindowManager { get; set; }


        /// <summary>
        ///     Gets or sets the verticals.
        /// </summary>
        /// <value>
        ///     The verticals.
        /// </value>
        public List<MetaVertical> Verticals { get; set; }

        /// <summary>
        ///     Gets or sets the panels.
        /// </summary>
        /// <value>
        ///     The panels.
        /// </value>
        public List<MetaPanel> Panels { get; set; }

        /// <summary>
        /// Created by LoadPanelBehavior and set back to null by DetachBehaviors.
        /// ValidateCommandInputs returns early while it is null, and OnNavigatedTo and EditPanel
        /// throw, so it also marks whether Activate has loaded the panel behavior.
        /// </summary>
        internal PanelSelectionBehavior PanelSelectionBehavior { get; private set; }

        /// <summary>
        ///     Gets a value indicating whether this instance is in edit mode.
        /// </summary>
        public bool IsInEditMode => CommandId is not null;

        /// <summary>
        /// Null in add mode; a command id passed during navigation switches the tab to edit mode,
        /// where the validators skip that one command and EditPanel updates it instead of adding a
        /// new one.
        /// </summary>
        private string _commandId;

        /// <summary>
        ///     Gets or sets the command identifier.
        /// </summary>
        public string CommandId
        {
            get => _commandId;
            set
            {
                // SetProperty only notifies CommandId itself, so the derived IsInEditMode is
                // raised by hand for bindings that depend on it.
                SetProperty(ref _commandId, value);
                RaisePropertyChanged(nameof(IsInEditMode));
            }
        }

        /// <summary>
        /// Expected to hold one of the CommandNames values, "Width", "Height" or "Bulkhead";
        /// ValidateCommandInputs and EditPanel branch on it, and EditPanel returns without writing
        /// anything for any other text.
        /// </summary>
        private string _selectedSubCommand;

        /// <summary>
        ///     Gets or sets the selected sub command.
        /// </summary>
        /// <value>
        ///     The selected sub command.
        /// </value>
        public string SelectedSubCommand
        {
            get => _selectedSubCommand;
            set
            {
                // Null or empty assignments are ignored, so a binding that clears its selection
                // cannot leave the tab without a sub-command.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // The follow-up work runs only when the value really changes; that is why
                // OnNavigatedTo calls ValidateCommandInputs itself after setting a sub-command
                // that may already be current.
                if (SetProperty(ref _selectedSubCommand, value))
                {
                    RaisePropertyChanged(nameof(ShowBulkheadFill));
                    RaisePropertyChanged(nameof(ShowSelectPanelsHint));
                    // The hint, the validation result and the command state all depend on the
                    // sub-command, so they are refreshed together right after the change.
                    UpdateHintMessage();
                    ValidateCommandInputs();
                    EditPanelCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        ///     True when Bulkhead is the selected command AND the Fill Beta feature is enabled.
        /// </summary>
        public bool ShowBulkheadFill => SelectedSubCommand == "Bulkhead" && IsBetaEnabled;

        /// <summary>
        /// Copied from BetaBadge.IsEnabled on each navigation; while it is false, EditPanel never
        /// copies the wrapper's Fill into a bulkhead command.
        /// </summary>
        private bool _isBetaEnabled;

        /// <summary>
        ///     Whether the Beta feature flag is enabled. Updated in OnNavigatedTo.
        /// </summary>
        public bool IsBetaEnabled
        {
            get => _isBetaEnabled;
            set
            {
                // ShowBulkheadFill depends on both this flag and SelectedSubCommand, so each of
                // those setters raises it when its own value changes.
                if (SetProperty(ref _isBetaEnabled, value))
                    RaisePropertyChanged(nameof(ShowBulkheadFill));
            }
        }

        /// <summary>
        ///     Whether the hint to select panels is shown, i.e. no panel has been selected yet.
        /// </summary>
        public bool ShowSelectPanelsHint => !AtLeastOnePanelIsSelected;

        /// <summary>
        /// Set in Activate, either from the job or, when the job has no vendor yet, from the API,
        /// after which it is stored back on the job.
        /// </summary>
        private Vendor _vendor;

        /// <summary>
        ///     Vendor for in-memory use
        /// </summary>
        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }


        /// <summary>
        /// Set from the wrapper's selection in ValidateCommandInputs; a change flips
        /// ShowSelectPanelsHint for the view.
        /// </summary>
        private bool _atLeastOnePanelIsSelected;

        /// <summary>
        ///     Gets or sets a value indicating whether at least one panel is selected.
        /// </summary>
        /// <value>
        ///     <c>true</c> if at least one panel is selected; otherwise, <c>false</c>.
        /// </value>
        public bool AtLeastOnePanelIsSelected
        {
            get => _atLeastOnePanelIsSelected;
            set
            {
                if (SetProperty(ref _atLeastOnePanelIsSelected, value))
                    RaisePropertyChanged(nameof(ShowSelectPanelsHint));
            }
        }

        /// <summary>
        /// Null means the inputs are valid for the current sub-command; CanEditPanel refuses while
        /// it holds text, and ValidateCommandInputs only runs the width course check when it is
        /// null.
        /// </summary>
        private string _validationMessage;

        /// <summary>
        ///     Gets or sets the validation message.
        /// </summary>
        /// <value>
        ///     The validation message.
        /// </value>
        public string ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty(ref _validationMessage, value);
        }

        /// <summary>
        /// Created fresh in each Activate; holds the entered width, height, bulkhead and fill, plus
        /// the CanEdit flags and tooltip texts that the validators write.
        /// </summary>
        private EditedPanelsWrapper _panel;

        /// <summary>
        ///     Gets or sets the panels wrapper.
        /// </summary>
        /// <value>
        ///     The panel.
        /// </value>
        public EditedPanelsWrapper PanelsWrapper
        {
            get => _panel;
            set => SetProperty(ref _panel, value);
        }

        /// <summary>
        ///     Gets or sets the selected panels.
        /// </summary>
        public ObservableCollection<int> SelectedPanels
        {
            get => _selectedPanels;
            set => SetProperty(ref _selectedPanels, value);
        }

        /// <summary>
        /// Null when no behavior is loaded and "Panel" once SyncDrawingBehavior has loaded
        /// PanelSelectionBehavior; SyncDrawingBehavior uses it to skip rebuilding a behavior that
        /// is already present.
        /// </summary>
        private string _drawingMode;

        /// <summary>
        /// Async void so the vendor lookup can be awaited; every failure, including the guard
        /// exceptions below, is caught and logged instead of escaping to the caller.
        /// </summary>
        public override async void Activate()
        {
            try
            {
                // Behaviors and the mode are reset before base.Activate so that the check in
                // SyncDrawingBehavior further down does not see a mode left over from an earlier
                // activation.
                _drawingBehaviorService.RemoveAll();
                _drawingMode = null;

                base.Activate();

                // The job data cache, the job, the active elevation and its metadata are all
                // needed below; if one is missing, activation throws and ends in the catch block
                // before the wrapper is created.
                var processingState = Coordinator.JobDataCache;
                var job = Coordinator.Job;
                if (processingState is null)
                {
                    throw new InvalidOperationException(
                        "Cannot activate the PanelToolTabAddView. The JobDataCache is null.");
                }

                if (job is null)
                {
                    throw new InvalidOperationException("Cannot activate the PanelToolTabAddView. The Job is null.");
                }

                if (ActiveElevation is null)
                {
                    throw new InvalidOperationException(
                        "Cannot activate the PanelToolTabAddView. The ActiveElevation is null.");
                }

                if (ElevationMetadata is null)
                {
                    throw new InvalidOperationException(
                        "Error activating the PanelToolTabAddView. The elevation metadata is null.");
                }

                // A new id is generated on each activation. The wrapper receives the
                // SelectedPanels collection current at this point, and its selection is set again
                // later from PanelSelectionBehavior events.
                PanelsWrapper = new EditedPanelsWrapper(
                    ObjectId.GenerateNewId().ToString(),
                     SelectedPanels,
                     null,
                     null,
                     null,
                     SelectedPanels,
                     ElevationMetadata,
                     ActiveElevation
                );

                // Lets HasErrors changes on the wrapper re-evaluate EditPanelCommand.
                PanelsWrapper.PropertyChanged += Panel_PropertyChanged;

                // The view model and the wrapper share the same vertical and panel lists taken
                // from the metadata; the course walks read Verticals and Panels from the view
                // model.
                Verticals = ElevationMetadata.Verticals;
                Panels = ElevationMetadata.Panels;
                PanelsWrapper.MetaPanels = Panels;
                PanelsWrapper.Verticals = Verticals;

                // Both subscriptions are removed again in Deactivate. A finished drawing reloads
                // verticals and panels, and a cancelled selection leaves the tab.
                EventSubscriptions.GetEvent<DrawingFinishedEvent>().Subscribe(GetVerticalsInformation);
                EventSubscriptions.GetEvent<CancelSelectionEvent>().Subscribe(Cancel);

                // Runs after the wrapper exists, because the behavior's selection handler throws
                // while PanelsWrapper is null.
                SyncDrawingBehavior();
                UpdateHintMessage();

                // The fetched vendor is stored on the job, so later activations that see the same
                // job object reuse it instead of calling the API again.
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
            catch (Exception ex)
            {
                // Awaited so the logging finishes inside this async void method, which has no
                // caller to observe a failure.
                await _errorLogger.Catch(ex, true);
            }
        }

        // ---------------------------------------------------------------------------------------
        // Behavior sync — loads the panel behavior once elevation metadata is available.
        // ---------------------------------------------------------------------------------------

        private void SyncDrawingBehavior()
        {
            // Without metadata there is nothing to select; if a behavior was loaded, Cancel
            // navigates back to PanelToolTabView.
            if (ElevationMetadata is null)
            {
                if (_drawingMode is not null)
                {
                    Cancel();
                }

                return;
            }

            // Already in panel mode, so the current behavior and its selection are kept as they
            // are.
            if (_drawingMode == "Panel")
            {
                return;
            }

            // The old behavior is detached before the new one is created, so only one behavior's
            // event is ever hooked to this view model at a time.
            DetachBehaviors();
            LoadPanelBehavior();
            _drawingMode = "Panel";
        }

        private void DetachBehaviors()
        {
            // Unhooking first keeps a dropped behavior from raising SelectedEntitiesChanged into
            // this view model.
            if (PanelSelectionBehavior is not null)
            {
                PanelSelectionBehavior.SelectedEntitiesChanged -= PanelSelectionBehavior_SelectedEntitiesChanged;
                PanelSelectionBehavior = null;
            }

            // Clears every drawing behavior, not only the panel behavior, and resets the mode so
            // the next SyncDrawingBehavior call loads a new one.
            _drawingBehaviorService.RemoveAll();
            _drawingMode = null;
        }

        private void LoadPanelBehavior()
        {
            // IsInitializing is true only while the behavior is being added to the drawing service
            // and is reset right after.
            PanelSelectionBehavior = new PanelSelectionBehavior();
            PanelSelectionBehavior.SelectedEntitiesChanged += PanelSelectionBehavior_SelectedEntitiesChanged;
            PanelSelectionBehavior.IsInitializing = true;
            _drawingBehaviorService.AddBehavior(PanelSelectionBehavior);
            PanelSelectionBehavior.IsInitializing = false;

            // The handler is removed before Clear so that clearing the old collection does not
            // start a validation pass. It is then attached to the behavior's SelectedPanelNumbers,
            // which becomes the collection that CanEditPanel, EditPanel and the width check read.
            SelectedPanels.CollectionChanged -= OnSelectedPanelChanged;
            SelectedPanels.Clear();
            SelectedPanels = PanelSelectionBehavior.SelectedPanelNumbers;
            SelectedPanels.CollectionChanged += OnSelectedPanelChanged;
        }

        private void UpdateHintMessage()
        {
            // The same text is shown for every sub-command; only the call sites differ.
            HintMessage = "Left click to select/deselect the panel which you want to edit.";
            ShowHint();
        }

        /// <summary>
        ///     Handles the SelectedEntitiesChanged event of the PanelSelectionBehavior.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The PanelSelectionEventArgs instance containing the event data.</param>
        private void PanelSelectionBehavior_SelectedEntitiesChanged(object sender, PanelSelectionEventArgs e)
        {
            try
            {
                // Throws, and then logs, when the event arrives before Activate has created the
                // wrapper.
                if (PanelsWrapper is null)
                {
                    throw new InvalidOperationException(
                        "Cannot handle SelectedEntitiesChanged event in PanelToolTabAddViewModel. " +
                        "PanelsWrapper is null. The tool likely did not activate properly."
                    );
                }

                // The wrapper's selection is replaced with the event's list before validation,
                // because ValidateCommandInputs reads the selection from the wrapper and not from
                // SelectedPanels.
                PanelsWrapper.SelectedPanels = e.SelectedPanels;
                ValidateCommandInputs();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        /// <summary>
        /// Recomputes ValidationMessage and the matching CanEdit flag of the wrapper for the
        /// current sub-command from the wrapper's selection, runs the width course check when
        /// nothing failed, and refreshes the error scope. It is called after selection, sub-command
        /// or navigation changes and again before EditPanel writes anything.
        /// </summary>
        private void ValidateCommandInputs()
        {
            try
            {
                // Returns silently until Activate has loaded the behavior and wrapper and an
                // elevation is active, so property changes that arrive during navigation do
                // nothing.
                if (PanelSelectionBehavior is null)
                {
                    return;
                }

                if (PanelsWrapper is null)
                {
                    return;
                }

                var elevation = Coordinator.ActiveElevation;
                if (elevation is null)
                {
                    return;
                }

                var selected = PanelsWrapper.SelectedPanels;
                // Any() on the wrapper's selection drives the select-panels hint.
                AtLeastOnePanelIsSelected = selected.Any();

                // Width conflicts are only looked for in other FixedWidthCommands; the command
                // being edited, matched by CommandId, is skipped so that its own panels do not
                // count against it.
                if (SelectedSubCommand == "Width")
                {
                    if (ElevationMetadata is not null)
                    {
                        ValidationMessage = null;
                        var fixedPanels = elevation.ElevationCommands
                            .OfType<FixedWidthCommand>();
                        foreach (var command in fixedPanels)
                        {
                            if (command.Id != CommandId)
                            {
                                // Panel numbers start at 1, so a FirstOrDefault result of 0, or
                                // null when a command has no panel list, means no overlap.
                                // Example: an existing command on panels [2, 3] and a selection of
                                // [3, 5] yield 3 and the message "Panel 3 already has a fixed
                                // width."
                                var panelWithConflictingWidth = command.Panels
                                    ?.FirstOrDefault(panelOfExistingCommand =>
                                        selected.Contains(panelOfExistingCommand) is true);
                                if (panelWithConflictingWidth > 0)
                                {
                                    ValidationMessage = $"Panel {panelWithConflictingWidth} already has a fixed width.";
                                    // Only the first conflicting panel found is reported.
                                    break;
                                }
                            }
                        }

                        PanelsWrapper.CanEditWidth = ValidationMessage is null;
                    }
                }
                else if (SelectedSubCommand == "Height")
                {
                    // Height fails when another height command shares a selected panel, or when
                    // the entered height is not below the elevation's OriginalHeight. For an
                    // OriginalHeight of 96, a height of 96 fails and 95.5 passes; a null Height
                    // fails neither test.
                    ValidationMessage = null;
                    if (elevation.ElevationCommands
                        .OfType<PanelHeightCommand>()
                        .Any(c => c.Id != CommandId && c.Panels.Any(p => selected.Contains(p))))
                    {
                        ValidationMessage = "One or more selected panels already has a height command.";
                    }
                    else if (PanelsWrapper.Height >= PanelsWrapper.ElevationWrapper.OriginalHeight)
                    {
                        ValidationMessage = "A panels height can only be adjusted to be less than its rough opening height";
                    }

                    PanelsWrapper.CanEditHeight = ValidationMessage is null;
                }
                else if (SelectedSubCommand == "Bulkhead")
                {
                    // Same pattern as height, checked against the PanelList of other bulkhead
                    // commands.
                    ValidationMessage = null;

                    if (elevation.ElevationCommands
                        .OfType<BulkheadCommand>()
                        .Any(c => c.Id != CommandId && c.PanelList.Any(p => selected.Contains(p))))
                    {
                        ValidationMessage = "One or more selected panels already has a bulkhead.";
                    }
                    else if (PanelsWrapper.Bulk.GetValueOrDefault() >= PanelsWrapper.ElevationWrapper.OriginalHeight)
                    {
                        ValidationMessage = "A bulkhead must be less than the panels rough opening height";
                    }

                    PanelsWrapper.CanEditBulk = ValidationMessage == null;
                }

                // The course check can turn CanEditWidth and CanEditBulk off again even when the
                // sub-command's own checks passed.
                if (ValidationMessage == null)
                {
                    ValidateSelectionForWidth();
                }

                // Keeps the diagnostic data from BuildErrorScopeData in step with the new
                // validation state.
                RefreshErrorScope();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        /// <summary>
        ///     called when the tool tab is deactivated
        /// </summary>
        public override async void Deactivate()
        {
            try
            {
                // The base is deactivated first; then the panel behavior leaves the drawing and
                // the two subscriptions from Activate are dropped, so no selection or drawing
                // event reaches this view model while another tool is active.
                base.Deactivate();

                DetachBehaviors();
                // Clears the hint shown by UpdateHintMessage.
                HintMessage = null;

                EventSubscriptions.GetEvent<CancelSelectionEvent>().Unsubscribe(Cancel);
                EventSubscriptions.GetEvent<DrawingFinishedEvent>().Unsubscribe(GetVerticalsInformation);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <inheritdoc />
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // Read on each navigation so that ShowBulkheadFill and EditPanel use the flag's
                // current value.
                IsBetaEnabled = BetaBadge.IsEnabled;

                var activeElevation = Coordinator.ActiveElevation;
                if (activeElevation is null)
                    throw new InvalidOperationException("Cannot navigate to view while ActiveElevation is null");

                // A commandId parameter selects edit mode. That path needs Activate to have run
                // first, because the existing command's panels are pushed into the behavior and
                // its values into the wrapper.
                CommandId = navigationContext.Parameters.GetValue<string>("commandId");
                if (CommandId is not null)
                {
                    if (PanelSelectionBehavior == null)
                    {
                        throw new InvalidOperationException(
                            "OnNavigatedTo() was called before Activate() for the add tool tab view");
                    }

                    if (PanelsWrapper is null)
                    {
                        throw new InvalidOperationException(
                            "OnNavigatedTo() was called before Activate() for the add tool tab view");
                    }

                    // The command is looked up by id among the active elevation's commands; a
                    // missing id, or a command type this tab does not edit, ends in the exception
                    // below.
                    var existingCommand = activeElevation.ElevationCommands
                        .FirstOrDefault(ec => ec.Id == CommandId);

                    // Panels and values are loaded before SelectedSubCommand is set, so the
                    // validation that the setter runs sees the loaded command.
                    if (existingCommand is BulkheadCommand bulkheadCommand)
                    {
                        PanelSelectionBehavior.SelectPanels(bulkheadCommand.PanelList);
                        PanelsWrapper.Bulk = bulkheadCommand.BulkheadHeight;
                        PanelsWrapper.Fill = bulkheadCommand.Fill;
                        SelectedSubCommand = "Bulkhead";
                    }
                    else if (existingCommand is PanelHeightCommand heightCommand)
                    {
                        PanelSelectionBehavior.SelectPanels(heightCommand.Panels);
                        PanelsWrapper.Height = heightCommand.Height;
                        SelectedSubCommand = "Height";
                    }
                    else if (existingCommand is FixedWidthCommand fixedWidthCommand)
                    {
                        PanelSelectionBehavior.SelectPanels(fixedWidthCommand.Panels);
                        PanelsWrapper.Width = fixedWidthCommand.Width;
                        SelectedSubCommand = "Width";
                    }
                    else
                    {
                        throw new InvalidOperationException(
                            $"The command '{CommandId}' is invalid for this tool tab.");
                    }

                    // Explicit pass because the SelectedSubCommand setter skips validation when
                    // the sub-command was already the same.
                    ValidateCommandInputs();
                }
                else
                {
                    // Add mode: use the subCommand parameter, or fall back to the first entry of
                    // CommandNames, "Width", when none is given.
                    var subCommand = navigationContext.Parameters.GetValue<string>("subCommand");
                    SelectedSubCommand = string.IsNullOrEmpty(subCommand) ? CommandNames.First() : subCommand;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        private async void SelectedPanels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (PanelsWrapper is null)
                {
                    throw new InvalidOperationException(
                        "Cannot handle SelectedPanels_CollectionChanged event in PanelToolTabAddViewModel. " +
                        "PanelsWrapper is null. The tool likely did not activate properly."
                    );
                }

                PanelsWrapper.SelectedPanels = SelectedPanels;

                if (SelectedPanels.Count > 0)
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
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Splits the elevation into courses, which are runs of panels between consecutive fixed
        /// verticals, with the first and last verticals closing the outer ones. For each course
        /// that holds a selected panel it decides whether the width may be fixed. Verticals is
        /// indexed by centerline from 0 to NumberOfPanels and Panels by panel number minus one.
        /// Example: with 4 panels and only Verticals[2] fixed, the courses are centerlines 0 to 2
        /// (panels 1 and 2) and 2 to 4 (panels 3 and 4).
        /// </summary>
        private void ValidateSelectionForWidth()
        {
            if (PanelsWrapper is null)
            {
                throw new InvalidOperationException(
                    "Cannot handle SelectedPanels_CollectionChanged event in PanelToolTabAddViewModel. " +
                    "PanelsWrapper is null. The tool likely did not activate properly."
                );
            }

            // Without an elevation the width is disabled, and the course walk below is skipped by
            // its own null check.
            if (Coordinator.ActiveElevation is null)
            {
                PanelsWrapper.CanEditWidth = false;
            }

            var endCenterlineIndex = 0;
            var startCenterlineIndex = 0;
            var elevationWrapper = Coordinator.ActiveElevation;
            if (Verticals is not null && Panels is not null && elevationWrapper is not null)
            {
                // The loop ends once a course reaches the last centerline; the inner search stops
                // at NumberOfPanels at the latest, so every pass moves forward by at least one
                // centerline.
                while (endCenterlineIndex != elevationWrapper.NumberOfPanels)
                {
                    startCenterlineIndex = endCenterlineIndex;
                    for (var centerline = endCenterlineIndex + 1;
                         centerline <= elevationWrapper.NumberOfPanels;
                         centerline++)
                    {
                        // A course ends at the next fixed vertical, or at the last vertical when
                        // none of the remaining ones is fixed.
                        if (Verticals[centerline].IsFixed || centerline == elevationWrapper.NumberOfPanels)
                        {
                            endCenterlineIndex = centerline;
                            break;
                        }
                    }

                    var startCenterline = Verticals[startCenterlineIndex];
                    var endCenterline = Verticals[endCenterlineIndex];
                    // Course width sums the vertical profiles inside the course, counting the two
                    // bounding verticals at half their profile. Example: three verticals of
                    // profile 4 give 2 + 4 + 2 = 8.
                    var courseWidth = 0.0;
                    for (var i = startCenterlineIndex; i <= endCenterlineIndex; i++)
                    {
                        var tempCenterline = Verticals[i];

                        if (i == startCenterlineIndex || i == endCenterlineIndex)
                        {
                            courseWidth += tempCenterline.Profile / 2;
                        }
                        else
                        {
                            courseWidth += tempCenterline.Profile;
                        }
                    }

                    // The course holds panels start + 1 to end; fixed-width panels add their width
                    // and the others are counted as free.
                    var totalWidthOfPanelsInCourse = 0.0;
                    var numberOfNonFixedPanels = 0;
                    for (var i = startCenterlineIndex + 1; i <= endCenterlineIndex; i++)
                    {
                        var tempPanel = Panels[i - 1];
                        if (tempPanel.IsFixedWidth)
                        {
                            totalWidthOfPanelsInCourse += tempPanel.Width;
                        }
                        else
                        {
                            numberOfNonFixedPanels++;
                        }
                    }

                    var startCenterLinePosition = startCenterline.CenterX;
                    var endCenterLinePosition = endCenterline.CenterX;
                    var availableWidthOfCourse =
                        endCenterLinePosition - startCenterLinePosition - courseWidth - totalWidthOfPanelsInCourse;

                    // Only courses that contain a selected panel are judged; the others leave the
                    // flags unchanged.
                    if (SelectedPanels.Any(x => x <= endCenterlineIndex && x > startCenterlineIndex))
                    {
                        var selectedPanelsInCourseList = SelectedPanels
                            .Where(x => x <= endCenterlineIndex && x > startCenterlineIndex).ToList();
                        // When the selection count equals the course's free-panel count, fixing
                        // them would leave the course with no free panel. The last course may
                        // still be allowed, depending on the answer stored by
                        // ValidateWithMessageBox; an inner course disables the width, explains why
                        // in the tooltip and ends the walk.
                        if (numberOfNonFixedPanels == selectedPanelsInCourseList.Count)
                        {
                            PanelsWrapper.CanEditWidth = true;

                            if (endCenterlineIndex == elevationWrapper.NumberOfPanels)
                            {
                                // Before the user has answered the prompt the width stays
                                // editable; after a "No" answer it is disabled and the tooltip
                                // names the course's centerlines.
                                if (PanelsWrapper.ConfirmedElevationWidthChange)
                                {
                                    if (PanelsWrapper.AllowElevationWidthChange)
                                    {
                                        PanelsWrapper.CanEditWidth = true;
                                    }
                                    else
                                    {
                                        PanelsWrapper.CanEditWidth = false;
                                        PanelsWrapper.WidthToolTipText =
                                            $"Panels between center lines " +
                                            $"{startCenterlineIndex} and {endCenterlineIndex} cannot be " +
                                            $"of fixed width without affecting elevation width";
                                    }
                                }
                                else
                                {
                                    PanelsWrapper.CanEditWidth = true;
                                }
                            }
                            else
                            {
                                PanelsWrapper.WidthToolTipText =
                                    $"All the panels between center lines {startCenterlineIndex} and {endCenterlineIndex} " +
                                    $"cannot be of fixed width, try freeing up a panel, " +
                                    $"adjusting a centerline, or change the elevation width";
                                PanelsWrapper.CanEditWidth = false;
                                // Leaves the while loop, so later courses and this course's
                                // entrance check are not evaluated.
                                break;
                            }
                        }
                        else
                        {
                            // A course that keeps at least one free panel can absorb a fixed
                            // width, so the width stays editable.
                            PanelsWrapper.CanEditWidth = true;
                        }

                        // Entrance commands cover panels StartPanel to EndPanel; a door from 2 to
                        // 3 gives [2, 3]. Selecting every panel of a door blocks the width, and
                        // selecting any of them blocks the bulkhead.
                        var entranceCommands =
                            elevationWrapper.Model.Commands.OfType<EntranceCommand>();
                        foreach (var doorCommand in entranceCommands)
                        {
                            var doorPanels =
                                Enumerable.Range(doorCommand.StartPanel,
                                    (doorCommand.EndPanel - doorCommand.StartPanel + 1));
                            if (doorPanels.All(x => SelectedPanels.Contains(x)))
                            {
                                PanelsWrapper.CanEditWidth = false;
                            }

                            if (doorPanels.Any(x => SelectedPanels.Contains(x)))
                            {
                                PanelsWrapper.CanEditBulk = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each DrawingFinishedEvent to reload the verticals from the cached elevation
        /// metadata and the panels from the drawn entities, and passes both lists to the wrapper.
        /// </summary>
        private void GetVerticalsInformation(DrawingFinishedEventArgs args)
        {
            try
            {
                if (PanelsWrapper is null)
                {
                    throw new InvalidOperationException(
                        "Cannot handle DrawingFinishedEvent in PanelToolTabAddViewModel. " +
                        "PanelsWrapper is null. The tool tab likely did not activate properly."
                    );
                }

                var processingState = Coordinator.JobDataCache;
                var elevationWrapper = Coordinator.ActiveElevation;
                if (processingState is null || elevationWrapper is null)
                {
                    return;
                }

                // The elevation's processed state is looked up by model id in the job data cache;
                // without metadata both lists are cleared, which makes the course walks skip their
                // work.
                var elevationState = processingState.Elevations[elevationWrapper.Model.Id];
                var elevationMetadata = elevationState.Metadata;
                if (elevationMetadata is null)
                {
                    Verticals = null;
                    Panels = null;
                    return;
                }

                Verticals = elevationMetadata.Verticals;
                PanelsWrapper.Verticals = Verticals;
                // Panels are rebuilt from the drawn LinearPath entities that carry MetaPanel data,
                // in the order the entities arrive.
                Panels = args.Entities
                    .Where(x => x.EntityData is MetaPanel && x is LinearPath)
                    .Select(panelEntity => (MetaPanel)panelEntity.EntityData).ToList();
                PanelsWrapper.MetaPanels = Panels;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        private void Panel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only HasErrors is forwarded here; other wrapper property changes do not re-query
            // EditPanelCommand through this handler.
            if (e.PropertyName == nameof(PanelsWrapper.HasErrors))
            {
                EditPanelCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        ///     Validates with message box.
        /// </summary>
        /// <param name="wrapper">The wrapper.</param>
        /// <param name="width">The width.</param>
        public void ValidateWithMessageBox(EditedPanelsWrapper wrapper, double width)
        {
            // Walks the same courses as ValidateSelectionForWidth over the given wrapper's
            // selection and asks the user whether changing the elevation width is acceptable. The
            // answer is kept in ConfirmedElevationWidthChange and AllowElevationWidthChange, which
            // ValidateSelectionForWidth reads later. Without verticals, panels or an active
            // elevation nothing is asked.
            if (Verticals is null || Panels is null)
            {
                return;
            }

            var elevationWrapper = Coordinator.ActiveElevation;
            if (elevationWrapper is null)
            {
                return;
            }

            var endCenterlineIndex = 0;
            var startCenterlineIndex = 0;
            // The course boundaries and widths are derived exactly as in
            // ValidateSelectionForWidth, so both methods agree on which panels form a course.
            while (endCenterlineIndex != elevationWrapper.NumberOfPanels)
            {
                startCenterlineIndex = endCenterlineIndex;
                for (var centerline = endCenterlineIndex + 1; centerline <= elevationWrapper.NumberOfPanels; centerline++)
                {
                    if (Verticals[centerline].IsFixed || centerline == elevationWrapper.NumberOfPanels)
                    {
                        endCenterlineIndex = centerline;
                        break;
                    }
                }

                var startCenterline = Verticals[startCenterlineIndex];
                var endCenterline = Verticals[endCenterlineIndex];
                var courseWidth = 0.0;
                for (var i = startCenterlineIndex; i <= endCenterlineIndex; i++)
                {
                    var tempCenterline = Verticals[i];
                    if (i == startCenterlineIndex || i == endCenterlineIndex)
                    {
                        courseWidth += tempCenterline.Profile / 2;
                    }
                    else
                    {
                        courseWidth += tempCenterline.Profile;
                    }
                }

                var totalWidthOfPanelsInCourse = 0.0;
                var numberOfNonFixedPanels = 0;
                for (var i = startCenterlineIndex + 1; i <= endCenterlineIndex; i++)
                {
                    var tempPanel = Panels[i - 1];
                    if (tempPanel.IsFixedWidth)
                    {
                        totalWidthOfPanelsInCourse += tempPanel.Width;
                    }
                    else
                    {
                        numberOfNonFixedPanels++;
                    }
                }

                var startCenterLinePosition = startCenterline.CenterX;
                var endCenterLinePosition = endCenterline.CenterX;
                // Space left for free panels is the gap between the bounding centerlines minus the
                // profiles and the fixed panel widths. Example: centerlines at 0 and 120, a course
                // width of 8 and one fixed panel of 40 leave 72.
                var availableWidthOfCourse =
                    endCenterLinePosition - startCenterLinePosition - courseWidth - totalWidthOfPanelsInCourse;
                if (wrapper.SelectedPanels.Any(x => x <= endCenterlineIndex && x > startCenterlineIndex))
                {
                    var selectedPanelsInCourseList =
                        wrapper.SelectedPanels.Where(x => x <= endCenterlineIndex && x > startCenterlineIndex).ToList();
                    // The selection takes every free panel of the course, so the question is asked
                    // in any course, not only the last one, unless it was already answered. "No"
                    // also disables the width with a tooltip; "Yes" enables it.
                    if (numberOfNonFixedPanels == selectedPanelsInCourseList.Count)
                    {
                        if (wrapper.ConfirmedElevationWidthChange is false)
                        {
                            // MessageBox.Show blocks until the user answers, so the flags below
                            // are set before the method moves on to the next course.
                            var result = MessageBox.Show(
                                "Editing width of selected panels will change elevation width. Do you want to proceed?",
                                "Question",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Warning);
                            if (result == MessageBoxResult.No)
                            {
                                wrapper.ConfirmedElevationWidthChange = true;
                                wrapper.AllowElevationWidthChange = false;
                                wrapper.CanEditWidth = false;
                                wrapper.WidthToolTipText =
                                    $"Panels between center lines {startCenterlineIndex} and {endCenterlineIndex} " +
                                    $"cannot be of fixed width without affecting elevation width";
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
                        // Setting ConfirmedElevationWidthChange after either answer keeps this
                        // prompt from appearing again for the same wrapper.
                        if (endCenterlineIndex == elevationWrapper.NumberOfPanels)
                        {
                            // This applies when the last course still has a free panel. The prompt
                            // appears only if the requested width times the selected panels of the
                            // course exceeds the space left. For example, a width of 30 over 3
                            // panels is 90, which is more than 64, so the user is asked.
                            if (width * selectedPanelsInCourseList.Count > availableWidthOfCourse)
                            {
                                // Here a "No" only stores the answer; CanEditWidth is left for
                                // ValidateSelectionForWidth to set on its next pass.
                                if (wrapper.ConfirmedElevationWidthChange is false)
                                {
                                    var result = MessageBox.Show(
                                        "Editing width of selected panels will change elevation width. Do you want to proceed?",
                                        "Question",
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Warning);
                                    if (result == MessageBoxResult.No)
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
        }

        /// <summary>
        ///     Gets or sets the edit panel command.
        /// </summary>
        /// <value>
        ///     The edit panel command.
        /// </value>
        public DelegateCommand EditPanelCommand { get; set; }

        /// <summary>
        ///     Determines whether this instance [can edit panel].
        /// </summary>
        /// <returns>
        /// </returns>
        private bool CanEditPanel()
        {
            // Editing needs a wrapper, at least one selected panel, no validation message, at
            // least one usable value and no wrapper errors. Width counts from 0 while Height and
            // Bulk must be above 0, and a null value fails its comparison. Example: Width null,
            // Height 0 and Bulk 12 pass the value test.
            if (PanelsWrapper is null)
            {
                return false;
            }

            if (SelectedPanels.Count() > 0 && ValidationMessage is null)
            {
                if (PanelsWrapper.Width >= 0 ||
                    PanelsWrapper.Height > 0 ||
                    PanelsWrapper.Bulk > 0)
                {
                    if (PanelsWrapper.HasErrors is false)
                    {
                        return PanelsWrapper.Error is null;
                    }
                }
            }

            return false;
        }

        /// <summary>
        ///     Edits the panel.
        /// </summary>
        private async void EditPanel()
        {
            try
            {
                // RegionManager is needed for the navigation at the end, so its absence is
                // reported before anything is changed.
                if (RegionManager == null)
                    throw new Exception("RegionManager not set.");

                // Validation runs again right before writing, so values entered since the last
                // selection change are checked against the current commands.
                ValidateCommandInputs();

                // CanEditPanel is asked directly because the button state may date from before the
                // validation just above.
                if (!CanEditPanel())
                {
                    return;
                }

                var elevationWrapper = Coordinator.ActiveElevation;
                if (elevationWrapper is null)
                {
                    return;
                }

                if (PanelSelectionBehavior is null)
                {
                    throw new InvalidOperationException("PanelSelectionBehavior is null");
                }

                if (PanelsWrapper is null)
                {
                    return;
                }

                // A copy of the selection, so the stored command keeps its own list when the
                // behavior's collection changes later.
                var list = SelectedPanels.ToList();

                if (SelectedSubCommand == "Width")
                {
                    if (PanelsWrapper.Width >= 0)
                    {
                        // In edit mode the command found by CommandId is cast and updated in
                        // place; First throws if the command is gone, and the exception is logged.
                        // In add mode a new command with a fresh ObjectId is appended.
                        if (IsInEditMode)
                        {
                            var fixedWidthCommand =
                                (FixedWidthCommand)elevationWrapper.ElevationCommands.First(ec => ec.Id == CommandId);
                            fixedWidthCommand.Width = PanelsWrapper.Width.Value;
                            fixedWidthCommand.Panels = list;
                        }
                        else
                        {
                            elevationWrapper.ElevationCommands.Add(new FixedWidthCommand
                            {
                                Id = ObjectId.GenerateNewId().ToString(),
                                Width = PanelsWrapper.Width.Value,
                                Panels = list,
                            });
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else if (SelectedSubCommand == "Bulkhead")
                {
                    if (PanelsWrapper.Bulk > 0)
                    {
                        if (IsInEditMode)
                        {
                            var bulkheadPanelCommand = (BulkheadCommand)elevationWrapper.ElevationCommands
                                .First(ec => ec.Id == CommandId);
                            bulkheadPanelCommand.BulkheadHeight = PanelsWrapper.Bulk.Value;
                            // With the beta flag off an edited bulkhead keeps its existing Fill,
                            // and a new one gets PanelInfill.None.
                            if (IsBetaEnabled)
                            {
                                bulkheadPanelCommand.Fill = PanelsWrapper.Fill;
                            }
                            bulkheadPanelCommand.PanelList = list;
                        }
                        else
                        {
                            elevationWrapper.ElevationCommands.Add(new BulkheadCommand
                            {
                                Id = ObjectId.GenerateNewId().ToString(),
                                BulkheadHeight = PanelsWrapper.Bulk.Value,
                                Fill = IsBetaEnabled ? PanelsWrapper.Fill : PanelInfill.None,
                                PanelList = list,
                            });
                        }

                        // After a bulkhead change the generated sill receptor commands of the
                        // elevation are removed; a height change below does the same for head
                        // receptors.
                        SpliceCascades.RemoveGeneratedSillReceptorCommands(ActiveElevation);
                    }
                    else
                    {
                        return;
                    }
                }
                else if (SelectedSubCommand == "Height")
                {
                    if (PanelsWrapper.Height > 0)
                    {
                        if (IsInEditMode)
                        {
                            var heightCommand = (PanelHeightCommand)elevationWrapper.ElevationCommands
                                .First(ec => ec.Id == CommandId);
                            heightCommand.Height = PanelsWrapper.Height.Value;
                            heightCommand.Panels = list;
                        }
                        else
                        {
                            elevationWrapper.ElevationCommands.Add(new PanelHeightCommand
                            {
                                Id = ObjectId.GenerateNewId().ToString(),
                                Height = PanelsWrapper.Height.Value,
                                Panels = SelectedPanels.ToList(),
                            });
                        }

                        SpliceCascades.RemoveGeneratedHeadReceptorCommands(ActiveElevation);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // Order matters: the wrapper is written to the model, the elevation is reprocessed
                // from that model, and only then is the job sent to the API.
                await base.ExecuteAsyncAction(async () =>
                {
                    elevationWrapper.UpdateModel();
                    await Coordinator.ProcessActiveElevation();
                    await _apiClient.JobPatchClient.UpdateJob(Coordinator.Job);
                });

                // The inputs are reset so the next entry starts empty.
                PanelsWrapper.Height = 0.0;
                PanelsWrapper.Width = 0.0;
                PanelsWrapper.Bulk = 0.0;
                PanelsWrapper.Fill = PanelInfill.None;

                // Edit mode, or missing metadata, returns to PanelToolTabView; otherwise the tab
                // stays open and the behavior redraws panel states from ElevationMetadata.Panels.
                if (IsInEditMode || ElevationMetadata is null)
                {
                    RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabView");
                    return;
                }
                else
                {
                    PanelSelectionBehavior.RefreshPanelStates(ElevationMetadata.Panels);
                    PanelSelectionBehavior.Redraw();
                }

                // Clears any message left from the command just written, so the next entry starts
                // valid.
                ValidationMessage = null;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        /// <summary>
        /// Created on first access to CancelCommand.
        /// </summary>
        private DelegateCommand _cancelCommand;

        /// <summary>
        ///     Gets the cancel editing panel elevations command.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);

        /// <summary>
        ///     Cancels this instance.
        /// </summary>
        private void Cancel()
        {
            try
            {
                // Used by CancelCommand, the CancelSelectionEvent subscription and
                // SyncDrawingBehavior; each of them returns to PanelToolTabView in
                // PanelToolTabRegion.
                if (RegionManager == null)
                    throw new Exception("RegionManager not set.");
                RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabView");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        /// <summary>
        /// Runs on each change of the behavior's selection collection: validation first, then the
        /// command state and the error scope are refreshed.
        /// </summary>
        private void OnSelectedPanelChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ValidateCommandInputs();
            EditPanelCommand.RaiseCanExecuteChanged();
            RefreshErrorScope();
        }

        protected override IReadOnlyDictionary<string, object> BuildErrorScopeData()
        {
            // Starts from a copy of the base data and adds panel keys only when they have a value,
            // so absent fields are left out rather than stored as null.
            var baseScope = new Dictionary<string, object>(base.BuildErrorScopeData());

            try
            {
                baseScope["Panel.IsInEditMode"] = IsInEditMode;

                if (SelectedSubCommand is not null)
                {
                    baseScope["Panel.SubCommand"] = SelectedSubCommand;
                }

                if (CommandId is not null)
                {
                    baseScope["Panel.CommandId"] = CommandId;
                }

                // The selection is flattened to text; panels [1, 3] are stored as "1,3".
                baseScope["Panel.SelectedPanels"] =
                    string.Join(",", SelectedPanels);

                if (ValidationMessage is not null)
                {
                    baseScope["Panel.ValidationMessage"] = ValidationMessage;
                }

                if (PanelsWrapper is not null)
                {
                    if (PanelsWrapper.Width is not null)
                    {
                        baseScope["Panel.Width"] = PanelsWrapper.Width.Value;
                    }

                    if (PanelsWrapper.Height is not null)
                    {
                        baseScope["Panel.Height"] = PanelsWrapper.Height.Value;
                    }

                    if (PanelsWrapper.Bulk is not null)
                    {
                        baseScope["Panel.Bulk"] = PanelsWrapper.Bulk.Value;
                    }
                }
            }
            catch
            {
                // Best-effort diagnostics.
            }

            return baseScope;
        }

        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);

            // When metadata is available the mode is cleared first, so SyncDrawingBehavior
            // rebuilds the behavior for the new elevation instead of returning early.
            if (ElevationMetadata is not null)
            {
                _drawingMode = null;
            }
            // With no metadata this cancels the tab if a behavior was loaded; otherwise it loads
            // the panel behavior for the new elevation.
            SyncDrawingBehavior();
        }

        protected override void OnActiveJobPermissionChanged()
        {
            // A permission change only makes the view re-query EditPanelCommand.
            EditPanelCommand.RaiseCanExecuteChanged();
        }

        protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);

            try
            {
                // Keeps the course lists in step with new metadata; null metadata clears them,
                // which stops both course walks.
                if (ElevationMetadata is not null)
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
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        public override void DisableControlsOnAsyncActionExecute()
        {
            // Both command flags are turned off together here and back on together in the override
            // below.
            IsEnabledCancelCommand = false;
            IsEnabledSaveCommand = false;
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledCancelCommand = true;
            IsEnabledSaveCommand = true;
        }

        /// <summary>
        /// Bound to the cancel control's enabled state, toggled by the two async action hooks
        /// above.
        /// </summary>
        public bool IsEnabledCancelCommand
        {
            get => _isEnabledCancelCommand;
            set => SetProperty(ref _isEnabledCancelCommand, value);
        }

        /// <summary>
        /// Bound to the save control's enabled state, toggled together with IsEnabledCancelCommand.
        /// </summary>
        public bool IsEnabledSaveCommand
        {
            get => _isEnabledSaveCommand;
            set => SetProperty(ref _isEnabledSaveCommand, value);
        }
    }
}
