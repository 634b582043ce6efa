/*
 * Backs the detailed labor report pane. It reads labor rows from the report data source, keeps
 * those that match the active elevation filter, and exposes them as LaborLineItemViewModel rows.
 * Three event-aggregator subscriptions made in the constructor keep the list current: labor
 * updates and filter changes rebuild it, and job closure empties it. Each rebuild replaces the
 * whole collection instead of editing it. Closed removes the three subscriptions, and Opening
 * rebuilds the list again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Events;
using Prism.Mvvm;
using FendeVio.Core.Infrastructure;
using FendeVio.Reports.Data;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Labor;

namespace FendeVio.UI.Main.UI.Labor
{
    public class ElevationLaborReportViewModel : BindableBase, FendeVio.Modules.Main.Docking.IDocumentPaneModel
    {
        private readonly IAppService _appService;
        private readonly IFendeVioReportDataSource _fendeVioReportDataSource;
        private readonly IEventAggregator _eventAggregator;
        private readonly IErrorLogger _errorLogger;

        public string Title { get; set; } = "Labor Report - Detailed Breakdown";

        private ObservableCollection<LaborLineItemViewModel> _laborLineItems = new ObservableCollection<LaborLineItemViewModel>();
        /// <summary>
        /// Elevation mark to show, or null to show every row. It is set only by filter-change
        /// events and cleared when a job closes.
        /// </summary>
        private string _activeElevationFilter;

        public ElevationLaborReportViewModel(IAppService appService, IFendeVioReportDataSource fendeVioReportDataSource, IEventAggregator eventAggregator, IErrorLogger errorLogger)
        {
            _appService = appService;
            _fendeVioReportDataSource = fendeVioReportDataSource;
            _eventAggregator = eventAggregator;
            _errorLogger = errorLogger;

            // Subscribe to labor summary updates
            _eventAggregator.GetEvent<ElevationLaborSummariesUpdatedEvent>().Subscribe(OnLaborUpdated);
            // The labor-update handler above runs on Prism's default publisher thread, while this
            // handler and the job-closed handler are marshalled to the UI thread.
            _eventAggregator.GetEvent<LaborActiveElevationFilterChangedEvent>().Subscribe(OnActiveElevationFilterChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<JobClosedEvent>().Subscribe(OnJobClosed, ThreadOption.UIThread);

            // Initial load
            RefreshLineItems();
        }

        public ObservableCollection<LaborLineItemViewModel> LaborLineItems
        {
            get => _laborLineItems;
            set => SetProperty(ref _laborLineItems, value);
        }

        public void Closed()
        {
            try
            {
                _eventAggregator.GetEvent<ElevationLaborSummariesUpdatedEvent>().Unsubscribe(OnLaborUpdated);
                _eventAggregator.GetEvent<LaborActiveElevationFilterChangedEvent>().Unsubscribe(OnActiveElevationFilterChanged);
                _eventAggregator.GetEvent<JobClosedEvent>().Unsubscribe(OnJobClosed);
            }
            catch (Exception exception)
            {
                // A failure while unsubscribing goes to the error logger instead of being thrown,
                // so Closed still returns normally.
                _errorLogger.Catch2(exception, true, null);
            }
        }

        public void Opening()
        {
            RefreshLineItems();
        }

        private void OnLaborUpdated()
        {
            RefreshLineItems();
        }

        private void OnActiveElevationFilterChanged(LaborActiveElevationFilterChangedPayload payload)
        {
            // A disabled filter clears the filter even when the payload carries a code. For
            // example, IsEnabled false with code "A" shows all rows, and IsEnabled true with "A"
            // shows only rows with mark "A".
            _activeElevationFilter = payload.IsEnabled ? payload.ElevationCode : null;
            RefreshLineItems();
        }

        private void OnJobClosed()
        {
            _activeElevationFilter = null;
            // Empties the list without querying the data source; with the filter dropped as well,
            // the next refresh starts unfiltered.
            LaborLineItems = new ObservableCollection<LaborLineItemViewModel>();
        }

        private void RefreshLineItems()
        {
            // With no job loaded, the current list is left untouched.
            if (_appService.Job == null) return;

            // Rows are matched by exact, case-sensitive string equality on ElevationMark; a null
            // filter keeps every row.
            var laborLineItemsViewModel = _fendeVioReportDataSource
                .GetLabor()
                .Where(x => _activeElevationFilter == null || x.ElevationMark == _activeElevationFilter)
                .Select(x => new LaborLineItemViewModel(
                    x.Label, x.ElevationMark, x.ElevationDescription, x.ElevationQuantity, x.ElevationSortOrder, x.Category, x.Application, x.Calculation,
                    x.MinutesPerElevation, x.LaborCategoryHourlyRate, x.IsModified));
                
            // Assigning through the property raises change notification so the view rebinds.
            // Because the rows are new objects, every row's IsExpanded returns to true on each
            // refresh.
            LaborLineItems = new ObservableCollection<LaborLineItemViewModel>(laborLineItemsViewModel);
        }
    }

    /// <summary>
    /// One report row: the line's label, its elevation's mark, description, quantity and sort
    /// order, the category, application and calculation text, the minutes per elevation and the
    /// hourly rate. Every value except the rate can be changed later with change notification, and
    /// IsExpanded starts as true.
    /// </summary>
    public class LaborLineItemViewModel : BindableBase
    {
        private bool _isModified;
        private string _label = string.Empty;
        private string _elevationMark;
        private string _elevationDescription;
        private int _elevationQuantity;
        private int _elevationSortOrder;
        private LaborCategory _category;
        private LaborApplication _application;
        private string _calculation;
        private double _minutesPerElevation;
        private readonly decimal _hourlyRate;
        private bool _isExpanded;

        public LaborLineItemViewModel(
            string label,
            string elevationMark,
            string elevationDescription,
            int elevationQuantity,
            int elevationSortOrder,
            LaborCategory category,
            LaborApplication application,
            string calculation,
            double minutesPerElevation,
            decimal hourlyRate,
            bool isModified = false)
        {
            _label = label;
            _elevationMark = elevationMark;
            _elevationDescription = elevationDescription;
            _elevationQuantity = elevationQuantity;
            _elevationSortOrder = elevationSortOrder;
            _category = category;
            _application = application;
            _calculation = calculation;
            _minutesPerElevation = minutesPerElevation;
            _hourlyRate = hourlyRate;
            _isModified = isModified;
            _isExpanded = true; // Start expanded
        }

        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        public bool IsModified
        {
            get => _isModified;
            set => SetProperty(ref _isModified, value);
        }

        public string ElevationMark
        {
            get => _elevationMark;
            set => SetProperty(ref _elevationMark, value);
        }

        public string ElevationDescription
        {
            get => _elevationDescription;
            set => SetProperty(ref _elevationDescription, value);
        }

        public int ElevationQuantity
        {
            get => _elevationQuantity;
            set => SetProperty(ref _elevationQuantity, value);
        }

        public int ElevationSortOrder
        {
            get => _elevationSortOrder;
            set => SetProperty(ref _elevationSortOrder, value);
        }

        public LaborCategory Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public LaborApplication Application
        {
            get => _application;
            set => SetProperty(ref _application, value);
        }

        public string Calculation
        {
            get => _calculation;
            set => SetProperty(ref _calculation, value);
        }

        public double MinutesPerElevation
        {
            get => _minutesPerElevation;
            set => SetProperty(ref _minutesPerElevation, value);
        }

        /// <summary>
        /// The rate is fixed at construction. Amount prices a single elevation: a rate of 48 with
        /// 15 minutes gives 48 × 15 / 60 = 12 whatever ElevationQuantity is, while TotalMinutes
        /// with quantity 4 gives 4 × 15 = 60. The double-to-decimal cast in Amount throws
        /// OverflowException when the minutes are NaN, infinite or outside decimal's range.
        /// </summary>
        public decimal HourlyRate => _hourlyRate;

        /// <summary>
        /// Calculated amount based on hourly rate and minutes per elevation
        /// </summary>
        public decimal Amount => HourlyRate * (decimal)MinutesPerElevation / 60m;

        /// <summary>
        /// Total minutes = Quantity × MinutesPerElevation
        /// </summary>
        public double TotalMinutes => ElevationQuantity * MinutesPerElevation;

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }
    }
}
