using CalvaVex.MVVM.Dialogs;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ToastNotifications.Messages;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.DoorFrames;
using FendeVio.Modules.Main.UI.Editor.Menu;
using FendeVio.Modules.Main.UI.Entrances;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Modules.Main.UI.Vendors;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances;
using FendeVio.UI.Main.UI.OperableWindows;

namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel
    : BindableBase,
        INavigationAware,
        IWindowManagerAware,
        IRegionManagerAware,
        IToasterAware
{
    /// <summary>
    /// Fire the fixed panel conflict dialog from the error that was found during calculate. The calculation ran in the background
    /// </summary>
    /// <param name="error">The first error we found during calculation</param>
    private void TriggerFixedPanelConflictDialogFromError(JobError error)
    {
        try
        {
            // From here on, each missing piece ends the method without a dialog. The finally still
            // clears the running flag.
            if (_appService.JobDataCache == null || _appService.Job == null)
            {
                return;
            }

            // Get elevation
            Elevation? elevation = _appService.Job.Elevations.FirstOrDefault(e => e.Id == error.ElevationId);
            if (elevation == null)
            {
                return;
            }

            string elevationMark = Elevation.GetMarkAndDescription(elevation);
            bool isMetric = _appService.Job.Vendor?.IsMetric == true;

            // Get metadata from cache. The cache might be null if calc crashed
            if (error.ElevationId == null || !_appService.JobDataCache.Elevations.TryGetValue(error.ElevationId, out var elevationCache))
            { 
                return;
            } 

            var metadata = elevationCache.Metadata;
            if (metadata == null)
            {
                return;
            }

            // Get panel range from ExData
            if (error.ExData == null || error.ExData.Length < 2)
            {
                return;
            }

            // ExData[0] and ExData[1] carry the start and end panel numbers. A null entry becomes
            // an empty string, which fails to parse and ends the method.
            if (!int.TryParse(error.ExData[0]?.ToString() ?? "", out int startPanel) || !int.TryParse(error.ExData[1]?.ToString() ?? "", out int endPanel))
            {
                return;
            }

            // Find the entrance command
            var entranceCommand = elevation.Commands!.OfType<EntranceCommand>().FirstOrDefault(c => c.StartPanel == startPanel && c.EndPanel == endPanel);
            
            // Only an entrance command whose start and end panels match the error exactly is used.
            // Overlapping or partial ranges give no dialog.
            if (entranceCommand == null)
            {
                return;
            }

            // Calculate fixed panels width from metadata
            double fixedPanelsWidth = 0;  
            // Panel numbers are 1-based and metadata.Panels is 0-based. The vertical at index
            // panelNum is added for every panel but the last, so only verticals inside the range
            // count. For panels 2 to 3 with widths 30 and 36 and Verticals[2].Profile of 2, the
            // sum is 30 + 2 + 36 = 68.
            for (int panelNum = startPanel; panelNum <= endPanel; panelNum++)
            {
                // Panels past the end of the metadata are skipped without error. If none of the
                // range exists, the width stays 0 and the check below ends the method.
                if (panelNum - 1 < metadata.Panels.Count)
                {
                    fixedPanelsWidth += metadata.Panels[panelNum - 1].Width;
                    if (panelNum != endPanel && panelNum < metadata.Verticals.Count)
                    {
                        fixedPanelsWidth += metadata.Verticals[panelNum].Profile;
                    }
                }
            }

            // Get entrance to retrieve door frame width
            var entrance = _appService.JobDataCache.Entrances.FirstOrDefault(e => e.Id == entranceCommand.EntranceId);
            if (entrance == null)
            {
                return;
            }

            // Calculate what the actual door frame width would be if panels remain fixed
            double doorFrameWidth = CalculateActualDoorFrameWidth(entrance, elevation);
  
            // A zero from either width leaves nothing to compare, so no dialog is shown. This uses
            // an exact comparison on doubles.
            if (doorFrameWidth == 0 || fixedPanelsWidth == 0)
            {
                return;
            }

            var args = new FixedPanelEntranceConflictEventArgs(
                error.ElevationId,
                elevationMark,
                startPanel,
                endPanel,
                doorFrameWidth,
                fixedPanelsWidth,
                true);

            // Call the event handler
            HandleFixedPanelEntranceConflict(args);
        }
        finally
        {
            // HandleFixedPanelEntranceConflict is async void, so this runs as soon as that call
            // reaches its first await. That can be before the unfixing, recalculation and save
            // have finished.
            _fixedPanelConflictCurrentlyRunning = false;
        }
    }

    /// <summary>
    /// The dialog is shown synchronously before any await, so the caller's finally can run once the
    /// user has chosen. Everything after the first await runs later, on the same context.
    /// </summary>
    private async void HandleFixedPanelEntranceConflict(FixedPanelEntranceConflictEventArgs args)
    {
        try
        {
            // Check if user has opted to not be reminded this session
            if (FixedPanelConflictResolver.DoNotRemindThisSession)
            {
                return;
            }

            if (_appService.JobDataCache == null || _appService.Job == null)
            {
                return;
            }

            // Create resolver
            _fixedPanelConflictResolver ??= new FixedPanelConflictResolver();

            // Get elevation to determine metric/imperial
            var job = _appService.Job;
            var elevation = job.Elevations.FirstOrDefault(e => e.Id == args.ElevationId);
            if (elevation == null)
            {
                return;
            }

            // Whether the dialog shows metric or imperial comes from the job's vendor. A missing
            // vendor counts as imperial.
            bool isMetric = job.Vendor?.IsMetric == true;

            // Show dialog
            var result = _fixedPanelConflictResolver.ShowConflictDialog(
                elevationMark: args.ElevationMark,
                startPanel: args.StartPanel,
                endPanel: args.EndPanel,
                doorFrameWidth: args.DoorFrameWidth,
                fixedPanelsWidth: args.FixedPanelsWidth,
                isMetric: isMetric,
                isFromGenerator: true);

            // A cancel leaves the elevation untouched.
            if (result == null || result.Choice == FixedPanelConflictChoice.Cancel)
            {
                // User cancelled, nothing more to do
                return;
            }

            // Get the elevation wrapper to work with
            ElevationWrapper elevationWrapper;
            // The active elevation's own wrapper is reused so changes land on the instance the
            // editor is showing. Any other elevation gets a throwaway wrapper whose FramingSystem
            // is null if FrameId matches no framing system in the job.
            if (args.ElevationId == _appService.ActiveElevation?.Id)
            {
                // Use the active elevation wrapper if it's the one being edited
                elevationWrapper = _appService.ActiveElevation;
            }
            else
            {
                // Create a temporary wrapper for the inactive elevation
                elevationWrapper = new ElevationWrapper(elevation)
                {
                    FramingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId)
                };
            }

            // Apply their choice
            var panelsToUnfix = Enumerable.Range(args.StartPanel, args.EndPanel - args.StartPanel + 1).ToArray();

            // The range is inclusive: panels 3 to 5 give [3, 4, 5]. If EndPanel is below
            // StartPanel, Enumerable.Range throws on the negative count and the catch below logs
            // it.
            switch (result.Choice)
            {
                case FixedPanelConflictChoice.IncreaseDoorFrame:
                    // Update door frame width to match fixed panels width BEFORE resolving
                    var entranceCommand = elevationWrapper.ElevationCommands
                        .OfType<EntranceCommand>()
                        .FirstOrDefault(c => c.StartPanel == args.StartPanel && c.EndPanel == args.EndPanel);

                    // With no matching entrance command, no cached entrance or no door frame, the
                    // frame is left unchanged and the panels are still unfixed below.
                    if (entranceCommand != null && _appService.JobDataCache != null)
                    {
                        var entrance = _appService.JobDataCache.Entrances.FirstOrDefault(e => e.Id == entranceCommand.EntranceId);
                        if (entrance?.DoorFrame != null)
                        {
                            // The frame is copied under a fresh ObjectId instead of edited in
                            // place, so the object behind the old id keeps its width. The entrance
                            // is repointed through both DoorFrame and DoorFrameId, which must stay
                            // in step.
                            var newDoorFrame = entrance.DoorFrame.DeepCopy();
                            newDoorFrame.Id = ObjectId.GenerateNewId().ToString();
                            newDoorFrame.Width = args.FixedPanelsWidth - (args.DoorFrameWidth - entrance.DoorFrame.Width);
                            entrance.DoorFrame = newDoorFrame;
                            entrance.DoorFrameId = newDoorFrame.Id;

                            // Also update the door leaf opening width to match
                            if (entrance.DoorLeaf1 != null)
                            {
                                // Only DoorLeaf1 is resized, using the same copy-and-new-id
                                // pattern as the frame.
                                var newDoorLeaf = entrance.DoorLeaf1.DeepCopy();
                                newDoorLeaf.Id = ObjectId.GenerateNewId().ToString();
                                newDoorLeaf.OpeningWidth = newDoorFrame.Width;
                                entrance.DoorLeaf1 = newDoorLeaf;
                                entrance.DoorLeaf1Id = newDoorLeaf.Id;
                            }
                        }
                    }

                    // This marks the elevation dirty
                    elevation.IsDirty = true;

                    // Now unfix the panels
                    await _fixedPanelConflictResolver.ResolveByUnfixingPanelsAsync(elevationWrapper, panelsToUnfix);

                    // F2 prints two decimals with no unit, so 68 shows as "68.00".
                    QuickToaster?.ShowSuccess($"Door frame width adjusted to {args.FixedPanelsWidth:F2} and fixed width commands removed.");
                    break;

                case FixedPanelConflictChoice.UnfixPanels:
                    await _fixedPanelConflictResolver.ResolveByUnfixingPanelsAsync(elevationWrapper, panelsToUnfix);
                    QuickToaster?.ShowSuccess($"Fixed width commands removed for entrance panels.");
                    break;

                case FixedPanelConflictChoice.ReCalculate:
                    // Choosing to recalculate makes no changes. It sets the time until which the
                    // conflict is deferred and skips the recalculate-and-save step below.
                    _fixedPanelConflictDeferredUntil = DateTime.Now.Add(DealWithLaterDelay);
                    var panelText = args.StartPanel == args.EndPanel
                        ? $"panel {args.StartPanel}"
                        : $"panels {args.StartPanel}-{args.EndPanel}";
                    break;
            }

            // Recalculate and save unless the user deferred
            if (result.Choice != FixedPanelConflictChoice.ReCalculate)
            {
                // The elevations are recalculated before the job is patched, so the save happens
                // after the unfix and any frame change have been processed.
                await _appService.ProcessElevations();

                await _apiClient.JobPatchClient.UpdateJob(job);
            }
        }
        catch (Exception exception)
        {
             // Because this method is async void, any exception not caught here would be raised on
             // the synchronization context rather than to the caller.
             await _errorLogger.Catch(exception);
        }
    }

    #region Properties

    public ObservableCollection<CatalogChangeSetData> NewVendorWorkOrders
    {
        get => _newVendorWorkOrders;
        set => SetProperty(ref _newVendorWorkOrders, value);
    }

    /// <summary>
    /// Command that opens the glass picker dialog
    /// </summary>
    public DelegateCommand OpenGlassPickerCommand => _openGlassPickerCommand ??= new DelegateCommand(OpenGlassPicker);

    /// <summary>
    /// Opens the glass picker dialog
    /// </summary>
    private void OpenGlassPicker()
    {
        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.GlassTable));
        var parameters = new NavigationParameters
        {
            {
                "request", new GlassPickerRequest(GlassPickerMode.Catalog)
            }
        };
        
        WindowManager.ShowDialog("GlassPickerView", parameters);
    }


    /// <summary>
    /// Command that manages vendors
    /// </summary>
    public DelegateCommand ManageVendorsCommand => _manageVendorsCommand ??= new DelegateCommand(ManageVendors);
   
    /// <summary>
    /// Opens the vendor manager
    /// </summary>
    private async void ManageVendors()
    {
        //track the page
        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.ManageVendors));
        WindowManager.ShowDialog("VendorManagerView");

        // The vendor menu is rebuilt after the vendor manager dialog returns, so the menu reflects
        // changes made there.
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

    #region Command Functions

    /// <summary>
    /// Command that opens details for a vendor
    /// </summary>
    public DelegateCommand<string> OpenVendorDetailsCommand => 
        _openVendorDetailsCommand ??= new DelegateCommand<string>(OpenVendorDetails);

    /// <summary>
    /// Opens details for a vendor
    /// </summary>
    /// <param name="vendorId">Vendor to edit</param>
    private void OpenVendorDetails(string vendorId)
    {
        if (vendorId == null) throw new ArgumentNullException(nameof(vendorId));

        //track the page
        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.OpenVendorDetails));

        var parameters = new NavigationParameters
        {
            {
                "request", new EditVendorNavigationRequest(vendorId)
            }
        };

        WindowManager.ShowDialog("EditVendorView", parameters);
    }

    /// <summary>
    /// Command that opens parts list for a vendor
    /// </summary>
    public DelegateCommand<string> OpenVendorPartsListCommand => 
        _openVendorPartListCommand ??= new DelegateCommand<string>(OpenVendorPartLists);

    /// <summary>
    /// Opens parts list for a vendor
    /// </summary>
    /// <param name="vendorId">Vendor to edit</param>
    private void OpenVendorPartLists(string vendorId)
    {
        if (vendorId == null) throw new ArgumentNullException(nameof(vendorId));

        OpenPartsWindow(new RequestOpenPartsWindowEventArgs(PartsWindowTab.Catalog, vendorId));
    }

    /// <summary>
    /// Command that opens framing systems list for a vendor
    /// </summary>
    public DelegateCommand<string> OpenVendorFramingSystemsListCommand => 
        _openVendorFramingSystemsListCommand ??= new DelegateCommand<string>(OpenVendorFrameList);

    /// <summary>
    /// Opens framing systems list for a vendor
    /// </summary>
    /// <param name="vendorId">Vendor to edit</param>
    private void OpenVendorFrameList(string vendorId)
    {
        if (vendorId == null) throw new ArgumentNullException(nameof(vendorId));

        var parameters = new NavigationParameters
        {
            {
                "request", new FramingSystemsPickerRequest(vendorId, true)
            }
        };

        WindowManager.ShowDialog("FramingSystemsPickerView", parameters);
    }

    /// <summary>
    /// Command that opens part types list for a vendor
    /// </summary>
    public DelegateCommand<string> OpenVendorPartTypesListCommand =>
        _openVendorPartTypesListCommand ??= new DelegateCommand<string>(OpenPartTypeList);

    /// <summary>
    /// Opens part types list
    /// </summary>
    /// <param name="vendorId">Vendor to edit</param>
    private void OpenPartTypeList(string vendorId)
    {
        //track the page
        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.PartsTypes));

        WindowManager.ShowDialog("AddPartTypeView");
    }


    /// <summary>
    /// Command that opens window templates list for a vendor
    /// </summary>
    public DelegateCommand<string> OpenWindowTemplatesListCommand =>
       _openWindowTemplatesListCommand ??= new DelegateCommand<string>(OpenWindowTemplatesList);

    /// <summary>
    /// Opens window templates list for a vendor
    /// </summary>
    /// <param name="vendorId">Vendor to edit</param>
    private void OpenWindowTemplatesList(string vendorId)
    {
        var parameters = new NavigationParameters
        {
            {
                "request", new OperableWindowTemplateListViewNavigationRequest(PickerMode.ViewAndEdit)
            }
        };

        WindowManager.ShowDialog("OperableWindowTemplateListView", parameters);
    }

    public DelegateCommand OpenContactsListCommand =>
        _openContactsListCommand ??= new DelegateCommand(OpenContactsList);

    /// <summary>
    /// Opens contacts list
    /// </summary>
    private void OpenContactsList()
    {
        WindowManager.ShowDialog("ContactsListView");
    }

    /// <summary>
    /// Command that opens finishes list for a vendor
    /// </summary>
    public DelegateCommand<string> OpenVendorFinishesListCommand =>
        _openVendorFinishesListCommand ??= new DelegateCommand<string>(OpenVendorFinish);

    /// <summary>
    /// Opens finishes list for a vendor
    /// </summary>
    /// <param name="vendorId">Vendor to edit</param>
    private void OpenVendorFinish(string vendorId)
    {
        if (vendorId == null) throw new ArgumentNullException(nameof(vendorId));

        // Finishes opens the same AddParts tab as Parts and differs only by ExpandFinishes.
        OpenPartsWindow(new RequestOpenPartsWindowEventArgs(PartsWindowTab.Catalog, vendorId)
        {
            ExpandFinishes = true //open the parts window with the finishes node selected
        });
    }

    /// <summary>
    /// Command that opens Door List
    /// </summary>
    public DelegateCommand<string> OpenVendorDoorListCommand => 
        _openVendorDoorListCommand ??= new DelegateCommand<string>(OpenVendorDoorList);

    /// <summary>
    /// Opens Door List
    /// </summary>
    /// <param name="vendorId">Vendor to edit</param>
    private void OpenVendorDoorList(string vendorId)
    {
        if (vendorId == null) throw new System.ArgumentNullException(nameof(vendorId));

        var parameters = new NavigationParameters
        {
            {
                "request", new FendeVio.UI.Main.Modules.EntranceModeling.Views.DoorLeavesPickerRequest(vendorId, false)
            }
        };

        WindowManager.ShowDialog("DoorLeavesPickerView", parameters);
    }

    /// <summary>
    /// Command that opens Entrance list
    /// </summary>
    public DelegateCommand<string> OpenEntrancesListCommand =>
        _openEntrancesListCommand ??= new DelegateCommand<string>(OpenEntrancesList);

    /// <summary>
    /// Opens Entrance list
    /// </summary>
    /// <param name="vendorId">Vendor to edit</param>
    private void OpenEntrancesList(string vendorId)
    {
        if (vendorId == null) throw new System.ArgumentNullException(nameof(vendorId));

        var parameters = new NavigationParameters
        {
            {
                "request", new EntrancesListViewRequest(vendorId, false)
            }
        };

        WindowManager.ShowDialog("EntrancesListView", parameters);
    }

    /// <summary>
    /// Command that opens Door Frame list
    /// </summary>
    public DelegateCommand<string> OpenVendorDoorframesListCommand =>
        _openDoorframesListCommand ??= new DelegateCommand<string>(OpenVendorDoorframesList);

    /// <summary>
    /// Opens Door Frame list
    /// </summary>
    /// <param name="vendorId">Vendor to edit</param>
    private void OpenVendorDoorframesList(string vendorId)
    {
        if (vendorId == null) throw new System.ArgumentNullException(nameof(vendorId));

        var parameters = new NavigationParameters
        {
            {
                "request", new DoorFramesPickerRequest(vendorId, false)
            }
        };

        WindowManager.ShowDialog("DoorFramesPickerView", parameters);
    }

    /// <summary>
    /// Command that opens Cad Details list
    /// </summary>
    public DelegateCommand<string> OpenVendorCadDetailsListCommand =>
        _openVendorCadDetailsListCommand ??= new DelegateCommand<string>(OpenVendorCadDetailsList);

    /// <summary>
    /// Opens Cad Details list
    /// </summary>
    /// <param name="vendorId">Vendor to edit</param>
    private void OpenVendorCadDetailsList(string vendorId)
    {
        if (vendorId == null) throw new System.ArgumentNullException(nameof(vendorId));

        var parameters = new NavigationParameters
        {
            {
                "request", new CadDetailsPickerViewRequest(vendorId, false)
            }
        };

        WindowManager.ShowDialog("CadDetailsView", parameters);
    }

    /// <summary>
    /// Command that opens Recent Updates list
    /// </summary>
    public DelegateCommand<string> OpenVendorRecentUpdatesCommand =>
        _openVendorRecentUpdatesCommand ??= new DelegateCommand<string>(OpenVendorRecentUpdates);

    /// <summary>
    /// Opens Recent Updates list
    /// </summary>
    /// <param name="vendorParentId">Vendor parent ID to get recent updates for</param>
    private async void OpenVendorRecentUpdates(string vendorParentId)
    {
                
        try
        {
            // A null or empty parent id gets the same "no updates" message without calling the
            // service.
            if (string.IsNullOrEmpty(vendorParentId))
            {
                MessageDialog.ShowMessage("No recent updates found.", "Vendor Updates");
                return;
            }

            // The window covers the last six months, counted in UTC.
            var since = DateTime.UtcNow.AddMonths(-6);
            var updates = await _apiClient.VendorUpdateService.GetVendorUpdatesAsync(vendorParentId, since);
         
            if (updates == null || updates.Count == 0)
            {
                MessageDialog.ShowMessage("No recent updates found.", "Vendor Updates");
                return;
            }

            ShowVendorUpdatePopup(updates);
        }
        catch (Exception exception)
        {
            // The error is logged and the user gets a message instead of an exception, since this
            // async void handler has no caller to receive one.
            _errorLogger.Catch2(exception);
            MessageDialog.ShowMessage("Error retrieving vendor updates. Please try again later.", "Vendor Updates");
        }
    }

        #endregion

        #region Misc Functions

    /// <summary>
    /// Runs when the available vendors list changes.
    /// </summary>
    private async void AvailableVendorsChanged()
    {
        try
        {
            //update the vendor list
            await RefreshVendorList();

            // If there's only one available job, open it automatically
            if (Job == null && !isOpeningJob)
            {
                try
                {
                    // Small delay to ensure everything is fully initialized
                    await Task.Delay(300);

                    var availableJobs = await _apiClient.Jobs.GetByDatasetIdJobMetadataAsync(false);
                    // The job opens automatically only when exactly one job is available. With
                    // none or several, the user chooses.
                    if (availableJobs.Count == 1)
                    {
                        //this is called when the jobs are loaded, no need to open the job if we are currently opening a job.
                        string jobId = availableJobs.First().Id;

                        if (!string.IsNullOrEmpty(jobId))
                        {
                            // The flag is set before the open starts so that a second vendor list
                            // change arriving meanwhile skips the auto-open. The finally clears it
                            // again whether opening succeeds or fails.
                            isOpeningJob = true;

                            //open the job
                            await TryOpenJobAndReportFailureToTheUser(jobId);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Failures in the auto-open are logged here so they stay apart from failures
                    // in refreshing the vendor list.
                    _errorLogger.Catch2(exception, false);
                }
                finally
                {
                    isOpeningJob = false;
                }
            }
        }
        catch (Exception exception)
        {
            _errorLogger.Catch(exception);
        }
    }

    /// <summary>
    /// Refreshes vendor menu list
    /// </summary>
    /// <returns>Task</returns>
    private async Task RefreshVendorList()
    {
        var results = await _apiClient.Vendors.GetAllAsync();
        // Vendors are sorted by name, and the menu is built in that order.
        Vendors = new ObservableCollection<Vendor>(results.OrderBy(vendors => vendors.Name));

        // This must be assigned before the loop, because AddVendorToVendorMenuItems throws if it
        // is null. The whole menu is rebuilt on each refresh rather than updated in place.
        VendorMenuItems = new ObservableCollection<VendorMenuItemViewModel>();

        foreach (var vendor in Vendors)
        {
            AddVendorToVendorMenuItems(vendor);
        }
    }

    private void ShowVendorUpdatePopup(List<CatalogChangeSetData> updates, string source = "vendorMenu")
    {
        var parameters = new NavigationParameters
        {
            { "updates", updates },
            { "source", source } // pass source
        };

        var result = WindowManager.ShowDialog("VendorUpdateView", parameters);

        if (result != null)
        {
            // The dialog result is cast directly, so any non-null result that is not a
            // RoamingUserSettings throws InvalidCastException.
            var settings = (RoamingUserSettings)result;
            _userSettingsService.UpdateRoamingUserSettings(settings);
        }
    }

    private void AddVendorToVendorMenuItems(Vendor vendor)
    {
        if (VendorMenuItems == null)
        {
            throw new InvalidOperationException("VendorMenuItems is null");
        }

        var vendorMenuItem = new VendorMenuItemViewModel
        {
            Name = vendor.Name
        };

        // Submenu items appear in the order they are added here.
        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Contact Information…", 
            OpenVendorDetailsCommand);

        // Recent Updates is offered only for vendors with a ParentId. Its command parameter is the
        // parent id, not the vendor id.
        if (vendor.ParentId != null)
        {
            AddVendorSubMenuItem(vendorMenuItem, vendor.ParentId, "Recent Updates…",
                OpenVendorRecentUpdatesCommand);
        }
        
        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Finishes…", 
            OpenVendorFinishesListCommand);

        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Parts…", 
            OpenVendorPartsListCommand);

        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Frames…", 
            OpenVendorFramingSystemsListCommand);

        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Entrances…", 
            OpenEntrancesListCommand);

        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Door Frames…", 
            OpenVendorDoorframesListCommand);

        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Door Leaves…", 
            OpenVendorDoorListCommand);

        AddVendorSubMenuItem(vendorMenuItem, vendor.Id, "Cad Details…", 
            OpenVendorCadDetailsListCommand);

        VendorMenuItems.Add(vendorMenuItem);
    }

    private void AddVendorSubMenuItem(VendorMenuItemViewModel vendorMenuItem, string vendorId, string text, ICommand command)
    {
        // All vendors share the same command instances. The vendor is told apart only by
        // CommandParameter, which reaches the handler as its string argument.
        vendorMenuItem.SubItems.Add(new VendorSubMenuItemViewModel
        {
            Text = text,
            Command = command,
            CommandParameter = vendorId
        });
    }
    #endregion Misc Functions
}
