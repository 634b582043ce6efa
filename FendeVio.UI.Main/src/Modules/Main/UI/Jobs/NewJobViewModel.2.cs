/*
 * Drives the view that either creates a job or copies an existing job to another vendor.
 * OnNavigatedTo reads a NewJobNavigationRequest, loads vendors sorted by name and builds a fresh
 * NewJobWrapper; choosing a vendor then fetches that vendor's finishes and preselects the first
 * one. The Save command is enabled only while the wrapper has a name of at least three characters,
 * a vendor is chosen and a finish is set, and it is re-evaluated whenever those wrapper properties
 * change. Saving either assembles a full job model from team settings, dataset defaults and API
 * data and creates it, or asks the API to copy the source job, then navigates back with the
 * resulting job id.
 */
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Events;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.Modules.Main.UI.VendorList;
using FendeVio.Modules.Main.UI.Viewport;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Jobs
{
    public class NewJobViewModel : BindableBase, IWindowManagerAware, INavigationAware, IRegionManagerAware
    {
        private readonly IWindowNavigationService _navigationService;
        private readonly IAppService _appService;
        private readonly IMessageDialog _messageDialog;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IUserSettingsService _userSettingsService;

        private VendorViewModel _selectedVendor;
        private ObservableCollection<VendorViewModel> _vendors;
        private string _title;
        private string _creatButtonText;
        private bool _hasJobLock;
        private bool _isBusy;
        private User _user;
        private NewJobWrapper _newJob;
        private List<Finish> _finishes;

        public MarkupSummary MarkupSummary { get; set; } = new MarkupSummary();

        public NewJobViewModel
            (IWindowNavigationService navigationService, IAppService appService, IMessageDialog messageDialog, IEventAggregator eventAggregator, IApiClient apiClient,
                IErrorLogger errorLogger, IUserSettingsService userSettingsService)
        {
            _navigationService = navigationService;
            _appService = appService;
            _messageDialog = messageDialog;
            _eventAggregator = eventAggregator;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _userSettingsService = userSettingsService;
            _title = "Add New Job";
            RegionManager = null; //Setting equal to null to satisfy the IRegionManageAware so its not set prematurely
            WindowManager = null; //Setting equal to null to satisfy the IRegionManageAware so its not set prematurely
        }

        #region NewJobView Properties

        /// <summary>
        /// Vendor picked in the view; each assignment also drives the wrapper's vendor id and the
        /// finish list.
        /// </summary>
        public VendorViewModel SelectedVendor
        {
            get { return _selectedVendor; }
            set
            {
                // The value is stored before the NewJob check, so the exception below leaves the
                // new vendor selected but not copied into the wrapper.
                SetProperty(ref _selectedVendor, value);
                if (NewJob == null)
                    throw new InvalidOperationException($"Cannot set {nameof(SelectedVendor)} before initializing the {nameof(NewJobWrapper)} for the view");
                
                NewJob.VendorId = _selectedVendor.Id;
                // Starts an async void load and does not wait for it; the finish list and FinishId
                // arrive later, and the wrapper's FinishId change notification re-evaluates Save
                // at that point.
                SelectedVendorChanged();

                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Loads the selected vendor's finishes, sorted by name with culture-aware string
        /// comparison. Failures, including a null vendor, are logged here instead of reaching the
        /// setter.
        /// </summary>
        private async void SelectedVendorChanged()
        {
            try
            {
                if (SelectedVendor == null)
                    throw new InvalidOperationException($"{nameof(SelectedVendor)} is null");

                var finishes = await _apiClient.Finishes.GetAllByVendorIdAsync(SelectedVendor.Id);
                finishes.Sort((f1, f2) => f1.Name.CompareTo(f2.Name));
                Finishes = finishes;
                
                // A vendor with no finishes clears FinishId, which keeps Save disabled until one
                // is chosen.
                if (NewJob != null && Finishes.Count() > 0)
                {
                    // Goes through the wrapper setter, so it raises FinishId changed and
                    // OnAddElevationFieldsChanged re-queries CanSave.
                    NewJob.FinishId = Finishes.First().Id;
                    NewJob.Model.Finishes = finishes;
                }
                else if (NewJob != null)
                {
                    NewJob.FinishId = null;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public ObservableCollection<VendorViewModel> Vendors
        {
            get { return _vendors; }
            set { SetProperty(ref _vendors, value); }
        }

        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }

        public ModificationMode Mode { get; set; }
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string CreatButtonText
        {
            get { return _creatButtonText; }
            set { SetProperty(ref _creatButtonText, value); }
        }

        public bool HasJobLock
        {
            get { return _hasJobLock; }
            set { SetProperty(ref _hasJobLock, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public User User
        {
            get { return _user; }
            set { SetProperty(ref _user, value); }
        }

        /// <summary>
        /// Swaps the wrapper while moving the PropertyChanged subscription, so a replaced wrapper
        /// stops re-evaluating Save and the new one starts.
        /// </summary>
        public NewJobWrapper NewJob
        {
            get { return _newJob; }
            set
            {
                if (_newJob != null)
                {
					_newJob.PropertyChanged -= OnAddElevationFieldsChanged;
                }
                
                SetProperty(ref _newJob, value);
                SaveCommand.RaiseCanExecuteChanged();

                if (_newJob != null)
				{
					_newJob.PropertyChanged += OnAddElevationFieldsChanged;
				}
            }
        }
        public List<Finish> Finishes
        {
            get { return _finishes; }
            set { SetProperty(ref _finishes, value); }
        }

        /// <summary>
        /// Source job id for a copy; when it is non-null, Save copies that job instead of creating
        /// a new one.
        /// </summary>
        public string CopyToVendorOldJobId { get; set; }

        #endregion

        #region INavigationAware

        /// <summary>
        /// Rebuilds all view state from the request on every navigation. It is async void, so
        /// IsBusy marks the load and any failure is logged instead of thrown to the caller.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext context)
        {
            try
            {
                IsBusy = true;

                // The caller must pass a NewJobNavigationRequest under the "request" key.
                var request = (NewJobNavigationRequest)context.Parameters["request"];

                User = request.User;
                Mode = request.Mode;

                var listUnsorted = (await _apiClient.Vendors.GetAllAsync()).Select(v => new VendorViewModel(v));
                var list = listUnsorted.OrderBy(vendor => vendor.Name).ToList();
                Vendors = new ObservableCollection<VendorViewModel>(list);

                // Passed into every new wrapper so the job starts with the user's auto-splice
                // settings.
                var editorSettings = _userSettingsService.RoamingUserSettings.EditorSettings;

                switch (request.Mode)
                {
                    case ModificationMode.Create:
                    {
                        // In Create mode a missing job id means a fresh job; a present one means
                        // copying that job under the suggested name.
                        if (request.JobId == null)
                        {
                            InitializeForNewJob(editorSettings);
                        }
                        else
                        {
                            CopyToVendorOldJobId = request.JobId;
                            // DatasetId is the first value of the client's "Dataset" default
                            // header; HttpHeaders.GetValues throws if that header is missing, and
                            // the catch below logs it.
                            NewJob = new NewJobWrapper(editorSettings)
                            {
                                Name = request.SuggestedName,
                                Model = { DatasetId = _apiClient.HttpClient.DefaultRequestHeaders.GetValues("Dataset").First() }
                            };

                            Title = "Copy to Vendor";
                            CreatButtonText = "Copy";
                        }
                        break;
                    }

                    default:
                    {
                        // Modes other than Create can only copy, so they need a source job id.
                        if (request.JobId == null)
                            throw new InvalidOperationException("Cannot call open the New Job view in Copy mode without a jobId");
                        CopyToVendorOldJobId = request.JobId;
                        NewJob = new NewJobWrapper(editorSettings)
                        {
                            Name = string.Empty,
                            Model = { DatasetId = _apiClient.HttpClient.DefaultRequestHeaders.GetValues("Dataset").First() }
                        };

                        Title = "Copy to Vendor";
                        CreatButtonText = "Copy";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Prepares the form for a brand-new job with an empty name and Create wording.
        /// </summary>
        private void InitializeForNewJob(EditorSettings editorSettings)
        {
            NewJob = new NewJobWrapper(editorSettings)
            {
                Name = string.Empty,
                Model = { DatasetId = _apiClient.HttpClient.DefaultRequestHeaders.GetValues("Dataset").First() }
            };
            CreatButtonText = "Create";
            Title = "New Job";

            // Assigning the empty Name ran validation through its setter; clearing the errors lets
            // the form open without a message before the user types anything.
            NewJob.ClearErrors();
        }

        public bool IsNavigationTarget(NavigationContext context)
        {
            // Prism reuses this instance for every navigation to the view, which is why
            // OnNavigatedTo resets the wrapper and titles each time.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext context)
        {
        }
        #endregion

        #region Commands

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        private void Cancel()
        {
            WindowManager.GoBack();
        }

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save, CanSave));

        /// <summary>
        /// A quick check for the button. It mirrors the Name minimum length, so "Ab" keeps Save
        /// disabled, but leaves the 75-character maximum to full validation in Save.
        /// </summary>
        private bool CanSave()
        {
            return NewJob != null
                && !string.IsNullOrEmpty(NewJob.Name)
                && NewJob.Name.Length >= 3
                && SelectedVendor?.Id != null
                && NewJob.FinishId != null;
        }


        /// <summary>
        /// Precondition failures throw into the catch and are logged. A null wrapper or failed
        /// validation returns quietly before IsBusy is set.
        /// </summary>
        private async void Save()
        {
            try
            {
                if (_appService.Dataset == null)
                    throw new InvalidOperationException("_appService.Dataset is null");

                if (Finishes == null)
                    throw new InvalidOperationException($"{nameof(Finishes)} is null");

                var vendor = SelectedVendor ?? throw new InvalidOperationException($"{nameof(SelectedVendor)} is null");

                if (NewJob == null)
                    return;

                if (!NewJob.Validate())
                    return;
                IsBusy = true;

                switch (Mode)
                {
                    // Add without a source id is a fresh job; the case below, any mode with a
                    // source id, is a copy.
                    case ModificationMode.Create when CopyToVendorOldJobId == null:
                        {
                            var account = _appService.Dataset;
                            // First throws if the chosen finish id is not in the loaded list; the
                            // catch logs that case.
                            NewJob.Model.FinishName = Finishes.First(f => f.Id == NewJob.FinishId).Name;
                            NewJob.Model.Finish = Finishes.First(f => f.Id == NewJob.FinishId);
                            NewJob.Model.Finishes = Finishes;
                            // The estimator is the current thread principal's identity name, or
                            // null when there is none.
                            NewJob.Model.Estimator = Thread.CurrentPrincipal?.Identity?.Name;
                            // The full vendor record is fetched because
                            // ApplyDefaultsAndUserHeadingData needs its currency code and metric
                            // flag.
                            NewJob.Model.Vendor = await _apiClient.Vendors.GetByIdAsync(vendor.Id);
                            NewJob.Model.CompanyName = account?.CompanyName;
                            var teamSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
                            // Without team settings, blade thickness falls back to 0.125 and both
                            // cut length additions fall back to 0.
                            NewJob.Model.SawBladeThickness = teamSettings?.SawBladeThickness ?? 0.125;
                            NewJob.Model.LengthAddForRakedCuts = teamSettings?.LengthAddForRakedCuts ?? 0;
                            NewJob.Model.LengthAddForArchedCuts = teamSettings?.LengthAddForArchedCuts ?? 0;
                            var userPrefs = _userSettingsService.RoamingUserSettings;
                            var headerLayoutName = userPrefs?.ReportSettings?.DefaultHeaderLayoutName;
                            // The report header mapping is resolved from the team settings and the
                            // user's default header layout name; either may be null.
                            NewJob.Model.ReportHeaderMapping = ReportHeaderLayoutDefaults.ResolveForNewJob(teamSettings, headerLayoutName);

                            NewJob.Model.CustomGlassTypes = await _apiClient.GlassTypes.GetAllAsync();
                            // Must run after Vendor and Estimator are set: it throws on a null
                            // Vendor and copies Estimator into the markup summary.
                            await ApplyDefaultsAndUserHeadingData(MarkupSummary);
                            // The server assigns the id; it is copied back onto the model and
                            // returned to the previous view through GoBack.
                            var job = await _apiClient.Jobs.CreateAsync(NewJob.Model);
                            NewJob.Model.Id = job.Id;
                            WindowManager.GoBack(NewJob.Model.Id);
                            break;
                        }
                    case ModificationMode _ when CopyToVendorOldJobId != null:
                        {
                            // The copy happens on the server; only the source id, target vendor,
                            // finish and new name are sent.
                            var job = await _apiClient.Jobs.CopyToVendorAsync(new CopyToVendorRequest(CopyToVendorOldJobId, vendor.Id, NewJob.FinishId) { Name = NewJob.Name });
                            WindowManager.GoBack(job.Id);
                            break;
                        }
                    default:
                        // Reached when Mode is not Create and there is no source job id.
                        throw new NotImplementedException("View is only capable of creating new jobs or copying a job to another vendor.");
                }
                
                IsBusy = false;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fills the markup summary and labor configuration on NewJob.Model. Needs a dataset
        /// account, a wrapper and a vendor on the model, and throws otherwise. Also reads the
        /// current principal for the estimator's email.
        /// </summary>
        private async Task ApplyDefaultsAndUserHeadingData(MarkupSummary markupSummary)
        {
            var settings = await _apiClient.DatasetSettings.GetAsync();
            var team = await _userSettingsService.GetTeamWbpSettingsAsync();
            var account = _appService.Dataset ?? throw new InvalidOperationException($"{nameof(_appService.Dataset)} is null");
            if (NewJob == null)
            {
                throw new InvalidOperationException($"{nameof(NewJob)} is null");
            }
            if (NewJob.Model.Vendor == null)
            {
                throw new InvalidOperationException($"{nameof(NewJob)}.{nameof(NewJob.Model)}.{nameof(NewJob.Model.Vendor)} is null");
            }

            // When EnsureSeeded reports a change to the team settings, those settings are saved,
            // and the default configuration's values are written back as the dataset's markup
            // defaults.
            if (team != null && MarkupConfigurationDefaults.EnsureSeeded(team, settings.MarkupDefaults))
            {
                await _userSettingsService.UpdateTeamWbpSettingsAsync(team);
                settings.MarkupDefaults = MarkupConfigurationDefaults.ToMarkupDefaults(
                    MarkupConfigurationDefaults.GetDefault(team));
                await _apiClient.DatasetSettings.UpdateAsync(settings);
            }

            // Team markup configurations take precedence; the dataset-level defaults are used only
            // when the team has none.
            if (team?.MarkupConfigurations != null && team.MarkupConfigurations.Count > 0)
            {
                var defaultConfig = MarkupConfigurationDefaults.GetDefault(team);
                MarkupConfigurationDefaults.ApplyTo(defaultConfig, markupSummary);
                markupSummary.Title = "Job Estimate";
            }
            else
            {
                var defaults = settings.MarkupDefaults;
                markupSummary.Title = "Job Estimate";
                markupSummary.MaterialTaxRate = defaults.MaterialTax;
                markupSummary.OutsideCostsTaxRate = defaults.OutsideCostsTax;
                markupSummary.LaborTaxRate = defaults.LaborTax;
                markupSummary.SurchargeTaxRate = defaults.SurchargeTax;
                markupSummary.MetalAndMiscMarkupRate = defaults.MetalAndMiscMarkupRate;
                markupSummary.GlassMarkupRate = defaults.GlassMarkupRate;
                markupSummary.OutsideCostsMarkupRate = defaults.OutsideCostsMarkupRate;
                markupSummary.LaborMarkupRate = defaults.LaborMarkupRate;
                markupSummary.MetalSurchargeRate = defaults.MetalSurchargeRate;
                markupSummary.GlassSurchargeRate = defaults.GlassSurchargeRate;
                markupSummary.Notes = defaults.Notes;
                markupSummary.Exclusions = defaults.Exclusions;
                markupSummary.SectionsBid = defaults.SectionsBid;
            }

            markupSummary.CompanyName = account.CompanyName;
            markupSummary.EstimatorName = NewJob.Model.Estimator;
            // The principal must be a ClaimsPrincipal; the cast throws for any other principal
            // type.
            var principal = (ClaimsPrincipal)(Thread.CurrentPrincipal ?? throw new NullReferenceException($"{nameof(Thread.CurrentPrincipal)} is null"));

            // The email comes from the first "email" claim and is null when that claim is missing.
            var email = principal.Claims.FirstOrDefault(c => c.Type == "email")?.Value;
            markupSummary.EstimatorEmail = email;

            NewJob.Model.MarkupSummary = markupSummary;
            LaborSettings laborSettings;
            var vendor = NewJob.Model.Vendor;
            try
            {
                // Default labor settings are looked up by the vendor's currency and metric flag.
                laborSettings = await _apiClient.DefaultLaborSettings.GetByLocaleAsync(vendor.CurrencyCode, vendor.IsMetric);
            }
            catch (ApiException e)
            {
                // A 204 response means no default exists for that locale, so a blank configuration
                // for that currency, unit system and dataset is built with no id; any other API
                // error is rethrown wrapped.
                if (e.StatusCode == 204)
                {
                    laborSettings = new LaborSettings() { Currency = vendor.CurrencyCode, IsMetric = vendor.IsMetric, DatasetId = account.Id, Id = null! };
                }
                else
                {
                    throw new Exception("Unexpected response from server while fetching the default job labor configuration.", e);
                }
            }
            NewJob.Model.LaborConfiguration = laborSettings;
        }

		/// <summary>
		/// Re-queries CanSave only for the wrapper properties that can change its result.
		/// </summary>
		private void OnAddElevationFieldsChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(NewJobWrapper.Name)
			    || e.PropertyName == nameof(NewJobWrapper.FinishId)
			    || e.PropertyName == nameof(NewJobWrapper.VendorId))
			{
				SaveCommand.RaiseCanExecuteChanged();
			}
		}

		#endregion
	}
}
