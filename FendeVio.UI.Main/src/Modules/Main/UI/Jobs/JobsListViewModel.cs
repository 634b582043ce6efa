/*
 * Runs the job list screen: it loads the team's job metadata and the user's pins into a bindable
 * list, keeps quick filter settings in roaming user settings, and handles job send, accept,
 * decline and cancel between linked teams. OnNavigatedTo sets IsInitilizing so the filter setters
 * don't each start a reload while saved settings are applied, then loads vendors, settings, jobs,
 * team links and transfers in that order. LoadJobsData is the shared refresh path that most
 * commands call after a server change, and a version counter lets only the newest load publish
 * results. Choosing, copying or creating a job ends with WindowManager.GoBack, passing the chosen
 * job id when there is one.
 */
using AutoMapper;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Api.Models.Notifications;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Data.Services.SignalR;
using FendeVio.Models;
using FendeVio.Models.Teams;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;


namespace FendeVio.Modules.Main.UI.Jobs
{
    public class JobsListViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        /// <summary>
        /// WindowManager is dereferenced without a null check by Cancel, Select, CopyJob,
        /// CopyToVendor, AddJob and the API-version failure path in LoadJobsData, so it has to be
        /// set before any of them run.
        /// </summary>
        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }

        private readonly IFileService _fileService;
        private readonly IMessageDialog _messageDialog;
        private readonly IApiClient _apiClient;
        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IGridSortService _gridSortService;
        private readonly IErrorLogger _errorLogger;
        private readonly IMapper _mapper;
        private readonly ITeamLinkService _teamLinkService;
        private readonly IUserPermissionsService _userPermissionsService;
        /// <summary>
        /// Deferred query over the pins from the latest applied load, filtered to the Jobs grid
        /// category; it is re-enumerated each time it is read.
        /// </summary>
        private IEnumerable<UserPin> _pinnedJobs;
        /// <summary>
        /// Unfiltered result of the most recent applied load; CreateFilterLists builds its option
        /// lists from it and AllJobsCollection starts as a copy of it.
        /// </summary>
        private List<JobListItem> _allJobsList = new List<JobListItem>();
        /// <summary>
        /// Incremented at the start of each LoadJobsData call; a load applies its results and
        /// clears IsBusy only while its own number is still the latest.
        /// </summary>
        private int _loadJobsVersion;
        public string Title { get; }
        private bool _showArchivedJobs;
        private bool _showPinnedOnly;
        private bool _showFilters;
        private string _estimatorFilter;
        private string _statusFilter;
        private int _activeQuickFilterCount;
        private string _clearFilterButtonText;

        public JobsListViewModel(IFileService fileService, IMessageDialog messageDialog, IApiClient apiClient, IAppService appService, IEventAggregator eventAggregator, IUserSettingsService userSettingsService, IGridSortService gridSortService, IErrorLogger errorLogger, IMapper mapper, ITeamLinkService teamLinkService, IUserPermissionsService userPermissionsService)
        {
            _fileService = fileService;
            _messageDialog = messageDialog;
            _apiClient = apiClient;
            _appService = appService;
            _eventAggregator = eventAggregator;
            _userSettingsService = userSettingsService;
            _gridSortService = gridSortService;
            _errorLogger = errorLogger;
            _mapper = mapper;
            _teamLinkService = teamLinkService;
            _userPermissionsService = userPermissionsService;
            Title = "Jobs List";
        }

        public User User { get; set; }
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        public ObservableCollection<JobListItem> AllJobsCollection
        {
            get { return _jobsCollection; }
            set { SetProperty(ref _jobsCollection, value); }
        }

        /// <summary>
        /// Changing this reloads because LoadJobsData passes it to the metadata request, so
        /// archived jobs come from the server rather than being filtered locally.
        /// </summary>
        public bool ShowArchivedJobs
        {
            get { return _showArchivedJobs; }
            set
            {
                SetProperty(ref _showArchivedJobs, value);

                // During OnNavigatedTo the saved settings go through these setters; the
                // IsInitilizing check stops each one from starting its own load before the single
                // explicit load.
                if (!IsInitilizing)
                    LoadJobsData();
            }
        }

        /// <summary>
        /// Like the other quick filter setters, this starts a reload on every assignment outside
        /// initialization, including assignments made by CreateFilterLists.
        /// </summary>
        public bool ShowPinnedOnly
        {
            get { return _showPinnedOnly; }
            set
            {
                SetProperty(ref _showPinnedOnly, value);

                if (!IsInitilizing)
                    LoadJobsData();
            }
        }

        public bool ShowFilters
        {
            get
            {
                return _showFilters;
            }
            set
            {
                SetProperty(ref _showFilters, value);

                if (!IsInitilizing)
                    LoadJobsData();
            }
        }

        public string EstimatorFilter
        {
            get { return _estimatorFilter; }
            set
            {
                SetProperty(ref _estimatorFilter, value);

                if (!IsInitilizing)
                    LoadJobsData();
            }
        }

        public string StatusFilter
        {
            get { return _statusFilter; }
            set
            {
                SetProperty(ref _statusFilter, value);

                if (!IsInitilizing)
                    LoadJobsData();
            }
        }

        /// <summary>
        /// The setter also rebuilds the button caption, so assigning 0 in LoadUserSettings gives
        /// "Clear 0 Filters".
        /// </summary>
        public int ActiveQuickFilterCount
        {
            get { return _activeQuickFilterCount; }
            set
            {
                SetProperty(ref _activeQuickFilterCount, value);
                ClearFilterButtonText = $"Clear {value} Filters";
            }
        }

        public string ClearFilterButtonText
        {
            get { return _clearFilterButtonText; }
            set
            {
                SetProperty(ref _clearFilterButtonText, value);
            }
        }

        /// <summary>
        /// Backing field for AllJobsCollection; LoadJobsData replaces the whole collection, while
        /// delete and archive refresh remove items from it in place.
        /// </summary>
        private ObservableCollection<JobListItem> _jobsCollection = new();
        private ObservableCollection<string> _estimators = new();
        private ObservableCollection<string> _statuses = new();
        private int _displayedResults;
        private int _totalResults;
        private bool _isBusy;
        private bool _isInitilizing;
        private bool _showTransfersView;
        private bool _showTransferCreateView;
        private bool _transfersViewIsBusy;
        private string _transfersErrorMessage;
        private TeamLink _selectedTeamLink;
        private DelegateCommand _sendJobToTeamCommand;
        private DelegateCommand _hideTransfersViewCommand;
        private DelegateCommand _showTransfersViewCommand;
        private DelegateCommand<TeamLink> _sendJobToThisTeamCommand;
        private ObservableCollection<Transfer> _receivedJobTransfers = new ObservableCollection<Transfer>();
        private ObservableCollection<Transfer> _sentJobTransfers = new ObservableCollection<Transfer>();
        private List<Vendor> _vendors;
        private Vendor _selectedVendor;
        private DelegateCommand _acceptTransferCommand;
        private DelegateCommand _declineTransferCommand;
        private DelegateCommand _cancelSentJobCommand;
        private Transfer _selectedReceivedTransfer;
        private Transfer _selectedSentTransfer;
        private Vendor _selectedFilterVendor;
        private string _sendJobStatusMessage;
        private JobListItem _selectedJob;
        private List<TeamLink> _teamLinks;
        

        public ObservableCollection<string> Estimators
        {
            get { return _estimators; }
            set { SetProperty(ref _estimators, value); }
        }

        public ObservableCollection<string> Statuses
        {
            get { return _statuses; }
            set { SetProperty(ref _statuses, value); }
        }

        public int DisplayedResults
        {
            get { return _displayedResults; }
            set { SetProperty(ref _displayedResults, value); }
        }

        public int TotalResults
        {
            get { return _totalResults; }
            set { SetProperty(ref _totalResults, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// While true, the quick filter setters skip their reload; OnNavigatedTo sets it first and
        /// clears it in its finally block, so it is reset even when loading throws.
        /// </summary>
        public bool IsInitilizing
        {
            get { return _isInitilizing; }
            set { SetProperty(ref _isInitilizing, value); }
        }

        public bool TransfersViewIsVisible
        {
            get { return _showTransfersView; }
            set { SetProperty(ref _showTransfersView, value); }
        }

        public bool TransferCreateViewIsVisible
        {
            get { return _showTransferCreateView; }
            set { SetProperty(ref _showTransferCreateView, value); }
        }

        public bool TransfersViewIsBusy
        {
            get { return _transfersViewIsBusy; }
            set { SetProperty(ref _transfersViewIsBusy, value); }
        }

        public string TransfersErrorMessage
        {
            get { return _transfersErrorMessage; }
            set { SetProperty(ref _transfersErrorMessage, value); }
        }

        public TeamLink SelectedTeamLink
        {
            get { return _selectedTeamLink; }
            set { SetProperty(ref _selectedTeamLink, value); }
        }

        public ObservableCollection<Transfer> ReceivedJobTransfers
        {
            get { return _receivedJobTransfers; }
            set { SetProperty(ref _receivedJobTransfers, value); }
        }

        public ObservableCollection<Transfer> SentJobTransfers
        {
            get { return _sentJobTransfers; }
            set { SetProperty(ref _sentJobTransfers, value); }
        }

        /// <summary>
        /// ObservesProperty makes the command recheck its CanExecute when SelectedJob or
        /// SelectedTeamLink raises a change, so the button stays disabled until both are set.
        /// </summary>
        public DelegateCommand SendJobToTeamCommand =>
            _sendJobToTeamCommand ??= new DelegateCommand(SendJobToTeam, () => SelectedJob != null && SelectedTeamLink != null).ObservesProperty(() => SelectedJob).ObservesProperty(() => SelectedTeamLink);

        /// <summary>
        /// async void because it is a command handler; every exception is caught here, since
        /// nothing awaits this method to receive one.
        /// </summary>
        private async void SendJobToTeam()
        {
            try
            {
                // The command's CanExecute already checks both values, but the
                // SendJobToThisTeamCommand path also lands here, so the check is repeated before
                // the ids are read.
                if (SelectedTeamLink == null || SelectedJob == null)
                    return;

                SendJobStatusMessage = "Sending job...";

                var targetTeamId = SelectedTeamLink.TargetTeamId;
                var jobId = SelectedJob.Id;

                // The message is shown before the send; its return value is not used, so the
                // request goes out after the dialog closes.
                _messageDialog.ShowMessage($"The job '{SelectedJob.Name}' will be sent to '{SelectedTeamLink.TargetCompanyName}' ({SelectedTeamLink.TargetTeamName}) as a copy.\r\n\r\nThis is not a live share. They will not have access to your original job on your account.", "Confirm sending job");

                // On success the team link selection is cleared, which also disables
                // SendJobToTeamCommand, and the sent list is reloaded so the new transfer appears
                // under SentJobTransfers.
                if (await _apiClient.Transfers.SendJobAsync(new SendJobRequest(jobId, targetTeamId)))
                {
                    SelectedTeamLink = null;
                    SendJobStatusMessage = "Job sent successfully";
                    await LoadTransferJobs();
                }
                else
                {
                    SendJobStatusMessage = "Error sending job";
                }
            }
            catch (ApiException aex)
            {
                // Status 402 gets a subscription toast and is not logged; every other API error is
                // logged and shown in the status message.
                if (aex.StatusCode == 402)
                {
                    Toaster.ShowError("This feature requires an active subscription to be used.");
                }
                else
                {
                    _errorLogger.Catch(aex, true);
                    SendJobStatusMessage = "Error sending job";
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
                SendJobStatusMessage = "Error sending job";
            }
        }

        public DelegateCommand HideTransfersViewCommand =>
            _hideTransfersViewCommand ??= new DelegateCommand(HideTransfersView);

        private void HideTransfersView()
        {
            TransfersViewIsVisible = false;
        }

        public DelegateCommand ShowTransfersViewCommand =>
            _showTransfersViewCommand ??= new DelegateCommand(ShowTransfersView);

        /// <summary>
        /// Team links and vendors are fetched only when still null, so the first open fetches them
        /// and later opens reuse the lists; the calls are not awaited, so the panel becomes visible
        /// at once and the lists fill in when each call finishes.
        /// </summary>
        private void ShowTransfersView()
        {
            if (TeamLinks == null)
                LoadTeamLinks();

            if(Vendors == null)
                LoadVendors();

            TransfersViewIsVisible = true;
        }

        public DelegateCommand<TeamLink> SendJobToThisTeamCommand =>
            _sendJobToThisTeamCommand ??= new DelegateCommand<TeamLink>(SendJobToTeam);

        /// <summary>
        /// Row-level entry point: it selects the given link and then goes through the command so
        /// the same CanExecute rule applies; with no SelectedJob nothing is sent.
        /// </summary>
        private void SendJobToTeam(TeamLink selectedTeamLink)
        {
            SelectedTeamLink = selectedTeamLink;

            if (SendJobToTeamCommand.CanExecute())
                SendJobToTeamCommand.Execute();
        }

        /// <summary>
        /// Accepting needs both a received transfer and a vendor to file the job under; the vendor
        /// is often picked automatically by the SelectedReceivedTransfer setter.
        /// </summary>
        public DelegateCommand AcceptTransferCommand =>
            _acceptTransferCommand ??= new DelegateCommand(AcceptTransfer, () => SelectedReceivedTransfer != null && SelectedTransferVendor != null).ObservesProperty(() => SelectedReceivedTransfer).ObservesProperty(() => SelectedTransferVendor);

        private async void AcceptTransfer()
        {
            try
            {
                if (SelectedReceivedTransfer == null || SelectedTransferVendor == null)
                    return;

                await _apiClient.Transfers.AcceptTransferAsync(SelectedReceivedTransfer.Id, SelectedTransferVendor.Id);

                // The transfer is removed locally and the vendor choice cleared at once, and the
                // job list and transfer lists are then refreshed from the server.
                ReceivedJobTransfers.Remove(SelectedReceivedTransfer);
                SelectedTransferVendor = null;

                LoadJobsData();
                LoadTransferJobs();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        public DelegateCommand DeclineTransferCommand =>
            _declineTransferCommand ??= new DelegateCommand(DeclineTransfer, () => SelectedReceivedTransfer != null).ObservesProperty(() => SelectedReceivedTransfer);

        /// <summary>
        /// Received transfers are declined with the same cancel endpoint used for sent transfers.
        /// </summary>
        private async void DeclineTransfer()
        {
            try
            {
                if (SelectedReceivedTransfer == null)
                    return;

                await _apiClient.Transfers.CancelTransferAsync(SelectedReceivedTransfer.Id);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        public DelegateCommand CancelSentJobCommand =>
            _cancelSentJobCommand ??= new DelegateCommand(CancelSentJob, () => SelectedSentTransfer != null).ObservesProperty(() => SelectedSentTransfer);

        private async void CancelSentJob()
        {
            try
            {
                if (SelectedSentTransfer == null)
                    return;

                // Prompt returns true only when the user confirms; on false no request is made and
                // the sent list is unchanged.
                if (_messageDialog.Prompt($"Cancel sending job '{SelectedSentTransfer.Description}' to company '{SelectedSentTransfer.ToCompanyName} ({SelectedSentTransfer.ToTeamName})'", "Cancel the transfer?"))
                {
                    await _apiClient.Transfers.CancelTransferAsync(SelectedSentTransfer.Id);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        public Transfer SelectedReceivedTransfer
        {
            get { return _selectedReceivedTransfer; }
            set
            {
                // Setting a received transfer tries to preselect the vendor it should be filed
                // under, first by exact name and then by the first word of the name as a
                // case-insensitive prefix.
                SetProperty(ref _selectedReceivedTransfer, value);

                if (Vendors != null && SelectedReceivedTransfer != null)
                {
                    var vendor = Vendors.FirstOrDefault(v => v.Name == _selectedReceivedTransfer.VendorName);

                    if (vendor == null)
                    {
                        // Example: a VendorName of "North Glass Supply" with no exact match
                        // searches for a vendor starting with "North", which would find "NORTH
                        // Windows". When neither search matches, the previously selected vendor is
                        // left in place.
                        var firstTerm = _selectedReceivedTransfer.VendorName.Split(' ')[0];
                        vendor = Vendors.FirstOrDefault(v => v.Name.StartsWith(firstTerm, StringComparison.InvariantCultureIgnoreCase));
                    }

                    if (vendor != null)
                        SelectedTransferVendor = vendor;
                }
            }
        }

        public Transfer SelectedSentTransfer
        {
            get { return _selectedSentTransfer; }
            set { SetProperty(ref _selectedSentTransfer, value); }
        }

        public List<Vendor> Vendors
        {
            get { return _vendors; }
            set { SetProperty(ref _vendors, value); }
        }

        public Vendor SelectedTransferVendor
        {
            get { return _selectedVendor; }
            set { SetProperty(ref _selectedVendor, value); }
        }

        public Vendor SelectedFilterVendor
        {
            get { return _selectedFilterVendor; }
            set { SetProperty(ref _selectedFilterVendor, value); }
        }

        public string SendJobStatusMessage
        {
            get { return _sendJobStatusMessage; }
            set { SetProperty(ref _sendJobStatusMessage, value); }
        }

        /// <summary>
        /// The commands below use plain CanExecute delegates rather than ObservesProperty, so each
        /// selection change raises CanExecuteChanged for them by hand; the delete reason properties
        /// are raised too because they read SelectedJob.
        /// </summary>
        public JobListItem SelectedJob
        {
            get { return _selectedJob; }
            set
            {
                SetProperty(ref _selectedJob, value);
                SelectCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                EditCommand.RaiseCanExecuteChanged();
                PinCommand.RaiseCanExecuteChanged();
                CopyToVendorCommand.RaiseCanExecuteChanged();
                CopyJobCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(nameof(DeleteDisabledReason));
                RaisePropertyChanged(nameof(HasDeleteDisabledReason));
            }
        }

        /// <summary>
        /// Checks the same conditions as CanDelete in the same order and returns null exactly when
        /// CanDelete would return true, so the tooltip text and the button state agree.
        /// </summary>
        public string DeleteDisabledReason
        {
            get
            {
                if (SelectedJob == null) return "Select a job first.";
                if (SelectedJob.IsReadOnly) return "This job is marked Read Only. Uncheck Read Only before deleting.";
                if (!_userPermissionsService.CanUpdateJob(SelectedJob.Owner)) return "You don't have permission to delete this job.";
                return null;
            }
        }

        public bool HasDeleteDisabledReason => DeleteDisabledReason != null;

        public List<TeamLink> TeamLinks
        {
            get { return _teamLinks; }
            set { SetProperty(ref _teamLinks, value); }
        }

        /// <summary>
        /// async void because Prism calls it on navigation; any failure is logged, and the finally
        /// block still clears IsInitilizing so later filter changes can trigger reloads.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext context)
        {
            try
            {
                IsInitilizing = true;

                // The caller has to put a JobListNavigationRequest under the "request" key; a
                // missing or different value makes this cast fail and the rest of initialization
                // is skipped.
                var request = (JobListNavigationRequest)context.Parameters["request"];

                User = request.User;

                // Subscribe to transfer notification
                _eventAggregator.GetEvent<TransferChangeEvent>().Subscribe(OnTransferChanged, ThreadOption.UIThread);

                // Vendors are loaded before LoadUserSettings because the saved vendor filter is
                // matched against this list by name.
                var vendors = await _apiClient.Vendors.GetAllAsync();
                Vendors = new List<Vendor>(vendors);

                await LoadUserSettings();

                // This is the one load during initialization; the filter setters called by
                // LoadUserSettings skipped theirs because IsInitilizing is still true.
                await LoadJobsData();
                await LoadTeamLinks();
                await LoadTransferJobs();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
            finally
            {
                IsInitilizing = false;
            }
        }

        /// <summary>
        /// Resets the quick filter count, then copies the saved job list filters into the bindable
        /// properties; a missing JobListFilterSettings is replaced with an empty one, so every flag
        /// falls back to false and every text filter to null.
        /// </summary>
        private async Task LoadUserSettings()
        {
            ActiveQuickFilterCount = 0;

            var settings = await _userSettingsService.GetRoamingUserSettings();

            if (settings.JobListFilterSettings == null)
                settings.JobListFilterSettings = new JobListFilterSettings();

            ShowArchivedJobs = settings.JobListFilterSettings.ShowArchived.GetValueOrDefault();
            ShowPinnedOnly = settings.JobListFilterSettings.ShowPinnedOnly.GetValueOrDefault();
            ShowFilters = settings.JobListFilterSettings.ShowFilters.GetValueOrDefault();
            EstimatorFilter = settings.JobListFilterSettings.Estimator;
            StatusFilter = settings.JobListFilterSettings.Status;
            // The saved vendor is looked up by name in the current Vendors list; if no vendor has
            // that name, or Vendors is null, the filter vendor becomes null.
            SelectedFilterVendor = Vendors?.FirstOrDefault(v => v.Name == settings.JobListFilterSettings.VendorName);
        }

        /// <summary>
        /// Any transfer change notification triggers a full reload of both transfer lists rather
        /// than a change to a single entry.
        /// </summary>
        private void OnTransferChanged(TransferChange change)
        {
            LoadTransferJobs();
        }

        /// <summary>
        /// Fetches every transfer visible to the user and splits the open ones by direction, using
        /// the current dataset's team id to tell received from sent.
        /// </summary>
        private async Task LoadTransferJobs()
        {
            try
            {
                // This exception is caught below like any other, so a missing dataset shows up as
                // the transfers error message rather than escaping.
                if (_appService.Dataset == null)
                    throw new InvalidOperationException("Dataset must be set on the AppService before calling this function");

                TransfersViewIsBusy = true;
                TransfersErrorMessage = null;

                var transfers = await _apiClient.Transfers.GetJobsAsync();

                ReceivedJobTransfers.Clear();
                // Only open transfers are kept: not canceled and not accepted. Example: a pending
                // transfer with FromTeamId 7 goes to Received when the dataset's TeamId is 3, and
                // to Sent when it is 7.
                ReceivedJobTransfers.AddRange(transfers.Where(x => !x.Canceled && !x.Accepted && x.FromTeamId != _appService.Dataset.TeamId));

                SentJobTransfers.Clear();
                SentJobTransfers.AddRange(transfers.Where(x => !x.Canceled && !x.Accepted && x.FromTeamId == _appService.Dataset.TeamId));
            }
            catch (Exception ex)
            {
                // Transfer load failures are shown in the transfers panel through this message
                // rather than passed to the error logger.
                TransfersErrorMessage = ex.Message;
            }
            finally
            {
                TransfersViewIsBusy = false;
            }
        }

        private async Task LoadTeamLinks()
        {
            try
            {
                TeamLinks = await _teamLinkService.GetLinks();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Public so other views can trigger a refresh; overlapping calls are allowed, and the
        /// version check below keeps an older, slower call from overwriting a newer one.
        /// </summary>
        public async Task LoadJobsData()
        {
            // Example: call A takes version 1 and call B takes version 2; if A's requests finish
            // after B has started, A sees 1 != 2, discards its results and leaves IsBusy to B.
            var version = ++_loadJobsVersion;
            IsBusy = true;

            try
            {
                // Start a new list of jobs
                var jobsList = new List<JobListItem>();

                List<JobMetadata> jobMetadataList;
                try
                {
                    jobMetadataList = await _apiClient.Jobs.GetByDatasetIdJobMetadataAsync(ShowArchivedJobs);
                }
                catch (ApiException ex)
                {
                    // The API error body is read as ProblemDetails; a body that is not valid JSON
                    // leaves problem null and is logged like any other API error.
                    ProblemDetails problem = null;
                    try
                    {
                        problem = JsonConvert.DeserializeObject<ProblemDetails>(ex.Response);
                    }
                    catch
                    {
                        // no problem
                    }
                        
                    if (problem == null || problem.Type == null)
                    {
                        _errorLogger.Catch(ex, true);
                    }
                    else if (problem.Type.EndsWith("missing_api_version") || problem.Type.EndsWith("/api_version_too_old"))
                    {
                        _messageDialog.ShowMessage("The application appears to be using an older API Version and requires an update. Try restarting the application. Contact tech support if the issue persists after restarting it.", "Application Requires Update");
                    }
                    else
                    {
                        _errorLogger.Catch(ex, true);
                    }
                    
                    // On any ApiException the view leaves the job list.
                    WindowManager.GoBack();
                    return;
                }

                // Map job lists to JobListItem and add them to list
                foreach (var jobMetadata in jobMetadataList)
                {
                    string vendorName = "";
                    if (jobMetadata.Vendor != null)
                        vendorName = jobMetadata.Vendor.Name;

                    var jobListItem = new JobListItem(jobMetadata.Id, jobMetadata.Name)
                    {
                        VendorName = vendorName ?? string.Empty,
                        FinishName = jobMetadata.FinishName ?? string.Empty,
                        Estimator = jobMetadata.Estimator ?? string.Empty,
                        Status = jobMetadata.Status,
                        IsArchived = jobMetadata.IsArchived,
                        IsReadOnly = jobMetadata.IsReadOnly,
                        Owner = jobMetadata.Owner,
                        ElevationsCount = jobMetadata.ElevationsCount,
                        LastModified = jobMetadata.LastModified,
                        LastOpened = jobMetadata.LastOpened,
                        BidDate = jobMetadata.BidDate,
                        CreatedAt = jobMetadata.CreatedAt
                    };
                    jobsList.Add(jobListItem);
                }

                // Get current users pinned jobs
                var userPins = await _apiClient.UserPins.GetByUserAsync();

                // A newer load has started, so this one's results are dropped.
                if (version != _loadJobsVersion)
                    return;

                // From here on the results of this load are published: the backing list is
                // replaced, pin flags are set on it, the filter options are rebuilt, and the bound
                // collection is replaced as a whole.
                _allJobsList = jobsList;
                _pinnedJobs = userPins.Where(p => p.Category == GridCategory.Jobs);
                foreach (var pin in _pinnedJobs)
                {
                    // Find job and set IsPinned
                    var job = _allJobsList.FirstOrDefault(j => j.Id == pin.ObjectId);
                    // Pins whose job is not in this load, such as an archived job while archived
                    // jobs are hidden, are skipped.
                    if (job != null)
                        job.IsPinned = true;
                }

                CreateFilterLists();

                AllJobsCollection = new ObservableCollection<JobListItem>(_allJobsList);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
            finally
            {
                // A load that has been superseded leaves IsBusy alone, so the busy state lasts
                // until the newest load finishes.
                if (version == _loadJobsVersion)
                    IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds the estimator and status choices from the loaded jobs as sorted, distinct,
        /// non-empty values, and clears any selected filter value that no longer appears among
        /// them.
        /// </summary>
        private void CreateFilterLists()
        {
            var estimatorList = _allJobsList.Where(j => j.Estimator != null && j.Estimator != string.Empty).Select(j => j.Estimator).Distinct().ToList();
            estimatorList.Sort();
            Estimators = new ObservableCollection<string>(estimatorList);

            // Clearing a stale estimator goes through the property setter, so outside
            // initialization it starts another load.
            if (EstimatorFilter != null && !Estimators.Contains(EstimatorFilter))
                EstimatorFilter = null;

            // This sorted vendor name list is built but not assigned to any property.
            var vendorList = _allJobsList.Select(j => j.VendorName).Distinct().ToList();
            vendorList.Sort();

            // A selected filter vendor is dropped only when Vendors is loaded and no longer
            // contains it.
            if (SelectedFilterVendor != null && Vendors != null && !Vendors.Contains(SelectedFilterVendor))
                SelectedFilterVendor = null;

            var statusList = _allJobsList.Where(j => j.Status != null && j.Status != string.Empty).Select(j => j.Status).Distinct().ToList();
            statusList.Sort();
            Statuses = new ObservableCollection<string>(statusList);

            if (StatusFilter != null && !Statuses.Contains(StatusFilter))
                StatusFilter = null;
        }

        /// <summary>
        /// Replaces Vendors with the server list; on failure the error is logged and Vendors keeps
        /// its previous value, so ShowTransfersView will try again while it is still null.
        /// </summary>
        private async Task LoadVendors()
        {
            try
            {
                Vendors = await _apiClient.Vendors.GetAllAsync();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Loads the elevations for a specific job and populates the job's ElevationSummaries collection.
        /// </summary>
        /// <param name="jobListItem">The job to load elevations for</param>
        public async Task LoadElevationsForJobAsync(JobListItem jobListItem)
        {
            // The two flags stop the same job from being fetched twice, both after a successful
            // load and while a fetch is still running.
            if (jobListItem.ElevationsLoaded || jobListItem.ElevationsLoading)
                return;

            try
            {
                jobListItem.ElevationsLoading = true;
                // The unavailable state from an earlier 423 response is cleared first, so a retry
                // that succeeds doesn't keep showing the old message.
                jobListItem.ElevationsUnavailable = false;
                jobListItem.ElevationsUnavailableMessage = null;

                var response = await _apiClient.Jobs.GetByJobIdAsync(jobListItem.Id);
                var job = response.Job;

                // The summaries are cleared and rebuilt from the full job, one per elevation, and
                // ElevationsLoaded is set only after every summary has been added.
                jobListItem.ElevationSummaries.Clear();
                foreach (var elevation in job.Elevations)
                {
                    var summary = JobElevationSummary.FromElevation(elevation, job);
                    jobListItem.ElevationSummaries.Add(summary);
                }
                jobListItem.ElevationsLoaded = true;
            }
            catch (FendeVio.Data.Contracts.ApiException apiEx) when (apiEx.StatusCode == 423)
            {
                jobListItem.ElevationSummaries.Clear();
                jobListItem.ElevationsUnavailableMessage = "This job is currently open or has a stale job lock, so its elevations can't be previewed.";
                jobListItem.ElevationsUnavailable = true;
            }
            catch (Exception ex)
            {
                // Other failures are logged and leave ElevationsLoaded false, so the next call
                // fetches again.
                _errorLogger.Catch(ex, false);
            }
            finally
            {
                // Clearing the loading flag in finally makes sure no outcome blocks later calls.
                jobListItem.ElevationsLoading = false;
            }
        }

        /// <summary>
        /// The row's IsArchived value is assumed to be already updated by the grid; it is sent to
        /// the server, and the row is then dropped from view if archived jobs are hidden.
        /// </summary>
        public async Task ToggleIsArchived(JobListItem jobListItem)
        {
            if (jobListItem != null)
            {
                await _apiClient.Jobs.UpdateIsArchivedAsync(jobListItem.Id, jobListItem.IsArchived);

                RefreshJobsArchivedList();
            }
        }

        /// <summary>
        /// Works only on the bound collection and not on _allJobsList, so a job archived here
        /// disappears from the grid without a reload.
        /// </summary>
        public void RefreshJobsArchivedList()
        {
            if (ShowArchivedJobs == false)
            {
                // The matches are copied to a list first because removing items from a collection
                // while enumerating that same collection throws.
                var archivedJobs = AllJobsCollection.Where(j => j.IsArchived).ToList();

                for (int i = 0; i < archivedJobs.Count; i++)
                {
                    var job = archivedJobs[i];
                    AllJobsCollection.Remove(job);
                }
            }
        }

        // Required methods
        public bool IsNavigationTarget(NavigationContext context)
        {
            return true;
        }

        /// <summary>
        /// Saves the filters before the event subscription is removed; both run each time the user
        /// leaves this view.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext context)
        {
            SaveQuickFilters();

            // Unsubscribe to transfer notification
            _eventAggregator.GetEvent<TransferChangeEvent>().Unsubscribe(OnTransferChanged);
        }

        /// <summary>
        /// Writes the filter settings only when they differ from those already stored, comparing
        /// the two as JSON strings so that equal values with different object instances count as
        /// unchanged.
        /// </summary>
        private void SaveQuickFilters()
        {
            var roamingSettings = _userSettingsService.RoamingUserSettings;

            if (roamingSettings == null)
                return;

            var beforeJson = JsonConvert.SerializeObject(roamingSettings.JobListFilterSettings);

            var settings = new JobListFilterSettings()
            {
                ShowArchived = ShowArchivedJobs,
                ShowPinnedOnly = ShowPinnedOnly,
                ShowFilters = ShowFilters,
                Estimator = EstimatorFilter,
                VendorName = SelectedFilterVendor?.Name,
                Status = StatusFilter
            };

            var afterJson = JsonConvert.SerializeObject(settings);

            // Example: leaving with only ShowArchived changed from false to true gives JSON
            // strings that differ in that one field, so the settings are saved; leaving with
            // nothing changed saves nothing.
            if (beforeJson != afterJson)
            {
                roamingSettings.JobListFilterSettings = settings;
                _userSettingsService.UpdateRoamingUserSettings(roamingSettings);
            }
        }

        private DelegateCommand _cancelCommand;
        private DelegateCommand _selectCommand;
        /// <summary>
        /// Leaves the list without choosing a job, since GoBack is called with no id.
        /// </summary>
        public DelegateCommand CancelCommand =>
       _cancelCommand ??= new DelegateCommand(Cancel);

        private void Cancel()
        {
            WindowManager.GoBack();
        }

        /// <summary>
        /// CanSelect is also the CanExecute rule for CopyJobCommand and CopyToVendorCommand, so all
        /// three are enabled exactly when a job is selected.
        /// </summary>
        public DelegateCommand SelectCommand =>
            _selectCommand ??= new DelegateCommand(Select, CanSelect);

        private bool CanSelect()
        {
            return SelectedJob != null;
        }

        public void Select()
        {
            if (SelectedJob != null)
            {
                // The selected job's id is handed to GoBack; the copy, new job and copy to vendor
                // paths also return this way, with the id of the job they produced.
                WindowManager.GoBack(SelectedJob.Id);
            }
        }

        private DelegateCommand _copyJobCommand;
        public DelegateCommand CopyJobCommand =>
        _copyJobCommand ??= new DelegateCommand(CopyJob, CanSelect);
        /// <summary>
        /// Loops on the naming modal until the user cancels, gives a valid unique name, or confirms
        /// a duplicate name; the full job is then fetched and saved again under the new name.
        /// </summary>
        private async void CopyJob()
        {
            try
            {
                var unique = false;
                var jobCopyName = new Dictionary<string, string>();
                string error = null;
                
                while (!unique)
                {
                    //bring up modal to name job
                    var dataDictionary = new Dictionary<string, string> {
                        { "Job Name", SelectedJob.Name + " - copy" }
                    };
                    // The error from the previous pass is passed back into the modal, so a name
                    // that was too short is shown with its reason when the modal reopens; a null
                    // result means the user cancelled.
                    jobCopyName = _messageDialog.InputModal("Copy Job", dataDictionary, "Copy Job", error);

                    if (jobCopyName == null)
                        return;

                    // Only the first entry, the single "Job Name" field, is checked. Example: "AB"
                    // has 2 characters, so the error is set and the modal opens again.
                    if (jobCopyName.First().Value.Length < 3)
                    {
                        error = "Job name must be at least three characters long.";
                        continue;
                    }

                    // Uniqueness is checked against AllJobsCollection only, so it covers just the
                    // jobs currently loaded in the grid.
                    if (JobNameIsUnique(jobCopyName.First().Value))
                    {
                        unique = true;
                        continue;
                    }

                    var response = _messageDialog.PromptModal(new PromptModalRequest(
                        title: "Confirm Duplicate Name",
                        message: "That Job name is already in use.\r\n\r\nSave anyway?",
                        yesText: "Yes",
                        windowWidth: 360,
                        windowMinHeight: 300,
                        tone: PromptModalTone.Error
                    ));

                    // Any answer other than Yes leaves unique false and reopens the naming modal
                    // with its previous error message.
                    if (response == ModalReturn.Yes)
                        unique = true;
                }

                if (jobCopyName.First().Value != null)
                {
                    var jobResponse = await _apiClient.Jobs.GetByJobIdAsync(SelectedJob.Id);
                    var jobModel = new JobModel(jobResponse.Job);
                    // Clearing the id means the create call stores the fetched job as a new job
                    // instead of pointing at the original; the create response supplies the new id
                    // passed to GoBack.
                    jobModel.Job.Id = null;
                    jobModel.Job.Name = jobCopyName.First().Value;
                    jobModel.SourceJobId = SelectedJob.Id;
                    var job = await _apiClient.Jobs.CreateAsync(jobModel.Job);
                    
                    WindowManager.GoBack(job.Id);

                }
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }

        }

        /// <summary>
        /// Exact, case-sensitive comparison: "Lobby" and "lobby" count as different names.
        /// </summary>
        private bool JobNameIsUnique(string jobName)
        {
            foreach (var job in AllJobsCollection)
            {
                if (jobName == job.Name)
                    return false;
            }
            
            return true;
        }

        private DelegateCommand _copyToVendorCommand;
        public DelegateCommand CopyToVendorCommand =>
        _copyToVendorCommand ??= new DelegateCommand(CopyToVendor, CanSelect);
        /// <summary>
        /// Opens NewJobView as a modal and passes the selected job's id in the request; the modal
        /// returns the new job's id as a string, or null if the user cancels.
        /// </summary>
        private void CopyToVendor()
        {
            try
            {
                // This is similar to the new job function. We need to pass along existing info to the new job page.
                if (SelectedJob != null)
                {
                    //Navigate to New job page
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("request", new NewJobNavigationRequest(User, SelectedJob.Id));
                    string jobResponseFromModal = (string)WindowManager.ShowDialog("NewJobView", navigationParams);

                    //if user cancels modal, do nothing or return
                    if (jobResponseFromModal == null)
                        return;

                    WindowManager.GoBack(jobResponseFromModal);

                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
            
        }

        private DelegateCommand<JobListItem> _pinCommand;
        public DelegateCommand<JobListItem> PinCommand =>
        _pinCommand ??= new DelegateCommand<JobListItem>(Pin);
        /// <summary>
        /// Toggles the pin on the server and then reloads the list, which rebuilds the pin flags
        /// from the server's pins.
        /// </summary>
        private async void Pin(JobListItem selectedJob)
        {
            try
            {
                if (!selectedJob.IsPinned)
                {
                    // toggle isPinned
                    selectedJob.IsPinned = true;

                    // Update the pin status in AllJobsList as well
                    _allJobsList.FirstOrDefault(j => j.Id == selectedJob.Id).IsPinned = true;

                    // Get userId from token
                    var userId = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(c => c.Type == "sub").Value;

                    // Create new pin to be patched
                    var pin = new UserPin()
                    {
                        ObjectId = selectedJob.Id,
                        UserId = userId,
                        Category = GridCategory.Jobs
                    };
                    await _apiClient.UserPins.CreateAsync(pin);

                    // Both branches reload after the server call, so the grid's pin flags always
                    // end up matching the server.
                    await LoadJobsData();
                }
                else
                {
                    // toggle isPinned
                    selectedJob.IsPinned = false;

                    // Delete pin from server
                    await _apiClient.UserPins.DeleteByObjectIdAsync(selectedJob.Id);

                    await LoadJobsData();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
            }
        }

        private DelegateCommand _deleteCommand;
        public DelegateCommand DeleteCommand =>
        _deleteCommand ??= new DelegateCommand(Delete, CanDelete);
        /// <summary>
        /// Same checks as DeleteDisabledReason: a job must be selected, not read only, and the
        /// permission service must allow the update for the job's owner.
        /// </summary>
        private bool CanDelete()
        {
            if (SelectedJob == null) return false;
            if (SelectedJob.IsReadOnly) return false;
            return _userPermissionsService.CanUpdateJob(SelectedJob.Owner);
        }
        /// <summary>
        /// After the user confirms, the job is deleted on the server first, then its pin if it has
        /// one, and the row is then removed from the bound collection.
        /// </summary>
        private async void Delete()
        {
            try
            {
                if (SelectedJob != null)
                {
                    bool result = _messageDialog.Prompt("Are you sure you want to delete the job called \"" + SelectedJob.Name + "\"?", "Delete Job?");
                    if (!result)
                        return;

                    await _apiClient.Jobs.DeleteAsync(SelectedJob.Id);

                    // The id is copied into a local so the removal below filters by that value
                    // rather than by reading SelectedJob again.
                    var selectedId = SelectedJob.Id;
                    if (SelectedJob.IsPinned)
                    {
                        await _apiClient.UserPins.DeleteByObjectIdAsync(SelectedJob.Id);
                    }

                    AllJobsCollection.RemoveAll(x => x.Id == selectedId);

                    // Other modules subscribe to JobDeletedEvent; it is published only after both
                    // the server delete and the local removal have completed.
                    _eventAggregator.GetEvent<JobDeletedEvent>().Publish();
                }
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        private DelegateCommand _addJobCommand;
        public DelegateCommand AddJobCommand =>
        _addJobCommand ??= new DelegateCommand(AddJob);
        /// <summary>
        /// Same modal flow as CopyToVendor, except that the request carries no source job; a null
        /// result means the user cancelled and the view stays on the list.
        /// </summary>
        private void AddJob()
        {
            //Navigate to New job page
            var navigationParams = new NavigationParameters();
            navigationParams.Add("request", new NewJobNavigationRequest(User));
            string jobResponseFromModal = (string)WindowManager.ShowDialog("NewJobView", navigationParams);

            if (jobResponseFromModal == null)
                return;

            WindowManager.GoBack(jobResponseFromModal);

        }

        private DelegateCommand<Telerik.Windows.Controls.GridViewRowEditEndedEventArgs> _editCommand;
        public DelegateCommand<Telerik.Windows.Controls.GridViewRowEditEndedEventArgs> EditCommand =>
        _editCommand ??= new DelegateCommand<Telerik.Windows.Controls.GridViewRowEditEndedEventArgs>(Edit);
        /// <summary>
        /// Runs when a grid row edit ends: read-only jobs are reverted by reloading, and other
        /// edits are written back by fetching the full job, copying the editable columns onto it
        /// and patching it.
        /// </summary>
        private async void Edit(Telerik.Windows.Controls.GridViewRowEditEndedEventArgs e)
        {
            try
            {
                // Read-only jobs cannot be edited; revert the row and show a toast.
                if (e.EditedItem is JobListItem editedItem && editedItem.IsReadOnly)
                {
                    Toaster?.ShowWarning("This job is marked Read Only. Changes were not saved.");
                    await LoadJobsData(); // re-load to discard the in-grid edit
                    return;
                }

                // The row is a JobListItem: the job is fetched by its id and takes the row's
                // edited fields.
                var row = (JobListItem)e.EditedItem;
                var job = (await _apiClient.Jobs.GetByJobIdAsync(row.Id)).Job;
                // Only these four grid columns are copied; every other field of the job keeps the
                // value fetched from the server.
                job.Name = row.Name;
                job.Status = row.Status;
                job.Estimator = row.Estimator;
                job.BidDate = row.BidDate;

                await _apiClient.JobPatchClient.UpdateJob(job);

                // The reload afterwards shows the saved values, including any the server changed
                // during the patch.
                await LoadJobsData();
            }
            catch (Exception ex)
            {
                // Edit errors are shown to the user in a dialog and are not passed to the error
                // logger.
                _messageDialog.ShowMessage($"Unexpected Error: { ex.Message }");
            }
        }
    }
}
