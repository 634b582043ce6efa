/*
 * Backs the panels tool tab, which lists the active elevation's width, height and bulkhead
 * adjustment commands and lets them be added, edited or deleted. Activation loads verticals and
 * panels from the elevation metadata, rebuilds the command list and resolves the job's vendor,
 * then subscribes to drawing-finished events so verticals and panels are refreshed after each
 * redraw; deactivation unsubscribes. ValidateWithMessageBox checks a proposed width against the
 * segments between fixed verticals and may ask the user before saving. SaveAction turns an edited
 * wrapper into elevation commands, reprocesses the elevation and patches the job.
 */
using devDept.Eyeshot.Entities;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls.Docking;
using FendeVio.UI.Main.UI.Editor;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Cascades;
using FendeVio.Core.Extensions;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Helpers;
using FendeVio.UI.Common.Prism;
using FendeVio.Help;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel;

public class PanelToolTabViewModel : ActiveToolViewModel, IPaneModel, IRegionManagerAware
{
    public string Header { get; set; } = "Panels";

    private readonly IMessageDialog _messageDialog;
    private readonly IApiClient _apiClient;

    /// <summary>
    /// Must be assigned before any of the Show…View commands runs, since they navigate through it.
    /// </summary>
    public IRegionManager RegionManager { get; set; } = null!;

    public DockState Position { get; set; }

    /// <summary>
    /// Indexed by centerline position from 0 to NumberOfPanels, so it needs NumberOfPanels + 1
    /// entries; vertical i sits between panel i and panel i + 1.
    /// </summary>
    public List<MetaVertical> Verticals { get; set; } = null!;

    /// <summary>
    /// Holds panels in panel-number order; panel number n is read at index n - 1.
    /// </summary>
    public List<MetaPanel> Panels { get; set; } = null!;

    private Vendor _vendor = null!;
    public Vendor Vendor
    {
        get { return _vendor; }
        set { SetProperty(ref _vendor, value); }
    }

    private ObservableCollection<PanelAdjustmentCommandListItem> _commands = null!;

    /// <summary>
    /// Rebuilt from the elevation commands by InitTabData; DeletePanel removes the items for a
    /// deleted id.
    /// </summary>
    public ObservableCollection<PanelAdjustmentCommandListItem> Commands
    {
        get { return _commands; }
        set { SetProperty(ref _commands, value); }
    }


    private EditedPanelsWrapper _selectedPanel = null!;
    public EditedPanelsWrapper SelectedPanel
    {
        get { return _selectedPanel; }
        set { SetProperty(ref _selectedPanel, value); }
    }

    /// <summary>
    /// Set from HasValidMetadata on activation and elevation change, and toggled around async
    /// actions by the overrides at the end.
    /// </summary>
    private bool _isEnabledAddCommand = true;
    public bool IsEnabledAddCommand
    {
        get => _isEnabledAddCommand;
        set => SetProperty(ref _isEnabledAddCommand, value);
    }

    public PanelToolTabViewModel(
        IAppService appService
        , IEventAggregator eventAggregator
        , IMessageDialog messageDialog
        , ILocalUserSettingsService localUserSettingsService
         , IApiClient apiClient
        , IEditorPermissionContext editorPermissionContext)
        : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
    {
        _messageDialog = messageDialog;
        _apiClient = apiClient;
        Position = DockState.DockedBottom;
        
        // Created once here so InitTabData can always clear it.
        Commands = new ObservableCollection<PanelAdjustmentCommandListItem>();

    }

    public override void Activate()
    {
        base.Activate();

        // Loads the lists and command items before the drawing subscription, so the first redraw
        // finds them already filled.
        InitTabData();

        // The handler runs on the UI thread because it replaces Verticals and Panels, which the
        // UI-thread validation reads.
        _eventAggregator
            .GetEvent<DrawingFinishedEvent>()
            .Subscribe(GetVerticalsInformation,
                    ThreadOption.UIThread);

        
        _eventAggregator.GetEvent<HelpContextChangedEvent>()
            .Publish(new HelpContextChangedEventArgs
                     ("/docs/tooltabs-panels.md", "ToolTabChanged"));

        // Refreshes ActiveElevation from the app service, then enables adding only when metadata
        // exists.
        ActiveElevation = _appService.ActiveElevation;
        IsEnabledAddCommand = HasValidMetadata();
    }
    public override void Deactivate()
    {
        base.Deactivate();

        // Stops redraws from updating this tab while it is inactive.
        _eventAggregator
            .GetEvent<DrawingFinishedEvent>()
            .Unsubscribe(GetVerticalsInformation);
    }

    /// <summary>
    /// Walks the elevation in segments bounded by fixed verticals, with the last vertical always
    /// closing a segment. For each segment containing the wrapper's panels, it may warn that the
    /// elevation width will change and saves on Yes. Being async void, callers cannot await the
    /// save.
    /// </summary>
    public async void ValidateWithMessageBox(EditedPanelsWrapper wrapper, double width)
    {
        var endCenterlineIndex = 0;
        var startCenterlineIndex = 0;

        // The loop ends once a segment reaches the last vertical. With NumberOfPanels 0 it does
        // not run at all.
        while (endCenterlineIndex != ActiveElevation.NumberOfPanels)
        {
            startCenterlineIndex = endCenterlineIndex;

            // Finds the next fixed vertical, or the last one. Example: with 4 panels and only
            // vertical 2 fixed, the segments are 0–2 and 2–4.
            for (var i = endCenterlineIndex + 1; i <= ActiveElevation.NumberOfPanels; i++)
            {
                if (Verticals[i].IsFixed || i == ActiveElevation.NumberOfPanels)
                {
                    endCenterlineIndex = i;
                    break;
                }
            }

            var startCenterline = Verticals[startCenterlineIndex];
            var endCenterLine = Verticals[endCenterlineIndex];


            var centerLinesWidth = 0.0;

            // Boundary verticals count half their profile and inner ones their full profile.
            // Example: profiles of 2 over segment 0–2 give 1 + 2 + 1 = 4.
            for (var i = startCenterlineIndex; i <= endCenterlineIndex; i++)
            {
                var vertical = Verticals[i];

                if (i == startCenterlineIndex || i == endCenterlineIndex)
                {
                    centerLinesWidth += vertical.Profile / 2;
                }
                else
                {
                    centerLinesWidth += vertical.Profile;
                }
            }

            double widthOfFixedPanels = 0;
            var countOfNonFixedPanels = 0;

            // Panel numbers start+1 to end lie in this segment; fixed-width panels add their
            // width, the others are counted.
            for (var i = startCenterlineIndex + 1; i <= endCenterlineIndex; i++)
            {
                var panel = Panels[i - 1];
                if (panel.IsFixedWidth)
                {
                    widthOfFixedPanels += panel.Width;
                }
                else
                {
                    countOfNonFixedPanels++;
                }
            }

            var startCenterlineX = startCenterline.CenterX;
            // Free width is the distance between boundary centers minus profile widths and fixed
            // panel widths. Example: centers 0 and 100, profiles 4 and fixed panels 30 give 66.
            var panelTotalWidthCanChange = endCenterLine.CenterX - startCenterlineX - centerLinesWidth - widthOfFixedPanels;

            if (wrapper.Panels.Any(x => x <= endCenterlineIndex && x > startCenterlineIndex))
            {
                var listOfCheckedPanels =
                    wrapper.Panels.Where(x => x <= endCenterlineIndex && x > startCenterlineIndex).ToList();
                // Holds when the panels of the wrapper in this segment are all its non-fixed
                // panels.
                if (countOfNonFixedPanels == listOfCheckedPanels.Count())
                {
                    // Asks once per wrapper; the stored answer suppresses later prompts for it.
                    if (!wrapper.ConfirmedElevationWidthChange)
                    {
                        var result = MessageBox.Show("Editing width of selected panels will change elevation width. Do you want to proceed?", "Question",
                            MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.No)
                        {
                            // On No the refusal is recorded and nothing is saved here.
                            wrapper.ConfirmedElevationWidthChange = true;
                            wrapper.AllowElevationWidthChange = false;
                        }
                        else
                        {
                            wrapper.ConfirmedElevationWidthChange = true;
                            wrapper.AllowElevationWidthChange = true;
                            // On Yes it saves at once, and SaveAction copies
                            // AllowElevationWidthChange onto the width command.
                            await SaveAction(wrapper);
                        }
                    }
                }
                else if (endCenterlineIndex == ActiveElevation.NumberOfPanels &&
                         width * listOfCheckedPanels.Count() > panelTotalWidthCanChange &&
                         width > wrapper.Width && !wrapper.ConfirmedElevationWidthChange)
                {
                    var result = MessageBox.Show("Editing width of selected panels will change elevation width. Do you want to proceed?", "Question",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (result == MessageBoxResult.No)
                    {
                        wrapper.ConfirmedElevationWidthChange = true;
                        wrapper.AllowElevationWidthChange = false;
                    }
                    else
                    {
                        wrapper.ConfirmedElevationWidthChange = true;
                        wrapper.AllowElevationWidthChange = true;
                        await SaveAction(wrapper);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Finds the width, height and bulkhead commands that share the wrapper's Id and creates any
    /// that are missing for values the wrapper sets. It then cleans up splices, reprocesses the
    /// elevation and patches the job. It returns false only for a null wrapper.
    /// </summary>
    public async Task<bool> SaveAction(EditedPanelsWrapper panel)
    {
        if (panel == null)
        {
            return false;
        }

        var selectedFixedWidthCommand = ActiveElevation.ElevationCommands.FirstOrDefault(fw => fw.Id == panel.Id && fw is FixedWidthCommand) as FixedWidthCommand;
        var selectedPanelHeightCommand = ActiveElevation.ElevationCommands.FirstOrDefault(ph => ph.Id == panel.Id && ph is PanelHeightCommand) as PanelHeightCommand;

        // An edit can own several bulkhead commands, one per panel, but at most one width and one
        // height command is used.
        var selectedBulkheadCommandsMap = ActiveElevation.ElevationCommands.Where(bh => bh.Id == panel.Id && bh is BulkheadCommand).ToList();
        var selectedBulkheadCommands = new List<BulkheadCommand>();

        foreach (var bulkhead in selectedBulkheadCommandsMap)
        {
            selectedBulkheadCommands.Add(bulkhead as BulkheadCommand);
        }

        if (panel.Width != null)
        {
            if (selectedFixedWidthCommand == null)
            {
                // A new width command borrows its Id and panel list from the height command, or
                // else from the bulkheads' start panels. This assumes one of them already exists
                // with this Id.
                var id = selectedPanelHeightCommand != null ? selectedPanelHeightCommand.Id : selectedBulkheadCommands.FirstOrDefault().Id;
                var listByWidth =
                    selectedPanelHeightCommand != null
                        ? selectedPanelHeightCommand.Panels.ToList()
                        : selectedBulkheadCommands.Select(bc => bc.StartPanel).ToList();

                selectedFixedWidthCommand = new FixedWidthCommand
                {
                    Id = id,
                    Panels = listByWidth,
                    Width = panel.Width.Value,
                };
                _appService.ActiveElevation.ElevationCommands.Add(selectedFixedWidthCommand);
            }
            // Also reached for an existing command, so a re-edit overwrites its width and its
            // permission to change the elevation width.
            selectedFixedWidthCommand.Width = panel.Width.Value;
            selectedFixedWidthCommand.AllowElevationWidthChange = panel.AllowElevationWidthChange;
        }

        if (panel.Height != null)
        {
            if (selectedPanelHeightCommand == null)
            {
                // A new height command copies the width command's panels, including one created
                // just above.
                var id = selectedFixedWidthCommand != null ? selectedFixedWidthCommand.Id : selectedBulkheadCommands.FirstOrDefault().Id;
                var listByHeightCommands =
                        selectedFixedWidthCommand != null
                        ? selectedFixedWidthCommand.Panels.ToList()
                        : selectedBulkheadCommands.Select(bc => bc.StartPanel).ToList();

                selectedPanelHeightCommand = new PanelHeightCommand
                {
                    Id = id,
                    Panels = listByHeightCommands
                };
                _appService.ActiveElevation.ElevationCommands.Add(selectedPanelHeightCommand);
            }
            selectedPanelHeightCommand.Height = panel.Height.Value;
        }

        if (panel.Bulk != null)
        {
            // Without existing bulkheads, it adds one per panel whose start and end are that
            // panel. Example: panels [2, 3] give commands 2–2 and 3–3.
            if (selectedBulkheadCommands.Count == 0)
            {
                // Takes the Id and panels from the width command, falling back to the height
                // command.
                var id = selectedFixedWidthCommand != null ? selectedFixedWidthCommand.Id : selectedPanelHeightCommand.Id;
                var list = selectedFixedWidthCommand != null ? selectedFixedWidthCommand.Panels.ToList() : selectedPanelHeightCommand.Panels.ToList();
                foreach (var num in list)
                {
                    var bulkheadCommand = new BulkheadCommand
                    {
                        Id = id,
                        StartPanel = num,
                        EndPanel = num,
                        BulkheadHeight = panel.Bulk.Value,
                        Fill = panel.Fill,
                    };

                    _appService.ActiveElevation.ElevationCommands.Add(bulkheadCommand);
                }
            }
            else
            {
                // Existing bulkheads of this edit all take the new height and fill.
                selectedBulkheadCommands.ForEach(b =>
                {
                    b.BulkheadHeight = panel.Bulk.Value;
                    b.Fill = panel.Fill;
                });
            }
        }

        await ExecuteAsyncAction(async () =>
        {
            // Generated vertical splices are removed for the edited panels, taken from the height
            // command first, but only when height or bulkhead commands exist.
            if (selectedPanelHeightCommand != null || selectedBulkheadCommands.Count > 0)
            {
                var panelNumbers = selectedPanelHeightCommand != null ? selectedPanelHeightCommand.Panels.ToList() :
                    selectedBulkheadCommands.Select(bc => bc.StartPanel).ToList();
                SpliceCascades.RemoveGeneratedVerticalSpliceCommands(_appService.ActiveElevation, panelNumbers);
            }
            // The order matters: the commands are applied to the model, the model is processed,
            // and only then is the job patched with the result.
            _appService.ActiveElevation.UpdateModel();

            await _appService.ProcessActiveElevation();
            await _apiClient.JobPatchClient.UpdateJob(_appService.Job!);
        });

        return true;
    }

    private DelegateCommand<string>? _deletePanelCommand;

    public DelegateCommand<string> DeletePanelCommand =>
        _deletePanelCommand ?? (_deletePanelCommand = new DelegateCommand<string>(DeletePanel));

    /// <summary>
    /// Removes every elevation command and list item with the id, so an edit's width, height and
    /// bulkhead commands go together. The elevation is then reprocessed and the job saved. A null
    /// id does nothing, and errors are shown in a dialog.
    /// </summary>
    private async void DeletePanel(string id)
    {
        try
        {
            if (id != null)
            {
                ActiveElevation.ElevationCommands.RemoveAll(ec => ec.Id == id);
                Commands.RemoveAll(ed => ed.Id == id);

                ActiveElevation.UpdateModel();
                await ExecuteAsyncAction(async () =>
                {
                    await _appService.ProcessElevation(ActiveElevation.Model);
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job!);
                });
            }
        }
        catch (Exception ex)
        {
            _messageDialog.ShowException(ex.GetBaseException());
        }
    }

    private DelegateCommand<string>? _showEditPanelViewCommand;

    public DelegateCommand<string> ShowEditPanelViewCommand =>
        _showEditPanelViewCommand ?? (_showEditPanelViewCommand = new DelegateCommand<string>(ShowEditPanelView));

    /// <summary>
    /// Editing reuses the add view; the commandId parameter tells it which existing edit to load.
    /// </summary>
    private void ShowEditPanelView(string commandId)
    {
        if (_appService.ActiveElevation == null)
        {
            return;
        }
        var navigationParameters = new NavigationParameters();

        navigationParameters.Add("commandId", commandId);

        RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabAddView", navigationParameters);
    }

    private DelegateCommand<string>? _showAddPanelViewCommand;

    public DelegateCommand<string> ShowAddPanelViewCommand =>
        _showAddPanelViewCommand ?? (_showAddPanelViewCommand = new DelegateCommand<string>(ShowAddPanelView));

    /// <summary>
    /// Ignores an empty subCommand and does nothing without an active elevation.
    /// </summary>
    private void ShowAddPanelView(string subCommand)
    {
        if (string.IsNullOrEmpty(subCommand) || _appService.ActiveElevation == null)
        {
            return;
        }

        var navigationParameters = new NavigationParameters();

        navigationParameters.Add("subCommand", subCommand);

        RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabAddView", navigationParameters);

    }


    private DelegateCommand<string>? _showInsertRemovePanelViewCommand;

    public DelegateCommand<string> ShowInsertRemovePanelViewCommand =>
        _showInsertRemovePanelViewCommand ?? (_showInsertRemovePanelViewCommand = new DelegateCommand<string>(ShowInsertRemovePanelView));

    private void ShowInsertRemovePanelView(string mode)
    {
        if (string.IsNullOrEmpty(mode) || _appService.ActiveElevation == null)
        {
            return;
        }

        var navigationParameters = new NavigationParameters();

        navigationParameters.Add("mode", mode);
        

        RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabInsertRemoveView", navigationParameters);
    }

    private bool CanDrawElevation()
    {
        return ActiveElevation != null
               && ActiveElevation.Quantity > 0
               && ActiveElevation.NumberOfPanels > 0
               && ActiveElevation.OriginalWidth > 0
               && ActiveElevation.OriginalHeight > 0;
    }

    /// <summary>
    /// After a redraw, it takes verticals from the job cache metadata keyed by the model Id and
    /// keeps the old ones if the key is missing. Panels come from drawn linear paths carrying panel
    /// data.
    /// </summary>
    private void GetVerticalsInformation(DrawingFinishedEventArgs args)
    {
        if (ActiveElevation?.Model != null && _appService.JobDataCache.Elevations.ContainsKey(ActiveElevation.Model.Id))
        {
            ElevationMetadata? metadata = _appService.JobDataCache.Elevations[ActiveElevation.Model.Id]?.Metadata;

            Verticals = metadata?.Verticals!;
        }

        var panelEntities = args.Entities.Where(x => x.EntityData is MetaPanel && x is LinearPath);
        // Panels follow the order of the drawn entities, which the validation indexes by panel
        // number minus one.
        Panels = panelEntities.Select(panelEntity => panelEntity.EntityData as MetaPanel).ToList()!;
    }

    /// <summary>
    /// False when the job cache, the active elevation or its metadata is absent.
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

    public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
    {
        base.OnActiveElevationChanged(elevationWrapper);
        // Switching elevations reloads the lists and command items and re-evaluates whether adding
        // is allowed.
        InitTabData();
        IsEnabledAddCommand = HasValidMetadata();
    }

    /// <summary>
    /// Rebuilds the tab state for the active elevation. Without an elevation, job or cache it
    /// empties the lists, and it throws when the cache has no entry for the elevation. It then
    /// lists the commands and resolves the vendor.
    /// </summary>
    private async void InitTabData()
    {
        Commands.Clear();

        if (ActiveElevation is null || _appService.Job is null || _appService.JobDataCache is null)
        {
            Verticals = [];
            Panels = [];
            return;
        }

        _appService.JobDataCache.Elevations.TryGetValue(ActiveElevation.Id, out var cache);
        if (cache is null)
        {
            throw new InvalidOperationException(
                $"The panels tool tab was activating for elevation '{ActiveElevation.Id}' but no cache was found in the job for this elevation.");
        }

        if (ElevationMetadata is null)
        {
            Verticals = [];
            Panels = [];
        }
        else
        {
            Verticals = ElevationMetadata.Verticals;
            Panels = ElevationMetadata.Panels;
        }

        // Items are listed all width commands first, then height, then bulkhead commands.
        var fixedWidthCommands = ActiveElevation.ElevationCommands.OfType<FixedWidthCommand>();
        var panelHeightCommands = ActiveElevation.ElevationCommands.OfType<PanelHeightCommand>();
        var bulkHeadCommands = ActiveElevation.ElevationCommands.OfType<BulkheadCommand>();

        foreach (var command in fixedWidthCommands)
        {
            // A width command without a width is shown as 0.
            Commands.Add(new PanelAdjustmentCommandListItem("Width", command.Id, command.Panels, command.Width ?? 0, ""));
        }

        foreach (var command in panelHeightCommands)
        {
            Commands.Add(new PanelAdjustmentCommandListItem("Height", command.Id, command.Panels, command.Height, ""));
        }

        foreach (var command in bulkHeadCommands)
        {
            Commands.Add(new PanelAdjustmentCommandListItem("Bulkhead", command.Id, command.PanelList, command.BulkheadHeight,
                FillCaption(command.Fill)));
        }

        if (_appService.Job.Vendor is not null)
        {
            Vendor = _appService.Job.Vendor;
        }
        else
        {
            try
            {
                // A fetched vendor is stored on the job so later loads skip the request. On
                // failure the error is shown and Vendor keeps its previous value.
                var job = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);

                Vendor = job
                         ?? throw new InvalidOperationException($"Vendor '{_appService.Job.VendorId}' for job '{_appService.Job.Id}' not found.");

                _appService.Job.Vendor = Vendor;
            }
            catch (Exception e)
            {
                _messageDialog.ShowException(e.GetBaseException());
            }
        }
    }

    /// <summary>
    /// PanelInfill.None shows as empty text, and any other fill shows its enum name.
    /// </summary>
    private static string FillCaption(PanelInfill fill) => fill != PanelInfill.None ? fill.ToString() : string.Empty;

    public override void DisableControlsOnAsyncActionExecute()
    {
        // Blocks new adjustments while an async action is running.
        IsEnabledAddCommand = false;
    }

    public override void EnableControlsAfterAsyncActionExecute()
    {
        IsEnabledAddCommand = true;
    }
}
