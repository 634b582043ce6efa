/*
 * Backs the final glass screen. On navigation it resolves the job's vendor, loads the glass type
 * names, then builds the list by grouping every glass cut in the cached job elevations by product,
 * width, height and special-shape flag. The area and price totals are computed from that list on
 * each read and re-announced after every reload. Editing a row copies its values onto the job's
 * glass product, saves the job, reprocesses the elevations and reloads the list. Export and the
 * two print commands skip the on-screen list and ask the final glass service for fresh items, once
 * the job error prompt lets them go ahead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalvaVex.Mvvm.Collections;
using Prism.Commands;
using DelegateCommand = Prism.Commands.DelegateCommand;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Util;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Reports.Data.FinalGlass;
using static FendeVio.Print.ReportsService;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using CsvHelper;
using CsvHelper.Configuration;
using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Glass
{
    /// <summary>
    /// WindowManager and the toasters are settable properties rather than constructor arguments, so
    /// the constructor must not touch them, and the command handlers expect them to be assigned
    /// before they run.
    /// </summary>
    public class FinalGlassViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        private readonly IFinalGlassService _finalGlassService;
        private readonly IErrorLogger _errorLogger;
        private readonly ILocalUserSettingsService _userSettingsService;
        private readonly IErrorListService _errorListService;


        public FinalGlassViewModel(IAppService appService, IApiClient apiClient,
            IFinalGlassService finalGlassService, IErrorLogger errorLogger, ILocalUserSettingsService userSettingsService,
            IErrorListService errorListService)
        {
            _appService = appService;
            _apiClient = apiClient;
            _finalGlassService = finalGlassService;
            _errorLogger = errorLogger;
            _userSettingsService = userSettingsService;
            _errorListService = errorListService;

            // PanesTypes is filled once from every Panes value.
            PanesTypes.Clear();
            foreach (var item in EnumExtensions.ToList(typeof(Panes)))
            {
                PanesTypes.Add(item);
            }

            // The user read from the thread principal is passed on to report preparation in both
            // print commands.
            User = Thread.CurrentPrincipal.GetUserFromPrincipal();
            // A missing setting falls back to "Fraction", so IsFraction is true unless a different
            // value was stored; here the flag only affects report preparation.
            var fractionSetting = _userSettingsService.LoadLocalSetting("fractionSetting", "Fraction")?.ToString();
            IsFraction = fractionSetting == "Fraction";
            _errorListService = errorListService;
        }

        public string Title { get; } = "Final Glass";

        public string JobName => _appService.Job?.Name;

        public CalvaVex.Mvvm.Collections.ObservableRangeCollection<FinalGlassListItem> Items { get; } = new CalvaVex.Mvvm.Collections.ObservableRangeCollection<FinalGlassListItem>();

        private List<DropdownItem> _glassTypes = new List<DropdownItem>();

        public IWindowManager WindowManager { get; set; }

        public Notifier Toaster { get; set; }

        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        public User User { get; set; }

        public bool IsFraction { get; private set; }


        public System.Collections.ObjectModel.ObservableCollection<EnumItem> PanesTypes { get; } = new System.Collections.ObjectModel.ObservableCollection<EnumItem>();

        public List<DropdownItem> GlassTypes
        {
            get => _glassTypes;
            set => SetProperty(ref _glassTypes, value);
        }

        private FinalGlassListItem _selectedItem;
        public FinalGlassListItem SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        private System.Collections.ObjectModel.ObservableCollection<FinalGlassListItem> _selectedItems;
        public System.Collections.ObjectModel.ObservableCollection<FinalGlassListItem> SelectedItems
        {
            get => _selectedItems;
            set => SetProperty(ref _selectedItems, value);
        }

        /// <summary>
        /// Recomputed on every read rather than cached, which is why LoadItems raises its change
        /// notification by hand.
        /// </summary>
        public decimal? TotalGlassArea
        {
            get
            {

                double TotalArea = 0;


                if (Items == null)
                    return null;


                foreach (var item in Items)
                {
                    TotalArea += item.BlockArea * item.Quantity;
                }

                // The sum of BlockArea times Quantity is divided by 144 and rounded to two places
                // with decimal rounding, which sends exact midpoints to the even digit; for
                // example, one item with BlockArea 288 and Quantity 2 gives 576 / 144 = 4.00.
                return Math.Round((decimal)(TotalArea / Math.Pow(12,2)), 2);
            }
        }

        public decimal? TotalGlassPrice
        {
            get
            {
                Decimal TotalPrice = 0;
                
                

                if (Items == null)
                    return null;


                foreach (var item in Items)
                {
                    // Each item's TotalPriceByBlock is added as it is, so per-item rounding is
                    // whatever that property does; only the final sum is rounded here.
                    TotalPrice += item.TotalPriceByBlock;
                }

                return Math.Round(TotalPrice,2);
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private Vendor _vendor;
        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        #region Coords Pane

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// Runs as async void, so nothing can await it and every failure has to be caught here and
        /// handed to the error logger. The vendor on the job is reused when present; otherwise it
        /// is fetched by VendorId before the list is loaded.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsBusy = true;
            try
            {
                if (_appService.Job == null)
                {
                    throw new InvalidOperationException("Expected the job to be set but it was null.");
                }

                Vendor = _appService.Job.Vendor == null
                    ? await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId)
                    : _appService.Job.Vendor;

                await LoadItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion


        #region PatchTaskApplicationRequests

        /// <summary>
        /// Also async void with its own catch. The item's edited fields are copied onto the job's
        /// glass product with the same ProductId. If no product matches, the first assignment
        /// throws and the catch logs it.
        /// </summary>
        public async void UpdateGlassProduct(FinalGlassListItem item)
        {
            try
            {
                if (_appService.Job is null)
                {
                    throw new InvalidOperationException("Expected the Job to be set but it was null.");
                }

                if (_appService.JobDataCache is null)
                {
                    throw new InvalidOperationException("Expected the JobDataCache to be set but it was null.");
                }


                var glassProduct = _appService.Job.GlassProducts.FirstOrDefault(x => x.Id == item.ProductId);

                glassProduct.PricePerSquareMeterOrFoot = item.PricePerSquareUnit;
                glassProduct.Supplier = item.Supplier;
                glassProduct.Thickness = item.Thickness;
                glassProduct.Color = item.Color;
                glassProduct.ShowLabel = item.Label;
                glassProduct.Description = item.Description;

                // Saves the whole cached job model, then reprocesses its elevations, and only then
                // rebuilds the list, so the grid reflects the values that were just saved.
                await _apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);
                await _appService.ProcessElevations(_appService.JobDataCache.Model.Elevations, 0, false);
                await LoadItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        #endregion

        #region Settings Panel
        /// <summary>
        /// Glass types must be loaded before the items are built, because each item's type name is
        /// looked up in GlassTypes. Items is cleared and refilled in one range add, and IsBusy is
        /// reset even when loading throws, since the exception goes back to the caller.
        /// </summary>
        public async Task LoadItems()
        {
            IsBusy = true;
            try
            {

            await PopulateGlassTypes();

            var items = GetFinalGlassListItems();
            Items.Clear();
            Items.AddRange(items);

            // The totals are computed properties over Items, so they need explicit notifications
            // after the collection is refilled.
            RaisePropertyChanged(nameof(TotalGlassArea));
            RaisePropertyChanged(nameof(TotalGlassPrice));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Predefined entries come first and API glass types follow. Their Value fields later
        /// become dictionary keys, so a value repeated across the two sources makes item building
        /// throw.
        /// </summary>
        private async Task PopulateGlassTypes()
        {
            var glassTypes = await _apiClient.GlassTypes.GetAllAsync();

            var dropdowns = new List<DropdownItem>();
            dropdowns.AddRange(DropdownItem.GetPredefinedGlassTypes());
            dropdowns.AddRange(glassTypes.Select(x => new DropdownItem(x.Id, x.GlassTypeName)));

            GlassTypes = dropdowns;
        }

        #endregion

        #region ExportCSVCommand

        private DelegateCommand _exportToCSVCommand;

        /// <summary>
        /// The command is created on first access and the same instance is returned afterwards.
        /// </summary>
        public DelegateCommand ExportToCSVCommand =>
            _exportToCSVCommand ?? (_exportToCSVCommand = new DelegateCommand(ExportToCSV));

        private void ExportToCSV()
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("Expected the JobDataCache to be set but it was null.");
                }

                // A true result from the error prompt cancels the export, so a job with errors
                // writes no file.
                if (_errorListService.JobHasErrorsPrompt())
                {
                    return;
                }

                // Items come from the final glass service over the job data cache, not from the
                // Items collection on screen.
                var items = _finalGlassService.GetFinalGlassListItems(_appService.JobDataCache).ToList();

                if (items.Count == 0)
                {
                    QuickToaster.ShowWarning("No Glass Items to Export");
                    return;
                }

                // The job name is offered as the file name; a null path means the dialog was
                // cancelled and nothing is written.
                var filePath = _userSettingsService.SaveDialogUsingCachedSaveDirectory(JobName, "FinalGlass", "csv files(*.csv) | *.csv");

                if (filePath == null)
                    return;



                GlassHelpers.ExportCsv(items, filePath, Toaster);
            }
            catch (Exception ex)
            {
                // Unlike the print commands, export failures are also shown to the user as a toast
                // before being logged.
                Toaster.ShowError(ex.Message);
                _errorLogger.Catch2(ex, true);
            }
        }
        #endregion

        #region Print Final Glass Report

        private DelegateCommand _printReportCommand;

        public DelegateCommand PrintReportCommand =>
            _printReportCommand ?? (_printReportCommand = new DelegateCommand(PrintReportCommandExecute));

        private void PrintReportCommandExecute()
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("Expected the JobDataCache to be set but it was null.");
                }

                if (_errorListService.JobHasErrorsPrompt())
                {
                    return;
                }

                // There is no empty-list check here, so a report is prepared even when the service
                // returns no items.
                var items = _finalGlassService.GetFinalGlassListItems(_appService.JobDataCache).ToList();
                var reportRows = GlassHelpers.PrepareReportData(items, _appService.JobDataCache, User, IsFraction);

                FinalGlassReportService.PrintReport(reportRows);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        #endregion


        #region Print Glass to Order Report


        private DelegateCommand _printGlassToOrderCommand;

        public DelegateCommand PrintGlassToOrderCommand =>
            _printGlassToOrderCommand ?? (_printGlassToOrderCommand = new DelegateCommand(PrintGlassToOrderCommandExecute));

        private void PrintGlassToOrderCommandExecute()
        {
            try
            {
                if (_appService.JobDataCache == null)
                {
                    throw new InvalidOperationException("Expected the JobDataCache to be set but it was null.");
                }

                if (_errorListService.JobHasErrorsPrompt())
                {
                    return;
                }

                // Uses the glass-to-order query, which labels locations by elevation mark and
                // location, then shares the same report preparation as the final glass report.
                var items = _finalGlassService.GetFinalGlassToOrderItems(_appService.JobDataCache, GlassLocationFormat.ElevationMarkAndLocation).ToList();
                var reportRows = GlassHelpers.PrepareReportData(items, _appService.JobDataCache, User, IsFraction);

                GlassToOrderReportService.PrintReport(reportRows);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        #endregion

        #region list Helper

        /// <summary>
        /// Builds one list item for each distinct combination of product, rounded width, rounded
        /// height and special-shape flag across all elevations. It throws when the job or the cache
        /// is missing.
        /// </summary>
        private IEnumerable<FinalGlassListItem> GetFinalGlassListItems()
        {
            if (_appService.Job is null)
                throw new InvalidOperationException("Expected the Job to be set but it was null.");

            if (_appService.JobDataCache is null)
                throw new InvalidOperationException("Expected the JobDataCache to be set but it was null.");

            var elevations = _appService.JobDataCache.Elevations;

            var glassCuts = _appService.JobDataCache.Elevations.Values
                .SelectMany(e => e.GlassCuts);

            // A duplicate product Id makes ToDictionary throw, and a cut whose ProductId is not on
            // the job makes the indexer below throw KeyNotFoundException.
            var products = _appService.Job.GlassProducts.ToDictionary(gp => gp.Id);
            // Maps glass type values to display text, so PopulateGlassTypes has to have run first.
            var glassTypes = this.GlassTypes.ToDictionary(x => x.Value, x => x.DisplayText);


            #region HOTFIX Keeping the job hoisted for a fix to final glass

            // Rounds each cut's width and height in place on the cached cuts before grouping.
            // Because glassCuts is a deferred query, the GroupBy below enumerates the cuts again
            // and sees the rounded values, so only sizes that round the same way share a group.
            foreach (var cut in glassCuts )
            {
                cut.GlassCutDimension.Width = MathEx.RoundToPrecision(cut.GlassCutDimension.Width, 6);
                cut.GlassCutDimension.Height = MathEx.RoundToPrecision(cut.GlassCutDimension.Height, 6);
            }

            #endregion

            // Anonymous-type keys compare by value; two cuts of the same product at 24 by 36, both
            // not special shapes, with quantities 2 and 3, become one item with Quantity 5.
            var groupedGlassCuts = glassCuts
                .GroupBy(g => new { g.ProductId, g.GlassCutDimension.Width, g.GlassCutDimension.Height, g.IsSpecialShape });



            var items = new List<FinalGlassListItem>();

            foreach (var group in groupedGlassCuts)
            {
                var product = products[group.Key.ProductId];

                // An unknown glass type id leaves type null, and the item gets an empty type name
                // instead.
                glassTypes.TryGetValue(product.GlassTypeId, out var type);

                var item = new FinalGlassListItem(product, type ?? string.Empty);

                item.Width = group.Key.Width;
                item.Height = group.Key.Height;
                item.Quantity = group.Sum(cut => cut.Quantity);
                item.IsSpecialShape = group.Key.IsSpecialShape;
                // The shape area is taken from the group's first cut only and rounded to two
                // places; cuts in a group can still differ in shape area.
                item.GlassShapeArea = Math.Round(group.FirstOrDefault().GlassShapeArea, 2); 

                items.Add(item);
        
            }

            return items;
        }
        #endregion

    }
}
