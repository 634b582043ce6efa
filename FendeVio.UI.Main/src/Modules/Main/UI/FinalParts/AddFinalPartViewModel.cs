/*
 * Backs a page that creates or edits a final part adjustment on the current job. A navigation
 * request picks create or edit mode. On arrival the view model merges the vendor and dataset parts
 * from the data cache with the job's own parts, loads part types, and in edit mode copies the
 * existing row into the MiscPart editor. Saving writes the adjustment into the job data cache
 * first, then sends the whole job model to the API and hands the expanded row to
 * WindowManager.GoBack. MiscPart is built with a reference to this view model, and the internal
 * helpers at the end look up finishes and parts for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using CalvaVex.MVVM.Dialogs;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.FinalParts;

/// <summary>
/// Passed to OnNavigatedTo under the "request" key; the parameterless form means Create and leaves
/// MiscPart null, the other means Edit and carries the row to load.
/// </summary>
public class AddFinalPartNavigationRequest
{
    public ModificationMode Mode { get; }
    public MiscPartListItem MiscPart { get; }

    public AddFinalPartNavigationRequest()
    {
        Mode = ModificationMode.Create;
    }

    public AddFinalPartNavigationRequest(MiscPartListItem miscPart)
    {
        Mode = ModificationMode.Edit;
        MiscPart = miscPart;
    }
}

/// <summary>
/// WindowManager must be set through IWindowManagerAware before navigation or any command runs,
/// since load errors, cancel, select and save all go through it.
/// </summary>
public class AddFinalPartViewModel : BindableBase, IWindowManagerAware, INavigationAware
{
    private readonly IWindowNavigationService _navigationService;
    private readonly IMessageDialog _messageDialog;
    private readonly IAppService _appService;
    private readonly IJobOperationsService _jobOperationsService;
    private readonly IEventAggregator _eventAggregator;

    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;
    private readonly IDataCacheClient _dataCacheClient;

    /// <summary>
    /// Lookup of the job's finishes by id, built on the first GetListOfSupportedFinishes call and
    /// then kept for the life of this view model.
    /// </summary>
    private Dictionary<string, Finish> finishes;
    private EditMiscPartViewModel _miscPart;
    private Vendor _vendor;
    private ModificationMode _mode;
    private bool _isPartEditable;
    private bool _addToMasterIsChecked;
    private ObservableCollection<string> _partTypeList;
    private ObservableCollection<Part> _parts;
    private bool _isBusy;
    private string _busyMessage;

    public AddFinalPartViewModel(IWindowNavigationService navigationService, IMessageDialog messageDialog, IAppService appService, IJobOperationsService jobOperationsService, IEventAggregator eventAggregator, IApiClient apiClient, IErrorLogger errorLogger, IDataCacheClient dataCacheClient)
    {
        _navigationService = navigationService;
        _messageDialog = messageDialog;
        _appService = appService;
        _jobOperationsService = jobOperationsService;
        _eventAggregator = eventAggregator;
        _apiClient = apiClient;
        _errorLogger = errorLogger;
        _dataCacheClient = dataCacheClient;

        // The editor exists before any navigation, so RefreshParts can read MiscPart.Part on first
        // load, where it is still null.
        MiscPart = new EditMiscPartViewModel(this);
        CancelCommand = new DelegateCommand(CancelCommandExecute);
        SelectCommand = new DelegateCommand(SelectCommandExecute);
    }

    public IWindowManager WindowManager { get; set; }

    private string _title = "Create Final Part";
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public string VendorId { get; set; }

    public EditMiscPartViewModel MiscPart
    {
        get => _miscPart;
        set => SetProperty(ref _miscPart, value);
    }

    public Vendor Vendor
    {
        get => _vendor;
        set => SetProperty(ref _vendor, value);
    }

    public ModificationMode Mode
    {
        get => _mode;
        set => SetProperty(ref _mode, value);
    }

    public bool IsPartEditable
    {
        get => _isPartEditable;
        set => SetProperty(ref _isPartEditable, value);
    }

    public bool AddToMasterIsChecked
    {
        get => _addToMasterIsChecked;
        set => SetProperty(ref _addToMasterIsChecked, value);
    }

    private List<Finish> _allFinishes = new List<Finish>();

    public ObservableCollection<string> PartTypeList
    {
        get => _partTypeList;
        set => SetProperty(ref _partTypeList, value);
    }

    public ObservableCollection<Part> Parts
    {
        get => _parts;
        set => SetProperty(ref _parts, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public string BusyMessage
    {
        get => _busyMessage;
        set => SetProperty(ref _busyMessage, value);
    }

    public void OnNavigatedFrom(NavigationContext context)
    {
    }

    public bool IsNavigationTarget(NavigationContext context) => true;

    /// <summary>
    /// The interface method returns void, so this is async void. Any exception shows its message
    /// and navigates back, and IsBusy is cleared in every case.
    /// </summary>
    public async void OnNavigatedTo(NavigationContext context)
    {
        BusyMessage = "Loading...";
        IsBusy = true;
        try
        {
            // A missing or wrong-typed request throws here or on the next line and ends in the
            // catch block below.
            var request = (AddFinalPartNavigationRequest)context.Parameters["request"];
            Mode = request.Mode;
            Vendor = _appService.Job.Vendor;
            VendorId = _appService.Job.VendorId;

            // Parts must be loaded before the edit branch, which matches the row's part number
            // against them.
            await RefreshParts();


            var partTypes = await _apiClient.PartTypes.GetStandardAndDatasetPartTypesAsync();
            PartTypeList = new ObservableCollection<string>(partTypes);

            if (Mode == ModificationMode.Create)
            {
                Title = "Create Final Part";
                IsPartEditable = true;

                var job = _appService.JobDataCache.Model;
                var id = job.FinishId;

            }
            else if (Mode == ModificationMode.Edit)
            {
                Title = "Edit Final Part";
                MiscPart.Id = request.MiscPart.Id;
                // If the part number is not in the merged list, Part stays null.
                MiscPart.Part = Parts.FirstOrDefault((p) => p.PartNumber == request.MiscPart.PartNumber);
                MiscPart.Quantity = (int)request.MiscPart.Quantity;
                MiscPart.Reason = request.MiscPart.Reason;
                // The finish is matched by id within MiscPart.SupportedFinishes; an id not found
                // there leaves Finish null.
                MiscPart.Finish = MiscPart.SupportedFinishes.FirstOrDefault((f) => f.Id == request.MiscPart.FinishId);
            }

        }
        catch (Exception e)
        {
            _messageDialog.ShowMessage(e.Message);
            WindowManager.GoBack();
        }
        finally
        {
            IsBusy = false;
        }
    }


    /// <summary>
    /// Rebuilds Parts from the data cache for this vendor and dataset, then overlays the job's
    /// parts. A job part replaces the cached entry with the same part number, or is appended if
    /// none matches. For example, cache {A1, B2} and job {B2', C3} give A1, B2', C3, sorted by part
    /// number.
    /// </summary>
    private async Task RefreshParts()
    {
        // The selection is kept by part number because the Part instances are replaced; it is
        // restored against the new list at the end.
        var selectedPartNumber = MiscPart.Part?.PartNumber;
        var list = new ObservableCollection<Part>(await _dataCacheClient.GetParts(this.VendorId, _appService.DatasetId));

        foreach (var dp in _appService.Job.Parts)
        {
            var found = false;
            // Only the first cached entry with a matching number is replaced.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].PartNumber == dp.PartNumber)
                {
                    list[i] = dp;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                list.Add(dp);
            }
        }
        var orderedList = list.OrderBy(x => x.PartNumber);
        this.Parts = new ObservableCollection<Part>(orderedList);

        if (selectedPartNumber != null)
            MiscPart.Part = Parts.FirstOrDefault((p) => p.PartNumber == selectedPartNumber);
    }

    #region CancelCommand
    public DelegateCommand CancelCommand { get; set; }
    public void CancelCommandExecute()
    {
        WindowManager.GoBack();
    }
    #endregion


    #region SelectCommand
    public DelegateCommand SelectCommand { get; set; }
    /// <summary>
    /// ShowDialog returns the picked part directly. The list is refreshed even when nothing is
    /// picked, and a picked part is then re-resolved from the refreshed list.
    /// </summary>
    public async void SelectCommandExecute()
    {
        try
        {
            var request = new PartsPickerRequest(VendorId, PartsPickerMode.CatalogPicker);
            var part = WindowManager.ShowDialog("PartsPickerView", request) as Part;
            await RefreshParts();
            if (part == null)
                return;

            MiscPart.Part = Parts.FirstOrDefault((p) => p.PartNumber == part.PartNumber);    // Refresh in case a part in job was updated.
        }
        catch (Exception e)
        {
            await _errorLogger.Catch(e, true);
        }
    }
    #endregion

    #region SaveCommand

    private DelegateCommand _saveCommand;
    /// <summary>
    /// Created lazily. ObservesProperty re-evaluates CanSaveCommandExecute whenever MiscPart or
    /// IsBusy changes, so the command is disabled while a save runs.
    /// </summary>
    public DelegateCommand SaveCommand =>
        _saveCommand ?? (_saveCommand = new DelegateCommand(SaveCommandExecute, CanSaveCommandExecute)
            .ObservesProperty(() => MiscPart)
            .ObservesProperty(() => IsBusy));

    public bool CanSaveCommandExecute() => MiscPart != null && !IsBusy;

    /// <summary>
    /// A failed Validate returns early, and finally still clears IsBusy and BusyMessage.
    /// </summary>
    public async void SaveCommandExecute()
    {
        BusyMessage = "Saving...";
        IsBusy = true;
        try
        {
            if (!MiscPart.Validate())
                return;

            var miscPart = MiscPart.ToModel();
            // The local job cache is updated first, and then the whole job model is sent to the
            // API. A new adjustment (null id) gets its id from the cache; the row handed back
            // carries it.
            _appService.JobDataCache.AddOrUpdateFinalPartAdjustment(miscPart, MiscPart.Part);
            MiscPart.Id = miscPart.Id;
            _apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);
            // The expanded row is passed to GoBack as the result for the previous view.
            WindowManager.GoBack(MiscPart.ToExpandedMiscPart());
        }
        catch (AggregateException ex)
        {
            await _errorLogger.Catch(ex, true);
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
        finally
        {
            IsBusy = false;
            BusyMessage = null;
        }
    }
    #endregion

    /// <summary>
    /// Maps each price entry of the part to a job finish by FinishId, skipping ids the job lacks; a
    /// null part gives an empty list. For example, prices for finishes X and Y with only X in the
    /// job yield [X].
    /// </summary>
    internal List<Finish> GetListOfSupportedFinishes(Part part)
    {
        if (finishes == null)
        {
            // ToDictionary throws if the job holds two finishes with the same id.
            finishes = _appService.Job.Finishes.ToDictionary((f) => f.Id);
        }


        var list = new List<Finish>();
        if (part != null)
        {
            foreach (PartFinish p in part.Prices)
            {
                // TryGetValue leaves finish null on a miss, hence the null check.
                finishes.TryGetValue(p.FinishId, out var finish);
                if (finish != null)
                    list.Add(finish);
            }

            // In this class IsPartEditable is set to true only in create mode, so edit mode never
            // overrides the loaded finish here. In create mode a single match such as [X] is
            // selected automatically.
            if (list.Count == 1 && IsPartEditable)
            {
                MiscPart.Finish = list[0];
            }
        }

        return list;
    }

    /// <summary>
    /// Prefers the job cache model's own part, falls back to the merged Parts list, and returns
    /// null when neither has the number.
    /// </summary>
    internal Part FindPart(string partNumber)
    {
        var jobPart = _appService.JobDataCache.Model.Parts.FirstOrDefault((p) => p.PartNumber == partNumber);
        if (jobPart == null)
        {
            jobPart = Parts.FirstOrDefault((p) => p.PartNumber == partNumber);
        }
        return jobPart;
    }
}
