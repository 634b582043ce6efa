/*
 * Runs the "Glass" tool tab: it lists the job's glass products, lets the user choose an Add or
 * Delete mode and a Lite, Row or Elevation scope, and applies the choice when a lite is clicked in
 * the drawing. Each click adds or removes GlassCommand objects on the active elevation and mirrors
 * them in GlassCommandWrappers, then the elevation is reprocessed and the job is patched on the
 * server. Activate subscribes to events, loads products and creates the highlight drawing
 * behavior; Deactivate undoes this, and OnActiveElevationChanged runs both in turn. Dialogs for
 * creating, editing and picking products, and the checks for deleting products, go through the job
 * and the job operations service.
 */
using devDept.Eyeshot.Entities;
using CalvaVex.MVVM.Dialogs;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using ToastNotifications.Messages;
using ToastNotifications.Messages.Error;
using ToastNotifications.Messages.Warning;
using Telerik.Windows.Controls.Docking;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.Help;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

/// <summary>
/// WindowManager is a settable property from IWindowManagerAware; the dialog commands throw, and
/// log, if it is still null when they run.
/// </summary>
public class GlassToolTabViewModel : ActiveToolViewModel, IPaneModel, IWindowManagerAware
{
    private readonly IAppService _appService;
    private readonly IFinalGlassService finalGlassService;
    private readonly IMessageDialog _messageDialog;
    private readonly IDrawingBehaviorsService drawingBehaviorsService;
    private readonly IErrorLogger _errorLogger;
    private readonly IApiClient apiClient;
    private readonly IJobOperationsService _jobOperationsService;
    private Vendor _vendor;
    private bool _isBusy;
    private bool _isCommandsGridVisible;
    private GridLength _commandsGridLength;
    private ObservableCollection<GlassCommandWrapper> _glassCommandWrappers;
    private bool _addIsChecked;
    private bool _deleteIsChecked;
    private bool _byRowIsChecked;
    private bool _byLiteIsChecked;
    private bool _byElevationIsChecked;
    private MetaLite _selectedLite;
    private List<DropdownItem> _glassTypes;
    private GlassProductWrapper _selectedItem;
    /// <summary>
    /// Created by ToggleDrawingBehavior only while Items has products, and set back to null there
    /// or in Deactivate, so the mode setters check it for null before forwarding a mode.
    /// </summary>
    private GlassTypeHighlightDrawingBehavior GlassTypeHighlightDrawingBehavior;
    private DelegateCommand<GlassProductWrapper> _saveEditToGlassProductCommand;

    /// <summary>
    /// Requires IDrawingBehaviorService
    /// </summary>
    /// <param name="appService"></param>
    /// <param name="finalGlassService"></param>
    /// <param name="eventAggregator"></param>
    /// <param name="messageDialog"></param>
    /// <param name="localUserSettingsService"></param>
    public GlassToolTabViewModel(IAppService appService,
        IFinalGlassService finalGlassService,
        IEventAggregator eventAggregator,
        IMessageDialog messageDialog,
        ILocalUserSettingsService localUserSettingsService,
        IDrawingBehaviorsService drawingBehaviorsService,
        IErrorLogger errorLogger,
        IApiClient apiClient,
        IJobOperationsService jobOperationsService,
        IEditorPermissionContext editorPermissionContext)
        : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, null)
    {
        _appService = appService;
        this.finalGlassService = finalGlassService;
        _messageDialog = messageDialog;
        this.drawingBehaviorsService = drawingBehaviorsService;
        _errorLogger = errorLogger;
        this.apiClient = apiClient;
        _jobOperationsService = jobOperationsService;

        // The tab docks at the bottom of the window.
        Position = DockState.DockedBottom;

        DeleteGlassCommand = new DelegateCommand<string>(DeleteGlassCommandExecute);
        _glassCommandWrappers = new ObservableCollection<GlassCommandWrapper>();
        // Goes through the property so that CommandsGridLength is also set to a zero star width,
        // which collapses the commands grid at start.
        IsCommandsGridVisible = false;

        // Built once here; the property has no setter, so the binding always reads this same
        // sequence.
        GlassFillPatternTypes = typeof(FillPatterns).ToList();
    }

    public DockState Position { get; set; }
    public string Header { get; set; } = "Glass";

    public IWindowManager WindowManager { get; set; }

    public Vendor Vendor
    {
        get => _vendor;
        set => SetProperty(ref _vendor, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public bool IsCommandsGridVisible
    {
        get => _isCommandsGridVisible;
        set
        {
            // Visibility is expressed as a star width on the commands grid: 1 star shows it and 0
            // star collapses it.
            if (value)
            {
                CommandsGridLength = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                CommandsGridLength = new GridLength(0, GridUnitType.Star);
            }
            // The length is assigned before the flag, so a handler of the flag's change
            // notification already sees the new width.
            SetProperty(ref _isCommandsGridVisible, value);
        }
    }

    public GridLength CommandsGridLength
    {
        get => _commandsGridLength;
        set => SetProperty(ref _commandsGridLength, value);
    }

    /// <summary>
    /// Holds wrappers around DeepCopy results of job.GlassProducts, rebuilt by RefreshProducts;
    /// edits made on a row reach the job through SaveEditToGlassProduct.
    /// </summary>
    public ObservableCollection<GlassProductWrapper> Items { get; } = new ObservableCollection<GlassProductWrapper>();

    /// <summary>
    /// Refilled from the Panes enum on each LoadItems.
    /// </summary>
    public ObservableCollection<EnumItem> PanesTypes { get; } = new ObservableCollection<EnumItem>();

    public ObservableCollection<GlassCommandWrapper> GlassCommandWrappers
    {
        get => _glassCommandWrappers;
        set => SetProperty(ref _glassCommandWrappers, value);
    }

    /// <summary>
    /// Unlike DeleteIsChecked, this flag is not forwarded to the drawing behavior; the lite handler
    /// reads it directly. Activate sets it when neither Add nor Delete is checked.
    /// </summary>
    public bool AddIsChecked
    {
        get => _addIsChecked;
        set => SetProperty(ref _addIsChecked, value);
    }

    public bool DeleteIsChecked
    {
        get => _deleteIsChecked;
        set
        {
            SetProperty(ref _deleteIsChecked, value);

            // Do not check for SelectedItem != null, this has no bearing on changing the drawing behavior mode
            if (GlassTypeHighlightDrawingBehavior != null)
            {
                GlassTypeHighlightDrawingBehavior.IsDelete = value;
            }
        }
    }

    /// <summary>
    /// The scope options only push a SelectionType when set to true; unchecking one leaves the
    /// behavior unchanged until a sibling option is set to true.
    /// </summary>
    public bool ByRowIsChecked
    {
        get => _byRowIsChecked;
        set
        {
            SetProperty(ref _byRowIsChecked, value);

            // Do not check for SelectedItem != null, this has no bearing on changing the drawing behavior mode
            if (GlassTypeHighlightDrawingBehavior != null)
            {
                if (value)
                {
                    GlassTypeHighlightDrawingBehavior.SelectionType = "Row";
                }
            }
        }
    }

    public bool ByLiteIsChecked
    {
        get => _byLiteIsChecked;
        set
        {
            SetProperty(ref _byLiteIsChecked, value);

            // Do not check for SelectedItem != null, this has no bearing on changing the drawing behavior mode
            if (GlassTypeHighlightDrawingBehavior != null)
            {
                if (value)
                {
                    GlassTypeHighlightDrawingBehavior.SelectionType = "Lite";
                }
            }
        }
    }

    public bool ByElevationIsChecked
    {
        get => _byElevationIsChecked;
        set
        {
            SetProperty(ref _byElevationIsChecked, value);

            // Same rule as the other scope options: only a true value changes the behavior's
            // SelectionType.
            if (GlassTypeHighlightDrawingBehavior != null)
            {
                if (value)
                {
                    GlassTypeHighlightDrawingBehavior.SelectionType = "Elevation";
                }
            }
        }
    }

    public MetaLite SelectedLite
    {
        get => _selectedLite;
        set => SetProperty(ref _selectedLite, value);
    }

    public List<DropdownItem> GlassTypes
    {
        get => _glassTypes;
        set => SetProperty(ref _glassTypes, value);
    }

    /// <summary>
    /// Setting null leaves whatever glass is already highlighted in the drawing.
    /// </summary>
    public GlassProductWrapper SelectedItem
    {
        get => _selectedItem;
        set
        {
            SetProperty(ref _selectedItem, value);

            // Highlight glass in drawing
            if (value != null && GlassTypeHighlightDrawingBehavior is { ActiveDrawing: not null })
            {
                GlassTypeHighlightDrawingBehavior.RefreshHighlightedGlass(value.GlassId);
            }
        }
    }

    /// <summary>
    /// Remembers the product that was last applied to a lite; LoadItems clears it and the lite
    /// handler uses it to restore a lost selection.
    /// </summary>
    public GlassProductWrapper CurrentItem { get; set; }

    // Note: this list does not use a LocalizedDescriptionAttribute because a bug with binding causes the getter to be called multiple times.
    public IEnumerable<EnumItem> GlassFillPatternTypes { get; }

    public ICommand DeleteGlassCommand { get; set; }
    /// <summary>
    /// Created lazily on first access and reused after that.
    /// </summary>
    public ICommand SaveEditToGlassProductCommand => _saveEditToGlassProductCommand ??= new DelegateCommand<GlassProductWrapper>(SaveEditToGlassProduct);

    private async void SaveEditToGlassProduct(GlassProductWrapper row)
    {
        // An empty row passed by the grid is ignored.
        if (row == null) { return; }

        // AsyncAction sets IsBusy and logs any failure; since this method is async void, the
        // caller can't await or observe the outcome.
        await AsyncAction(async () =>
        {
            await UpdateJobGlassAndJob(row.Model);
        });
    }

    /// <summary>
    /// Hook up all eventing and other startup items.
    /// Loads glass typeIds for dropdown and sets label visibility based on feature flags.
    /// </summary>
    public override async void Activate()
    {
        try
        {
            // Subscription and loading sit in separate try blocks, so a failure while wiring
            // events still lets the products load.
            base.Activate();

            HintMessage =
                "Add glass to this job using the button. Then select an action (Add/Delete) and a glass product from the list. Finally, click on a panel in the drawing to apply the glass product.";

            // Add is the default mode when neither Add nor Delete was left checked from an earlier
            // activation.
            if (!AddIsChecked && !DeleteIsChecked)
            {
                AddIsChecked = true;
            }
                
            // Lite is the default scope when no scope was left checked.
            if (!ByElevationIsChecked && !ByLiteIsChecked && !ByRowIsChecked)
            {
                ByLiteIsChecked = true;
            }

            // Lite clicks are handled on the UI thread because the handler changes selection,
            // bound collections and drawing entities.
            _eventAggregator.GetEvent<SelectedLiteEvent>().Subscribe(SelectedLiteEventHandler, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CancelSelectionEvent>().Subscribe(CancelSelection);
            _eventAggregator.GetEvent<DrawingFinishedEvent>().Subscribe(DisableZoomFitOnEntityUpdate);
            _eventAggregator.GetEvent<JobGlassProductsChangedEvent>().Subscribe(OnJobGlassProductsChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<SelectedLiteEvent>();
            // Points the help panel at the glass tool tab page.
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs("/docs/tooltabs-glass.md", "ToolTabChanged"));
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex);
        }


        try
        {
            await LoadItems();

            // Needs Items to be loaded first, since whether the highlight behavior exists depends
            // on Items.Count.
            ToggleDrawingBehavior();

            // LoadItems ends with SelectedItem set to null, so after a load this selects the first
            // product, for example the first of three listed products.
            if (SelectedItem == null)
            {
                SelectedItem = Items.FirstOrDefault();
            }
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex);
        }
    }

    /// <summary>
    /// Keeps the highlight behavior in step with the product list: it is removed when there are no
    /// products, created and configured when products appear, or re-added when it exists but the
    /// service no longer holds it.
    /// </summary>
    private void ToggleDrawingBehavior()
    {
        if (Items.Count == 0 && GlassTypeHighlightDrawingBehavior != null)
        {
            drawingBehaviorsService.RemoveBehavior(GlassTypeHighlightDrawingBehavior);
            GlassTypeHighlightDrawingBehavior = null;
        }
        else if (Items.Count() > 0 && GlassTypeHighlightDrawingBehavior == null)
        {
            GlassTypeHighlightDrawingBehavior = new GlassTypeHighlightDrawingBehavior();

            // When several scope flags are set, Elevation wins over Lite and Lite over Row.
            if (ByElevationIsChecked)
            {
                GlassTypeHighlightDrawingBehavior.SelectionType = "Elevation";
            }
            else if (ByLiteIsChecked)
            {
                GlassTypeHighlightDrawingBehavior.SelectionType = "Lite";
            }
            else if (ByRowIsChecked)
            {
                GlassTypeHighlightDrawingBehavior.SelectionType = "Row";
            }

            GlassTypeHighlightDrawingBehavior.IsDelete = DeleteIsChecked;

            drawingBehaviorsService.AddBehavior(GlassTypeHighlightDrawingBehavior);
            GlassTypeHighlightDrawingBehavior.HighlightSelectableEntities();
        }
        else if (GlassTypeHighlightDrawingBehavior != null && !drawingBehaviorsService.Contains(GlassTypeHighlightDrawingBehavior) && Items.Count() > 0)
        {
            drawingBehaviorsService.AddBehavior(GlassTypeHighlightDrawingBehavior);
        }

        // Runs for every case where a behavior remains, so selectable lites are highlighted again
        // after any change.
        GlassTypeHighlightDrawingBehavior?.HighlightSelectableEntities();
    }

    /// <summary>
    /// Runs after each finished drawing update so that edits to glass don't refit the view;
    /// OnActiveElevationChanged turns the zoom reset back on before reactivating.
    /// </summary>
    private void DisableZoomFitOnEntityUpdate(DrawingFinishedEventArgs obj)
    {
        if (GlassTypeHighlightDrawingBehavior?.ActiveDrawing != null)
        {
            GlassTypeHighlightDrawingBehavior.ActiveDrawing.ResetZoomOnEntityUpdate = false;
        }
    }

    /// <summary>
    /// Release all eventing and other wire ups used for this tool.
    /// </summary>
    public override void Deactivate()
    {
        base.Deactivate();

        // Unsubscribes the same four handlers that Activate subscribed, so a later Activate does
        // not register them twice.
        _eventAggregator.GetEvent<SelectedLiteEvent>().Unsubscribe(SelectedLiteEventHandler);
        _eventAggregator.GetEvent<CancelSelectionEvent>().Unsubscribe(CancelSelection);
        _eventAggregator.GetEvent<DrawingFinishedEvent>().Unsubscribe(DisableZoomFitOnEntityUpdate);
        _eventAggregator.GetEvent<JobGlassProductsChangedEvent>().Unsubscribe(OnJobGlassProductsChanged);

        // Dropping the behavior here means the next Activate builds a new one from the current
        // flags.
        if (GlassTypeHighlightDrawingBehavior != null)
        {
            drawingBehaviorsService.RemoveBehavior(GlassTypeHighlightDrawingBehavior);
            GlassTypeHighlightDrawingBehavior = null;
        }

        _eventAggregator.GetEvent<SelectedLiteEvent>();
    }

    /// <summary>
    /// Brackets an action with IsBusy; exceptions are logged and not rethrown, and IsBusy is
    /// cleared even on failure.
    /// </summary>
    protected async Task AsyncAction(Func<Task> action)
    {
        IsBusy = true;
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task LoadItems()
    {
        try
        {
            IsBusy = true;

            var oldGlassId = SelectedItem?.GlassId;

            // Waits until the app service has a job before reading it.
            await _appService.WaitForJobAsync();

            // Load stored glass types
            var job = _appService.Job;

            // This exception reaches the finally block, which clears IsBusy, and then the caller,
            // which logs it when the caller is Activate.
            if (job == null)
                throw new InvalidOperationException("Cannot call LoadItems, no job is set.");

            // The vendor is fetched once and stored on the job, so later loads reuse it without
            // another API call.
            if (job.Vendor == null)
            {
                Vendor = await apiClient.Vendors.GetByIdAsync(job.VendorId);
                job.Vendor = Vendor;
            }
            else
            {
                Vendor = job.Vendor;
            }

            var properties = await apiClient.GlassTypes.GetAllAsync();
            var jobGlassTypes = job.GetGlassTypes();

            // Union keeps the job's glass types first and adds API types only when the comparer
            // finds no match; for example, job types A and API types A and B give the dropdown A
            // from the job, then B.
            GlassTypes = new List<DropdownItem>(jobGlassTypes.Union(properties, new GlassTypeEqualityComparer())
                .Select(x => new DropdownItem(x.Id, x.GlassTypeName)));

            PanesTypes.Clear();
            foreach (var enumItem in typeof(Panes).ToList())
            {
                PanesTypes.Add(enumItem);
            }

            // Rebuilds Items and GlassCommandWrappers before the selection is cleared below.
            RefreshProducts();

            SelectedItem = null;
            CurrentItem = null;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Async void event handler: any failure is logged with Catch2 and nothing is rethrown to the
    /// event aggregator.
    /// </summary>
    private async void SelectedLiteEventHandler(SelectedLiteEventArgs args)
    {
        try
        {
            // This is major hack.  Because people like to change what glass product they are using without selecting
            // new the new one to apply glass to the drawing.
            // Note: keeping the CurrentItem.Selected state, does not work, because the some type change on SelectedItem does
            // not happen after some point, and then you apply the wrong glass product anyway, because you are selecting the last
            // one from Selected or Current.
            if (CurrentItem != null && SelectedItem == null && AddIsChecked)
            {
                SelectedItem = CurrentItem;
            }
                
            // Add mode needs a product to apply, while Delete mode continues without one.
            if (SelectedItem == null && AddIsChecked)
            {
                return;
            }

            if (Items.Count == 0)
            {
                return;
            }

            // Only entities whose EntityData is an EntityDataWrapper holding a MetaLite are
            // handled; clicks on anything else fall through with no change.
            var le = args.SelectedEntity;
            if (le != null)
            {
                var entityData = le.EntityData as EntityDataWrapper;
                if (entityData != null)
                {
                    var glassEntityData = entityData.Metadata as MetaLite;
                    if (glassEntityData != null)
                    {
                        CurrentItem = SelectedItem;
                        SelectedLite = glassEntityData;

                        // The elevation model for the clicked lite is looked up in this cache by
                        // the lite's ElevationId.
                        var jobDataCache = _appService.JobDataCache ?? throw new InvalidOperationException("JobDataCache cannot be null when performing this action");
                        if (glassEntityData.ElevationId == null)
                        {
                            throw new NullReferenceException("The selected lite did not have an ElevationId set");
                        }

                        // May be null while the drawing is still updating; the removal paths show
                        // a warning in that case instead of changing commands.
                        var elevationMetadata = _appService.CurrentElevationMetadata;

                        // An explicit Delete action always wins: with AddIsChecked true and
                        // args.Action set to Delete, this test fails and the removal branch below
                        // runs. With neither mode checked and no action given, nothing is changed
                        // but the lite is still selected and the job is still saved.
                        if ((AddIsChecked || args.Action == SelectedLiteAction.Add) && args.Action != SelectedLiteAction.Delete)
                        {
                            AddGlassToLites(args.SelectedEntity, jobDataCache.Elevations[glassEntityData.ElevationId!]);
                        }
                        else if (DeleteIsChecked || args.Action == SelectedLiteAction.Delete)
                        {
                            RemoveGlassFromLites(args, elevationMetadata);
                        }

                        // Must happen after adding/removing glass command
                        SelectEntitiesBySelectedMethod(args, glassEntityData);

                        // The elevation is reprocessed from its changed commands before the whole
                        // job is patched on the server.
                        await _appService.ProcessActiveElevation();
                        await apiClient.JobPatchClient.UpdateJob(_appService.Job!);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    /// <summary>
    /// Marks the clicked entity and then, by scope, other Quad entities carrying a MetaLite: the
    /// same lite (same row and first panel number), the same row, or every lite in the elevation.
    /// </summary>
    private void SelectEntitiesBySelectedMethod(SelectedLiteEventArgs args, MetaLite entityData)
    {
        args.SelectedEntity.Selected = true;

        // ActOnSingleEntity forces lite scope even when Row or Elevation is checked.
        if (ByLiteIsChecked || args.ActOnSingleEntity)
        {
            foreach (var entity in args.Entities)
            {
                if (entity is Quad)
                {
                    var data = entity.EntityData as MetaLite;
                    if (data != null)
                    {
                        if (entityData.RowIndex.Equals(data.RowIndex))
                        {
                            if (entityData.PanelNumbers.First().Equals(data.PanelNumbers.First()))
                            {
                                entity.Selected = true;
                            }
                        }
                    }
                }
            }
        }
        else if (ByRowIsChecked)
        {
            foreach (var entity in args.Entities)
            {
                if (entity is Quad)
                {
                    var data = entity.EntityData as MetaLite;
                    if (data != null)
                    {
                        if (entityData.RowIndex.Equals(data.RowIndex))
                        {
                            entity.Selected = true;
                        }
                    }
                }
            }
        }
        else if (ByElevationIsChecked)
        {
            foreach (var entity in args.Entities)
            {
                if (entity is Quad && entity.EntityData is MetaLite)
                {
                    entity.Selected = true;
                }
            }
        }
    }

    private void AddGlassToLites(Entity selectedEntity, ElevationDataCache elevationDataCache)
    {
        // The casts are unchecked because the lite handler has already checked these types before
        // calling.
        var glassEntityData = (MetaLite)((EntityDataWrapper)selectedEntity.EntityData).Metadata;
        var elevation = elevationDataCache.Model;
        // If no scope option is checked, no command is added.
        if (ByLiteIsChecked)
        {
            AddGlassToLite(glassEntityData, elevation);
        }
        else if (ByRowIsChecked)
        {
            AddGlassToLite(glassEntityData, elevation, isAddByRow: true);
        }
        else if (ByElevationIsChecked)
        {
            AddGlassToLite(glassEntityData, elevation, isAddByElevation: true);
        }
    }

    /// <summary>
    /// Replaces commands before adding, so each target has at most one glass command. A lite is
    /// keyed by row, first panel number and door leaf lite index; a row command uses column -1; an
    /// elevation command uses row -1 and column -1.
    /// </summary>
    private void AddGlassToLite(MetaLite glassEntityData, Elevation elevation, bool isAddByElevation = false, bool isAddByRow = false)
    {
        if (SelectedItem == null)
        {
            throw new InvalidOperationException("Cannot call this function without a selected glass product.");
        }

        var glassProduct = SelectedItem.Model;
        if (!isAddByElevation && !isAddByRow)
        {
            // First: remove all commands for this lite
            RemoveCommandsByLite(glassEntityData.RowIndex, glassEntityData.PanelNumbers.First(), glassEntityData.DoorLeafLiteIndex);

            // Add a new one
            var command = new GlassCommand(glassEntityData.RowIndex, glassEntityData.PanelNumbers.First(), SelectedItem.Model.Id, isAddByElevation, isAddByRow, glassEntityData.DoorLeafLiteIndex);
            AddGlassCommand(command);
        }
        else if (isAddByRow)
        {
            // First: Remove all commands for this row
            RemoveCommandsByRow(glassEntityData.RowIndex);
            var command = new GlassCommand(glassEntityData.RowIndex, -1, SelectedItem.Model.Id, isAddByElevation, isAddByRow);
            AddGlassCommand(command);
        }
        else if (isAddByElevation)
        {
            // First: remove all commands
            RemoveCommands();
            var command = new GlassCommand(-1, -1, SelectedItem.Model.Id, isAddByElevation, false);
            AddGlassCommand(command);
        }

        // The model is updated after the command lists change, so the drawing reflects the new
        // glass.
        _appService.ActiveElevation.UpdateModel();

        GlassTypeHighlightDrawingBehavior.RefreshHighlightedGlass(SelectedItem.Model.Id);
    }

    /// <summary>
    /// All three keys must match, so a null doorLeafLiteIndex only matches commands whose index is
    /// also null. The elevation's command list and the wrapper list are changed together to stay in
    /// step.
    /// </summary>
    private void RemoveCommandsByLite(int row, int firstPanelNumber, int? doorLeafLiteIndex = null)
    {
        _appService.ActiveElevation.ElevationCommands.RemoveAll(x => x is GlassCommand a &&
                                                                     a.RowIndex == row &&
                                                                     a.ColumnIndex == firstPanelNumber &&
                                                                     a.DoorLeafLiteIndex == doorLeafLiteIndex);

        GlassCommandWrappers.RemoveAll(x => x.RowIndex == row && x.ColumnIndex == firstPanelNumber && x.DoorLeafLiteIndex == doorLeafLiteIndex);
    }

    /// <summary>
    /// Removes lite and row commands in the given row; an elevation command, stored with row -1, is
    /// kept unless row is -1.
    /// </summary>
    private void RemoveCommandsByRow(int row)
    {
        _appService.ActiveElevation.ElevationCommands.RemoveAll(x => x is GlassCommand a && a.RowIndex == row);
        GlassCommandWrappers.RemoveAll(x => x.RowIndex == row);
    }

    private void RemoveCommands()
    {
        _appService.ActiveElevation.ElevationCommands.RemoveAll(x => x is GlassCommand);
        GlassCommandWrappers.Clear();
    }

    private static bool CommandExistsForRow(MetaLite glassEntityData, List<GlassCommand> glassCommands)
    {
        return glassCommands.Any(x => x.RowIndex == glassEntityData.RowIndex && x.IsAddToRow);
    }

    /// <summary>
    /// Used for creating commands to a elevation
    /// </summary>
    /// <param name="command"></param>
    private void AddGlassCommand(GlassCommand command)
    {
        // The wrapper's description comes from Items and is null when no product has the command's
        // GlassId.
        _appService.ActiveElevation.ElevationCommands.Add(command);

        GlassCommandWrappers.Add(new GlassCommandWrapper(command, Items.FirstOrDefault(gp => gp.Model.Id == command.GlassId)?.Description));
    }

    /// <summary>
    /// Re-creates a lite command while a wider command is being deleted. It skips the lite when any
    /// glass command already has the same row and column, whatever its door leaf index; with
    /// isAddToElevation set, it only runs that check.
    /// </summary>
    private void AddGlassBackToLite(GlassProduct glassProduct, ElevationMetadata elevationMetadata, Elevation elevation, MetaLite metaLite,
        int firsPanelNumber = -1, bool isAddToElevation = false, bool isAddToRow = false)
    {
        var rowIndex = metaLite.RowIndex;
        var activeElevation = _appService.ActiveElevation;
        var existingGlassCommands = elevation.Commands.OfType<GlassCommand>().ToList();
        if (existingGlassCommands.Any(x => x.RowIndex == rowIndex && x.ColumnIndex == firsPanelNumber))
        {
            return;
        }

        if (!isAddToElevation && !isAddToRow)
        {
            AddGlassCommand(new GlassCommand(rowIndex, firsPanelNumber, glassProduct.Id, isAddToElevation, isAddToRow, metaLite.DoorLeafLiteIndex));
            return;
        }

        if (isAddToRow)
        {
            AddGlassCommand(new GlassCommand(rowIndex, -1, glassProduct.Id, isAddToElevation, isAddToRow));
        }
    }

    /// <summary>
    /// Adds a row-wide command for the row unless one already exists, so calling it twice for the
    /// same row adds one command.
    /// </summary>
    private void AddGlassBackToRow(GlassProduct glassProduct, ElevationMetadata elevationMetadata, Elevation elevation, int rowIndex)
    {
        var lites = elevationMetadata.Lites.Where(x => x.RowIndex == rowIndex).ToList();
        var existingGlassCommands = elevation.Commands.OfType<GlassCommand>().ToList();
        if (!existingGlassCommands.Any(x => x.RowIndex == rowIndex && x.IsAddToRow))
        {
            AddGlassCommand(new GlassCommand(rowIndex, -1, glassProduct.Id, false, true));
        }
    }

    /// <summary>
    /// Rebuilds the GlassType list from the dropdown items, taking each Value as the Id, then
    /// processes every elevation before patching, since the product may be used by any elevation.
    /// </summary>
    private async Task UpdateJobGlassAndJob(GlassProduct glassProduct)
    {
        var job = _appService.Job ?? throw new InvalidOperationException("Job must be set to call this function");
        var jobGlassTypes = _glassTypes?.Select(gt => new GlassType(gt.DisplayText) { Id = (string)gt.Value }).ToList() ?? new List<GlassType>();

        // Update the glass product
        _jobOperationsService.UpdateGlassProduct(job, glassProduct, jobGlassTypes);

        await _appService.ProcessElevations();
        await apiClient.JobPatchClient.UpdateJob(job);
    }

    private void RemoveOldJobGlass(ElevationMetadata elevationMetadata, string glassId)
    {
    }

    /// <summary>
    /// Bound to the delete button of a listed command and receives that command's Id; a null Id is
    /// ignored.
    /// </summary>
    private async void DeleteGlassCommandExecute(string glassCommandId)
    {
        try
        {
            if (glassCommandId == null)
            {
                return;
            }

            RemoveCommand(glassCommandId);

            _appService.ActiveElevation.UpdateModel();
            await _appService.ProcessActiveElevation();
            await apiClient.JobPatchClient.UpdateJob(_appService.Job);

            // Passing null clears the highlighted product after the command is gone.
            GlassTypeHighlightDrawingBehavior?.RefreshHighlightedGlass(null);
        }
        catch (Exception ex)
        {
            // The logging task is discarded, so this handler does not wait for logging to finish.
            _ = _errorLogger.Catch(ex);
        }
    }

    private void RemoveGlassFromLites(SelectedLiteEventArgs args, ElevationMetadata? elevationMetadata)
    {
        var lite = ((EntityDataWrapper)args.SelectedEntity.EntityData).Metadata as MetaLite;
        var elevation = _appService.JobDataCache.Elevations[lite.ElevationId].Model;

        // As in selection, ActOnSingleEntity forces lite scope ahead of the Row and Elevation
        // options.
        if (ByLiteIsChecked || args.ActOnSingleEntity)
        {
            RemoveGlassFromLite(elevationMetadata, lite, elevation);
        }
        else if (ByRowIsChecked)
        {
            RemoveGlassFromLite(elevationMetadata, lite, elevation, isDeleteFromRow: true);
        }
        else if (ByElevationIsChecked)
        {
            RemoveGlassFromLite(elevationMetadata, lite, elevation, isDeleteFromElevation: true);
        }

        GlassTypeHighlightDrawingBehavior.RefreshHighlightedGlass(null);
    }

    /// <summary>
    /// Deletes glass coverage for one lite, one row or the whole elevation. When a wider command
    /// covers the target, it first re-creates narrower commands for the parts that should keep
    /// their glass, then removes the wider command.
    /// </summary>
    private void RemoveGlassFromLite(ElevationMetadata? elevationMetadata, MetaLite glassEntityData, Elevation elevation, bool isDeleteFromElevation = false, bool isDeleteFromRow = false)
    {
        if (glassEntityData == null)
        {
            return;
        }

        var activeElevation = _appService.ActiveElevation ?? throw new InvalidOperationException("Cannot call glass removal function while active elevation is null.");
        // ToList takes a snapshot, so the removals below don't change the sequence being iterated.
        var glassCommands = elevation.Commands.OfType<GlassCommand>().ToList();
        var affectedGlassCommands = new List<GlassCommand>();

        if (!isDeleteFromElevation && !isDeleteFromRow)
        {
            foreach (var glassCommand in glassCommands)
            {
                // Version 1 and later commands are compared on the lite's first panel number and
                // door leaf lite index, while older commands are compared on the lite's
                // ColumnIndex.
                if (glassCommand.Version >= 1)
                {
                    if (glassCommand.IsAddToElevation)
                    {
                        // Commands to be removed from "Add to Elevation"
                        affectedGlassCommands.Add(glassCommand); // the first one we need to account for
                    }
                    else if (glassCommand.IsAddToRow &&
                                glassCommand.RowIndex == glassEntityData.RowIndex ||
                                glassCommand.RowIndex == glassEntityData.RowIndex &&
                                    glassCommand.ColumnIndex == glassEntityData.PanelNumbers.First())
                    {
                        // Commands to be removed from "Add to Row"
                        // Since Version is valid, ColumnIndex wont "collide" with different lite types for DL, Horiz, or Vert lites
                        if (glassCommand.IsAddToRow == false && glassEntityData.IsDoorLeafLite)
                        {
                            // if it is addToLite we want to make sure there is only one applied to the lite affected
                            // note because of IsAddToRow this command could have a -1 column index so we will also check DL index
                            if (glassCommand.DoorLeafLiteIndex == glassEntityData.DoorLeafLiteIndex)
                            {
                                affectedGlassCommands.Add(glassCommand);
                            }
                        }
                        else
                        {
                            affectedGlassCommands.Add(glassCommand);
                        }
                    }
                }
                else
                {
                    if (glassCommand.IsAddToElevation ||
                        glassCommand.IsAddToRow && glassCommand.RowIndex == glassEntityData.RowIndex ||
                        glassCommand.RowIndex == glassEntityData.RowIndex && glassCommand.ColumnIndex == glassEntityData.ColumnIndex)
                    {
                        // Commands to be removed from "Add to Row"
                        affectedGlassCommands.Add(glassCommand);
                    }
                }
            }

            foreach (var affectedGlassCommand in affectedGlassCommands)
            {
                // First throws when no listed product has the command's GlassId; the lite
                // handler's catch then logs it.
                var glassProduct = Items.First(g => g.GlassId == affectedGlassCommand.GlassId).Model;
                // Deleting one lite from elevation-wide glass: for rows 0, 1 and 2 with the click
                // in row 1, panel 2, row commands are added for rows 0 and 2, lite commands for
                // the other lites of row 1, and then the elevation command is removed, so only the
                // clicked lite ends up bare.
                if (affectedGlassCommand.IsAddToElevation)
                {
                    // start by updating all other lites since we need to avoid the current
                    var uniqueList = new List<int>();
                    // Without metadata the lites can't be enumerated, so the removal stops here
                    // with a warning.
                    if (elevationMetadata == null)
                    {
                        Toaster.ShowWarning("Unable to delete, waiting for drawing update.");
                        return;
                    }
                    // Collects each row index once, in the order the lites list them.
                    foreach (var item in elevationMetadata.Lites)
                    {
                        if (!uniqueList.Contains(item.RowIndex))
                        {
                            uniqueList.Add(item.RowIndex);
                        }
                    }
                    foreach (var item in uniqueList)
                    {
                        if (item == glassEntityData.RowIndex)
                        {
                            continue;
                        }
                        AddGlassBackToRow(glassProduct, elevationMetadata, elevation, item);
                    }
                    // Plain lites of the clicked row on other panels, plus door leaf lites of that
                    // row that differ in panel or in door leaf lite index, so the clicked lite
                    // itself is left out.
                    var lites = elevationMetadata.Lites.Where(x => x.IsDoorLeafLite == false && x.RowIndex == glassEntityData.RowIndex && x.PanelNumbers.First() != glassEntityData.PanelNumbers.First()).ToList();
                    lites.AddRange(elevationMetadata.Lites.Where(x => x.IsDoorLeafLite && x.RowIndex == glassEntityData.RowIndex && (x.PanelNumbers.First() != glassEntityData.PanelNumbers.First() || x.DoorLeafLiteIndex != glassEntityData.DoorLeafLiteIndex)).ToList());
                    foreach (var lite in lites)
                    {
                        AddGlassBackToLite(glassProduct, elevationMetadata, elevation, lite, lite.PanelNumbers.First());
                    }

                    RemoveCommand(affectedGlassCommand.Id);
                }
                else if (affectedGlassCommand.IsAddToRow)
                {
                    if (elevationMetadata == null)
                    {
                        Toaster.ShowWarning("Unable to delete, waiting for drawing update.");
                        return;
                    }
                    // The row command matched the clicked row, so this filter and the door leaf
                    // filter below select the same row.
                    var lites = elevationMetadata.Lites.Where(x => x.IsDoorLeafLite == false && x.RowIndex == affectedGlassCommand.RowIndex &&
                                                                    x.PanelNumbers.First() != glassEntityData.PanelNumbers.First()).ToList();
                    lites.AddRange(elevationMetadata.Lites.Where(x => x.IsDoorLeafLite && x.RowIndex == glassEntityData.RowIndex && (x.PanelNumbers.First() != glassEntityData.PanelNumbers.First() || x.DoorLeafLiteIndex != glassEntityData.DoorLeafLiteIndex)).ToList());
                    foreach (var lite in lites)
                    {
                        AddGlassBackToLite(glassProduct, elevationMetadata, elevation, lite, lite.PanelNumbers.First());
                    }

                    RemoveCommand(affectedGlassCommand.Id);
                }
                else
                {
                    RemoveCommand(affectedGlassCommand.Id);
                }
            }
        }
        else if (isDeleteFromRow)
        {
            foreach (var glassCommand in glassCommands)
            {
                // This test reduces to: an elevation command, or any command in the clicked row.
                if (glassCommand.IsAddToElevation ||
                    glassCommand.IsAddToRow && glassCommand.RowIndex == glassEntityData.RowIndex ||
                    glassCommand.RowIndex == glassEntityData.RowIndex)
                {
                    affectedGlassCommands.Add(glassCommand);
                }
            }
            foreach (var affectedGlassCommand in affectedGlassCommands)
            {
                var glassProduct = Items.First(g => g.GlassId == affectedGlassCommand.GlassId).Model;
                // Elevation-wide glass keeps its coverage on every other row through new row
                // commands, and the clicked row is left bare.
                if (affectedGlassCommand.IsAddToElevation)
                {
                    var uniqueList = new List<int>();
                    if (elevationMetadata == null)
                    {
                        Toaster.ShowWarning("Unable to delete, waiting for drawing update.");
                        return;
                    }
                    foreach (var item in elevationMetadata.Lites)
                    {
                        if (!uniqueList.Contains(item.RowIndex))
                        {
                            uniqueList.Add(item.RowIndex);
                        }
                    }
                    foreach (var item in uniqueList)
                    {
                        if (item == glassEntityData.RowIndex)
                        {
                            continue;
                        }
                        AddGlassBackToRow(glassProduct, elevationMetadata, elevation, item);
                    }

                    RemoveCommand(affectedGlassCommand.Id);
                }
                else
                {
                    // Removes every command of the row from the snapshot; doing it again for a
                    // later affected command matches no Id and changes nothing.
                    foreach (var command in glassCommands.Where(x => x.RowIndex == glassEntityData.RowIndex).ToList())
                    {
                        RemoveCommand(command.Id);
                    }
                }
            }
        }
        else if (isDeleteFromElevation)
        {
            foreach (var glassCommand in glassCommands)
            {
                var oldGlassId = glassCommand.GlassId;
                // Removes each command from the active elevation's list by reference; the wrapper
                // list is not changed here.
                activeElevation.ElevationCommands.Remove(glassCommand);

                // We can remove the glass from our job glass collection if it's no longer referenced by any
                // elevations.
                //
                // This is because when we remove elevations from our jobs, we don't fully remove the associated
                // glass.  We could, but we don't, it's a grey area as for whether the glass may have been shared
                // with other elevations and removing it might inadvertently remove a part of history or some other
                // state from those elevations.

                if (activeElevation.ElevationCommands.OfType<GlassCommand>().All(x => x != null && x.GlassId != oldGlassId) ||
                    glassCommands.Count == 0)
                {
                    RemoveOldJobGlass(elevationMetadata, oldGlassId);
                }
            }
        }

        // Rebuilds the elevation model once, after all command changes in any scope.
        activeElevation.UpdateModel();
    }

    /// <summary>
    /// Removes by Id from both the elevation's commands and the wrapper list, keeping the two in
    /// step.
    /// </summary>
    private void RemoveCommand(string id)
    {
        _appService.ActiveElevation.ElevationCommands.RemoveAll(ec => ec.Id == id);
        GlassCommandWrappers.RemoveAll(cw => cw.Id == id);
    }

    #region Commands

    /// <summary>
    /// Both commands are created lazily on first access.
    /// </summary>
    public DelegateCommand OpenGlassPickerCommand => _openGlassPickerCommand ??= new DelegateCommand(OpenGlassPicker);
    public DelegateCommand CreateGlassProductCommand => _createGlassProductCommand ??= new DelegateCommand(CreateGlassProduct);

    private DelegateCommand _openGlassPickerCommand;
    private DelegateCommand _createGlassProductCommand;
    private DelegateCommand _editGlassProductCommand;

    private void CreateGlassProduct()
    {
        try
        {
            if (_appService.Job == null)
                throw new InvalidOperationException("Job must be set to add a glass product.");

            if (WindowManager == null)
                throw new InvalidOperationException("WindowManager must be set to add a glass product.");

            // Opens the product builder in Create mode with job scope; the dialog's return value
            // is not read, so Items changes only through OnJobGlassProductsChanged or LoadItems.
            var request = new AddGlassNavigationRequest(ModificationMode.Create, new(), false, ObjectScope.Job, null, null);
            var parameters = new NavigationParameters
            {
                { "request", request }
            };

            WindowManager.ShowDialog("GlassProductBuilderView", parameters);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    /// <summary>
    /// The command that opens the edit glass product dialog window.
    /// </summary>
    public DelegateCommand EditGlassProductCommand => _editGlassProductCommand ??=
        new DelegateCommand(OpenEditGlassProduct, CanEditGlassProduct).ObservesProperty(() => SelectedItem);

    private bool CanEditGlassProduct()
    {
        return SelectedItem != null;
    }

    internal void OpenEditGlassProduct()
    {
        try
        {
            if (_appService.Job == null)
                throw new InvalidOperationException("Job must be set to edit a glass product.");

            if (WindowManager == null)
                throw new InvalidOperationException("WindowManager must be set to edit a glass product.");

            if (SelectedItem == null)
            {
                return;
            }

            // Edit mode passes the selected product's Id so the builder opens that product.
            var request = new AddGlassNavigationRequest(ModificationMode.Edit, new(), false, ObjectScope.Job, null, SelectedItem.Model.Id);
            var parameters = new NavigationParameters
            {
                { "request", request }
            };

            WindowManager.ShowDialog("GlassProductBuilderView", parameters);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private async void OpenGlassPicker()
    {
        try
        {
            var job = _appService.Job;

            if (job == null)
                throw new InvalidOperationException("Expected job to be set when calling OpenGlassPicker().");

            if (job.CustomGlassTypes == null)
                throw new InvalidOperationException("Expected job CustomGlassTypes to be set when calling OpenGlassPicker().");

            var parameters = new NavigationParameters
            {
                { "request", new GlassPickerRequest(GlassPickerMode.Picker) }
            };

            // The dialog result is cast to a list of wrappers; a null result ends the method with
            // no change, and a result of any other type throws and is logged.
            var selectedItems =
                (List<GlassProductWrapper>)WindowManager.ShowDialog("GlassPickerView", parameters);

            if (selectedItems == null)
            {
                return;
            }

            var glassProducts = selectedItems.Select(p => p.Model).ToList();

            // Products are added with the current dropdown glass types, and the job is patched
            // only when at least one product was picked.
            if (glassProducts.Any())
            {
                var jobGlassTypes = _glassTypes?.Select(gt => new GlassType(gt.DisplayText) { Id = (string)gt.Value }).ToList() ?? new List<GlassType>();
                _jobOperationsService.AddGlassProducts(job, glassProducts, jobGlassTypes);
                await apiClient.JobPatchClient.UpdateJob(job);
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    #endregion Commands

    private void CancelSelection()
    {
        // Clears every drawing behavior, including the highlight behavior; ToggleDrawingBehavior
        // adds it back when it next runs with products present.
        drawingBehaviorsService.RemoveAll();
    }

    public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
    {
        base.OnActiveElevationChanged(elevationWrapper);

        if (elevationWrapper == null)
        {
            return;
        }

        // Turns the zoom reset back on, so the new elevation is fitted when it is drawn.
        if (GlassTypeHighlightDrawingBehavior?.ActiveDrawing != null)
        {
            GlassTypeHighlightDrawingBehavior.ActiveDrawing.ResetZoomOnEntityUpdate = true;
        }

        // Deactivate then Activate drops the old behavior and subscriptions and reloads everything
        // for the new elevation.
        Deactivate();

        if (elevationWrapper != null)
        {
            Activate();
        }
    }

    /// <summary>
    /// Determines whether the selected Glass Products can be deleted.
    /// </summary>
    /// <param name="selectedItems"></param>
    /// <returns>True or false.</returns>
    internal bool CanDeleteGlassProduct(IEnumerable<GlassProductWrapper> selectedItems)
    {
        // Without a job nothing can be deleted.
        if (_appService.Job == null)
        {
            return false;
        }

        // Stops at the first blocking product with an error toast: one used by a glass command on
        // any elevation of the job, or by a glass list modification in the Added state. An empty
        // selection returns true.
        foreach (var gpw in selectedItems)
        {
            var productId = gpw.Model.Id;
            var elevation = _appService.Job.Elevations.FirstOrDefault(e => e.Commands.OfType<GlassCommand>().Any(gc => gc.GlassId == productId));
            if (elevation != null)
            {
                Toaster.ShowError($"Could not delete glass product.{Environment.NewLine}Product used by elevation {Elevation.GetMarkAndDescription(elevation)}");
                return false;
            }

            var customPart = _appService.Job.GlassListModifications.FirstOrDefault(g => g.State == GlassCutState.Added && g.ProductId == productId);
            if (customPart != null)
            {
                Toaster.ShowError($"Could not delete glass product.{Environment.NewLine}Used by custom added glass");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Deletes the specified glass products from the job.
    /// </summary>
    /// <param name="glassProductWrappers"></param>
    internal async Task DeleteGlassProduct(IEnumerable<GlassProductWrapper> glassProductWrappers)
    {
        // Throws when there is no job, before the empty check, so even an empty call requires a
        // job.
        var job = _appService.Job ?? throw new NullReferenceException("job");

        if (!glassProductWrappers.Any())
        {
            return;
        }

        if (!CanDeleteGlassProduct(glassProductWrappers))
        {
            return;
        }

        var productIds = glassProductWrappers.Select(gpw => gpw.Model.Id).ToList();

        // The job is patched only when the service reports that the products were removed.
        if (_jobOperationsService.RemoveGlassProducts(job, productIds))
        {
            // Persist the deletions back to the server
            await apiClient.JobPatchClient.UpdateJob(job);
        }
        else
        {
            Toaster.ShowError("Could not delete glass products. One or more products are being used by elevations.");
        }
    }

    private void OnJobGlassProductsChanged(JobGlassProductsChangedEventArgs args)
    {
        try
        {
            // Rebuilds the lists first, so the behavior toggle below sees the new product count:
            // the first product added creates the highlight behavior and removing the last one
            // removes it.
            RefreshProducts();

            // Toggle Drawing Behavior (Effects Glass Type Highlighting)
            ToggleDrawingBehavior();

            if (args.HasAddedItems)
            {
                // Selects the product matching the first added item, for example a product just
                // picked in the glass picker.
                SelectedItem = Items.FirstOrDefault(p => args.AddedItems.First().Id == p.GlassId);
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    /// <summary>
    /// Rebuilds Items and GlassCommandWrappers from the job and the active elevation; returns
    /// false, leaving both lists as they were, when there is no job.
    /// </summary>
    private bool RefreshProducts()
    {
        var job = _appService.Job;
        if (job == null)
        {
            return false;
        }

        var selectedId = SelectedItem?.GlassId;
        // The wrappers are new objects after this, so the selection is restored below by GlassId
        // and not by reference.
        Items.Clear();

        foreach (var glassProduct in job.GlassProducts.Select(gp => gp.DeepCopy()))
        {
            Items.Add(new GlassProductWrapper(glassProduct, true));
        }

        // Restore selection
        if (!string.IsNullOrEmpty(selectedId))
        {
            SelectedItem = Items.FirstOrDefault(item => item.GlassId == selectedId);
        }

        // Select first
        if (SelectedItem == null)
        {
            SelectedItem = Items.FirstOrDefault();
        }

        GlassCommandWrappers.Clear();

        if (_appService.ActiveElevation != null)
        {
            foreach (var glassCommand in _appService.ActiveElevation.Model.Commands.OfType<GlassCommand>().ToList())
            {
                // A command whose product is not in the job gets a placeholder description instead
                // of an empty one.
                GlassCommandWrappers.Add(new GlassCommandWrapper(glassCommand, Items.FirstOrDefault(gp => gp.GlassId == glassCommand.GlassId)?.Description ?? "<Error: Product data missing from job>"));
            }
        }

        return true;
    }

    // No controls to disable: the tab's own busy flag brackets its work.
    public override void DisableControlsOnAsyncActionExecute()
    {
    }

    /// <summary>
    /// Paired with the empty override above; AsyncAction and LoadItems clear IsBusy themselves.
    /// </summary>
    public override void EnableControlsAfterAsyncActionExecute()
    {
    }
}
