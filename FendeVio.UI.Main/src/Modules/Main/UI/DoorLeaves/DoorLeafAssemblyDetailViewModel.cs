/*
 * View model for the door leaf assembly detail screen. OnNavigatedTo unpacks the navigation
 * request and loads the vendor and the parts. It then builds the Assembly view model from a new
 * assembly, from a deep copy with its Id cleared, or from a deep copy for editing. After that it
 * starts new-part entry and may fetch the CAD detail. EnabledSaving stays false while this runs
 * and returns to true afterwards, even when loading fails. The Show* properties are computed from
 * the selected part's Handling and are re-raised by the two selection-changed overrides.
 * OnNavigatedFrom unsubscribes the event handlers.
 */
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.IO;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.UI;


namespace FendeVio.Modules.Main.UI.DoorLeaves;

internal class DoorLeafAssemblyDetailViewModel : AssemblyDetailViewModelBase, INavigationAware
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IDataCacheClient _dataCacheClient;
    private readonly IAppService _appService;

    /// <summary>
    /// Set to false at the start of OnNavigatedTo and back to true in its finally block, so it is
    /// false only while a load is running.
    /// </summary>
    private bool _enabledSaving;

    public DoorLeafAssemblyDetailViewModel(IMessageDialog messageDialog, IFileService fileService,
        IEventAggregator eventAggregator, ILocalUserSettingsService localUserSettingsService, IApiClient apiClient,
        IDataCacheClient dataCacheClient, IAppService appService, IErrorLogger errorLogger,
        IJobOperationsService jobOperationsService)
        : base(messageDialog, fileService, localUserSettingsService, eventAggregator, apiClient, dataCacheClient,
            appService, errorLogger, jobOperationsService)
    {
        Title = "Door Leaf Assembly Details";
        _eventAggregator = eventAggregator;
        _dataCacheClient = dataCacheClient;
        _appService = appService;
    }

    public bool EnabledSaving
    {
        get => _enabledSaving;
        set => SetProperty(ref _enabledSaving, value);
    }


    /// <summary>
    /// ShowSpacing and ShowAddDeduct hold no state, so they are re-raised here to make bindings
    /// read them again for the new selection.
    /// </summary>
    public override void OnSelectedAssemblyPartChanged()
    {
        RaisePropertyChanged(nameof(ShowSpacing));
        RaisePropertyChanged(nameof(ShowAddDeduct));
    }

    public override void OnSelectedSplicePartChanged()
    {
        RaisePropertyChanged(nameof(ShowSpliceAddDeduct));
        RaisePropertyChanged(nameof(ShowSpliceSpacing));
        RaisePropertyChanged(nameof(ShowSpliceQuantity));
    }

    /// <summary>
    /// A selected row with no Part gives false, because its null Handling never equals Count.
    /// </summary>
    public bool ShowSpacing
    {
        get
        {
            if (SelectedAssemblyPart != null)
            {
                var partHandling = SelectedAssemblyPart.Part?.Handling;
                return partHandling == PartHandling.Count;
            }

            return false;
        }
    }

    /// <summary>
    /// For example, Both handling shows add/deduct but hides spacing, because ShowSpacing needs
    /// Count.
    /// </summary>
    public bool ShowAddDeduct
    {
        get
        {
            if (SelectedAssemblyPart != null)
            {
                var partHandling = SelectedAssemblyPart.Part?.Handling;
                var spliceShowAddDeduct = partHandling == PartHandling.Both || partHandling == PartHandling.AddDeduct;
                return spliceShowAddDeduct;
            }

            return false;
        }
    }

    public bool ShowSpliceAddDeduct
    {
        get
        {
            if (SelectedSplicePart != null)
            {
                var partHandling = SelectedSplicePart.Part?.Handling;
                var spliceShowAddDeduct = partHandling == PartHandling.Both || partHandling == PartHandling.AddDeduct;
                return spliceShowAddDeduct;
            }

            return false;
        }
    }

    public bool ShowSpliceSpacing
    {
        get
        {
            if (SelectedSplicePart != null)
            {
                var partHandling = SelectedSplicePart.Part?.Handling;
                return partHandling == PartHandling.Count;
            }

            return false;
        }
    }

    /// <summary>
    /// Quantity is shown for any selected splice part, whatever its handling.
    /// </summary>
    public bool ShowSpliceQuantity
    {
        get { return SelectedSplicePart != null; }
    }


    public void EnableSpacing()
    {
    }

    public void EnableQuantity()
    {
    }

    public void EnableAddDeduct()
    {
    }

    public void EnableSpliceSpacing()
    {
    }

    public void EnableSpliceQuantity()
    {
    }

    public void EnableSpliceAddDeduct()
    {
    }


    /// <summary>
    /// Set from the request's DoorLeafWrapper in OnNavigatedTo.
    /// </summary>
    private DoorLeafWrapper _doorLeaf;

    public DoorLeafWrapper DoorLeaf
    {
        get => _doorLeaf;
        set => SetProperty(ref _doorLeaf, value);
    }

    #region INavigationAware

    public void OnNavigatedFrom(NavigationContext context)
    {
        UnsubscribeEventHandlers();
    }

    /// <summary>
    /// Returning true makes Prism reuse this instance for every navigation to the view.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext context)
    {
        return true;
    }

    /// <summary>
    /// Any exception raised inside the try, including one after an await, is caught below, so none
    /// escapes this async void method.
    /// </summary>
    public async void OnNavigatedTo(NavigationContext context)
    {
        EnabledSaving = false;

        try
        {
            // The request must be passed under the key "request"; if it is missing or of another
            // type, the cast throws and the catch shows the message and goes back.
            var request = (DoorLeafAssemblyDetailNavigationRequest)context.Parameters["request"];

            Mode = request.Mode;
            VendorId = request.VendorId;
            // The vendor is loaded before the assembly is built, because Vendor.IsMetric chooses
            // the unit system passed to the factory.
            Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);
            DoorLeaf = request.DoorLeafWrapper;
            // Parts must be loaded before the factory calls below, which receive Parts.
            await LoadItems(request.Parts);


            if (Mode == ModificationMode.Create)
            {
                if (request.Assembly == null)
                {
                    // With no source assembly, a new one of the requested type is created and
                    // named after the enum value's ToString.
                    var assembly = AssemblyFactory.Create(request.AssemblyType);
                    assembly.Name = request.AssemblyType.ToString(); //default name.
                    Assembly = AssemblyViewModelFactory.CreateForDoorLeafSystem(assembly,
                        Vendor.IsMetric, Parts);
                }
                else
                {
                    // Copy mode works on a deep copy with its Id cleared, so edits never change
                    // the source object and the copy carries no identifier of its own.
                    var assembly = request.Assembly.Model.DeepCopy();
                    assembly.Id = null;

                    Assembly = AssemblyViewModelFactory.CreateForDoorLeafSystem(assembly,
                        Vendor.IsMetric, Parts);

                    if (Assembly.Name == null)
                        Assembly.Name = request.AssemblyType.GetName(); //default name.
                }

                Title = "Create " + Assembly.Name;
            }
            else
            {
                // Edit mode also works on a deep copy. The cast requires a
                // DoorLeafAssemblyViewModel and otherwise throws into the catch.
                var assembly = ((DoorLeafAssemblyViewModel)request.Assembly).Model.DeepCopy();
                Assembly = AssemblyViewModelFactory.CreateForDoorLeafSystem(assembly, Vendor.IsMetric, Parts);
                Title = "Edit Assembly - " + Assembly.Name;
            }


            ExecuteNewAssemblyPartCommand();

            // The CAD detail is fetched only when a detail path is set, and the call is not
            // awaited.
            if (Assembly.DetailFilePath != null)
            {
                FetchCadDetailAsynchronously();
            }
        }
        catch (Exception e)
        {
            // On any failure the message is shown and the window navigates back, and the finally
            // block still turns saving back on.
            messageDialog.ShowMessage(e.Message);
            WindowManager.GoBack();
        }
        finally
        {
            EnabledSaving = true;
        }
    }

    #endregion
}
