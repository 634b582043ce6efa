/*
 * Builds a list of staged cuts for the open job and hands them back to the caller as cut list
 * items. On navigation it loads the job's vendor, that vendor's Optimize-handled parts and the
 * job's elevations, resets the form, and applies any preselection passed as "request". Load
 * failures are logged and the window goes back. The user picks parts through the picker dialog,
 * the search box or the preselection, sets quantity, length and elevation, and AddCommand stages
 * one cut per selected part. SaveCommand returns the staged cuts through WindowManager.GoBack, and
 * leaving with unsaved staged cuts asks for confirmation.
 */
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using ToastNotifications;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Extensions;
using FendeVio.Modules.Main.Services;

namespace FendeVio.Modules.Main.UI.CutList
{
    public class AddCutViewModel : FractionViewModel, IWindowManagerAware, INavigationAware, IConfirmNavigationRequest, IToasterAware
    {
        private readonly IWindowNavigationService _navigationService;
        private readonly IApiClient _apiClient;
        private readonly IMessageDialog _messageDialog;
        private readonly IAppService _appService;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IErrorLogger _errorLogger;

        public AddCutViewModel(
            IWindowNavigationService navigationService,
            IApiClient apiClient,
            IMessageDialog messageDialog,
            IAppService appService,
            IJobOperationsService jobOperationsService,
            IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IDataCacheClient dataCacheClient,
            IErrorLogger errorLogger) : base(localUserSettingsService, eventAggregator)
        {
            _navigationService = navigationService;
            _apiClient = apiClient;
            _messageDialog = messageDialog;
            _appService = appService;
            _jobOperationsService = jobOperationsService;
            _eventAggregator = eventAggregator;
            _dataCacheClient = dataCacheClient;
            _errorLogger = errorLogger;

            // HasStagedCuts is computed, so every change to StagedCuts raises its notice.
            // SaveCommand observes it to refresh its CanExecute.
            StagedCuts.CollectionChanged += (_, __) => RaisePropertyChanged(nameof(HasStagedCuts));
            SelectedParts.CollectionChanged += (_, __) => AddCommand.RaiseCanExecuteChanged();
            // WindowManager stays null until it is assigned through its setter, and it must be set
            // before any path that calls GoBack runs.
            WindowManager = null!;
        }

        public IWindowManager WindowManager { get; set; }

        public string Title { get; set; } = "Add Cuts";

        /// <summary>
        /// VendorId is set from the job in OnNavigatedTo, and SelectCommand refuses to run without
        /// it.
        /// </summary>
        public string VendorId { get; set; }

        private Vendor _vendor;
        public Vendor Vendor
        {
            get => this._vendor;
            set => SetProperty(ref _vendor, value);
        }

        private int _quantity = 1;
        public int Quantity
        {
            get => _quantity;
            set => SetProperty(ref _quantity, value);
        }

        /// <summary>
        /// A zero length keeps AddCommand disabled until a positive length is entered.
        /// </summary>
        private double _cutLength = 0;
        public double CutLength
        {
            get => _cutLength;
            set => SetProperty(ref _cutLength, value);
        }

        public ObservableCollection<Part> SelectedParts { get; } = new();

        private ObservableCollection<Elevation> _elevations = new();
        public ObservableCollection<Elevation> Elevations
        {
            get => _elevations;
            set => SetProperty(ref _elevations, value);
        }

        /// <summary>
        /// This must match the Id of an entry in Elevations, or AddCommandExecute stages nothing.
        /// </summary>
        private string _selectedElevationId;
        public string SelectedElevationId
        {
            get => _selectedElevationId;
            set => SetProperty(ref _selectedElevationId, value);
        }

        private ObservableCollection<Part> _optimizedParts = new();
        public ObservableCollection<Part> OptimizedParts
        {
            get => _optimizedParts;
            set => SetProperty(ref _optimizedParts, value);
        }

        public ObservableCollection<StagedCutViewModel> StagedCuts { get; } = new();

        public bool HasStagedCuts => StagedCuts.Count > 0;

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private string _busyMessage;
        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        // IToasterAware
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        public void OnNavigatedFrom(NavigationContext context)
        {
        }

        /// <summary>
        /// Returning true lets navigation reuse this instance, which is why OnNavigatedTo resets
        /// the form state each time.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext context)
        {
            return true;
        }

        /// <summary>
        /// This is async void, so any exception is caught below instead of reaching the caller. The
        /// finally block clears IsBusy after the awaits and after early returns too.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext context)
        {
            BusyMessage = "Loading...";
            IsBusy = true;

            try
            {
                if (_appService.Job is null)
                    throw new InvalidOperationException("Cannot open AddCutView without first opening a job.");

                var job = _appService.Job;

                if (job.VendorId is null)
                    throw new NullReferenceException("Job.VendorId is null.");

                VendorId = job.VendorId;

                /* Check to see if our vendor finish exists based on the vendorId */
                if(job.Vendor is not null)
                {
                    Vendor = job.Vendor;
                    // The finish is looked up by FinishId among the job's finishes. It is only
                    // checked when the job already carries its Vendor.
                    var finish = job.Finishes.FirstOrDefault(f => f.Id == job.FinishId);
                    if(finish is null)
                    {
                        _messageDialog.ShowMessage("The job references an invalid finish. You must edit the job finish before proceeding.");
                        try
                        {
                            // The exception is thrown and caught at once so the logger gets a real
                            // exception together with the job, vendor and finish ids.
                            throw new Exception("The job references an invalid vendor finish.");
                        }
                        catch(Exception ex)
                        {
                            _errorLogger.Catch2(ex, false, new Dictionary<string, object>()
                            {
                                {"jobId", job.Id},
                                {"vendorId", job.VendorId},
                                {"finishId", job.FinishId}
                            });
                        }

                        // GoBack is posted to the current synchronization context, so it runs
                        // after this method returns instead of during the navigation in progress.
                        SynchronizationContext.Current!.Post((_) => this.WindowManager.GoBack(), null);

                        return;
                    }

                }
                else
                {
                    Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);
                }

                OptimizedParts.Clear();
                var allParts = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
                // Only parts handled as Optimize are offered, sorted by part number.
                OptimizedParts.AddRange(allParts.Where(p => p.Handling == PartHandling.Optimize).OrderBy(p => p.PartNumber));

                // The whole collection is replaced, and the setter raises the change.
                Elevations = new(job.Elevations);

                Quantity = 1;
                CutLength = 0;

                var request = context.Parameters["request"] as AddCutNavigationRequest;
                // This falls back to the first elevation. If the job has no elevations it is null,
                // and AddCommand then stages nothing.
                SelectedElevationId = request?.PreselectedElevationId ?? Elevations.FirstOrDefault()?.Id;
                SelectedParts.Clear();
                StagedCuts.Clear();

                // A null request makes the comparison false, so no preselection is made.
                if (request?.PreselectedPartNumbers.Count > 0)
                {
                    // Matching ignores case, so "ab-1" selects part "AB-1". Numbers that are not
                    // among OptimizedParts are skipped.
                    var numberSet = new HashSet<string>(request.PreselectedPartNumbers, StringComparer.OrdinalIgnoreCase);
                    foreach (var part in OptimizedParts.Where(p => numberSet.Contains(p.PartNumber)))
                    {
                        SelectedParts.Add(part);
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
                SynchronizationContext.Current!.Post((_) => this.WindowManager.GoBack(), null);
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Any staged cut makes leaving ask first, and the callback receives the user's answer. For
        /// example, 3 staged cuts produce "You have 3 cut(s) staged…".
        /// </summary>
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            /* If there are staged cuts that haven't been saved, warn the user */
            if (StagedCuts.Any())
            {
                var result = _messageDialog.Prompt($"You have {StagedCuts.Count} cut(s) staged that have not been saved. Close anyway?", "Discard Unsaved Cuts?");
                continuationCallback(result);
            }
            else
            {
                continuationCallback(true);
            }
        }

        #region Commands

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(CancelCommandExecute));

        private void CancelCommandExecute()
        {
            this.WindowManager.GoBack();
        }

        private DelegateCommand _selectCommand;
        public DelegateCommand SelectCommand =>
            _selectCommand ?? (_selectCommand = new DelegateCommand(SelectCommandExecute));

        /// <summary>
        /// The picker dialog only offers this vendor's Optimize-handled parts. A result that is not
        /// a Part, or a part number already selected, adds nothing.
        /// </summary>
        private void SelectCommandExecute()
        {
            try
            {
                if (VendorId == null)
                    throw new InvalidOperationException("Expected VendorId to be set already.");

                var result = this.WindowManager.ShowDialog(
                    nameof(PartsPickerView),
                    new PartsPickerRequest(
                        VendorId,
                        PartHandling.Optimize,
                        PartsPickerMode.CatalogPicker));

                if (result is Part part && !SelectedParts.Any(p => p.PartNumber == part.PartNumber))
                {
                    SelectedParts.Add(part);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
                return;
            }
        }

        /// <summary>
        /// Duplicates are checked by exact PartNumber. This differs from the case-insensitive match
        /// used for preselection.
        /// </summary>
        public void AddPartToSelection(Part part)
        {
            if (part != null && !SelectedParts.Any(p => p.PartNumber == part.PartNumber))
            {
                SelectedParts.Add(part);
            }
        }

        private DelegateCommand<Part> _removeSelectedPartCommand;
        public DelegateCommand<Part> RemoveSelectedPartCommand =>
            _removeSelectedPartCommand ?? (_removeSelectedPartCommand = new DelegateCommand<Part>(
                (part) => SelectedParts.Remove(part)));


        private DelegateCommand<StagedCutViewModel> _removeStagedCutCommand;
        public DelegateCommand<StagedCutViewModel> RemoveStagedCutCommand =>
            _removeStagedCutCommand ?? (_removeStagedCutCommand = new DelegateCommand<StagedCutViewModel>(RemoveStagedCutCommandExecute));

        private void RemoveStagedCutCommandExecute(StagedCutViewModel model)
        {
            // A model that is not in the list is ignored.
            if (!StagedCuts.Contains(model))
                return;

            StagedCuts.Remove(model);
        }

        private DelegateCommand _addCommand;
        /// <summary>
        /// Only CutLength is observed here; SelectedParts changes re-raise CanExecute from the
        /// constructor.
        /// </summary>
        public DelegateCommand AddCommand =>
            _addCommand ?? (_addCommand = new DelegateCommand(AddCommandExecute, CanAddCommandExecute)
                .ObservesProperty(() => this.CutLength));

        private bool CanAddCommandExecute()
        {
            // For example, 2 selected parts and a length of 36.5 enable the command, while a
            // length of 0 disables it.
            return SelectedParts.Count > 0 && CutLength > 0;
        }

        /// <summary>
        /// Each selected part gets its own staged cut with the same quantity, length and elevation.
        /// For example, 3 parts, quantity 2 and length 48 give 3 rows of 2 × 48. The selection is
        /// kept, so adding again stages the same cuts again.
        /// </summary>
        private void AddCommandExecute()
        {
            var elevation = Elevations.FirstOrDefault(e => e.Id == SelectedElevationId);
            if (elevation is null)
                return;

            foreach (var part in SelectedParts.ToList())
            {
                StagedCuts.Add(new StagedCutViewModel(part, Quantity, CutLength, elevation));
            }
        }

        private DelegateCommand _saveCommand;
        /// <summary>
        /// Saving is enabled only while at least one cut is staged.
        /// </summary>
        public DelegateCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new DelegateCommand(SaveCommandExecute, () => StagedCuts.Count > 0)
                .ObservesProperty(() => this.HasStagedCuts));

        private void SaveCommandExecute()
        {
            IsBusy = true;

            try
            {
                // Rows whose Length is not above zero are left out of the returned items.
                var results = StagedCuts.Where(s => s.Length > 0).Select(s => s.ToCutListItemViewModel()).ToList();

                // The list is cleared before GoBack, so ConfirmNavigationRequest finds nothing
                // staged and does not prompt.
                StagedCuts.Clear();
                
                // Return the staged cuts to the caller
                this.WindowManager.GoBack(results);
            }
            catch (AggregateException ex)
            {
                // An AggregateException shows its root exception's message rather than the
                // wrapper's.
                _messageDialog.ShowMessage(ex.GetRootException().Message);
            }
            catch (Exception ex)
            {
                _messageDialog.ShowMessage(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
