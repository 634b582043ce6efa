/*
 * Lets the user either insert a panel by clicking a vertical or remove a panel by clicking one
 * panel in the active elevation's drawing. The Mode string chooses which selection behavior is
 * attached to the drawing, and _drawingMode records which one is attached. Clicks feed
 * SelectedVerticalNumber or SelectedPanels, which re-run ValidateInputs, and the block reason it
 * stores gates CanApply. Apply edits the elevation model, rebuilds the wrapper, reprocesses the
 * elevation, saves the job, and then navigates back to PanelToolTabView. RegionManager must be
 * assigned before Apply or Cancel can navigate.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Modules.Main.Services;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.UI.Common.Prism;
using MessageBox = System.Windows.MessageBox;
using FendeVio.Modules.Main.UI.Common;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel;

public class PanelToolTabInsertRemoveViewModel : ActiveToolViewModel, IRegionManagerAware
{
    #region Fields

    private readonly IApiClient _apiClient;
    private readonly IDrawingBehaviorsService _drawingBehaviorService;
    private readonly IErrorLogger _errorLogger;
    private DelegateCommand _applyCommand;
    private DelegateCommand _cancelCommand;
    /// <summary>
    /// The vertical picked in insert mode. It is null when nothing is picked or when more than one
    /// vertical is selected.
    /// </summary>
    private int? _selectedVerticalNumber;
    private InsertPanelVerticalSelectionBehavior _verticalSelectionBehavior;
    private PanelSelectionBehavior _panelSelectionBehavior;
    /// <summary>
    /// The Mode whose selection behavior is attached right now, or null when none is attached.
    /// SyncDrawingBehavior compares it with Mode so it never attaches the same behavior twice.
    /// </summary>
    private string _drawingMode;
    private string _validationMessage;
    /// <summary>
    /// Empty until the first navigation sets it. The Mode setter ignores null or empty values, so
    /// the mode never returns to empty.
    /// </summary>
    private string _mode = "";
    /// <summary>
    /// In remove mode this starts as a placeholder and is replaced by the behavior's own
    /// SelectedPanelNumbers collection.
    /// </summary>
    private ObservableCollection<int> _selectedPanels = new();

    #endregion

    #region Constructors

    public PanelToolTabInsertRemoveViewModel(
        IAppService appService,
        IEventAggregator eventAggregator,
        ILocalUserSettingsService localUserSettingsService,
        IApiClient apiClient,
        IDrawingBehaviorsService drawingBehaviorService,
        IErrorLogger errorLogger,
        IEditorPermissionContext editorPermissionContext,
        FendeVio.Core.Infrastructure.IErrorContext errorContext
        ) : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
    {
        _apiClient = apiClient;
        _drawingBehaviorService = drawingBehaviorService;
        _errorLogger = errorLogger;
        // This handler has to follow the collection. LoadPanelBehavior unhooks it here and rehooks
        // it on the replacement collection.
        SelectedPanels.CollectionChanged += OnSelectedPanelChanged;
        // It starts null, so Apply and Cancel throw, and only log the error, until it is assigned.
        RegionManager = null;
    }

    #endregion

    #region Public Members
    
    public IRegionManager RegionManager { get; set; }

    public string Mode 
    {
        get => _mode;
        set
        {
            // Null or empty input is ignored rather than clearing the mode.
            if (string.IsNullOrEmpty(value)) return;
            
            // All the follow-up work runs only on a real change: refreshing every mode-dependent
            // text, swapping the drawing behavior, showing the hint and re-validating.
            if (SetProperty(ref _mode, value))
            {
                RaisePropertyChanged(nameof(IsInsertMode));
                RaisePropertyChanged(nameof(IsRemoveMode));
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(InstructionText));
                RaisePropertyChanged(nameof(ActionButtonText));
                RaisePropertyChanged(nameof(PreviewText));
                RaisePropertyChanged(nameof(ShowSelectOnePanelHint));
                SyncDrawingBehavior();
                UpdateHintMessage();
                ValidateInputs();
                ApplyCommand.RaiseCanExecuteChanged();
            }
        }
    }
    /// <summary>
    /// These are exact, case-sensitive comparisons. Any other mode string makes both flags false,
    /// so CanApply returns false.
    /// </summary>
    public bool IsInsertMode => Mode == "Insert";
    public bool IsRemoveMode => Mode == "Remove";
    public string Title => IsInsertMode ? "Insert Panel" : "Remove Panel";
    public string InstructionText => IsInsertMode ? "Click a vertical in the drawing." : "Click a panel in the drawing.";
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
    /// The new panel goes right after the picked vertical. For example, vertical 3 gives panel 4,
    /// and no vertical gives null.
    /// </summary>
    public int? InsertAtPanel => 
        SelectedVerticalNumber == null ? null : SelectedVerticalNumber + 1;
    public string PreviewText
    {
        get
        {
            if (IsInsertMode)
                return InsertAtPanel == null ? null : $"New panel will become panel {InsertAtPanel}.";

            // The text only appears when exactly one panel is selected, which matches what
            // CanApply requires for removal.
            if (IsRemoveMode && SelectedPanels.Count == 1)
                return $"Panel {SelectedPanels[0]} will be removed.";

            return null;
        }
    }
    public bool ShowSelectOnePanelHint => IsRemoveMode && !SelectedPanels.Any();
    public ObservableCollection<int> SelectedPanels
    {
        get => _selectedPanels;
        // The setter only raises PropertyChanged. It does not move the CollectionChanged handler,
        // which is why LoadPanelBehavior does that itself.
        set => SetProperty(ref _selectedPanels, value);
    }
    public string ValidationMessage
    {
        get => _validationMessage;
        set => SetProperty(ref _validationMessage, value);
    }
    
    /// <summary>
    /// This flag is cleared while an async action runs. CancelCommand has no can-execute check of
    /// its own, so this flag is the only busy indicator for Cancel.
    /// </summary>
    private bool _isEnabledCancelCommand = true;
    public bool IsEnabledCancelCommand 
    {
        get => _isEnabledCancelCommand;
        set =>  SetProperty(ref _isEnabledCancelCommand, value);
    }
    
    /// <summary>
    /// CanApply checks this flag, so clearing it blocks Apply while an edit is being saved.
    /// </summary>
    private bool _isEnabledApplyCommand = true;
    public bool IsEnabledApplyCommand 
    {
        get =>  _isEnabledApplyCommand; 
        set =>  SetProperty(ref _isEnabledApplyCommand, value);
    }
    
    /// <summary>
    /// Clearing every drawing behavior and forgetting _drawingMode first makes SyncDrawingBehavior
    /// attach a fresh behavior below. A failed check is only logged, which leaves the cancel
    /// subscription and the hint unset.
    /// </summary>
    public override void Activate()
    {
        try
        {
            _drawingBehaviorService.RemoveAll();
            _drawingMode = null;
            base.Activate();
            if (AppService.JobDataCache == null)
                throw new InvalidOperationException(
                    "Cannot activate the PanelToolTabInsertRemoveView. The JobDataCache is null.");

            if (AppService.Job == null)
                throw new InvalidOperationException(
                    "Cannot activate the PanelToolTabInsertRemoveView. The Job is null.");

            if (ActiveElevation == null)
                throw new InvalidOperationException(
                    "Cannot activate the PanelToolTabInsertRemoveView. The ActiveElevation is null.");

            if (ElevationMetadata == null)
                throw new InvalidOperationException(
                    "Error activating the PanelToolTabInsertRemoveView. The elevation metadata is null.");

            // A cancel selection event navigates the region back the same way the Cancel button
            // does. Deactivate removes this subscription.
            EventAggregator.GetEvent<CancelSelectionEvent>().Subscribe(Cancel);
            // Mode is still empty before the first navigation. In that case the Mode setter
            // attaches the behavior later, during OnNavigatedTo.
            if (!string.IsNullOrEmpty(Mode))
                SyncDrawingBehavior();
            UpdateHintMessage();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }
    /// <summary>
    /// This detaches the drawing behaviors and hides the hint, so no clicks in the drawing reach
    /// this view model while it is inactive.
    /// </summary>
    public override void Deactivate()
    {
        try
        {
            base.Deactivate();
            DetachBehaviors();
            HintMessage = null;
            EventAggregator.GetEvent<CancelSelectionEvent>().Unsubscribe(Cancel);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }
    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        try
        {
            if (AppService.ActiveElevation == null)
                throw new InvalidOperationException("Cannot navigate to view while ActiveElevation is null");
            
            var mode = navigationContext.Parameters.GetValue<string>("mode");
            // A missing or empty "mode" parameter defaults to insert.
            var resolvedMode = string.IsNullOrEmpty(mode) ? "Insert" : mode;

            // Assigning the same value would make SetProperty return false and skip the setter's
            // work, so the behavior is re-synced here directly.
            if (Mode == resolvedMode)
            {
                SyncDrawingBehavior();
                return;
            }

            Mode = resolvedMode;
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }
    public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
    {
        base.OnActiveElevationChanged(elevationWrapper);
        // Forgetting the attached mode forces SyncDrawingBehavior to detach the old behavior and
        // attach a new one for the new elevation, even though Mode itself has not changed.
        _drawingMode = null;
        SyncDrawingBehavior();
    }
    protected override void OnActiveJobPermissionChanged()
    {
        // Only the Apply availability is re-evaluated here. CanApply reads IsEditable.
        ApplyCommand.RaiseCanExecuteChanged();
    }
    /// <summary>
    /// Prism re-queries CanApply whenever any of these observed properties raises PropertyChanged.
    /// The setters and handlers also call RaiseCanExecuteChanged explicitly.
    /// </summary>
    public DelegateCommand ApplyCommand => _applyCommand ??= new DelegateCommand(Apply, CanApply)
        .ObservesProperty(() => SelectedPanels.Count)
        .ObservesProperty(() => ValidationMessage)
        .ObservesProperty(() => SelectedVerticalNumber)
        .ObservesProperty(() => Mode);
    /// <summary>
    /// In insert mode with vertical 2 picked and no block reason, this returns true. In remove mode
    /// with two panels selected, it returns false because exactly one panel is required.
    /// </summary>
    private bool CanApply()
    {
        if (!IsEditable || !IsEnabledApplyCommand) return false;

        if (IsInsertMode)
            return InsertAtPanel.HasValue && ValidationMessage == null;

        return IsRemoveMode && SelectedPanels.Count == 1 && ValidationMessage == null;
    }
    
    /// <summary>
    /// This is async void, so every failure, including the missing RegionManager, must be caught
    /// and logged here. Validation runs again first because the model may have changed since the
    /// last selection.
    /// </summary>
    private async void Apply()
    {
        try
        {
            if (RegionManager == null) throw new Exception("RegionManager not set.");
            ValidateInputs();
            if (!CanApply()) return;

            var elevationWrapper = AppService.ActiveElevation;
            if (elevationWrapper == null) return;

            if (IsInsertMode)
            {
                if (!InsertAtPanel.HasValue) return;

                var insertAt = InsertAtPanel.Value;
                // Five steps run in order, each timed for a performance trace: apply the insert to
                // the model, copy the new panel count to the wrapper and rebuild it, mark the
                // model dirty, reprocess the elevation, and save the whole job.
                await ExecuteAsyncAction(async () =>
                {
                    var total = Stopwatch.StartNew();
                    long applyMs = TimeMs(() => ElevationPanelInsert.Apply(elevationWrapper.Model, insertAt));
                    long updateModelMs = TimeMs(() =>
                    {
                        elevationWrapper.NumberOfPanels = elevationWrapper.Model.NumberOfPanels;
                        elevationWrapper.UpdateModel();
                        elevationWrapper.Model.IsDirty = true;
                    });
                    long processMs = await TimeMsAsync(() => AppService.ProcessActiveElevation());
                    long saveMs    = await TimeMsAsync(() => _apiClient.JobPatchClient.UpdateJob(AppService.Job));
                    DebugTracer.Write(DebugCategory.Performance, () =>
                        $"Insert panel I={insertAt} | " +
                        $"Apply={applyMs}ms UpdateModel={updateModelMs}ms Process={processMs}ms Save={saveMs}ms | " +
                        $"total={total.ElapsedMilliseconds}ms");
                });
                // This is reached only after the awaited action returns. It puts the region back
                // on PanelToolTabView.
                RegionManager.RequestNavigate("PanelToolTabRegion", nameof(PanelToolTabView));
                return;
            }

            if (IsRemoveMode)
            {
                if (SelectedPanels.Count != 1) return;

                var removePanel = SelectedPanels[0];

                // The user must answer Yes. No, or closing the box, returns without touching the
                // model.
                var confirmMessage = ElevationPanelRemove.BuildConfirmMessage(
                    elevationWrapper.Model,
                    removePanel);

                if (MessageBox.Show(
                        confirmMessage,
                        "Remove panel",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    return;
                }

                // These are the same timed steps as the insert, but the model edit is
                // ElevationPanelRemove.Apply for the chosen panel.
                await ExecuteAsyncAction(async () =>
                {
                    var total = Stopwatch.StartNew();
                    long applyMs = TimeMs(() => ElevationPanelRemove.Apply(elevationWrapper.Model, removePanel));
                    long updateModelMs = TimeMs(() =>
                    {
                        elevationWrapper.NumberOfPanels = elevationWrapper.Model.NumberOfPanels;
                        elevationWrapper.UpdateModel();
                        elevationWrapper.Model.IsDirty = true;
                    });
                    long processMs = await TimeMsAsync(() => AppService.ProcessActiveElevation());
                    long saveMs    = await TimeMsAsync(() => _apiClient.JobPatchClient.UpdateJob(AppService.Job));
                    DebugTracer.Write(DebugCategory.Performance, () =>
                        $"Remove panel P={removePanel} | " +
                        $"Apply={applyMs}ms UpdateModel={updateModelMs}ms Process={processMs}ms Save={saveMs}ms | " +
                        $"total={total.ElapsedMilliseconds}ms");
                });
                RegionManager.RequestNavigate("PanelToolTabRegion", nameof(PanelToolTabView));
                return;
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }
    
    public DelegateCommand CancelCommand => _cancelCommand ??=
        new DelegateCommand(Cancel);
    /// <summary>
    /// This serves both CancelCommand and CancelSelectionEvent. It only navigates back and does not
    /// clear the current selection.
    /// </summary>
    private void Cancel()
    {
        try
        {
            if (RegionManager == null) throw new Exception("RegionManager not set.");
            RegionManager.RequestNavigate("PanelToolTabRegion", nameof(PanelToolTabView));
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }
    
    /// <summary>
    /// The flags are cleared first, so the CanApply re-query that follows returns false.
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
    
    #endregion
    #region Private Members

    /// <summary>
    /// There are three cases. With no mode or no metadata, any attached behavior is detached. When
    /// Mode equals the attached mode, nothing changes. Otherwise the old behavior is swapped for
    /// the one Mode needs, for example Insert attaches the vertical behavior.
    /// </summary>
    private void SyncDrawingBehavior()
    {
        if (string.IsNullOrEmpty(Mode) || ElevationMetadata == null)
        {
            if (_drawingMode != null)
                DetachBehaviors();
            return;
        }

        if (_drawingMode == Mode)
            return;

        DetachBehaviors();

        // Any non-empty mode other than "Insert" loads the panel behavior.
        if (IsInsertMode)
            LoadVerticalBehavior();
        else
            LoadPanelBehavior();

        _drawingMode = Mode;
    }

    /// <summary>
    /// Handlers are unhooked before the references are dropped, so old behaviors cannot keep
    /// updating this view model. RemoveAll clears every behavior in the service, not just these
    /// two.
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
        // Single-select keeps the selection to at most one panel, which is what removal needs.
        _panelSelectionBehavior.SingleSelect = true;
        _panelSelectionBehavior.DrawingButtons?.Clear();
        _panelSelectionBehavior.SelectedEntitiesChanged += PanelSelectionBehavior_SelectedEntitiesChanged;
        _panelSelectionBehavior.IsInitializing = true;
        _drawingBehaviorService.AddBehavior(_panelSelectionBehavior);
        _panelSelectionBehavior.IsInitializing = false;
        // The handler is removed before the old collection is cleared, so clearing does not
        // trigger validation. It is then attached to the behavior's collection so that panel
        // clicks reach OnSelectedPanelChanged.
        SelectedPanels.CollectionChanged -= OnSelectedPanelChanged;
        SelectedPanels.Clear();
        SelectedPanels = _panelSelectionBehavior.SelectedPanelNumbers;
        SelectedPanels.CollectionChanged += OnSelectedPanelChanged;
        RaisePropertyChanged(nameof(PreviewText));
        RaisePropertyChanged(nameof(ShowSelectOnePanelHint));
    }

    private void LoadVerticalBehavior()
    {
        _verticalSelectionBehavior = new InsertPanelVerticalSelectionBehavior();
        _verticalSelectionBehavior.SelectedVerticalsChanged += VerticalSelectionBehavior_SelectedVerticalsChanged;
        _drawingBehaviorService.AddBehavior(_verticalSelectionBehavior);
        // Resetting the vertical re-validates and disables Apply until a new vertical is clicked.
        SelectedVerticalNumber = null;
    }
    
    /// <summary>
    /// Primary responsibility for this implementation is to update SelectedVerticalNumber.
    /// </summary>
    private void VerticalSelectionBehavior_SelectedVerticalsChanged(object sender, SelectedVerticalsChangedArgs e)
    {
        // Exactly one selected vertical sets the number. Zero or several selected verticals set it
        // to null.
        SelectedVerticalNumber = 
            e.VerticalNumbers.Count == 1 ? e.VerticalNumbers[0] : null;
    }

    /// <summary>
    /// The panel numbers themselves arrive through the SelectedPanels collection, so this handler
    /// only re-validates.
    /// </summary>
    private void PanelSelectionBehavior_SelectedEntitiesChanged(object sender, PanelSelectionEventArgs e)
    {
        try
        {
            ValidateInputs();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private void UpdateHintMessage()
    {
        HintMessage = IsInsertMode
            ? "Left click a vertical to choose where the new panel is inserted."
            : IsRemoveMode
                ? "Left click a panel to choose which bay is removed."
                : null;

        // ShowHint is only called when a mode is set.
        if (HintMessage != null)
            ShowHint();
    }

    /// <summary>
    /// A null block reason means the edit is allowed, and any returned text blocks Apply. Only the
    /// remove branch refreshes the preview texts, because in insert mode the SelectedVerticalNumber
    /// setter already does that.
    /// </summary>
    private void ValidateInputs()
    {
        try
        {
            if (IsInsertMode)
            {
                if (ActiveElevation == null || !InsertAtPanel.HasValue)
                    ValidationMessage = null;
                else
                    ValidationMessage = ElevationPanelInsert.GetBlockReason(
                        ActiveElevation.Model,
                        InsertAtPanel.Value);
                RefreshErrorScope();
                return;
            }

            if (IsRemoveMode)
            {
                if (ActiveElevation == null || SelectedPanels.Count != 1)
                    ValidationMessage = null;
                else
                    ValidationMessage = ElevationPanelRemove.GetBlockReason(
                        ActiveElevation.Model,
                        SelectedPanels[0]);
                RaisePropertyChanged(nameof(PreviewText));
                RaisePropertyChanged(nameof(ShowSelectOnePanelHint));
                RefreshErrorScope();
                return;
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    /// <summary>
    /// This runs on every add, remove or clear in SelectedPanels. The single-select behavior can
    /// raise it more than once per click.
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
    /// This adds the panel state on top of the base error data. For example, remove mode with panel
    /// 5 selected records Mode "Remove", SelectedPanels "5" and RemovePanel 5.
    /// </summary>
    protected override System.Collections.Generic.IReadOnlyDictionary<string, object> BuildErrorScopeData()
    {
        var data = new System.Collections.Generic.Dictionary<string, object>(base.BuildErrorScopeData());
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
        catch { /* scope enrichment is best-effort */ }
        return data;
    }
    
    /// <summary>
    /// This measures elapsed wall-clock time for work done on the calling thread.
    /// </summary>
    private static long TimeMs(Action work)
    {
        var sw = Stopwatch.StartNew();
        work();
        return sw.ElapsedMilliseconds;
    }

    /// <summary>
    /// The stopwatch keeps running across the await, so the result includes the time spent waiting
    /// for the task.
    /// </summary>
    private static async Task<long> TimeMsAsync(Func<Task> work)
    {
        var sw = Stopwatch.StartNew();
        await work();
        return sw.ElapsedMilliseconds;
    }

    #endregion
}
