/*
 * Drives a view that either creates a job or copies an existing job to another vendor. Navigation
 * passes in a NewJobNavigationRequest, and OnNavigatedTo loads the vendors sorted by name and
 * builds a NewJobWrapper, blank when no job id arrives and prepared for copying otherwise.
 * Choosing a vendor loads that vendor's finishes and preselects one. Save stays disabled until
 * there is a name of at least three characters, a vendor and a finish. Saving then either fills
 * the job model with team, dataset, markup and labor defaults and creates the job, or asks the API
 * to copy the old job, and hands the new job id back to the window manager.
 */
using CalvaVex.MVVM.Dialogs;
using devDept.Eyeshot.Translators;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using FendeVio.Api.Models;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.Modules.Main.UI.VendorList;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Jobs;

/// <summary>
/// Carries the user into the new-job view and, for a copy, the source job id and a proposed name;
/// both constructors set Mode to Edit.
/// </summary>
public class NewJobNavigationRequest
{
    /// <summary>
    /// Request for a brand-new job; JobId stays null, which OnNavigatedTo reads as create rather
    /// than copy.
    /// </summary>
    public NewJobNavigationRequest(User user)
    {
        User = user ?? throw new ArgumentNullException();
        Mode = ModificationMode.Edit;
    }

    /// <summary>
    /// Request to copy job jobId; OnNavigatedTo sees the non-null JobId and opens the view as a
    /// copy, with suggestedName as the initial name.
    /// </summary>
    public NewJobNavigationRequest(User user, string jobId, string? suggestedName = null)
    {
        User = user ?? throw new ArgumentNullException();
        JobId = jobId ?? throw new ArgumentNullException(nameof(jobId));
        SuggestedName = suggestedName;
        Mode = ModificationMode.Edit;
    }

    public User User { get; }
    public string? JobId { get; }
    public string? SuggestedName { get; }
    public ModificationMode Mode { get; }
}

public class NewJobViewModel : BindableBase, IWindowManagerAware, INavigationAware, IRegionManagerAware
{
    /// <summary>
    /// Filled in by ApplyDefaultsAndUserHeadingData and attached to the job model, so it only
    /// affects the create path of Save.
    /// </summary>
    public MarkupSummary MarkupSummary { get; set; } = new();
    private readonly IWindowNavigationService _navigationService;
    private readonly IAppService _appService;
    private readonly IMessageDialog _messageDialog;
    private readonly IEventAggregator _eventAggregator;
    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;
    private readonly IUserSettingsService _userSettingsService;
    private VendorViewModel? _selectedVendor;
    private ObservableCollection<VendorViewModel>? _vendors;
    private string? _title;
    private string? _creatButtonText;
    private bool _hasJobLock;
    private bool _isBusy;
    private User _user;
    private NewJobWrapper _newJob;
    private List<Finish>? _finishes;
    private DelegateCommand _cancelCommand;
    private DelegateCommand _saveCommand;

    public NewJobViewModel(IWindowNavigationService navigationService, IAppService? appService, IMessageDialog messageDialog, IEventAggregator eventAggregator, IApiClient apiClient, IErrorLogger errorLogger, IUserSettingsService userSettingsService)
    {
        _navigationService = navigationService;
        _appService = appService;
        _messageDialog = messageDialog;
        _eventAggregator = eventAggregator;
        _apiClient = apiClient;
        _errorLogger = errorLogger;
        _userSettingsService = userSettingsService;

        _title = "Add New Job";

        // Both must be assigned through their public setters before Cancel or Save run, since
        // those call WindowManager; null! only satisfies nullable analysis until then.
        RegionManager = null!;
        WindowManager = null!;
    }

    public VendorViewModel? SelectedVendor
    {
        get => _selectedVendor;
        set
        {
            SetProperty(ref _selectedVendor, value);
            // SelectedVendor may only be set after OnNavigatedTo has built NewJob, because the
            // vendor id is written into the wrapper here.
            if (NewJob == null) throw new InvalidOperationException("Cannot set SelectedVendor before initializing the NewJobWrapper for the view");
            NewJob.VendorId = _selectedVendor!.Id;
            // This call is fire-and-forget, so the finish list and FinishId change after the
            // setter returns; the resulting FinishId change refreshes SaveCommand again through
            // the NewJob.PropertyChanged subscription.
            SelectedVendorChanged();
            SaveCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Reloads the finish list whenever the vendor changes; because it is async void, any failure,
    /// including a null vendor, is logged by Catch2 and not passed to the setter.
    /// </summary>
    private async void SelectedVendorChanged()
    {
        try
        {
            if (SelectedVendor == null) throw new InvalidOperationException("SelectedVendor is null");
            var finishes = await _apiClient.Finishes.GetAllByVendorIdAsync(SelectedVendor.Id);
            // Sorting by name decides the default finish: with finishes named Satin and Anodized,
            // Anodized sorts first and its Id is preselected below.
            finishes.Sort((f1, f2) => f1.Name.CompareTo(f2.Name));
            Finishes = finishes;
            // With no finishes for the vendor, FinishId is cleared so no finish from another
            // vendor remains selected.
            if (NewJob != null && Finishes.Count() > 0)
            {
                NewJob.FinishId = Finishes.First().Id;
                // The model keeps the vendor's whole finish list next to the selected id.
                NewJob.Model.Finishes = finishes;
            }
            else if (NewJob != null)
            {
                NewJob.FinishId = null;
            }

        }
        catch (Exception e)
        {
            _errorLogger.Catch2(e);
        }

    }

    public ObservableCollection<VendorViewModel>? Vendors
    {
        get => _vendors;
        set => SetProperty(ref _vendors, value);
    }

    public IRegionManager RegionManager { get; set; }
    public IWindowManager WindowManager { get; set; }
    public ModificationMode Mode { get; set; }

    public string? Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public string? CreatButtonText
    {
        get => _creatButtonText;
        set => SetProperty(ref _creatButtonText, value);
    }

    public bool HasJobLock
    {
        get => _hasJobLock;
        set => SetProperty(ref _hasJobLock, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public User User
    {
        get => _user;
        set => SetProperty(ref _user, value);
    }

    public NewJobWrapper NewJob
    {
        get => _newJob;
        set
        {
            // Detaching from the previous wrapper before the swap means only the current wrapper's
            // edits refresh SaveCommand.
            if (_newJob != null) _newJob.PropertyChanged -= OnAddElevationFieldsChanged;
            SetProperty(ref _newJob, value);
            SaveCommand.RaiseCanExecuteChanged();
            if (_newJob != null) _newJob.PropertyChanged += OnAddElevationFieldsChanged;
        }
    }

    public List<Finish>? Finishes
    {
        get => _finishes;
        set => SetProperty(ref _finishes, value);
    }

    /// <summary>
    /// A non-null value puts Save on the copy path, which calls CopyToVendorAsync with this id
    /// instead of creating a job.
    /// </summary>
    public string? CopyToVendorOldJobId { get; set; }

    /// <summary>
    /// Prism calls this on arrival with a NewJobNavigationRequest under the parameter key request;
    /// any failure here, such as a missing or wrongly typed request, is caught and logged.
    /// </summary>
    public async void OnNavigatedTo(NavigationContext context)
    {
        try
        {
            IsBusy = true;
            var request = (NewJobNavigationRequest)context.Parameters["request"];
            this.User = request.User;
            this.Mode = request.Mode;
            // Each vendor is wrapped and the list is sorted by name before it is published to the
            // view.
            var vendors = (await _apiClient.Vendors.GetAllAsync()).Select(v => new VendorViewModel(v)).OrderBy(vendor => vendor.Name).ToList();
            Vendors = new ObservableCollection<VendorViewModel>(vendors);

            var editorSettings = _userSettingsService.RoamingUserSettings.EditorSettings;
            // Edit mode with no job id prepares a blank job, and with a job id it prepares a copy
            // under the suggested name. Any other mode always copies and needs a job id.
            if (request.Mode == ModificationMode.Edit)
            {
                if (request.JobId == null)
                {
                    InitializeForNewJob(editorSettings);
                }
                else
                {
                    CopyToVendorOldJobId = request.JobId;
                    NewJob = new NewJobWrapper(editorSettings);
                    NewJob.Name = request.SuggestedName;
                    // The dataset id comes from the Dataset default header of the shared
                    // HttpClient; HttpHeaders.GetValues throws InvalidOperationException when that
                    // header is absent, and the catch below logs it.
                    NewJob.Model.DatasetId = _apiClient.HttpClient.DefaultRequestHeaders.GetValues("Dataset").First();
                    Title = "Copy to Vendor";
                    CreatButtonText = "Copy";
                }
            }
            else
            {
                if (request.JobId == null) throw new InvalidOperationException("Cannot call open the New Job view in Copy mode without a jobId");
                CopyToVendorOldJobId = request.JobId;
                NewJob = new NewJobWrapper(editorSettings);
                // Unlike the Edit-mode copy, the name starts empty, so Save stays disabled until
                // the user types one.
                NewJob.Name = String.Empty;
                NewJob.Model.DatasetId = _apiClient.HttpClient.DefaultRequestHeaders.GetValues("Dataset").First();
                Title = "Copy to Vendor";
                CreatButtonText = "Copy";
            }
        }
        catch (Exception e)
        {
            _errorLogger.Catch2(e);
        }
        finally
        {
            // Cleared even after a failure, so the view never stays in its busy state.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Builds a blank job that carries the user's editor settings and the current dataset id.
    /// ClearErrors runs after the empty Name assignment has already gone through validation.
    /// </summary>
    private void InitializeForNewJob(EditorSettings editorSettings)
    {
        NewJob = new NewJobWrapper(editorSettings);
        NewJob.Name = String.Empty;
        NewJob.Model.DatasetId = _apiClient.HttpClient.DefaultRequestHeaders.GetValues("Dataset").First();
        CreatButtonText = "Create";
        Title = "New Job";
        NewJob.ClearErrors();
    }

    /// <summary>
    /// Returning true lets Prism reuse this instance for each navigation to the view instead of
    /// creating a new one.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext context)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext context)
    {
    }

    /// <summary>
    /// Cancel leaves without saving by going back through the window manager with no result.
    /// </summary>
    public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

    void Cancel()
    {
        WindowManager.GoBack();
    }

    public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save, CanSave));

    /// <summary>
    /// Covers only part of the name rule: with Name "AB" the command is disabled, and with "ABC"
    /// plus a chosen vendor and finish it is enabled. The 75-character maximum is left to Validate
    /// in Save.
    /// </summary>
    private bool CanSave()
    {
        if (NewJob != null
            && !String.IsNullOrEmpty(NewJob.Name) && NewJob.Name.Length >= 3
            && SelectedVendor?.Id != null
            && NewJob.FinishId != null)
            return true;
        return false;
    }

    /// <summary>
    /// Runs from SaveCommand; every exception is caught and logged, and IsBusy is cleared in
    /// finally.
    /// </summary>
    private async void Save()
    {
        try
        {
            if (_appService.Dataset == null) throw new InvalidOperationException("_appService.Dataset is null");
            if (Finishes == null) throw new InvalidOperationException("Finishes is null");
            var selectedVendor = SelectedVendor ?? throw new InvalidOperationException("SelectedVendor is null");
            // A failed Validate returns before IsBusy is set, leaving the form open with its
            // validation errors.
            if (NewJob == null || !NewJob.Validate()) {return;}

            IsBusy = true;
            // Edit mode creates or copies; any other mode is handled only as a copy, which is how
            // navigation opens it.
            if (Mode != ModificationMode.Edit && CopyToVendorOldJobId == null) throw new NotImplementedException("View is only capable of creating new jobs or copying a job to another vendor.");
            if (CopyToVendorOldJobId == null)
            {
                var datasetName = _appService.Dataset;
                // First needs FinishId to be one of the loaded finishes, which
                // SelectedVendorChanged keeps in step when the vendor changes.
                NewJob.Model.FinishName = Finishes.First(f => f.Id == NewJob.FinishId).Name;
                NewJob.Model.Finish = Finishes.First(f => f.Id == NewJob.FinishId);
                NewJob.Model.Finishes = Finishes;
                // Estimator must be set before ApplyDefaultsAndUserHeadingData runs, because that
                // method copies it into the markup summary.
                NewJob.Model.Estimator = Thread.CurrentPrincipal?.Identity?.Name;
                // The full vendor is fetched because ApplyDefaultsAndUserHeadingData requires
                // Model.Vendor and reads its currency code and metric flag.
                var vendor = await _apiClient.Vendors.GetByIdAsync(selectedVendor.Id);
                NewJob.Model.Vendor = vendor;
                NewJob.Model.CompanyName = datasetName?.CompanyName;
                var team = await _userSettingsService.GetTeamWbpSettingsAsync();
                // Without team settings the job falls back to a 0.125 blade thickness, no extra
                // length for raked or arched cuts, and the DoorFrame filler rule.
                NewJob.Model.SawBladeThickness = team?.SawBladeThickness ?? 0.125;
                NewJob.Model.LengthAddForRakedCuts = team?.LengthAddForRakedCuts ?? 0;
                NewJob.Model.LengthAddForArchedCuts = team?.LengthAddForArchedCuts ?? 0;
                NewJob.Model.BulkheadFillerRuleSource = team?.BulkheadFillerRuleSource ?? BulkheadFillerRuleSource.DoorFrame;
                var defaultHeaderLayoutName =
                    _userSettingsService.RoamingUserSettings?.ReportSettings?.DefaultHeaderLayoutName;
                NewJob.Model.ReportHeaderMapping =
                    ReportHeaderLayoutDefaults.ResolveForNewJob(team, defaultHeaderLayoutName);
                NewJob.Model.CustomGlassTypes = await _apiClient.GlassTypes.GetAllAsync();
                await ApplyDefaultsAndUserHeadingData(MarkupSummary);

                // Only the new id is taken from the response. It is stored on the local model and
                // passed to the window manager as the result.
                var job = await _apiClient.Jobs.CreateAsync(NewJob.Model);
                NewJob.Model.Id = job.Id;
                WindowManager.GoBack(NewJob.Model.Id);
            }
            else
            {
                // The copy request carries only the old job id, the target vendor, the chosen
                // finish and the new name; none of the create-path defaults are applied here.
                var job = await _apiClient.Jobs.CopyToVendorAsync(new CopyToVendorRequest(CopyToVendorOldJobId, selectedVendor.Id, NewJob.FinishId) { Name = NewJob.Name });
                WindowManager.GoBack(job.Id);
            }

            IsBusy = false;
        }
        catch (Exception e)
        {
            _errorLogger.Catch2(e);
        }
        finally
        {
            IsBusy = false;
        }

    }

    /// <summary>
    /// Fills in the markup summary and labor configuration for a job being created. It needs
    /// NewJob.Model.Vendor and Estimator set first, which Save does. Team markup configurations
    /// take precedence over the dataset's markup defaults.
    /// </summary>
    private async Task ApplyDefaultsAndUserHeadingData(MarkupSummary markupSummary)
    {
        var settings = await _apiClient.DatasetSettings.GetAsync();
        var team = await _userSettingsService.GetTeamWbpSettingsAsync();
        var datasetName = _appService.Dataset ?? throw new InvalidOperationException("Dataset is null");

        if (NewJob == null) throw new InvalidOperationException("NewJob is null");
        if (NewJob.Model.Vendor == null)
            throw new InvalidOperationException("NewJob.Model.Vendor is null");

        // When EnsureSeeded reports that it changed the team settings, the team settings are
        // saved. The dataset markup defaults are then rebuilt from the team's default
        // configuration and saved as well.
        if (team != null &&
            MarkupConfigurationDefaults.EnsureSeeded(team, settings.MarkupDefaults))
        {
            await _userSettingsService.UpdateTeamWbpSettingsAsync(team);
            settings.MarkupDefaults = MarkupConfigurationDefaults.ToMarkupDefaults(
                MarkupConfigurationDefaults.GetDefault(team));
            await _apiClient.DatasetSettings.UpdateAsync(settings);
        }

        // A team with at least one markup configuration supplies the rates through its default
        // configuration; otherwise every rate, note and exclusion is copied from the dataset
        // defaults.
        if (team?.MarkupConfigurations != null && team.MarkupConfigurations.Count > 0)
        {
            var structureLine = MarkupConfigurationDefaults.GetDefault(team);
            MarkupConfigurationDefaults.ApplyTo(structureLine, markupSummary);
            markupSummary.Title = "Job Estimate";
        }
        else
        {
            var md = settings.MarkupDefaults;
            markupSummary.Title = "Job Estimate";
            markupSummary.MaterialTaxRate = md.MaterialTax;
            markupSummary.OutsideCostsTaxRate = md.OutsideCostsTax;
            markupSummary.LaborTaxRate = md.LaborTax;
            markupSummary.SurchargeTaxRate = md.SurchargeTax;
            markupSummary.MetalAndMiscMarkupRate = md.MetalAndMiscMarkupRate;
            markupSummary.GlassMarkupRate = md.GlassMarkupRate;
            markupSummary.OutsideCostsMarkupRate = md.OutsideCostsMarkupRate;
            markupSummary.LaborMarkupRate = md.LaborMarkupRate;
            markupSummary.MetalSurchargeRate = md.MetalSurchargeRate;
            markupSummary.GlassSurchargeRate = md.GlassSurchargeRate;
            markupSummary.Notes = md.Notes;
            markupSummary.Exclusions = md.Exclusions;
            markupSummary.SectionsBid = md.SectionsBid;
        }
        markupSummary.CompanyName = datasetName.CompanyName;
        markupSummary.EstimatorName = NewJob.Model.Estimator;
        // The email is the value of the first claim of type email, or null when there is none; the
        // cast throws if the current principal is not a ClaimsPrincipal.
        var email = ((ClaimsPrincipal)(Thread.CurrentPrincipal ?? throw new NullReferenceException("CurrentPrincipal is null"))).Claims.FirstOrDefault(c => c.Type == "email")?.Value;
        markupSummary.EstimatorEmail = email;
        NewJob.Model.MarkupSummary = markupSummary;

        var vendor = NewJob.Model.Vendor;
        LaborSettings laborSettings;
        try
        {
            // Default labor settings are looked up by the vendor's currency and unit system.
            laborSettings = await _apiClient.DefaultLaborSettings.GetByLocaleAsync(vendor.CurrencyCode, vendor.IsMetric);
        }
        catch (ApiException exception)
        {
            // A 204 status means no default exists for that locale, so an empty configuration with
            // a null Id is built for the vendor's currency, units and this dataset.
            if (exception.StatusCode == 204)
            {
                laborSettings = new LaborSettings()
                    {Currency = vendor.CurrencyCode, IsMetric = vendor.IsMetric, DatasetId = datasetName.Id, Id = null};
            }
            else
            {
                // Any other API error is wrapped and rethrown, which stops the create in Save
                // before CreateAsync.
                throw new Exception(
                    "Unexpected response from server while fetching the default job labor configuration.", exception);
            }
        }

        NewJob.Model.LaborConfiguration = laborSettings;
    }

    /// <summary>
    /// Only the properties that CanSave depends on trigger a re-query of the command; other wrapper
    /// changes are ignored.
    /// </summary>
    void OnAddElevationFieldsChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(NewJob.Name) || e.PropertyName == nameof(NewJob.FinishId) || e.PropertyName == nameof(NewJob.VendorId))
        {
            SaveCommand.RaiseCanExecuteChanged();
        }
    }
}

/// <summary>
/// Binds the new-job form to a Job model: each property setter writes straight to Model, raises
/// change notification and validates that one property.
/// </summary>
public class NewJobWrapper : ValidatableBindableBase
{
    public NewJobWrapper(EditorSettings editorSettings) : this(new Job(), editorSettings)
    {
    }

    public NewJobWrapper(Job job, EditorSettings editorSettings)
    {
        Model = job ?? throw new ArgumentNullException(nameof(job));
        // The user's auto-splice editor preferences are copied into the job settings when the
        // wrapper is constructed.
        Model.Settings.DoNotAskAgainAutoSplice = editorSettings.DoNotAskAgainAutoSplice;
        Model.Settings.AutoSpliceAtLength = editorSettings.AutoSpliceAtLength;
    }

    public Job Model { get; set; }

    public string? FinishId
    {
        get => Model.FinishId;
        set
        {
            Model.FinishId = value;
            RaisePropertyChanged();
            // CanSave, not a validation attribute, is what requires a finish and a vendor before
            // saving.
            ValidateProperty(nameof(FinishId), value);
        }
    }

    public string? VendorId
    {
        get => Model.VendorId;
        set
        {
            Model.VendorId = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(VendorId), value);
        }
    }

    /// <summary>
    /// Validation accepts names of 3 to 75 characters and rejects null or empty names.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessage = "A job name is required.")]
    [StringLength(75, MinimumLength = 3, ErrorMessage = "Job name must be more than 3 characters.")]
    public string? Name
    {
        get => Model.Name;
        set
        {
            Model.Name = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Name), value);
        }
    }

    public string? Estimator
    {
        get => Model.Estimator;
        set
        {
            Model.Estimator = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Estimator), value);
        }
    }
}
