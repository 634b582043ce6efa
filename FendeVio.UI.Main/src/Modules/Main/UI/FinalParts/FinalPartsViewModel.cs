using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Reports.Data;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;
using FendeVio.Modules.Main.UI.Finishes;
using Telerik.Reporting;
using System.Security.Claims;
using DelegateCommand = Prism.Commands.DelegateCommand;
using DataItemCollection = Telerik.Windows.Controls.GridView.DataItemCollection;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    public class FinalPartsViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware, IJobAwareDocumentPaneModel
    {
        private readonly IMessageDialog _messageDialog;
        private readonly IAppService _appService;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserSettingsService _userSettingsService;
        private readonly ILocalUserSettingsService _localUserSettingsService;
        private readonly IApiClient _apiClient;
        private readonly AutoMapper.IMapper _mapper;
        private readonly IReportService _reportService;
        private readonly IFileService _fileService;
        private readonly IFinalPartsService _finalPartsService;
        private readonly IErrorLogger _errorLogger;
        private readonly IErrorListService _errorListService;
        private readonly IReportReadinessService _reportReadinessService;
        private bool _jobHasPendingUpdate = false;
        public bool SuspendUnitsNeededChangeHandler = false;

        public int JobId { get; set; }
        public string JobName => _appService.Job?.Name;

        public string? JobFinishId { get; set; }
        public string? VendorId { get; set; }
        public string Title { get; set; } = "Final Parts";

        private int _displayedResults;
        private int _totalResults;
        private decimal _totalCost;
        private double _totalWeight;
        private Vendor _vendor;

        private bool _isBusy;
        private string _busyMessage;
        private bool _hasJobLock;
        private bool _UseUnitPricing;

        private FinalPartViewModel _selectedItem;
        private ObservableCollection<FinalPartViewModel> _selectedItems = new ObservableCollection<FinalPartViewModel>();
        private ObservableCollection<string> _partNumbers = new ObservableCollection<string>();
        private QueryableCollectionView _finalParts;

        public IWindowManager WindowManager { get; set; }
        public IEnumerable<Finish> VendorFinishes { get; set; }

        private List<DropdownItem> _partTypes;

        private FinalPartAdjustment _selectedAdjustment;

        public DataItemCollection PrintRows { get; set; }

        #region Constructor
        public FinalPartsViewModel(IMessageDialog messageDialog
            , IAppService appService
            , IJobOperationsService jobOperationsService
            , IEventAggregator eventAggregator
            , IUserSettingsService userSettingsService
            , ILocalUserSettingsService localUserSettingsService
            , IApiClient apiClient
            , AutoMapper.IMapper mapper
            , IReportService reportService
            , IFileService fileService
            , IFinalPartsService finalPartsService
            , IErrorLogger errorLogger
            , IErrorListService errorListService
            , IReportReadinessService reportReadinessService
            )
        {
            _messageDialog = messageDialog;
            _appService = appService;
            _jobOperationsService = jobOperationsService;
            _eventAggregator = eventAggregator;
            _userSettingsService = userSettingsService;
            _localUserSettingsService = localUserSettingsService;
            _apiClient = apiClient;
            _mapper = mapper;
            _reportService = reportService;
            _fileService = fileService;
            _finalPartsService = finalPartsService;
            _errorLogger = errorLogger;
            _errorListService = errorListService;
            _reportReadinessService = reportReadinessService;

            _selectedItems = new ObservableCollection<FinalPartViewModel>();
            _selectedItems.CollectionChanged += SelectedItems_CollectionChanged;

            List<FinalPartViewModel> finalParts = new List<FinalPartViewModel>();
            var finalPartsCollection = new ObservableCollection<FinalPartViewModel>(finalParts);
            _finalParts = new QueryableCollectionView(finalPartsCollection);

            WindowManager = null;
            Toaster = null;
            QuickToaster = null;
            ToasterQuickTip = null;
            DisplayedResults = 0;
            TotalResults = 0;
        }

        #endregion
        /// <summary>
        /// Changing the selection re-evaluates which commands can run.
        /// </summary>
        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ChangeMultipliersCommand.RaiseCanExecuteChanged();
            ResetCommand.RaiseCanExecuteChanged();
        }
        #region IToasterAware

        public Notifier Toaster { get; set; }

        public Notifier QuickToaster { get; set; }

        public ToastNotifications.Notifier? ToasterQuickTip { get; set; }

        #endregion IToasterAware

        #region Public Properties
        public int DisplayedResults
        {
            get => _displayedResults;
            set => SetProperty(ref _displayedResults, value);
        }

        public int TotalResults
        {
            get => _totalResults;
            set => SetProperty(ref _totalResults, value);
        }

        public decimal TotalCost
        {
            get => _totalCost;
            set => SetProperty(ref _totalCost, value);
        }

        public double TotalWeight
        {
            get => _totalWeight;
            set => SetProperty(ref _totalWeight, value);
        }

        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // SetProperty returns true only when the value actually changes. Setting true
                // while already busy keeps the current message.
                var changed = SetProperty(ref _isBusy, value);

                // Sets up a default, generic busy message each time this is set to true.
                // This is to avoid having old, stale messages showing up when this property is set to true
                if (changed && value)
                {
                    BusyMessage = "Loading...";
                }
            }
        }

        public string? BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        public bool HasJobLock
        {
            get => _hasJobLock;
            set => SetProperty(ref _hasJobLock, value);
        }
        public bool UseUnitPricing
        {
            get => _UseUnitPricing;
            set
            {
                // Every real change is saved to the job at once, including the one made by
                // OnNavigatedTo when the job's setting differs from the field.
                if (_UseUnitPricing != value)
                {
                    _UseUnitPricing = value;
                    RaisePropertyChanged(nameof(UseUnitPricing));
                    SaveJobSettings();
                }
            }
        }
        public FinalPartViewModel? SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }
        public ObservableCollection<FinalPartViewModel>? SelectedItems
        {
            get => _selectedItems;
            set => SetProperty(ref _selectedItems, value);
        }

        public QueryableCollectionView FinalParts
        {
            get => _finalParts;
            set => SetProperty(ref _finalParts, value);
        }

        public ObservableCollection<string> PartNumbers
        {
            get => _partNumbers;
            set => SetProperty(ref _partNumbers, value);

        }
        public List<DropdownItem> PartTypes
        {
            get => _partTypes;
            set => SetProperty(ref _partTypes, value);
        }

        public FinalPartAdjustment SelectedAdjustment
        {
            get => _selectedAdjustment;
            set => SetProperty(ref _selectedAdjustment, value);
        }

        #endregion

        private void SaveJobSettings()
        {
            // This throws when no job is loaded. The UseUnitPricing setter has no catch, so the
            // exception reaches whoever set the property.
            if (_appService.Job == null)
            {
                throw new InvalidOperationException("Cannot save job settings while the current job is null");
            }

            // NOTE: this module is always attached to a job
            _appService.Job.Settings.UseUnitPricing = UseUnitPricing;
            // The job update is started but not awaited.
            _apiClient.JobPatchClient.UpdateJob(_appService.Job);
        }

        #region private properties

        private bool HasSelectedItem()
        {
            return SelectedItem != null;
        }

        private bool HasSelectedUserAddedItem()
        {
            return SelectedItem != null && SelectedItem.Adjustments.Any(a => a.Source == MiscPartSource.UserAdded);
        }

        private void OnAdjustmentChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // The flag is set while this view model changes adjustments itself, such as during
                // a reset or a list rebuild.
                if (SuspendUnitsNeededChangeHandler)
                {
                    return;
                }
                if (sender == null)
                {
                    throw new ArgumentNullException("sender");
                }

                if (_appService.Job == null)
                {
                    throw new InvalidOperationException("Job was null in OnAdjustmentChanged");
                }

                var cache = _appService.JobDataCache;

                if (cache == null)
                {
                    throw new InvalidOperationException("JobDataCache was null in OnAdjustmentChanged");
                }

                // The UI is telling us we've modified a property, we need to ensure we update the model with the changed value

                // This event may be fired even when there are no actual changes (this is a workaround for the listbox to
                // correctly update its property notifications)
                // We only respond to changes to the Quantity and Reason properties

                if (e.PropertyName == "Quantity" || e.PropertyName == "Reason")
                {
                    // Only Quantity and Reason are copied to the job. Other property notifications
                    // on an adjustment are ignored.
                    FinalPartAdjustment adjustmentToUpdate = (FinalPartAdjustment)sender;

                    // NOTE: this updates the intermediate data structures, but the calculated data structures aren't used until a new list
                    // is created
                    UpdateManuallyAddedAdjustment(cache, adjustmentToUpdate);
                    try
                    {
                        // RefreshUnitsNeeded raises a UnitsNeeded change. Holding the flag makes
                        // AdjustUnitsNeededForLineItem ignore it, so a quantity typed into an
                        // adjustment is not converted back into a second adjustment.
                        SuspendUnitsNeededChangeHandler = true;
                        adjustmentToUpdate.Parent.RefreshUnitsNeeded();
                    }
                    finally
                    {
                        SuspendUnitsNeededChangeHandler = false;
                    }

                    // We don't write the update to the job here, it is only marked as pending
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        // Any time we create a list of final parts we will subscribe to property change events
        // that occur on the Parent FinalPartViewModel. We have to do this to be able to catch
        // changes to the UnitsNeeded property.
        private async void OnFinalPartListItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    throw new ArgumentNullException("sender");
                }

                Job? job = _appService.Job;

                if (job == null)
                {
                    throw new InvalidOperationException("Job was null in OnFinalPartListItemPropertyChanged");
                }

                var jobCache = _appService.JobDataCache;

                if (jobCache == null)
                {
                    throw new InvalidOperationException("JobDataCache was null in OnFinalPartListItemPropertyChanged");
                }

                var changedItem = sender as FinalPartViewModel;

                // The checks below run in order. A UnitsNeeded change becomes an adjustment, a
                // price or multiplier change is written to the job part, and a Total change
                // updates only the totals.
                if (changedItem != null && e.PropertyName == nameof(changedItem.UnitsNeeded))
                {
                    AdjustUnitsNeededForLineItem(changedItem, jobCache, job);
                }
                else if (e.PropertyName == nameof(FinalPartViewModel.PackagePrice) || e.PropertyName == nameof(FinalPartViewModel.Multiplier))
                {
                    // This handler is async void. Any exception from the awaited update is caught
                    // below and logged, not rethrown to the UI.
                    await UpdatePartFinishPriceInJob(sender, e.PropertyName, job, jobCache);
                }
                else if (e.PropertyName == nameof(FinalPartViewModel.Total))
                {
                    RecalculateTotals();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
            return;
        }

        private void AdjustUnitsNeededForLineItem(FinalPartViewModel changedItem, JobDataCache jobCache, Job job)
        {
            // If the user updates UnitsNeeded manually, we interpret the change as a desire to add or adjust the
            // corresponding user-manually-added adjustment.
            // That adjustment is stored in our view model, the JobDataCache, and the Job

            // This function updates the FinalPartViewModel (which will appear to the user as a change in UnitsNeeded)
            // It also updates the correct FinalPartAdjustment (if it exists) or creates a new one. The resulting
            // FinalPartAdjustment item will appear to the user as a new or updated line item in their
            // list of manually added adjustments.
            if (SuspendUnitsNeededChangeHandler)
            {
                return;
            }
            // This flag guards against re-entry. Every change below can raise UnitsNeeded again,
            // and without the flag each echo would be read as a fresh user edit and stacked as
            // another adjustment. The flag is cleared in the finally block, including on the early
            // return when the difference is 0.
            SuspendUnitsNeededChangeHandler = true;
            try
            {
                // IMPORTANT: This function is intended only to respond to user changing UnitsNeeded!
                //            We change it internally and don't want to respond to these changes

                // The UI is telling us we've modified UnitsNeeded, we need to ensure we update the model with the changed value

                // This event may be fired even when there are no actual changes (this is a workaround for the listbox to
                // correctly update its property notifications)
                // We only respond to changes to the UnitsNeeded property

                if (changedItem == null)
                {
                    throw new InvalidOperationException("Sender was not a FinalPartViewModel in OnFinalPartListItemPropertyChanged");
                }

                // The requirements are to
                // 1) edit any existing "UserAdded" adjustment without changing anything ("Generated" adjustments)
                // 2) if there is no existing adjustment, to create a new one that brings the list to the change that was input.

                // Find the required values we need to calculate
                var generatedAdj = changedItem.Adjustments.Where(a => a.Source == MiscPartSource.Generated).FirstOrDefault();
                IEnumerable<FinalPartAdjustment> manualAdjs = changedItem.Adjustments.Where(a => a.Source == MiscPartSource.UserAdded);
                // Only the first UserAdded adjustment receives the difference. The difference is
                // measured against the sum of all manual adjustments, so the row's total still
                // lands exactly on the typed value.
                var existingAdjustment = changedItem.Adjustments.Where(a => a.Source == MiscPartSource.UserAdded).FirstOrDefault();

                // Ok, our requirement is "UnitsNeeded to be X"
                // We have a calculated amount, the generated quantity above
                // If we had to arrive at the correct amount using some combination of adjustments,
                // how much would the final adjustment be that must be added.

                // Example: the final parts list item was calculated for an amount 5.
                // Example: the user wants to bring it up to 6.
                // This means we need to add a 1 to the amount.

                // Example: the final parts list item was calculated for an amount 7.
                // Example: the user wants to bring it down to 5.
                // This means we need to add a -2 to the amount.

                // This will be the correct adjustment quantity
                int unitsNeededDiffFromGeneratedItems = changedItem.UnitsNeeded - (generatedAdj?.Quantity ?? 0) - manualAdjs.Sum(adj => adj.Quantity);

                if (unitsNeededDiffFromGeneratedItems == 0)
                {
                    // No adjustment to make, return
                    return;
                }

                if (existingAdjustment == null)
                {
                    // The user is making an adjustment that didn't exist before, we need to add it

                    if (changedItem.PartNumber == null)
                    {
                        throw new InvalidOperationException("The part number is null. Adjustments cannot be made while the item is in an invalid state.");
                    }

                    if (changedItem.MiscPartListItem.Finish == null)
                    {
                        throw new InvalidOperationException("The finish is missing. Adjustments cannot be made while the item is in an invalid state.");
                    }

                    ExpandedMiscPartListItem partViewModel = new ExpandedMiscPartListItem(changedItem.Part, changedItem.MiscPartListItem.Finish);
                    partViewModel.PackagePrice = changedItem.PackagePrice;
                    partViewModel.Quantity = unitsNeededDiffFromGeneratedItems;
                    partViewModel.Source = MiscPartSource.UserAdded;
                    partViewModel.FinishId = changedItem.FinishId;
                    partViewModel.Id = changedItem.MiscPartListItem.Id;
                    jobCache.AddOrUpdateFinalPartAdjustment(partViewModel, changedItem.Part);
                    // The new adjustment is already in the cache and marked pending. The job is
                    // written once, at the end of this method.
                    _jobHasPendingUpdate = true;
                    // The new adjustment attaches to the matching row, or creates one if the item
                    // was not listed before.
                    AddAdjustmentToFinalParts(partViewModel, FinalParts.SourceCollection as ObservableCollection<FinalPartViewModel>);
                }
                else
                {
                    existingAdjustment.Quantity += unitsNeededDiffFromGeneratedItems;
                    UpdateManuallyAddedAdjustment(jobCache, existingAdjustment);
                }

                UpdateJobIfAnyPendingChanges();
            }
            finally
            {
                SuspendUnitsNeededChangeHandler = false;
            }

        }
        private async Task UpdatePartFinishPriceInJob(object sender, string propertyName, Job job, JobDataCache jobCache)
        {
            // For "Package Price" and "Multiplier" changes, we have to modify the underlying job parts data (as we burst open all the
            // data in the MiscPartListItems)
            var changedItem = ((FinalPartViewModel)sender);

            // Parts are looked up by part number. A row whose part number is not in the job
            // throws, and the exception is logged by the caller's handler.
            Part? modifiedPart = job.Parts.FirstOrDefault(p => p.PartNumber == changedItem.PartNumber);

            if (modifiedPart == null)
            {
                throw new InvalidOperationException($"The part number '{changedItem.PartNumber}' is not defined in the job.");
            }

            Finish? changedFinish = job.Finishes.FirstOrDefault(f => f.Id == changedItem.FinishId);

            if (changedFinish != null && !string.IsNullOrEmpty(changedFinish.PriceSourceFinishId))
            {
                await UpdateDerivedFinishPartInJob(changedItem, propertyName, modifiedPart, changedFinish, job, jobCache);
            }

            else
            {
                PartFinish? modifiedPrice = modifiedPart.Prices.FirstOrDefault(pf => pf.FinishId == changedItem.FinishId);

                // The part has no price for this finish. The row's price is set back to 0 and
                // nothing is written to the job.
                if (modifiedPrice == null)
                {
                    changedItem.PackagePrice = 0;
                    // Toast error
                    Toaster.ShowError("No finish on the part to modify. Go to \"Edit Job Parts\" to add a finish price.");
                    return;
                }
                // The edited price goes to the part's price for this finish, while the multiplier
                // goes to the part itself. Both edits therefore affect every row of the part.
                modifiedPrice.Price = changedItem.PackagePrice;

                modifiedPart.Multiplier = changedItem.Multiplier;

                _jobOperationsService.UpdateJobPart(jobCache, modifiedPart);
                await _apiClient.JobPatchClient.UpdateJob(job);
            }
            return;
        }

        // The caller resolved a finish that takes its price from another finish. A multiplier edit flows into the
        // part's multiplier; a price edit is refused.
        private async Task UpdateDerivedFinishPartInJob(FinalPartViewModel changedItem, string propertyName, Part part, Finish finish, Job job, JobDataCache jobCache)
        {
            if (propertyName == nameof(FinalPartViewModel.PackagePrice))
            {
                // For a derived finish, the price shown is the price resolved from the source
                // finish, with null treated as 0.
                decimal sourcePrice = PartSelectionHelpers.ResolvePricedFinish(part, finish).Price ?? 0m;
                // Setting PackagePrice back to the source price below raises this handler again.
                // This check ends that second pass without showing another error.
                if (changedItem.PackagePrice == sourcePrice)
                {
                    // No actual change - the derived control echoes back the source part's price
                    return;
                }

                // The price edit is reverted in the row and the job is left untouched. A
                // multiplier edit, by contrast, falls through and is saved to the part.
                changedItem.PackagePrice = sourcePrice;
                string sourceFinishName = job.Finishes.FirstOrDefault(f => f.Id == finish.PriceSourceFinishId)?.Name ?? "another finish";
                Toaster.ShowError(FinishPriceMultiplierText.DescribeEditRefused(finish.Name, sourceFinishName, finish.PriceMultiplier));
                return;
            }

            part.Multiplier = changedItem.Multiplier;

            _jobOperationsService.UpdateJobPart(jobCache, part);
            await _apiClient.JobPatchClient.UpdateJob(job);
        }

        private void AddAdjustmentToFinalParts(ExpandedMiscPartListItem miscPartItem, ICollection<FinalPartViewModel>? finalParts)
        {
            // NOTE: When we create a new FinalPart from scratch, we need to properly initialize it

            if (_vendor == null)
            {
                // PartSuffixStyle from the vendor is required to build a row.
                throw new InvalidOperationException("The Vendor must be loaded before calling this function");
            }

            // This will be NULL if the user is adding a new item that wasn't in the original set
            FinalPartViewModel? correspondingFinalPart = finalParts!.FirstOrDefault(fp => fp.Part.Id == miscPartItem!.PartId && fp.FinishId == miscPartItem.FinishId);

            if (correspondingFinalPart == null)
            {
                FinalPartViewModel fpvm = new FinalPartViewModel(miscPartItem, _vendor.PartSuffixStyle);

                // Rows created here do not pass through AddRangeToList, so their handlers are hooked
                // directly.
                fpvm.PropertyChanged += OnFinalPartListItemPropertyChanged;
                fpvm.Adjustments.Single().PropertyChanged += OnAdjustmentChanged;

                // Add the new parts to the main tracking list
                finalParts.Add(fpvm);

            }
            else
            {
                // NOTE: when we update an existing FinalPart, we attach the OnAdjustmentChanged event to the new adjustment
                var newAdjustment = correspondingFinalPart.AddAdjustment(miscPartItem);

                // The adjustment returned by AddAdjustment is the one that needs the handler. The
                // item passed in is only the cache entry.
                newAdjustment.PropertyChanged += OnAdjustmentChanged;
            }
        }

        #endregion

        #region INavigationAware methods

        /// <summary>
        /// This is async void. Exceptions are shown in a dialog, and the busy flag is cleared in
        /// finally on every path.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {

                if (_appService.Job == null)
                {
                    throw new InvalidOperationException("Job was null in OnNavigatedTo");
                }

                IsBusy = true;

                // Update VendorDetails
                Vendor = _appService.Job.Vendor;
                VendorId = Vendor?.Id;

                VendorFinishes = _appService.Job.Finishes;

                List<string> partTypes = await _apiClient.PartTypes.GetStandardAndDatasetPartTypesAsync();
                PartTypes = partTypes.Select(t => new DropdownItem(t)).ToList();
                // Assigning through the property can trigger a save of this same value back to the
                // job.
                UseUnitPricing = _appService.Job.Settings.UseUnitPricing;

                // Part types and vendor must be loaded before the list is built, because rows need
                // the vendor's suffix style.
                RefreshFinalPartsList();
            }
            catch (Exception ex)
            {
                _messageDialog.ShowException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private void RefreshFinalPartsList()
        {
            if (_vendor == null)
            {
                throw new InvalidOperationException("The Vendor must be loaded before calling this function");
            }
            if (_appService.JobDataCache == null)
            {
                throw new InvalidOperationException("The JobDataCache must be loaded before calling this function");
            }

            // The selection is captured before the list is cleared. Afterwards it is restored by
            // matching part number and finish id, because the rebuilt rows are new objects.
            string? selectedPartNumber = SelectedItem?.PartNumber;
            string? selectedFinishId = SelectedItem?.FinishId;

            try
            {
                // Building the rows sets quantities on new view models. The flag keeps those
                // changes from being handled as user edits while the list is rebuilt.
                SuspendUnitsNeededChangeHandler = true;

                ObservableCollection<FinalPartViewModel> list = (ObservableCollection<FinalPartViewModel>)FinalParts.SourceCollection;

                ClearList(list);

                IEnumerable<ExpandedMiscPartListItem> finalPartsList = _finalPartsService.CreateFinalPartsList(_appService.JobDataCache);

                // We want to pull the non-final-parts at the top of the list above any final parts
                // We do it in two passes to get a sorted order in each segment
                ObservableCollection<FinalPartViewModel> finalParts = new ObservableCollection<FinalPartViewModel>();

                // Order matters here. Generated items must create their rows first. The adjustment
                // pass then finds a row with the same part id and finish id and attaches to it,
                // and only creates a row when none exists. If the passes ran the other way round,
                // a generated item could land in a duplicate row.
                foreach (ExpandedMiscPartListItem mp in finalPartsList.Where((mp) => mp.Source == MiscPartSource.Generated))
                {
                    // Create the final parts view model
                    FinalPartViewModel fpvm = new FinalPartViewModel(mp, _vendor.PartSuffixStyle);
                    finalParts.Add(fpvm);
                }
                foreach (ExpandedMiscPartListItem mp in finalPartsList.Where((mp) => mp.Source != MiscPartSource.Generated))
                {
                    // All adjustments fit this case currently
                    AddAdjustmentToFinalParts(mp, finalParts);
                }
                // Rows are built in a separate collection and added to the grid source only at the
                // end, after AddRangeToList hooks their PropertyChanged handlers.
                AddRangeToList(list, finalParts);
            }
            finally
            {
                SuspendUnitsNeededChangeHandler = false;
            }

            // Totals are summed only after the rebuilt rows are in the source collection.
            RecalculateTotals();

            SelectFinalPart(selectedPartNumber, selectedFinishId);
        }

        private void SelectFinalPart(string? partNumber, string? finishId)
        {
            // Without a captured part number, no row is reselected.
            if (partNumber == null) { return; }
            ObservableCollection<FinalPartViewModel> list = (ObservableCollection<FinalPartViewModel>)FinalParts.SourceCollection;

            SelectedItem = list.FirstOrDefault(item => item.PartNumber == partNumber && item.FinishId == finishId);
        }
        private void RecalculateTotals()
        {
            // Recalculate running totals for everything
            List<FinalPartViewModel> list = ((ObservableCollection<FinalPartViewModel>)FinalParts.SourceCollection).ToList();

            // These sums run over the whole source collection, not only the rows left visible by
            // grid filtering. For example, rows with totals 10.50 and 4.25 give a TotalCost of
            // 14.75.
            TotalCost = list.Sum(x => x.Total);
            TotalWeight = list.Sum(x => x.TotalWeight);
        }

        /// <summary>
        /// Use this function to add a range to the list that is displayed in the grid. This will ensure that each item has the proper event handler hooked up for
        /// UI updates to changes in prices or units needed.
        /// </summary>
        private void AddRangeToList(ObservableCollection<FinalPartViewModel> list, ObservableCollection<FinalPartViewModel> finalParts)
        {
            foreach(var fp in finalParts)
            {
                fp.PropertyChanged += OnFinalPartListItemPropertyChanged;
                foreach (var mpi in fp.Adjustments)
                {
                    mpi.PropertyChanged += OnAdjustmentChanged;
                }
            }

            list.AddRange(finalParts);

        }

        /// <summary>
        /// Use this function to clear the grid. It will ensure the event handlers are unwound before the items are removed
        /// so we don't get memory leaks
        /// </summary>
        private void ClearList(ObservableCollection<FinalPartViewModel> list)
        {
            foreach (var item in list)
            {
                item.PropertyChanged -= OnFinalPartListItemPropertyChanged;
                foreach (var child in item.Adjustments)
                {
                    child.PropertyChanged -= OnAdjustmentChanged;
                }
            }
            list.Clear();
        }

        internal void ShowMessageCannotRemoveInventory()
        {
            _messageDialog.ShowMessage("You cannot remove inventory from here. Remove inventory from the cut list view.");
        }

        internal void ShowMessageCannotRemoveGeneratedAdjustment()
        {
            _messageDialog.ShowMessage("You cannot remove 'generated' quantities created by the application. To bring the total quantity to 0 you must add a negative adjustment or remove the part from the system it is configured in.\r\n\r\nNote the generated quantity may change if you modify your elevations further.");
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            ObservableCollection<FinalPartViewModel> list = (ObservableCollection<FinalPartViewModel>)FinalParts.SourceCollection;

            if (list.Count != 0)
            {
                // NOTE: Detach event handlers
                foreach (var item in list)
                {
                    item.PropertyChanged -= OnFinalPartListItemPropertyChanged;
                    foreach (var child in item.Adjustments)
                    {
                        child.PropertyChanged -= OnAdjustmentChanged;
                    }
                }
            }
        }

        #endregion

        #region Export Logic

        private DelegateCommand? _exportCommand;

        public DelegateCommand ExportCommand => _exportCommand ?? (_exportCommand = new DelegateCommand(ExportToFile));

        private void ExportToFile()
        {
            try
            {
                if (JobName == null)
                {
                    throw new InvalidOperationException("JobName property must be set before calling this function");
                }

                var itemView = FinalParts.SourceCollection as ObservableCollection<FinalPartViewModel>;
                var items = itemView!.ToList();

                // An empty list shows a warning and no save dialog.
                if (items.Count <= 0)
                {
                    Toaster.ShowWarning("No Parts to Export");
                    return;
                }

                // The user can abandon the export after seeing the job's errors.
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return; // Export abandoned based on error conditions and user choice
                }
                // Prompt user for location/name to save as
                string? fullFileName = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(JobName, "FinalParts", "csv files (*.csv)|*.csv", ".csv");

                // Operation canceled
                if (fullFileName == null)
                {
                    return;
                }

                ExportCsv(items, fullFileName);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        public void ExportCsv(List<FinalPartViewModel> items, string optionalPath = "")
        {
            var basePath = CreateBasePath();
            // The base path is empty only when no job is loaded, and then nothing is exported.
            if (_appService.JobDataCache == null || basePath == "")
            {
                Toaster.ShowError("Missing job data.");
                return;
            }

            string fullFileName;

            if (optionalPath == "")
            {
                // The timestamp is accurate only to the minute, so two exports in the same minute
                // get the same name.
                fullFileName = $"{basePath}\\FinalParts-{DateTime.Now:yyyyMMdd-HHmm}.csv";
            }
            else
            {
                fullFileName = optionalPath;
            }

            List<ExpandedMiscPartListItem> finalParts = _finalPartsService.CreateFinalPartsList(_appService.JobDataCache).ToList();

            _finalPartsService.ExportCsv(_appService.JobDataCache, finalParts, fullFileName, Toaster);
        }

        public void ExportCsvForNorvitro(List<FinalPartViewModel> items, string optionalPath = "") 
        {
            var basePath = CreateBasePath();
            if (_appService.JobDataCache == null || basePath == "")
            {
                Toaster.ShowError("Missing job data.");
                return;
            }

            string fullFileName;

            if (optionalPath == "")
            {
                fullFileName = $"{basePath}\\FinalParts-{DateTime.Now:yyyyMMdd-HHmm}.csv";
            }
            else
            {
                fullFileName = optionalPath;
            }

            List<ExpandedMiscPartListItem> finalParts = _finalPartsService.CreateFinalPartsList(_appService.JobDataCache).ToList();

            _finalPartsService.ExportCsv(_appService.JobDataCache, finalParts, fullFileName, Toaster);
        }

        private string CreateBasePath()
        {
            if (_appService.Job == null)
            {
                return "";
            }

            string logOutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"FendeVio\16\{JobName}");
            var currentTime = DateTime.Now.ToString("yyyyMMdd");
            // The job name is made file-safe before it becomes part of the folder path.
            logOutPath = logOutPath.Replace("{JobName}", _fileService.MakeFileSafeName(_appService.Job.Name));
            logOutPath = logOutPath.Replace("{CurrentDate}", currentTime);
            // The folder is created if needed before any file is written into it.
            _fileService.EnsureDirectoryExists(logOutPath);
            return logOutPath;
        }

        #endregion

        private DelegateCommand? _addAdjustmentCommand;
        public DelegateCommand AddAdjustmentCommand => _addAdjustmentCommand ?? (_addAdjustmentCommand = new DelegateCommand(ExecuteAddAdjustmentCommand));

        private void ExecuteAddAdjustmentCommand()
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache was null in ExecuteAddAdjustmentCommand");
                }

                Job? job = _appService.JobDataCache.Model;


                AddFinalPartNavigationRequest request = new AddFinalPartNavigationRequest();

                object result = WindowManager.ShowDialog("AddFinalPartView", request);

                // A null dialog result means the user cancelled. In that case nothing is marked
                // pending.
                if (result == null)
                {
                    // User cancelled the window
                    return;
                }

                _jobHasPendingUpdate = true;
                // A non-null result is cast without a type check, so any other dialog result type
                // throws and is logged below.
                ExpandedMiscPartListItem list = (ExpandedMiscPartListItem)result!;

                // The flag keeps the row's UnitsNeeded change, caused by the new adjustment, from
                // being turned into a second adjustment.
                SuspendUnitsNeededChangeHandler = true;
                try
                {
                    AddAdjustmentToFinalParts(list, FinalParts.SourceCollection as ObservableCollection<FinalPartViewModel>);
                }
                finally
                {
                    SuspendUnitsNeededChangeHandler = false;
                }
                // Totals are recomputed here because adding an adjustment while the flag is set
                // does not rebuild the list.
                RecalculateTotals();

                UpdateJobIfAnyPendingChanges();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        internal void DeleteAdjustmentFromJob(FinalPartAdjustment adjustment)
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache was null in DeleteAdjustmentFromJob");
                }

                // The handler is detached first. Edits to an adjustment that has left the job are
                // then no longer written to the cache.
                adjustment.PropertyChanged -= OnAdjustmentChanged;
                if (_appService.JobDataCache.RemoveFinalPartAdjustment(adjustment.Id))
                {
                    _jobHasPendingUpdate = true;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        internal void AdjustListItemTo0(FinalPartViewModel item)
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache was null in AdjustListItemTo0");
                }

                if (item.UnitsNeeded == 0 || item.PartNumber == null)
                {
                    // Odd content in the list we can't handle, skip it
                    return;
                }

                MiscPartListItem miscPartItem = new MiscPartListItem();
                miscPartItem.FinishId = item.FinishId;
                miscPartItem.PartId = item.Part.Id;
                miscPartItem.PartNumber = item.PartNumber;
                // The adjustment is the negative of the current total. For example, UnitsNeeded 7
                // gives -7, which brings the row to 0. Rows already at 0, or with no part number,
                // are left unchanged.
                miscPartItem.Quantity = 0 - item.UnitsNeeded;
                _appService.JobDataCache.AddOrUpdateFinalPartAdjustment(miscPartItem, item.Part);
                _jobHasPendingUpdate = true;

                FinalPartAdjustment newAdjustment = new FinalPartAdjustment
                {
                    Id = miscPartItem.Id,
                    Quantity = 0 - item.UnitsNeeded,
                    Source = MiscPartSource.UserAdded
                };
                // The adjustment is added to the row here. Saving the pending change to the job is
                // left to the caller.
                item.AddAdjustment(newAdjustment);
                newAdjustment.PropertyChanged += OnAdjustmentChanged;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        private DelegateCommand? _resetCommand;

        public DelegateCommand ResetCommand =>
            _resetCommand ?? (_resetCommand = (new DelegateCommand(ExecuteResetCommand, CanExecuteResetCommand)).ObservesProperty(() => SelectedItem));

        private void ExecuteResetCommand()
        {
            try
            {
                if (SelectedItems.Count == 0)
                {
                    return;
                }

                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache was null in ExecuteResetCommand");
                }

                // We shouldn't ever push "Generated" adjustments back into the job cache. But we should push any "User added" here. We
                // compute them outside the loop because once we start modifying the list we're iterating in the loop, it becomes unsafe vis-a-vis
                // breaking the loop. By computing all items to modify ahead of time the operation is safe.
                foreach (var finalPart in SelectedItems.ToList())
                {
                    if (finalPart.Adjustments.Any(a => a.Source == MiscPartSource.UserAdded))
                    {
                        foreach (var adjustment in finalPart.Adjustments)
                        {
                            if (adjustment.Source == MiscPartSource.UserAdded)
                            {
                                // The handler is detached before the cache entry is removed. A
                                // late Quantity or Reason change therefore cannot look up an
                                // adjustment that is already gone from the job.
                                adjustment.PropertyChanged -= OnAdjustmentChanged;
                                // This returns true only when the cache held the id, so only a
                                // real removal marks the job for update.
                                if (_appService.JobDataCache.RemoveFinalPartAdjustment(adjustment.Id))
                                {
                                    _jobHasPendingUpdate = true;
                                }
                            }
                        }
                        // The changing items in the FinalPartVm can change the UnitsNeeded; we need to suppress
                        // that event handler while we're doing this, since we're just resetting
                        SuspendUnitsNeededChangeHandler = true;
                        try
                        {
                            finalPart.ResetAdjustments();
                        }
                        finally
                        {
                            SuspendUnitsNeededChangeHandler = false;
                        }

                        // After the reset, a row with no adjustments left is removed from the
                        // grid.
                        RemoveFinalPartsListItemIfEmpty(finalPart);
                    }
                }
                UpdateJobIfAnyPendingChanges();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }
        internal void UpdateJobIfAnyPendingChanges()
        {
            if (_appService.JobDataCache == null)
            {
                throw new InvalidOperationException("Cannot call this function when JobDataCache is null.");
            }
            // Callers mark _jobHasPendingUpdate during cache edits. This method sends at most one
            // job update per user action.
            if (!_jobHasPendingUpdate)
            {
                return;
            }
            // The update request is started without being awaited. The pending flag is cleared as
            // soon as it starts, whatever the request's outcome.
            _ = _apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);
            _jobHasPendingUpdate = false;
        }

        internal bool RemoveFinalPartsListItemIfEmpty(FinalPartViewModel SelectedItem)
        {
            // A row with adjustments remaining is kept.
            if (SelectedItem.Adjustments.Count == 0)
            {
                // If we reset it because we made all its pieces 0, remove the item
                // from the items list
                // If we've deleted every remaining adjustment, remove the item from the final parts list
                if (FinalParts.Contains(SelectedItem))
                {
                    SelectedItem.PropertyChanged -= OnFinalPartListItemPropertyChanged;
                    FinalParts.Remove(SelectedItem);
                    _jobHasPendingUpdate = true;
                    return true;
                }
            }
            return false;
        }

        private bool CanExecuteResetCommand()
        {
            return SelectedItems.Any(s => s.State != "Generated");
        }

        private DelegateCommand? _changeMultipliersCommand;

        public DelegateCommand ChangeMultipliersCommand =>
            _changeMultipliersCommand ?? (_changeMultipliersCommand = new DelegateCommand(ExecuteChangeMultipliersCommand));

        private void ExecuteChangeMultipliersCommand()
        {
            try
            {
                if (VendorId == null)
                {
                    throw new InvalidOperationException("VendorId was null in ExecuteChangeMultipliersCommand");
                }
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("JobDataCache was null in ExecuteChangeMultipliersCommand");
                }
                // If we have multiple rows selected in the list, we change those, otherwise we change everything in the list
                var groups = (SelectedItems == null || SelectedItems.Count <= 1) ?
                    FinalParts.OfType<FinalPartViewModel>().GroupBy(p => p.Part.Id) :
                    SelectedItems.GroupBy(p => p.Part.Id);

                var navigationParameters = new NavigationParameters
                {
                    {
                        "request", new EditMultipliersViewNavigationRequest(groups.Select(g => g.Key), VendorId, ObjectScope.Job)
                    }
                };

                // Only an explicit true from the dialog rebuilds the list. A result of false or
                // null counts as cancelled.
                bool? result = (bool?)WindowManager.ShowDialog("EditMultipliersView", navigationParameters);

                if (result != true)
                {
                    return;
                }

                // NOTE: the code to re-build the list from the new cached data structures is broken out into its own function
                RefreshFinalPartsList();

            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }

            return;
        }

        #region Print Command methods

        private DelegateCommand<object>? _printListCommand;

        public DelegateCommand<object> PrintListCommand => _printListCommand ?? (_printListCommand = new DelegateCommand<object>(PrintListCommandExecute));

        private void PrintListCommandExecute(object radGridView)
        {
            // This may be null if the user hasn't selected one of the menu items correctly. Just abort
            if (radGridView is not RadGridView gridView)
            {
                return;
            }

            try
            {
                // Printing can be cancelled from the job-errors prompt.
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }
                gridView.PrintPreview("Final Parts");
            }

            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        private DelegateCommand<string>? _printReportCommand;

        public DelegateCommand<string> PrintReportCommand => _printReportCommand ?? (_printReportCommand = new DelegateCommand<string>(ExecutePrintReportCommand));

        private async void ExecutePrintReportCommand(string printInLandscapeOrientation)
        {
            try
            {
                if (printInLandscapeOrientation == null)
                {
                    throw new ArgumentNullException("printInLandscapeOrientation");
                }

                // Landscape is chosen only when the command parameter is exactly "True". Any other
                // string prints in portrait.
                bool isLandscape = printInLandscapeOrientation == "True";

                if (PrintRows == null)
                {
                    // PrintRows must come from the grid's filtered and sorted view, because the
                    // report override reads it.
                    throw new InvalidOperationException("PrintRows not set on the view model. Set this first to apply filtering and sorting.");
                }

                if (_appService.Job == null)
                {
                    throw new InvalidOperationException("Job was null in ExecutePrintReportCommand");
                }

                if (Vendor == null)
                {
                    throw new InvalidOperationException("Vendor value was null.");
                }
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                var preview = await _reportService.GetReportPersistedOptionsOrEmpty((int)CalvobexReport.FinalParts);

                // The report keeps only the items shown in PrintRows, in PrintRows order, so the
                // printout follows the grid's current sort and filter. Items are matched by part
                // number and finish id. A grid row with no matching report item is skipped.
                preview.FinalPartsSortAndFilterOverride = (inItems) =>
                {
                    // Pull items from the preview list that match sort and filtering
                    List<FinalPartsReportDataItem> sortedFilteredItems = new List<FinalPartsReportDataItem>();
                    foreach (var matchedItem in PrintRows)
                    {
                        FinalPartViewModel fpvm = (FinalPartViewModel)matchedItem;
                        FinalPartsReportDataItem? foundItem = inItems.FirstOrDefault(i => i.PartNumber == fpvm.PartNumber && i.FinishId == fpvm.FinishId);

                        if (foundItem != null)
                        {
                            sortedFilteredItems.Add(foundItem);
                        }
                    }
                    return sortedFilteredItems;

                };

                await _reportService.ShowReport(CalvobexReport.FinalParts, isLandscape, preview);
            }

            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }
        #endregion

        public void UpdateManuallyAddedAdjustment(FendeVio.Core.Processing.JobDataCache job, FinalPartAdjustment adjustment)
        {
            // This function is intended to be used to persist new, changed FinalPartAdjustments to the data model
            // These are only "User Added" adjustments

            // This function only performs job cache modification operations, no modifications of the view model behind the scenes
            // (view model behind the scenes is a job-cache-derived view designed to show parts to the user)
            if (adjustment.Source != MiscPartSource.UserAdded)
            {
                // This adjustment is a different kind (intended to be populated in the adjustments list when we do a
                // full UpdateList)
                throw new System.Exception("Can only edit manually added adjustments");

            }

            if (adjustment.Id == null)
            {
                throw new Exception("Adjustment must have an Id");
            }

            // Adjustments are matched to the job by Id. An adjustment that is not in the job
            // throws instead of being added.
            MiscPartListItem? modifiedItem = job.Model.FinalPartAdjustments.FirstOrDefault(item => item.Id == adjustment.Id);


            if (modifiedItem == null)
            {
                throw new Exception("adjustment was not found in the job");
            }

            // Only the cached job model is changed here. The job is written later, by
            // UpdateJobIfAnyPendingChanges.
            modifiedItem.Quantity = adjustment.Quantity;
            modifiedItem.Reason = adjustment.Reason;
            _jobHasPendingUpdate = true;
        }

        public void OnActiveJobChangedAndLoaded(Job job)
        {
        }

        public void OnActiveJobClosed()
        {
        }

        public void Closed()
        {
            _eventAggregator.GetEvent<PartSavedEvent>().Unsubscribe(OnJobPartSaved);
            _eventAggregator.GetEvent<JobPartProcessingEvent>().Unsubscribe(OnJobPartProcessing);
        }

        // IDocumentPaneModel implementation
        public void Opening()
        {
            // Unsubscribing first keeps repeated Opening calls from registering the handler twice,
            // which would refresh the list twice per save.
            _eventAggregator.GetEvent<PartSavedEvent>().Unsubscribe(OnJobPartSaved);
            _eventAggregator.GetEvent<PartSavedEvent>().Subscribe(OnJobPartSaved, ThreadOption.UIThread);
            _eventAggregator.GetEvent<JobPartProcessingEvent>().Unsubscribe(OnJobPartProcessing);
            _eventAggregator.GetEvent<JobPartProcessingEvent>().Subscribe(OnJobPartProcessing, ThreadOption.UIThread);
        }

        /// <summary>
        /// Events for other vendors are ignored.
        /// </summary>
        private void OnJobPartProcessing(JobPartProcessingEventArgs args)
        {
            if (!IsVendorForOpenJob(args.VendorId))
            {
                return;
            }
            // The busy overlay follows processing events for this job's vendor only.
            IsBusy = args.IsProcessing;
        }

        private void OnJobPartSaved(PartSavedEventArgs args)
        {
            try
            {
                // We only update data if the event was a Job save event this VM cares about
                if (!IsJobPartSaveForOpenJob(args))
                {
                    return;
                }

                // A save that arrives before OnNavigatedTo has loaded the vendor and cache is
                // ignored, because RefreshFinalPartsList would throw.
                if (_vendor == null || _appService.JobDataCache == null)
                {
                    return;
                }

                RefreshFinalPartsList();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        // The event targets both estimate parts and job parts
        private bool IsJobPartSaveForOpenJob(PartSavedEventArgs args)
        {
            // Saves of estimate parts arrive on the same event. Only job-scoped saves refresh this
            // list.
            if (args.Scope != ObjectScope.Job)
            {
                return false;
            }
            return IsVendorForOpenJob(args.VendorId);
        }

        // The job upsert event pins the vendor id, not the job id
        private bool IsVendorForOpenJob(string vendorId)
        {
            Job? job = _appService.Job;
            if (job == null)
            {
                return false;
            }
            // VendorId on the job takes precedence. The loaded Vendor's id is used only when
            // VendorId is null or empty. With no id at all, no event matches.
            string? targetVendorId = string.IsNullOrEmpty(job.VendorId) ? job.Vendor?.Id : job.VendorId;
            return !string.IsNullOrEmpty(targetVendorId) && vendorId == targetVendorId;
        }
    }
}
