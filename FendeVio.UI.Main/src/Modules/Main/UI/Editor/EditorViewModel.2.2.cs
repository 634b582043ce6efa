using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FendeVio.Core;
using FendeVio.Core.Extensions;
using FendeVio.Core.Processing;
using FendeVio.Core.Services;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Attributes;
using FendeVio.Core.Infrastructure.Settings;
using FendeVio.Data.Services;
using FendeVio.Data.Services.SharePoint;
using FendeVio.Data.Services.SignalR;
using FendeVio.Modules.Main.Reports.Output;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.DoorFrames;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using FendeVio.Modules.Main.UI.Editor.Menu;
using FendeVio.Modules.Main.UI.Entrances;
using FendeVio.Modules.Main.UI.Errors;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.Models.Enums;
using FendeVio.Processing;
using FendeVio.Modules.Main.UI.OperableWindows;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.Modules.Main.UI.SettingsWindow;
using FendeVio.Modules.Main.UI.Vendors;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Reports.Data.Parts;
using FendeVio.Modules.Reports.UI;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Models.Services;
using FendeVio.Reports.Data;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Resources;
using FendeVio.UI.Main.UI.Common.Controls;
using FendeVio.UI.Main.UI.Common.Modals;
using FendeVio.UI.Main.UI.Editor.WindowTypeSelector;
using FendeVio.UI.Main.UI.Editor.ErrorListPanel;
using FendeVio.UI.Main.UI.OperableWindows;
using FendeVio.UI.Main.UI.FramingSystems;
using FendeVio.UI.Main.UI.Common.Modals.Catalog;
using FendeVio.UI.Main.UI.Editor.BulkFix;
using FendeVio.UI.Main.UI.Editor.BulkLaborCatalogUpdate;
using FendeVio.UI.Main.UI.Editor.AdvancedTools;
using FendeVio.UI.Main.UI.SoloVvipView;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Parameters;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using ToastNotifications;
using ToastNotifications.Messages;
using Telerik.Reporting;
using FendeVio.Drawing;
using Orientation = System.Windows.Controls.Orientation;
using SystemVersion = System.Version;
using FendeVio.UI.Common.Settings;
using FendeVio.Core.Infrastructure.Theming;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using DryIoc;
using FendeVio.UI.Main.UI.Editor.Fabrication3D;
using FendeVio.Core.Infrastructure.NavigationRequests;
using FendeVio.UI.Common.UI.ExtensionCustomization;

namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
{
    #region Fixed Panel Entrance Conflict

    /// <summary>
    /// Handles the FixedPanelEntranceConflict event from catalog changes.
    /// When entrance panels are modified, this checks if any panels are FIXED and
    /// prompts the user to reconcile the door frame width and fixed panel widths.
    /// </summary>
    private async void HandleFixedPanelEntranceConflict(Core.Processing.FixedPanelConflict.FixedPanelEntranceConflictEventArgs args)
    {
        try
        {
            // If the user chose "Don't remind me again" this session, keep the warning suppressed.
            if (FixedPanelConflictResolver.DoNotRemindThisSession)
                return;

            // No active data cache or job - can't prompt
            if (_appService.JobDataCache is null || _appService.Job is null)
                return;

            _fixedPanelConflictResolver ??= new FixedPanelConflictResolver();

            var job = _appService.Job;
            var elevation = job.Elevations.FirstOrDefault(e => e.Id == args.ElevationId);

            if (elevation is null)
                return;

            var isMetric = job.Vendor?.IsMetric ?? false;

            // Show conflict dialog on the UI thread
            var result = _fixedPanelConflictResolver.ShowConflictDialog(
                args.ElevationMark,
                args.StartPanel,
                args.EndPanel,
                args.DoorFrameWidth,
                args.FixedPanelsWidth,
                isMetric,
                true);

            if (result is null || result.Choice == FixedPanelConflictChoice.DoNothing)
                return;

            // Resolve which ElevationWrapper to operate on.
            // If it's the active elevation, use the shared wrapper so IsDirty propagates
            // through the existing PropertyChanged chain to AutoSave/network sync.
            // Creating a separate wrapper would cause the tree to go red but the update
            // would never reach the DataTemplate-bound elevation item.
            ElevationWrapper wrapper;
            var isActiveElevation = args.ElevationId == _appService.ActiveElevation?.Id;

            if (isActiveElevation)
            {
                wrapper = _appService.ActiveElevation!;
            }
            else
            {
                wrapper = new ElevationWrapper(elevation)
                {
                    FramingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId)
                };
            }

            var panelNumbers = Enumerable.Range(args.StartPanel, args.EndPanel - args.StartPanel + 1)
                .ToArray();

            switch (result.Choice)
            {
                case FixedPanelConflictChoice.AdjustDoorFrameWidth:
                {
                    var entranceCommand = wrapper.ElevationCommands
                        .OfType<Models.Commands.EntranceCommand>()
                        .FirstOrDefault(c => c.StartPanel == args.StartPanel && c.EndPanel == args.EndPanel);

                    if (entranceCommand is not null && _appService.JobDataCache is not null)
                    {
                        var entrance = _appService.JobDataCache.Entrances.FirstOrDefault(e => e.Id == entranceCommand.EntranceId);

                        if (entrance?.DoorFrame is not null)
                        {
                            // Create new DoorFrame with adjusted width
                            var newDoorFrame = entrance.DoorFrame.DeepCopy();
                            newDoorFrame.Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString();
                            newDoorFrame.Width = args.FixedPanelsWidth;
                            entrance.DoorFrame = newDoorFrame;
                            entrance.DoorFrameId = newDoorFrame.Id;

                            // Also create new DoorLeaf1 with matching OpeningWidth
                            if (entrance.DoorLeaf1 is not null)
                            {
                                var newDoorLeaf = entrance.DoorLeaf1.DeepCopy();
                                newDoorLeaf.Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString();
                                newDoorLeaf.OpeningWidth = args.FixedPanelsWidth;
                                entrance.DoorLeaf1 = newDoorLeaf;
                                entrance.DoorLeaf1Id = newDoorLeaf.Id;
                            }
                        }
                    }

                    // Mark the elevation dirty so IsDirty flows through PropertyChanged to AutoSave
                    elevation.IsDirty = true;

                    await _fixedPanelConflictResolver.ResolveByUnfixingPanelsAsync(wrapper, panelNumbers);
                    QuickToaster?.ShowSuccess(
                        $"Door frame width adjusted to {args.FixedPanelsWidth:F2} and fixed width commands removed.");
                    break;
                }
                case FixedPanelConflictChoice.ConvertFixedToOperable:
                {
                    await _fixedPanelConflictResolver.ResolveByUnfixingPanelsAsync(wrapper, panelNumbers);
                    QuickToaster?.ShowSuccess("Fixed width commands removed for entrance panels.");
                    break;
                }
                case FixedPanelConflictChoice.DealWithLater:
                {
                    _fixedPanelConflictDeferredUntil = DateTime.Now.Add(DealWithLaterDelay);
                    break;
                }
            }

            // Process calculations for ALL choices except "Deal With It Later" (which defers resolution).
            if (result.Choice != FixedPanelConflictChoice.DealWithLater)
            {
                await _appService.ProcessElevations(ExportOptions.All);
                await _apiClient.JobPatchClient.UpdateJob(job);
            }
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex,showToUser: true);

        }
    }

    #endregion
    #region New Vendor Labor Work Orders

    /// <summary>
    /// New-vendor work-order change sets awaiting processing.
    /// </summary>
    public ObservableCollection<CatalogChangeSetData> NewVendorWorkOrders
    {
        get => _newVendorWorkOrders;
        set => SetProperty(ref _newVendorWorkOrders, value);
    }

    #endregion
    #region Open Glass Picker

    public DelegateCommand OpenGlassPickerCommand
    {
        get
        {
            return _openGlassPickerCommand ??= new DelegateCommand(OpenGlassPicker);
        }
    }

    private void OpenGlassPicker()
    {
        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.EditorGlassPicker));
        var parameters = new NavigationParameters();
        parameters.Add("request", new GlassPickerRequest(GlassPickerMode.Selection));
        WindowManager.ShowDialog(nameof(GlassPickerView), parameters);
    }

    #endregion

    #region Open VendorManager

    public DelegateCommand ManageVendorsCommand
    {
        get
        {
            return _manageVendorsCommand ??= new DelegateCommand(ManageVendors);
        }
    }

    private async void ManageVendors()
    {
        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.VendorManager));
        WindowManager.ShowDialog(nameof(VendorManagerView));
        try
        {
            await RefreshVendorList();
        }
        catch (Exception exception)
        {
            await _errorLogger.Catch(exception);
        }
    }

    #endregion

    #region Open Vendor Details

    public DelegateCommand<string> OpenVendorDetailsCommand
    {
        get
        {
            return _openVendorDetailsCommand ??= new DelegateCommand<string>(OpenVendorDetails);
        }
    }

    private void OpenVendorDetails(string vendorId)
    {
        if (vendorId == null)
        {
            throw new ArgumentNullException(nameof(vendorId));
        }

        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.VendorEditor));
        var parameters = new NavigationParameters();
        parameters.Add("request", new EditVendorNavigationRequest(vendorId));
        WindowManager.ShowDialog(nameof(EditVendorView), parameters);
    }

    #endregion

    #region Open Vendor Part Lists

    public DelegateCommand<string> OpenVendorPartsListCommand
    {
        get
        {
            return _openVendorPartListCommand ??= new DelegateCommand<string>(OpenVendorPartLists);
        }
    }

    private void OpenVendorPartLists(string vendorId)
    {
        if (vendorId == null)
        {
            throw new ArgumentNullException(nameof(vendorId));
        }

        OpenPartsWindow(new RequestOpenPartsWindowEventArgs(PartsWindowTab.Parts, vendorId));
    }

    #endregion

    #region Open Framing Systems List

    /// <summary>
    /// Opens vendor framing system list.
    /// </summary>
    /// <value>The open vendor framing systems list command.</value>
    public DelegateCommand<string> OpenVendorFramingSystemsListCommand
    {
        get
        {
            return _openVendorFramingSystemsListCommand ??= new DelegateCommand<string>(OpenVendorFrameList);
        }
    }

    private void OpenVendorFrameList(string vendorId)
    {
        if (vendorId == null)
        {
            throw new ArgumentNullException(nameof(vendorId));
        }

        var parameters = new NavigationParameters();
        parameters.Add("request", new FramingSystemsPickerRequest(vendorId, showFooter: true));
        WindowManager.ShowDialog(nameof(FramingSystemsPickerView), parameters);
    }

    #endregion

    #region Open PartType List

    /// <summary>
    /// Opens vendor Part Types window.
    /// </summary>
    public DelegateCommand<string> OpenVendorPartTypesListCommand
    {
        get
        {
            return _openVendorPartTypesListCommand ??= new DelegateCommand<string>(OpenPartTypeList);
        }
    }

    /// <summary>
    /// Opens vendor Part types list.
    /// </summary>
    /// <param name="vendorId">The vendor ID.</param>
    private void OpenPartTypeList(string vendorId)
    {
        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.AddPartType));
        WindowManager.ShowDialog(nameof(AddPartTypeView));
    }

    #endregion

    #region Open Operable Window Templates

    /// <summary>
    /// Opens vendor Operable windows list.
    /// </summary>
    public DelegateCommand<string> OpenWindowTemplatesListCommand
    {
        get
        {
            return _openWindowTemplatesListCommand ??= new DelegateCommand<string>(OpenWindowTemplatesList);
        }
    }

    private void OpenWindowTemplatesList(string vendorId)
    {
        var parameters = new NavigationParameters();
        parameters.Add("request", new OperableWindowTemplateListViewNavigationRequest());
        WindowManager.ShowDialog(nameof(OperableWindowTemplateListView), parameters);
    }

    #endregion

    #region Open Contacts list

    /// <summary>
    /// Opens vendor Contacts list.
    /// </summary>
    public DelegateCommand OpenContactsListCommand
    {
        get
        {
            return _openContactsListCommand ??= new DelegateCommand(OpenContactsList);
        }
    }

    /// <summary>
    /// Opens Contacts list.
    /// </summary>
    private void OpenContactsList()
    {
        WindowManager.ShowDialog(nameof(ContactsListView));
    }

    #endregion

    #region Open Finishes List

    /// <summary>
    /// Opens vendor finishes list window.
    /// </summary>
    public DelegateCommand<string?> OpenVendorFinishesListCommand
    {
        get
        {
            return _openVendorFinishesListCommand ??= new DelegateCommand<string?>(OpenVendorFinish);
        }
    }

    private void OpenVendorFinish(string? vendorId)
    {
        if (vendorId == null)
        {
            throw new ArgumentNullException(nameof(vendorId));
        }

        OpenPartsWindow(new RequestOpenPartsWindowEventArgs(PartsWindowTab.Parts, vendorId)
        {
            ExpandFinishes = true
        });
    }

    #endregion

    #region Open DoorLeaves

    /// <summary>
    /// Opens vendor door leaves list window.
    /// </summary>
    public DelegateCommand<string?> OpenVendorDoorListCommand
    {
        get
        {
            return _openVendorDoorListCommand ??= new DelegateCommand<string?>(OpenVendorDoorList);
        }
    }

    private void OpenVendorDoorList(string? vendorId)
    {
        if (vendorId == null)
        {
            throw new ArgumentNullException(nameof(vendorId));
        }

        var parameters = new NavigationParameters();
        parameters.Add("request", new DoorLeavesPickerRequest(vendorId, false));
        WindowManager.ShowDialog(nameof(DoorLeavesPickerView), parameters);
    }

    #endregion

    #region Open Entrances List

    /// <summary>
    /// Opens vendor Entrances list window.
    /// </summary>
    public DelegateCommand<string?> OpenEntrancesListCommand
    {
        get
        {
            return _openEntrancesListCommand ??= new DelegateCommand<string?>(OpenEntrancesList);
        }
    }

    private void OpenEntrancesList(string? vendorId)
    {
        if (vendorId == null)
        {
            throw new ArgumentNullException(nameof(vendorId));
        }

        var parameters = new NavigationParameters();
        parameters.Add("request", new EntrancesListViewRequest(vendorId));
        WindowManager.ShowDialog(nameof(EntrancesListView), parameters);
    }

    #endregion

    #region Open Door Frames List

    /// <summary>
    /// Opens vendor doorframes list window.
    /// </summary>
    /// <value>The open vendor doorframes list command.</value>
    public DelegateCommand<string> OpenVendorDoorframesListCommand
    {
        get
        {
            return _openDoorframesListCommand ??= new DelegateCommand<string>(OpenVendorDoorframesList);
        }
    }

    private void OpenVendorDoorframesList(string vendorId)
    {
        if (vendorId == null)
        {
            throw new ArgumentNullException(nameof(vendorId));
        }

        var parameters = new NavigationParameters();
        parameters.Add("request", new DoorFramesPickerRequest(vendorId));
        WindowManager.ShowDialog(nameof(DoorFramesPickerView), parameters);
    }

    #endregion

    #region Open CadDetail List

    /// <summary>
    /// Opens vendor CAD details list.
    /// </summary>
    /// <value>The open vendor cad details list command.</value>
    public DelegateCommand<string> OpenVendorCadDetailsListCommand
    {
        get
        {
            return _openVendorCadDetailsListCommand ??= new DelegateCommand<string>(OpenVendorCadDetailsList);
        }
    }

    private void OpenVendorCadDetailsList(string vendorId)
    {
        if (vendorId == null)
        {
            throw new ArgumentNullException(nameof(vendorId));
        }

        var parameters = new NavigationParameters();
        parameters.Add("request", new CadDetailsPickerViewRequest(vendorId));
        WindowManager.ShowDialog(nameof(CadDetailsView), parameters);
    }

    #endregion

    #region Open Vendor Updates
    
    /// <summary>
    /// Opens vendor updates popup showing version updates in DataSet for this vendor.
    /// </summary>
    /// <value>The open vendor updates command.</value>
    public DelegateCommand<string> OpenVendorRecentUpdatesCommand
    {
        get
        {
            return _openVendorRecentUpdatesCommand ??= new DelegateCommand<string>(OpenVendorRecentUpdates);
        }
    }



    private async void OpenVendorRecentUpdates(string vendorParentId)
    {
        try
        {
            if (string.IsNullOrEmpty(vendorParentId))
            {
                MessageDialog.ShowMessage("No recent updates found.", "Vendor Updates");
                
                return;
            }
            
            // Get recent updates from catalog api service
            var updates = await _apiClient.VendorUpdateService.GetVendorUpdatesAsync(vendorParentId, 
                                                                                DateTime.UtcNow.AddMonths(-6));
            
            if (updates is null || updates.Count == 0)
            {
                MessageDialog.ShowMessage("No recent updates found.", "Vendor Updates");
                
                return;
            }
            
            ShowVendorUpdatePopup(updates);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, showToUser: true);
            
            MessageDialog.ShowMessage(
                "Error retrieving vendor updates. Please try again later.",
                "Vendor Updates");
        }
    }

    #endregion

    #region Vendor Menu Items

    /// <summary>
    /// Refreshes the vendor list after the available vendors changed.
    /// </summary>
    private async void AvailableVendorsChanged()
    {
        try
        {
            await RefreshVendorList();


            if (Job == null && !isOpeningJob)
            {
                try
                {
                    // Small delay to allow job list to refresh first
                    await Task.Delay(300);
                    
                    var jobs = await _apiClient.Jobs.GetByDatasetIdJobMetadataAsync(false);
                    
                    if (jobs.Count == 1)
                    {
                        var jobId = jobs.First().Id;
                        if (!string.IsNullOrEmpty(jobId))
                        {
                            isOpeningJob = true;
                            await TryOpenJobAndReportFailureToTheUser(jobId);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _errorLogger.Catch2(ex, showToUser: false);
                }
                finally 
                {
                    isOpeningJob = false;
                }
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, showToUser: true);
        }
    }
    
    private async Task RefreshVendorList()
    {
        var collection = await _apiClient.Vendors.GetAllAsync();

        Vendors = new ObservableCollection<Vendor>(collection.OrderBy(vendors => vendors.Name));
        VendorMenuItems = [];

        foreach (var vendor in Vendors)
        {
            AddVendorToVendorMenuItems(vendor);
        }
    }
    
    private void ShowVendorUpdatePopup(List<CatalogChangeSetData> updates, string source = "vendorMenu")
    {
        var parameters = new NavigationParameters();
        parameters.Add("updates", updates);
        parameters.Add("source", source);
        var result = WindowManager.ShowDialog(nameof(VendorUpdateView), parameters);
        
        if (result != null)
        {
            var updatedSettings = (RoamingUserSettings)result;
            _userSettingsService.UpdateRoamingUserSettings(updatedSettings);
        }
    }

    /// <summary>
    /// Adds vendor to vendor menu items list.
    /// </summary>
    /// <param name="vendor">The vendor to add.</param>
    private void AddVendorToVendorMenuItems(Vendor vendor)
    {
        if (VendorMenuItems is null)
        {
            throw new InvalidOperationException("VendorMenuItems is null");
        }
        var vendorMenuItem = new VendorMenuItemViewModel
        {
            Name = vendor.Name
        };

        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Contact Information…", OpenVendorDetailsCommand);

        if (vendor.ParentId != null)
        {
            AddVendorSubMenuItem(vendorMenuItem, vendor.ParentId, "Recent Updates…", OpenVendorRecentUpdatesCommand);
        }
        
        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Finishes…", OpenVendorFinishesListCommand);
        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Parts…", OpenVendorPartsListCommand);
        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Frames…", OpenVendorFramingSystemsListCommand);
        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Entrances…", OpenEntrancesListCommand);
        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Door Frames…", OpenVendorDoorframesListCommand);
        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Door Leaves…", OpenVendorDoorListCommand);
        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Cad Details…", OpenVendorCadDetailsListCommand);

        VendorMenuItems.Add(vendorMenuItem);
    }
    
    private void AddVendorSubMenuItem(VendorMenuItemViewModel vendorMenuItem, string? vendorId, string text, ICommand? command)
    {
        vendorMenuItem.SubItems.Add(new VendorSubMenuItemViewModel
        {
            Text = text,
            Command = command,
            CommandParameter = vendorId
        });
    }

    #endregion
    
    
    private string _proposalImageStatusText = "";
    private string _jobUpdateStatusText = "";
    private string _errorModalMessage = "";
    private bool _showElevationTotals = true;
    private bool _showToolTabs = true;
    private bool _showReportExplorer = true;

    
    #region Test Properties

    /// <summary>
    /// Gets a value indicating whether this is the IsDebug Configuration.
    /// </summary>
    public static System.Windows.Visibility IsDebug
    {
        get
        {
#if DEBUG
            return System.Windows.Visibility.Visible;
#else
            return System.Windows.Visibility.Collapsed;
#endif
        }
    }

    #endregion

    

    public EditorViewModel(
        IRegionManager regionManager,
        IMessageDialog messageDialog,
        IEventAggregator eventAggregator,
        IAppService appService,
        IUserSettingsService userSettingsService,
        ILocalUserSettingsService localUserSettingsService,
        IJobUpdateService jobUpdateService,
        IJobExportService exportService,
        IFileService fileService,
        IErrorLogger errorLogger,
        IJobImportService jobImportService,
        IApiClient apiClient,
        IErrorListService errorListService,
        IReportReadinessService reportReadinessService,
        ITelemetry telemetery,
        IFinalPartsService finalPartsService,
        IFinalGlassService finalGlassService,
        IReportService reportService,
        ICutListGenerator cutListGenerator,
        IModuleManager moduleManager,
        IFormSettingsService formSettingsService,
        IFendeVioReportDataSource fendeVioReportDataSource,
        IExtensionService extensionService,
        IExtensionInstaller extensionInstaller,
        IContainer container,
        IContainerProvider containerProvider,
        ILogger<EditorViewModel> logger,
        INavigationTelemetryTracker navigationTelemetryTracker,
        IAppUpdateCheckService appUpdateCheckService,
        ITeamLinkService teamLinkService,
        IThemeManager themeManager,
        IUserPermissionsService userPermissionsService,
        IRemoteJobSyncService remoteJobSyncService,
        IChangeLogWindowService changeLogWindowService)
    {
        MessageDialog = messageDialog;
        EventAggregator = eventAggregator;
        _appService = appService;
        _userSettingsService = userSettingsService;
        _localUserSettingsService = localUserSettingsService;
        _exportService = exportService;
        _fileService = fileService;
        _errorLogger = errorLogger;
        _importService = jobImportService;
        _apiClient = apiClient;
        _errorListService = errorListService;
        _reportReadinessService = reportReadinessService;
        _telemetry = telemetery;
        _finalPartsService = finalPartsService;
        _finalGlassService = finalGlassService;
        _reportService = reportService;
        _moduleManager = moduleManager;
        _formSettingsService = formSettingsService;
        _fendeVioReportDataSource= fendeVioReportDataSource;
        _extensionService = extensionService;
        _extensionInstaller = extensionInstaller;
        _container = container;
        _containerProvider = containerProvider;
        _logger = logger;
        _navigationTelemetryTracker = navigationTelemetryTracker;
        _appUpdateCheckService = appUpdateCheckService;
        _teamLinkService = teamLinkService;
        _themeManager = themeManager;
        _userPermissionsService = userPermissionsService;
        _remoteJobSyncService = remoteJobSyncService;
        _changeLogWindowService = changeLogWindowService;

        _remoteJobSyncService.DocumentReplaced += OnRemoteJobDocumentReplaced;
        _remoteJobSyncService.ApplyCompleted += OnRemoteJobApplyCompleted;

        JobUpdateStatus = JobUpdateStatusKind.Pending;
        StatusBarJobAlertsColor = System.Windows.Media.Colors.Transparent;

        IsAdmin = (Thread.CurrentPrincipal as ClaimsPrincipal)?.IsInRole("admin") ?? false;
        
        var version = System.Reflection.Assembly.GetEntryAssembly()!.GetName().Version
                      ?? throw new NullReferenceException("Version was unexpected null");
        
        // Preview builds get a title with the build number
        if (System.Reflection.Assembly.GetEntryAssembly()!.Location.Contains("\\FendeVio16-Preview\\"))
            _windowTitleBase = $"FendeVio v{version.Major}-b{version.Revision:000} (Preview)";
        else
            _windowTitleBase = $"FendeVio v{version.Major}";        
        System.Windows.Application.Current.MainWindow.Title = _windowTitleBase;
    }

    public IRegionManager RegionManager { get; set; }
    public IWindowManager WindowManager { get; set; }
    public Notifier Toaster { get; set; }
    public Notifier QuickToaster { get; set; }
    public Notifier ToasterQuickTip { get; set; }

    public bool HasOpenJob
    {
        get => _hasOpenJob;
        set
        {
            SetProperty(ref _hasOpenJob, value);
            OpenJobErrorsCommand.RaiseCanExecuteChanged();
            OpenElevationFabrication3DCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether beta features are enabled for the current user.
    /// </summary>
    public bool EnableBetaFeatures
    {
        get => _enableBetaFeatures;
        set => SetProperty(ref _enableBetaFeatures, value);
    }

    /// <summary>
    /// Gets or sets whether the SignalR job catalog update hub connection is currently down.
    /// </summary>
    public bool HubConnectionLost
    {
        get => _hubConnectionLost;
        set => SetProperty(ref _hubConnectionLost, value);
    }

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string CompanyName
    {
        get => _companyName;
        set
        {
            SetProperty(ref _companyName, value);
            RaisePropertyChanged(nameof(AccountName));
        }
    }
    
    public string TeamName
    {
        get => _teamName;
        set
        {
            SetProperty(ref _teamName, value);
            RaisePropertyChanged(nameof(AccountName));
        }
    }
    
    /// <summary>
    /// Gets the concatenated name of the company and team (if not the Default Team).
    /// </summary>
    public string AccountName => TeamName == "Default Team" 
        ? CompanyName 
        : $"{CompanyName} ({TeamName})";

    public User? User
    {
        get => _user;
        set
        {
            SetProperty(ref _user, value);
            RaisePropertyChanged(nameof(DeveloperToolsEnabled));
        }
    }

    /// <summary>
    /// Gets whether currently authenticated user can open extension developer tools
    /// for editor native dialogs and startup preview controls.
    /// </summary>
    public bool DeveloperToolsEnabled =>
        Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.Machine) != "0"
        && Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.User) != "0"
        && _user?.Email?.Split('@') is { Length: > 1 } parts && parts[^1].Split('.') is { Length: >= 2 } labels
        && string.Equals(labels[^2], "valvotec", StringComparison.OrdinalIgnoreCase);

    public bool PriorConnection
    {
        get => _priorConnection;
        set => SetProperty(ref _priorConnection, value);
    }

    
    
}
