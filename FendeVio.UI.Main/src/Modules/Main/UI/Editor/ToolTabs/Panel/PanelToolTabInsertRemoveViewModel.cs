/*
 * Drives a tool that inserts a panel at a chosen vertical or removes one chosen panel on the
 * active elevation. A navigation parameter sets Mode, and Mode decides which drawing selection
 * behavior is attached: vertical picking for Insert, panel picking for anything else. Clicks in
 * the drawing set SelectedVerticalNumber or fill SelectedPanels. Either change re-runs the
 * block-reason validation and refreshes whether Apply is allowed. Apply changes the model,
 * refreshes the wrapper, reprocesses the elevation, saves the job, and then sends the region back
 * to PanelToolTabView. _drawingMode records which behavior is attached, so repeated syncs for the
 * same mode do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Models;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    public class PanelToolTabInsertRemoveViewModel : ActiveToolViewModel, IRegionManagerAware
    {
        private readonly IApiClient _apiClient;
        private readonly IDrawingBehaviorsService _drawingBehaviorService;
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        /// Vertical chosen in Insert mode; null unless exactly one vertical is selected.
        /// </summary>
        private int? _selectedVerticalNumber;
        private string _validationMessage;
        private DelegateCommand _applyCommand;
        private DelegateCommand _cancelCommand;
        private InsertPanelVerticalSelectionBehavior _verticalSelectionBehavior;
        private PanelSelectionBehavior _panelSelectionBehavior;
        /// <summary>
        /// Mode for which a selection behavior is currently attached, or null when none is.
        /// Activate, DetachBehaviors and elevation changes reset it to force a fresh attach.
        /// </summary>
        private string _drawingMode;

        /// <summary>
        /// Supplied from outside through IRegionManagerAware; the constructor leaves it null, and
        /// Apply and Cancel throw while it is still null.
        /// </summary>
        public IRegionManager RegionManager { get; set; }

        public PanelToolTabInsertRemoveViewModel(IAppService appService, IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient, IDrawingBehaviorsService drawingBehaviorService, IErrorLogger errorLogger,
            IEditorPermissionContext editorPermissionContext, IErrorContext errorContext)
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _apiClient = apiClient;
            _drawingBehaviorService = drawingBehaviorService;
            _errorLogger = errorLogger;

            // Hooks the initial collection only; LoadPanelBehavior moves this handler onto the
            // behavior's collection when it swaps it in.
            SelectedPanels.CollectionChanged += OnSelectedPanelChanged;
            RegionManager = null;
        }

        /// <summary>
        /// Null or empty values are ignored, so after the first real mode is set it can only switch
        /// to another mode, never back to empty.
        /// </summary>
        public string Mode
        {
            get => _mode;
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                if (SetProperty(ref _mode, value))
                {
                    RaisePropertyChanged(nameof(IsInsertMode));
                    RaisePropertyChanged(nameof(IsRemoveMode));
                    RaisePropertyChanged(nameof(Title));
                    RaisePropertyChanged(nameof(InstructionText));
                    RaisePropertyChanged(nameof(ActionButtonText));
                    RaisePropertyChanged(nameof(PreviewText));
                    RaisePropertyChanged(nameof(ShowSelectOnePanelHint));
                    // The behavior is synced before validation, so validation reads the newly
                    // attached behavior's selection (cleared on a switch), not the previous
                    // mode's.
                    SyncDrawingBehavior();
                    UpdateHintMessage();
                    ValidateInputs();
                    ApplyCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string _mode = "";

        /// <summary>
        /// Exact, case-sensitive match; a mode string other than "Insert" or "Remove" leaves both
        /// flags false. Title then reads "Remove Panel".
        /// </summary>
        public bool IsInsertMode => Mode == "Insert";

        public bool IsRemoveMode => Mode == "Remove";

        public string Title => IsInsertMode ? "Insert Panel" : "Remove Panel";

        public string InstructionText => IsInsertMode
            ? "Click a vertical in the drawing."
            : "Click a panel in the drawing.";

        public string ActionButtonText => Title;

        public int? SelectedVerticalNumber
        {
            get => _selectedVerticalNumber;
            set
            {
                if (SetProperty(ref _selectedVerticalNumber, value))
                {
                    RaisePropertyChanged(nameof(InsertAtPanel));
                    RaisePropertyChanged(nameof(PreviewText));
                    ValidateInputs();
                    ApplyCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The new panel goes right after the clicked vertical: vertical 3 gives panel 4, and no
        /// vertical gives null.
        /// </summary>
        public int? InsertAtPanel => SelectedVerticalNumber.HasValue ? SelectedVerticalNumber.Value + 1 : null;

        public string PreviewText
        {
            get
            {
                // Null hides the preview whenever no complete choice exists for the current mode.
                if (IsInsertMode)
                {
                    return InsertAtPanel.HasValue
                        ? $"New panel will become panel {InsertAtPanel}."
                        : null;
                }

                if (IsRemoveMode && SelectedPanels.Count == 1)
                {
                    // For example, a selected panel 2 produces "Panel 2 will be removed."
                    return $"Panel {SelectedPanels[0]} will be removed.";
                }

                return null;
            }
        }

        /// <summary>
        /// True only in Remove mode while nothing is selected; Insert mode never shows this hint.
        /// </summary>
        public bool ShowSelectOnePanelHint => IsRemoveMode && !SelectedPanels.Any();

        /// <summary>
        /// LoadPanelBehavior replaces this with the selection behavior's own collection, so drawing
        /// clicks change it directly.
        /// </summary>
        private ObservableCollection<int> _selectedPanels = new();
        public ObservableCollection<int> SelectedPanels
        {
            get => _selectedPanels;
            // The setter does not move the CollectionChanged handler; LoadPanelBehavior detaches
            // it and reattaches it around the swap.
            set => SetProperty(ref _selectedPanels, value);
        }

        public string ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty(ref _validationMessage, value);
        }

        private bool _isEnabledCancelCommand = true;
        public bool IsEnabledCancelCommand
        {
            get => _isEnabledCancelCommand;
            set => SetProperty(ref _isEnabledCancelCommand, value);
        }

        /// <summary>
        /// Cleared during async actions; CanApply reads it, so Apply stays disabled while a change
        /// is running.
        /// </summary>
        private bool _isEnabledApplyCommand = true;
        public bool IsEnabledApplyCommand
        {
            get => _isEnabledApplyCommand;
            set => SetProperty(ref _isEnabledApplyCommand, value);
        }

        /// <summary>
        /// Removes every drawing behavior and clears _drawingMode before the base activation.
        /// SyncDrawingBehavior then attaches a fresh behavior even when Mode has not changed. A
        /// failed guard throws, and the catch below logs it.
        /// </summary>
        public override void Activate()
        {
            try
            {
                _drawingBehaviorService.RemoveAll();
                _drawingMode = null;

                base.Activate();

                if (_appService.JobDataCache == null)
                    throw new InvalidOperationException(
                        "Cannot activate the PanelToolTabInsertRemoveView. The JobDataCache is null.");

                if (_appService.Job == null)
                    throw new InvalidOperationException(
                        "Cannot activate the PanelToolTabInsertRemoveView. The Job is null.");

                if (ActiveElevation == null)
                    throw new InvalidOperationException(
                        "Cannot activate the PanelToolTabInsertRemoveView. The ActiveElevation is null.");

                if (ElevationMetadata == null)
                    throw new InvalidOperationException(
                        "Error activating the PanelToolTabInsertRemoveView. The elevation metadata is null.");

                // Prism delivers CancelSelectionEvent on the UI thread; Deactivate removes this
                // subscription.
                _eventAggregator.GetEvent<CancelSelectionEvent>().Subscribe(Cancel, ThreadOption.UIThread);

                // Mode stays empty until the first navigation sets it, so there is nothing to
                // attach yet.
                if (!string.IsNullOrEmpty(Mode))
                    SyncDrawingBehavior();
                UpdateHintMessage();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        public override void Deactivate()
        {
            try
            {
                // DetachBehaviors also resets _drawingMode, so the next activation starts with no
                // behavior attached.
                base.Deactivate();
                DetachBehaviors();
                HintMessage = null;
                _eventAggregator.GetEvent<CancelSelectionEvent>().Unsubscribe(Cancel);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        /// <summary>
        /// A missing or empty "mode" parameter becomes "Insert". When the mode is unchanged,
        /// SetProperty in the Mode setter would do nothing. The sync is therefore called directly
        /// to reattach the behavior that Activate removed. For example, navigating with "Remove"
        /// twice takes the first branch the second time.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                if (_appService.ActiveElevation == null)
                    throw new InvalidOperationException("Cannot navigate to view while ActiveElevation is null");

                var newMode = navigationContext.Parameters.GetValue<string>("mode");
                var normalizedMode = string.IsNullOrEmpty(newMode) ? "Insert" : newMode;
                if (Mode == normalizedMode)
                {
                    SyncDrawingBehavior();
                }
                else
                {
                    Mode = normalizedMode;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        /// <summary>
        /// Clearing _drawingMode makes the sync detach the old behavior and build a new one for the
        /// new elevation, even with the same mode.
        /// </summary>
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);
            _drawingMode = null;
            SyncDrawingBehavior();
        }

        /// <summary>
        /// Job permissions feed IsEditable, which CanApply checks first.
        /// </summary>
        protected override void OnActiveJobPermissionChanged()
        {
            ApplyCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Created once on first access. Besides these observed properties, setters and handlers
        /// also call RaiseCanExecuteChanged directly.
        /// </summary>
        public DelegateCommand ApplyCommand => _applyCommand ??= new DelegateCommand(Apply, CanApply)
            .ObservesProperty(() => SelectedPanels.Count)
            .ObservesProperty(() => ValidationMessage)
            .ObservesProperty(() => SelectedVerticalNumber)
            .ObservesProperty(() => Mode);

        /// <summary>
        /// Insert needs a target panel and no block reason; for example, vertical 2 gives
        /// InsertAtPanel 3. Remove needs exactly one selected panel and no block reason. Either
        /// mode also needs the job editable and no async action running.
        /// </summary>
        private bool CanApply()
        {
            if (!IsEditable || !IsEnabledApplyCommand) return false;

            if (IsInsertMode)
            {
                return InsertAtPanel.HasValue && ValidationMessage == null;
            }

            return IsRemoveMode && SelectedPanels.Count == 1 && ValidationMessage == null;
        }

        /// <summary>
        /// This is async void, so the try/catch is what keeps failures from escaping. Inputs are
        /// re-validated and CanApply is rechecked because the model or the selection may have
        /// changed since the button was enabled.
        /// </summary>
        private async void Apply()
        {
            try
            {
                if (RegionManager == null)
                    throw new Exception("RegionManager not set.");

                ValidateInputs();
                if (!CanApply()) return;

                var elevationWrapper = _appService.ActiveElevation;
                if (elevationWrapper == null) return;

                if (IsInsertMode)
                {
                    if (!InsertAtPanel.HasValue) return;
                    // Captured before the async work so a later selection change cannot alter the
                    // target.
                    var insertAt = InsertAtPanel.Value;

                    await ExecuteAsyncAction(async () =>
                    {
                        var total = Stopwatch.StartNew();
                        // Apply changes the model first, so the wrapper's panel count is copied
                        // from the model afterwards. Each step is awaited in turn, so the job is
                        // saved only after processing finishes.
                        var applyMs = TimeMs(() => ElevationPanelInsert.Apply(elevationWrapper.Model, insertAt));
                        var updateModelMs = TimeMs(() =>
                        {
                            elevationWrapper.NumberOfPanels = elevationWrapper.Model.NumberOfPanels;
                            elevationWrapper.UpdateModel();
                            elevationWrapper.Model.IsDirty = true;
                        });
                        var processMs = await TimeMsAsync(() => _appService.ProcessActiveElevation());
                        var saveMs = await TimeMsAsync(() => _apiClient.JobPatchClient.UpdateJob(_appService.Job));
                        // Logs how many milliseconds each step took, plus the total.
                        DebugTracer.Write(DebugCategory.Editor, () =>
                            $"Insert panel I={insertAt} | Apply={applyMs}ms UpdateModel={updateModelMs}ms Process={processMs}ms Save={saveMs}ms | total={total.ElapsedMilliseconds}ms");
                    });
                    // On success the region returns to the default panel view.
                    RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabView");
                    return;
                }

                if (IsRemoveMode)
                {
                    if (SelectedPanels.Count != 1) return;
                    var removePanel = SelectedPanels[0];
                    // The confirmation text comes from the model and the chosen panel. Any answer
                    // other than Yes returns before any change is made.
                    var confirm = MessageBox.Show(
                        ElevationPanelRemove.BuildConfirmMessage(elevationWrapper.Model, removePanel),
                        "Remove panel",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    if (confirm != MessageBoxResult.Yes) return;

                    await ExecuteAsyncAction(async () =>
                    {
                        var total = Stopwatch.StartNew();
                        var applyMs = TimeMs(() =>
                            ElevationPanelRemove.Apply(elevationWrapper.Model, removePanel));
                        var updateModelMs = TimeMs(() =>
                        {
                            elevationWrapper.NumberOfPanels = elevationWrapper.Model.NumberOfPanels;
                            elevationWrapper.UpdateModel();
                            elevationWrapper.Model.IsDirty = true;
                        });
                        var processMs = await TimeMsAsync(() => _appService.ProcessActiveElevation());
                        var saveMs = await TimeMsAsync(() => _apiClient.JobPatchClient.UpdateJob(_appService.Job));
                        DebugTracer.Write(DebugCategory.Editor, () =>
                            $"Remove panel P={removePanel} | Apply={applyMs}ms UpdateModel={updateModelMs}ms Process={processMs}ms Save={saveMs}ms | total={total.ElapsedMilliseconds}ms");
                    });
                    RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabView");
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        /// <summary>
        /// The Cancel button and CancelSelectionEvent both run Cancel, which only navigates back to
        /// the default view.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);

        private void Cancel()
        {
            try
            {
                if (RegionManager == null)
                    throw new Exception("RegionManager not set.");

                RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabView");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        /// <summary>
        /// Clearing the apply flag makes CanApply false during the async action, blocking a second
        /// Apply. The flags are not observed by the command, so CanExecute is re-raised explicitly.
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {
            IsEnabledCancelCommand = false;
            IsEnabledApplyCommand = false;
            ApplyCommand.RaiseCanExecuteChanged();
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledCancelCommand = true;
            IsEnabledApplyCommand = true;
            ApplyCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Does nothing when the behavior for the current mode is already attached. Switching from
        /// Insert to Remove, for example, sees "Insert" differ from "Remove", detaches the vertical
        /// behavior, loads the panel behavior and records "Remove". With no mode or no elevation
        /// metadata, any attached behavior is removed.
        /// </summary>
        private void SyncDrawingBehavior()
        {
            if (string.IsNullOrEmpty(Mode) || ElevationMetadata == null)
            {
                if (_drawingMode != null)
                    DetachBehaviors();
                return;
            }

            if (_drawingMode == Mode) return;

            DetachBehaviors();

            // Any non-empty mode other than Insert loads the panel behavior.
            if (IsInsertMode)
                LoadVerticalBehavior();
            else
                LoadPanelBehavior();

            _drawingMode = Mode;
        }

        /// <summary>
        /// Event handlers are unhooked before the references are dropped, so old behaviors stop
        /// calling back into this view model. RemoveAll then clears every behavior from the
        /// service, not only the ones added here.
        /// </summary>
        private void DetachBehaviors()
        {
            if (_panelSelectionBehavior != null)
            {
                _panelSelectionBehavior.SelectedEntitiesChanged -= PanelSelectionBehavior_SelectedEntitiesChanged;
                _panelSelectionBehavior = null;
            }

            if (_verticalSelectionBehavior != null)
            {
                _verticalSelectionBehavior.SelectedVerticalsChanged -= VerticalSelectionBehavior_SelectedVerticalsChanged;
                _verticalSelectionBehavior = null;
            }

            _drawingBehaviorService.RemoveAll();
            _drawingMode = null;
        }

        private void LoadPanelBehavior()
        {
            _panelSelectionBehavior = new PanelSelectionBehavior();
            // Single selection matches the Remove path, which needs exactly one panel.
            _panelSelectionBehavior.SingleSelect = true;
            _panelSelectionBehavior.DrawingButtons?.Clear();
            _panelSelectionBehavior.SelectedEntitiesChanged += PanelSelectionBehavior_SelectedEntitiesChanged;

            _panelSelectionBehavior.IsInitializing = true;
            _drawingBehaviorService.AddBehavior(_panelSelectionBehavior);
            _panelSelectionBehavior.IsInitializing = false;

            // The handler is detached first so clearing the old collection does not trigger
            // validation. The behavior's collection is then adopted and the handler is hooked onto
            // it.
            SelectedPanels.CollectionChanged -= OnSelectedPanelChanged;
            SelectedPanels.Clear();
            SelectedPanels = _panelSelectionBehavior.SelectedPanelNumbers;
            SelectedPanels.CollectionChanged += OnSelectedPanelChanged;

            // Raised by hand because the collection was swapped while no handler was attached.
            RaisePropertyChanged(nameof(PreviewText));
            RaisePropertyChanged(nameof(ShowSelectOnePanelHint));
        }

        private void LoadVerticalBehavior()
        {
            _verticalSelectionBehavior = new InsertPanelVerticalSelectionBehavior();
            _verticalSelectionBehavior.SelectedVerticalsChanged += VerticalSelectionBehavior_SelectedVerticalsChanged;
            _drawingBehaviorService.AddBehavior(_verticalSelectionBehavior);
            // Clears any earlier choice; the setter also re-validates and refreshes Apply.
            SelectedVerticalNumber = null;
        }

        private void VerticalSelectionBehavior_SelectedVerticalsChanged(object sender, SelectedVerticalsChangedArgs e)
        {
            // A single vertical 4 gives 4, and so InsertAtPanel 5. Zero or several verticals give
            // null, which disables Apply.
            SelectedVerticalNumber = e.VerticalNumbers.Count == 1
                ? e.VerticalNumbers[0]
                : null;
        }

        /// <summary>
        /// Only validates; changes to the panel list itself arrive through OnSelectedPanelChanged.
        /// </summary>
        private void PanelSelectionBehavior_SelectedEntitiesChanged(object sender, PanelSelectionEventArgs e)
        {
            try
            {
                ValidateInputs();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        private void UpdateHintMessage()
        {
            // With no recognized mode the hint is cleared and nothing is shown.
            HintMessage = IsInsertMode
                ? "Left click a vertical to choose where the new panel is inserted."
                : IsRemoveMode
                    ? "Left click a panel to choose which bay is removed."
                    : null;

            if (HintMessage != null)
                ShowHint();
        }

        /// <summary>
        /// A null ValidationMessage means no block reason. An incomplete selection also gives null,
        /// but CanApply still requires a selection. When the mode is neither Insert nor Remove,
        /// nothing is validated.
        /// </summary>
        private void ValidateInputs()
        {
            try
            {
                if (IsInsertMode)
                {
                    ValidationMessage = ActiveElevation == null || !InsertAtPanel.HasValue
                        ? null
                        : ElevationPanelInsert.GetBlockReason(ActiveElevation.Model, InsertAtPanel.Value);
                    RefreshErrorScope();
                }
                else if (IsRemoveMode)
                {
                    ValidationMessage = ActiveElevation == null || SelectedPanels.Count != 1
                        ? null
                        : ElevationPanelRemove.GetBlockReason(ActiveElevation.Model, SelectedPanels[0]);
                    RaisePropertyChanged(nameof(PreviewText));
                    RaisePropertyChanged(nameof(ShowSelectOnePanelHint));
                    RefreshErrorScope();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        /// <summary>
        /// Runs on every change to the current SelectedPanels collection, after LoadPanelBehavior
        /// has moved the handler there.
        /// </summary>
        private void OnSelectedPanelChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(PreviewText));
            RaisePropertyChanged(nameof(ShowSelectOnePanelHint));
            ValidateInputs();
            ApplyCommand.RaiseCanExecuteChanged();
            RefreshErrorScope();
        }

        /// <summary>
        /// Copies the base scope data and adds panel details only when they exist; SelectedPanels
        /// is joined as, for example, "3". Failures while adding entries are swallowed, so the base
        /// data is still returned.
        /// </summary>
        protected override IReadOnlyDictionary<string, object> BuildErrorScopeData()
        {
            var data = new Dictionary<string, object>(base.BuildErrorScopeData());
            try
            {
                if (!string.IsNullOrEmpty(Mode))
                    data["Panel.Mode"] = Mode;
                data["Panel.SelectedPanels"] = string.Join(",", SelectedPanels);
                if (InsertAtPanel.HasValue)
                    data["Panel.InsertAtPanel"] = InsertAtPanel.Value;
                if (IsRemoveMode && SelectedPanels.Count == 1)
                    data["Panel.RemovePanel"] = SelectedPanels[0];
                if (ValidationMessage != null)
                    data["Panel.ValidationMessage"] = ValidationMessage;
            }
            catch
            {
            }

            return data;
        }

        /// <summary>
        /// Returns elapsed whole milliseconds; if the work throws, the exception propagates and no
        /// time is returned.
        /// </summary>
        private static long TimeMs(Action work)
        {
            var sw = Stopwatch.StartNew();
            work();
            return sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// Async counterpart; the timer covers the whole awaited task.
        /// </summary>
        private static async Task<long> TimeMsAsync(Func<Task> work)
        {
            var sw = Stopwatch.StartNew();
            await work();
            return sw.ElapsedMilliseconds;
        }
    }
}
