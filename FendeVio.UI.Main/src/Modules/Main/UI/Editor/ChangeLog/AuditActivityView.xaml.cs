using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CalvaVex.MVVM.IO;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Editor.ChangeLog
{
    /// <summary>
    /// Pop-out Activity Log view. A search box in the toolbar filters
    /// the loaded rows across the grid's columns.
    /// </summary>
    public partial class AuditActivityView : UserControl
    {
        private const string LAYOUT_FILE_BASENAME = "AuditActivityView";
        private const int SEARCH_DELAY_MS = 250;

        // Load older rows when the user scrolls within this distance of
        // the bottom of the loaded set.
        private const double LOAD_OLDER_ROWS_FROM_END = 2.0;

        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;
        private readonly DispatcherTimer _searchTimer;
        private readonly GridViewSearchFilterDescriptor _search = new GridViewSearchFilterDescriptor();
        private bool _searchHooked;
        private bool _layoutHooked;

        public AuditActivityView(IFileService fileService, IErrorLogger errorLogger)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;
            _searchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(SEARCH_DELAY_MS) };
            _searchTimer.Tick += OnSearchTimerTick;

            InitializeComponent();

            // Scroll-end → request next batch.
            ActivityGrid.AddHandler(
                ScrollViewer.ScrollChangedEvent,
                new ScrollChangedEventHandler(OnGridScrollChanged));
            Unloaded += OnUnloaded;
        }

        private void OnGridScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // We're reacting to bubbled events from any child of the grid
            // that raises ScrollChanged. Filter to the grid's own scroll
            // viewer.
            if (e.OriginalSource is not GridViewScrollViewer) return;

            // Trigger only on downward scrolls.
            if (e.VerticalChange <= 0) return;

            // VerticalOffset + ViewportHeight = bottom of viewport;
            // ExtentHeight = full virtualized content height.
            if (e.VerticalOffset + e.ViewportHeight < e.ExtentHeight - LOAD_OLDER_ROWS_FROM_END)
                return;

            // CanExecute is checked first because scroll events keep arriving while a batch is
            // loading or after no older rows remain.
            if (DataContext is AuditActivityViewModel vm
                && vm.LoadOlderCommand.CanExecute())
            {
                vm.LoadOlderCommand.Execute();
            }
        }

        private void OnGridLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the view is re-shown; the flag keeps the search
            // descriptor from being added to FilterDescriptors twice.
            if (!_searchHooked)
            {
                _searchHooked = true;
                // Columns must already exist here, so this runs on grid load rather than in the
                // constructor; columns added later are not covered by the search.
                _search.CreateFilterDescriptors(ActivityGrid.Columns);
                ActivityGrid.FilterDescriptors.Add(_search);
            }

            // Loading the layout and subscribing to its changes happen once only, so repeated
            // Loaded events neither reapply a saved layout over the user's current one nor stack
            // subscriptions.
            if (_layoutHooked) return;
            _layoutHooked = true;

            // Best-effort: a failure while loading the persisted layout is
            // logged and the grid keeps its default layout.
            var layoutService = new GridLayoutService(_fileService, _errorLogger);
            try
            {
                layoutService.LoadLayoutFor(ActivityGrid, LAYOUT_FILE_BASENAME);
                layoutService.SubscribeToLayoutChanges(ActivityGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, false, null);
            }
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Stop then Start restarts the interval, so the filter is applied only after typing
            // pauses for SEARCH_DELAY_MS (250 ms); each keystroke pushes it back.
            _searchTimer.Stop();
            _searchTimer.Start();
        }

        private void OnSearchTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped first so a single pause applies the filter once instead of once
            // per interval.
            _searchTimer.Stop();
            // A null Text becomes an empty string.
            _search.Value = SearchBox.Text ?? string.Empty;
        }

        /// <summary>
        /// Per-column filter UI: default operator is Contains when the
        /// column supports it, else IsEqualTo.
        /// </summary>
        private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs e)
        {
            // Contains is preferred; IsEqualTo is the fallback; if neither is offered, the grid's
            // own default stays.
            if (e.AvailableOperators.Contains(FilterOperator.Contains))
                e.DefaultOperator1 = FilterOperator.Contains;
            else if (e.AvailableOperators.Contains(FilterOperator.IsEqualTo))
                e.DefaultOperator1 = FilterOperator.IsEqualTo;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer keeps a pending tick from writing to the search after the view is
            // gone.
            _searchTimer.Stop();
            try
            {
                var layoutService = new GridLayoutService(_fileService, _errorLogger);
                layoutService.SaveLayoutFor(ActivityGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, false, null);
            }
        }
    }
}
