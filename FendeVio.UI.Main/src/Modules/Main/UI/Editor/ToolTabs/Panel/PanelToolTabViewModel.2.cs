/*
 * Backs the panels tool tab of the editor, which lists and edits the width, height and bulkhead
 * commands of the active elevation. Activation and elevation changes rebuild the command list and
 * the Verticals and Panels lists from elevation metadata, and a drawing-finished subscription
 * refreshes those lists after each redraw. ValidateWithMessageBox uses those lists to check a
 * width edit against the free width between fixed verticals and asks before the elevation width
 * may change. SaveAction then creates or updates the commands for the edited wrapper, reprocesses
 * the elevation and patches the job. Navigation commands open the add, edit and insert/remove
 * views in the tab's region.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Telerik.Windows.Controls.Docking;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Events;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.Modules.Main.Docking;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Cascades;
using FendeVio.Modules.Main.UI.Common;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel;

/// <summary>
/// Shared state is the Verticals, Panels and Commands collections, which InitTabData rebuilds and
/// the save and delete paths change.
/// </summary>
public class PanelToolTabViewModel : ActiveToolViewModel, IPaneModel, IRegionManagerAware
{
    private readonly IMessageDialog _messageDialog;

    public string Header { get; set; } = "Panels";

    private readonly IApiClient _apiClient;

    public PanelToolTabViewModel(IAppService appService, IEventAggregator eventAggregator, IMessageDialog messageDialog, ILocalUserSettingsService localUserSettingsService, IApiClient apiClient, IEditorPermissionContext editorPermissionContext) : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, null)
    {
        _messageDialog = messageDialog;
        _apiClient = apiClient;
        Position = DockState.DockedBottom;
        // Commands must exist before the first InitTabData, which clears it as its first step.
        _commands = [];
    }

    public IRegionManager RegionManager { get; set; }
    public DockState Position { get; set; }

    /// <summary>
    /// Verticals are indexed 0 to NumberOfPanels, and the panel loop in ValidateWithMessageBox
    /// reads Panels[i - 1] for the gap that ends at vertical i.
    /// </summary>
    public List<MetaVertical> Verticals { get; set; }
    public List<MetaPanel> Panels { get; set; }
    private Vendor _vendor;
    public Vendor Vendor
    {
        get { return _vendor; }
        set
        {
            SetProperty(ref _vendor, value);
        }
    }
    private ObservableCollection<PanelAdjustmentCommandListItem> _commands;
    public ObservableCollection<PanelAdjustmentCommandListItem> Commands
    {
        get { return _commands; }
        set { SetProperty(ref _commands, value); }
    }

    private EditedPanelsWrapper _selectedPanel;
    public EditedPanelsWrapper SelectedPanel
    {
        get { return _selectedPanel; }
        set { SetProperty(ref _selectedPanel, value); }
    }

    /// <summary>
    /// Starts true; Activate and OnActiveElevationChanged reset it from HasValidMetadata, and the
    /// two overrides at the end turn it off and on around async actions.
    /// </summary>
    private bool _isEnabledAddCommand = true;

    public bool IsEnabledAddCommand
    {
        get => _isEnabledAddCommand;
        set => SetProperty(ref _isEnabledAddCommand, value);
    }


    public override void Activate()
    {
        base.Activate();
        InitTabData();
        // Deactivate removes this same handler, so only an active tab rebuilds its lists after a
        // redraw.
        cpa.GetEvent<DrawingFinishedEvent>().Subscribe(GetVerticalsInformation, ThreadOption.UIThread);
        cpa.GetEvent<Help.HelpContextChangedEvent>().Publish(new Help.HelpContextChangedEventArgs("/docs/tooltabs-panels.md", "ToolTabChanged"));
        ActiveElevation = coz.ActiveElevation;
        IsEnabledAddCommand = HasValidMetadata();
    }

    public override void Deactivate()
    {
        base.Deactivate();
        cpa.GetEvent<DrawingFinishedEvent>().Unsubscribe(GetVerticalsInformation);
    }

    /// <summary>
    /// Splits the verticals into spans that end at a fixed vertical or at the last vertical, and
    /// works out each span's free width. For example, centerlines at 0 and 1000 with three 50-wide
    /// profiles and one fixed 300-wide panel leave 1000 - 100 - 300 = 600. It asks at most once per
    /// wrapper and saves only on Yes.
    /// </summary>
    public async void ValidateWithMessageBox(EditedPanelsWrapper wrapper, double width)
    {
        var endCenterlineIndex = 0;
        var startCenterlineIndex = 0;
        // Each pass starts where the previous span ended, so the loop stops once a span reaches
        // NumberOfPanels.
        while (endCenterlineIndex != ActiveElevation.NumberOfPanels)
        {
            startCenterlineIndex = endCenterlineIndex;
            for (var i = endCenterlineIndex + 1; i <= ActiveElevation.NumberOfPanels; i++)
            {
                // The last index closes a span even when its vertical is not fixed.
                if (Verticals[i].IsFixed || i == ActiveElevation.NumberOfPanels)
                {
                    endCenterlineIndex = i;
                    break;
                }
            }

            var startGroup = Verticals[startCenterlineIndex];
            var endGroup = Verticals[endCenterlineIndex];

            var sharedProfileWidth = 0d;
            // Bounding verticals count half their profile and inner ones their full profile, e.g.
            // 50 + 50 + 50 profiles give 25 + 50 + 25 = 100.
            for (var i = startCenterlineIndex; i <= endCenterlineIndex; i++)
            {
                var vertical = Verticals[i];
                if (i == startCenterlineIndex || i == endCenterlineIndex)
                    sharedProfileWidth = sharedProfileWidth + vertical.Profile / 2;
                else
                    sharedProfileWidth += vertical.Profile;
            }

            var fixedPanelWidth = 0d;
            var fractionalPanelWidthCount = 0;

            // Fixed-width panels use up width; the others are counted as the panels that share
            // whatever remains.
            for (var i = startCenterlineIndex + 1; i <= endCenterlineIndex; i++)
            {
                var panel = Panels[i - 1];
                if (panel.IsFixedWidth)
                    fixedPanelWidth += panel.Width;
                else fractionalPanelWidthCount += 1;
            }

            var startingPointX = startGroup.CenterX;
            var remainingWidth = endGroup.CenterX - startingPointX - sharedProfileWidth - fixedPanelWidth;
            // Selected panel numbers belong to this span when above the start index and at most
            // the end index, the same range the panel loop covers.
            if (Enumerable.Any(wrapper.Panels, x => x <= endCenterlineIndex && x > startCenterlineIndex))
            {
                var panelIndices = wrapper.Panels.Where(x => x <= endCenterlineIndex && x > startCenterlineIndex).ToList();
                // When every non-fixed panel of the span is selected, the question is asked
                // whatever the new width is.
                if (fractionalPanelWidthCount == panelIndices.Count)
                {
                    // Both answers set ConfirmedElevationWidthChange, so the dialog never repeats
                    // for this wrapper; a No is kept as AllowElevationWidthChange false.
                    if (!wrapper.ConfirmedElevationWidthChange)
                    {
                        if (MessageBox.Show("Editing width of selected panels will change elevation width. Do you want to proceed?", "Question",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning) ==
                                MessageBoxResult.No)
                        {
                            wrapper.ConfirmedElevationWidthChange = true;
                            wrapper.AllowElevationWidthChange = false;
                        }
                        else
                        {
                            wrapper.ConfirmedElevationWidthChange = true;
                            wrapper.AllowElevationWidthChange = true;
                            // A Yes saves right away, and SaveAction copies the granted permission
                            // onto the width command.
                            await SaveAction(wrapper);
                        }
                    }
                }
                else if (endCenterlineIndex == ActiveElevation.NumberOfPanels)
                {
                    // Asks only when the panels would overflow the free width and get wider, e.g.
                    // 2 × 350 = 700 > 600 with a current width below 350.
                    if (width * panelIndices.Count > remainingWidth && width > wrapper.Width && !wrapper.ConfirmedElevationWidthChange)
                    {
                        if (MessageBox.Show("Editing width of selected panels will change elevation width. Do you want to proceed?", "Question",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Warning) ==
                            MessageBoxResult.No)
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
    }

    /// <summary>
    /// Returns false only for a null wrapper. Each non-null value on the wrapper updates the
    /// command of that kind with the wrapper's Id, or creates one. The processing then runs inside
    /// the base async action.
    /// </summary>
    public async Task<bool> SaveAction(EditedPanelsWrapper panel)
    {
        if (panel == null)
            return false;

        // One Id can have one width command, one height command and several bulkhead commands, one
        // per panel.
        var fixedWidthCommand = ActiveElevation.ElevationCommands.FirstOrDefault(fw => fw.Id == panel.Id && fw is FixedWidthCommand) as FixedWidthCommand;
        var panelHeightCommand = ActiveElevation.ElevationCommands.FirstOrDefault(ph => ph.Id == panel.Id && ph is PanelHeightCommand) as PanelHeightCommand;
        var bulkCommands = ActiveElevation.ElevationCommands.Where(bh => bh.Id == panel.Id && bh is BulkheadCommand).ToList();
        var bulkHeadCommands = new List<BulkheadCommand>();

        foreach (var cmd in bulkCommands)
        {
            bulkHeadCommands.Add(cmd as BulkheadCommand);
        }

        if (panel.Width != null)
        {
            if (fixedWidthCommand == null)
            {
                // A new width command borrows its Id and panels from the height command, or else
                // from the bulkheads, whose StartPanel values are the panels.
                var id = panelHeightCommand?.Id ?? bulkHeadCommands.FirstOrDefault().Id;
                var panels = panelHeightCommand?.Panels.ToList() ?? bulkHeadCommands.Select(bc => bc.StartPanel).ToList();
                fixedWidthCommand = new FixedWidthCommand { Id = id, Panels = panels };
                coz.ActiveElevation.ElevationCommands.Add(fixedWidthCommand);
            }

            fixedWidthCommand.Width = (double)panel.Width;
            // Carries over the choice recorded by ValidateWithMessageBox.
            fixedWidthCommand.AllowElevationWidthChange = panel.AllowElevationWidthChange;
        }

        if (panel.Height != null)
        {
            if (panelHeightCommand == null)
            {
                // Same borrowing as for width: the width command first, then the bulkheads.
                var id = fixedWidthCommand?.Id ?? bulkHeadCommands.FirstOrDefault().Id;
                var panels = fixedWidthCommand?.Panels.ToList() ?? bulkHeadCommands.Select(bc => bc.StartPanel).ToList();
                panelHeightCommand = new PanelHeightCommand { Id = id, Panels = panels };
                coz.ActiveElevation.ElevationCommands.Add(panelHeightCommand);
            }

            panelHeightCommand.Height = (double)panel.Height;
        }

        if (panel.Bulk != null)
        {
            // With no bulkheads yet, one is added per panel, each starting and ending on that
            // panel and sharing the wrapper's Id.
            if (bulkHeadCommands.Count == 0)
            {
                var id = fixedWidthCommand?.Id ?? panelHeightCommand.Id;
                var panels = fixedWidthCommand?.Panels.ToList() ?? panelHeightCommand.Panels.ToList();
                foreach (var panelId in panels)
                {
                    var bulk = new BulkheadCommand() { Id = id, StartPanel = panelId, EndPanel = panelId, BulkheadHeight = (double)panel.Bulk, Fill = panel.Fill };
                    coz.ActiveElevation.ElevationCommands.Add(bulk);
                }
            }
            else
                bulkHeadCommands.ForEach(b =>
                {
                    b.BulkheadHeight = (double)panel.Bulk;
                    b.Fill = panel.Fill;
                });
        }

        await base.ExecuteAsyncAction(async () =>
        {
            // This list holds only the bulkheads found at the start, not those just created, so
            // new bulkheads alone do not clear generated splices.
            if (panelHeightCommand != null || bulkHeadCommands.Count > 0)
            {
                var panelIds = panelHeightCommand != null ? panelHeightCommand.Panels.ToList() : bulkHeadCommands.Select(bc => bc.StartPanel).ToList();
                SpliceCascades.RemoveGeneratedVerticalSpliceCommands(coz.ActiveElevation, panelIds);
            }
            // The model is rebuilt before processing, and the job is patched only after processing
            // finishes.
            coz.ActiveElevation.UpdateModel();
            await coz.ProcessActiveElevation();
            await _apiClient.JobPatchClient.UpdateJob(coz.Job);
        });

        return true;
    }

    private DelegateCommand<string> _deletePanelCommand;
    public DelegateCommand<string> DeletePanelCommand => _deletePanelCommand ??= new DelegateCommand<string>(DeletePanel);
    /// <summary>
    /// Removes every command with this Id, whatever its kind, from both the elevation and the list;
    /// a null Id does nothing.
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

                await base.ExecuteAsyncAction(async () =>
                {
                    await coz.ProcessElevation(ActiveElevation.Model);
                    await _apiClient.JobPatchClient.UpdateJob(coz.Job);
                });
            }
        }
        catch (Exception e)
        {
            // Exceptions are caught because this async void method would otherwise let them go
            // unhandled; the user is shown the error.
            MessageBox.Show(e.GetBaseException().Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private DelegateCommand<string> _showEditPanelViewCommand;
    public DelegateCommand<string> ShowEditPanelViewCommand => _showEditPanelViewCommand ??= new DelegateCommand<string>(ShowEditPanelView);
    /// <summary>
    /// Editing reuses the add view, which gets a commandId instead of a subCommand.
    /// </summary>
    private void ShowEditPanelView(string commandId)
    {
        if (coz.ActiveElevation == null)
            return;

        var parameters = new NavigationParameters();
        parameters.Add("commandId", commandId);
        RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabAddView", parameters);
    }

    private DelegateCommand<string> _showAddPanelViewCommand;
    public DelegateCommand<string> ShowAddPanelViewCommand => _showAddPanelViewCommand ??= new DelegateCommand<string>(ShowAddPanelView);
    /// <summary>
    /// An empty subCommand, or no active elevation, means no navigation.
    /// </summary>
    private void ShowAddPanelView(string subCommand)
    {
        if (string.IsNullOrEmpty(subCommand) || coz.ActiveElevation == null)
            return;

        var parameters = new NavigationParameters();
        parameters.Add("subCommand", subCommand);
        RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabAddView", parameters);
    }

    private DelegateCommand<string> _showInsertRemovePanelViewCommand;
    public DelegateCommand<string> ShowInsertRemovePanelViewCommand => _showInsertRemovePanelViewCommand ??= new DelegateCommand<string>(ShowInsertRemovePanelView);
    /// <summary>
    /// The mode parameter is passed through unchanged to the insert/remove view.
    /// </summary>
    private void ShowInsertRemovePanelView(string mode)
    {
        if (string.IsNullOrEmpty(mode) || coz.ActiveElevation == null)
            return;

        var parameters = new NavigationParameters();
        parameters.Add("mode", mode);
        RegionManager.RequestNavigate("PanelToolTabRegion", "PanelToolTabInsertRemoveView", parameters);
    }

    private bool CanDrawElevation()
    {
        // All four sizes must be positive, so a zero panel count or a zero original dimension
        // fails.
        return ActiveElevation != null && ActiveElevation.Quantity > 0 && ActiveElevation.NumberOfPanels > 0 && ActiveElevation.OriginalWidth > 0 && ActiveElevation.OriginalHeight > 0;
    }



    /// <summary>
    /// Verticals are reloaded from the cached metadata for the model's Id and keep their old value
    /// when there is no cache entry. Panels are always replaced with the MetaPanel data of drawn
    /// linear paths, in entity order.
    /// </summary>
    private void GetVerticalsInformation(DrawingFinishedEventArgs args)
    {
        if (ActiveElevation != null && ActiveElevation.Model != null && coz.JobDataCache.Elevations.ContainsKey(ActiveElevation.Model.Id))
        {
            var metadata = coz.JobDataCache.Elevations[ActiveElevation.Model.Id]?.Metadata;
            Verticals = metadata?.Verticals;
        }
        
        var panelEntities = args.Entities.Where(x => x.EntityData is MetaPanel && x is devDept.Eyeshot.Entities.LinearPath);
        Panels = panelEntities.Select(panelEntity => panelEntity.EntityData as MetaPanel).ToList();
    }

    /// <summary>
    /// False when the job cache, the active elevation or its metadata is missing, which keeps
    /// adding disabled.
    /// </summary>
    public bool HasValidMetadata()
    {
        if (coz.JobDataCache == null || coz.ActiveElevation == null)
            return false;

        if (ElevationMetadata == null)
            return false;

        return true;
    }

    public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
    {
        // Base handling runs first, so the rebuild reads the new elevation.
        base.OnActiveElevationChanged(elevationWrapper);
        InitTabData();
        IsEnabledAddCommand = HasValidMetadata();
    }

    /// <summary>
    /// Rebuilds the tab for the current elevation. Without an elevation, job or cache it leaves
    /// empty lists; with no cache entry for the elevation it throws.
    /// </summary>
    private async void InitTabData()
    {
        Commands.Clear();
        if (ActiveElevation is null || coz.Job is null || coz.JobDataCache is null)
        {
            Verticals = new List<MetaVertical>();
            Panels = new List<MetaPanel>();
            return;
        }

        coz.JobDataCache.Elevations.TryGetValue(ActiveElevation.Id, out var elevationCache);
        if (elevationCache is null)
        {
            throw new InvalidOperationException($"The panels tool tab was activating for elevation '{ActiveElevation.Id}' but no cache was found in the job for this elevation.");
        }

        // Missing metadata gives empty lists instead of nulls, so later index lookups see no
        // verticals.
        if (ElevationMetadata == null)
        {
            Verticals = [];
            Panels = [];
        }
        else
        {
            Verticals = ElevationMetadata.Verticals;
            Panels = ElevationMetadata.Panels;
        }

        // The list shows width commands first, then height and then bulkhead, each in elevation
        // order.
        var fixedWidthCommands = ActiveElevation.ElevationCommands.OfType<FixedWidthCommand>();
        var panelHeightCommands = ActiveElevation.ElevationCommands.OfType<PanelHeightCommand>();
        var bulkHeadCommands = ActiveElevation.ElevationCommands.OfType<BulkheadCommand>();

        foreach (var fwc in fixedWidthCommands)
        {
            // A width command with no width is listed as 0.
            Commands.Add(new PanelAdjustmentCommandListItem("Width", fwc.Id, fwc.Panels, fwc.Width.GetValueOrDefault(), ""));
        }

        foreach (var phc in panelHeightCommands)
        {
            Commands.Add(new PanelAdjustmentCommandListItem("Height", phc.Id, phc.Panels, phc.Height, ""));
        }

        foreach (var bhc in bulkHeadCommands)
        {
            Commands.Add(new PanelAdjustmentCommandListItem("Bulkhead", bhc.Id, bhc.PanelList, bhc.BulkheadHeight, FillCaption(bhc.Fill)));
        }

        if (coz.Job.Vendor is null)
        {
            try
            {
                // The null check turns a missing vendor into an exception, so it reaches the same
                // message box as a failed call; the vendor is stored on the job, so later runs
                // skip the fetch.
                Vendor = await _apiClient.Vendors.GetByIdAsync(coz.Job.VendorId) ?? throw new InvalidOperationException($"Vendor '{coz.Job.VendorId}' for job '{coz.Job.Id}' not found.");
                coz.Job.Vendor = Vendor;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.GetBaseException().Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        else
        {
            Vendor = coz.Job.Vendor;
        }
    }

    /// <summary>
    /// None shows as blank; any other fill shows its enum name.
    /// </summary>
    private static string FillCaption(PanelInfill fill)
        => fill == PanelInfill.None ? string.Empty : fill.ToString();

    /// <summary>
    /// This override and the next one tie IsEnabledAddCommand to the base class's async action
    /// hooks.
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
