using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Settings;

namespace FendeVio.Modules.Main.UI.Editor.ChangeLog
{
    /// <summary>
    /// Backs the "Audit & Activity" tab of the Change Log dialog. Every change is written to a
    /// log on this computer. The tab shows that log, so it opens at once and keeps working when
    /// the connection fails. The server is read on demand, to bring the log up to date and to
    /// fetch anything that is not saved yet.
    /// </summary>
    public class AuditActivityViewModel : BindableBase
    {
        /// <summary>
        /// One page is 100 rows, both from this computer's copy and from the server. A page shorter
        /// than this is what the paging code reads as having reached the end of a source.
        /// </summary>
        private const int PAGE_SIZE = 100;
        /// <summary>
        /// Keeping only the newest rows caps this computer's copy at this many. The confirmation
        /// prompt and the caption show the same number.
        /// </summary>
        public const int RECENT_ROW_LIMIT = 2000;

        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IEventAggregator _eventAggregator;
        private readonly IAuditLogCache _auditLogCache;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IMessageDialog _messageDialog;
        private readonly AuditHistorySync _historySync;
        private readonly Dispatcher _dispatcher;

        private bool _isBusy;
        private bool _isLoaded;
        private string _caption;
        private bool _hasMore;
        private bool _waitingForSync;
        private bool _filterToOpenObject;
        private string _collectionFilter;
        private string _entityFilter;
        private DateTime? _sinceDate;
        private DelegateCommand _reloadHistoryCommand;
        private DelegateCommand _loadOlderCommand;

        /// <summary>
        /// Counts page requests. A response that arrives after the value moves on is dropped, so
        /// switching filters cannot leave a stale page in the grid.
        /// </summary>
        private int _requestId;

        private bool _listening;

        /// <summary>True while the scope toggle is setting the two filters for us.</summary>
        private bool _applyingScope;

        /// <summary>Where the Change Log is pointed. The tab follows the same object as the list.</summary>
        private ChangeLogTarget _target;
        private ChangeLogCacheMode _cacheMode;

        private CancellationTokenSource _syncCts;
        private Task _syncTask;
        private bool _syncRunning;
        private bool _headCaughtUp;
        private bool _syncFailed;
        private int _savedCount;

        public ObservableCollection<AuditActivityRow> Rows { get; } =
            new ObservableCollection<AuditActivityRow>();

        private IReadOnlyDictionary<string, string> _names = new Dictionary<string, string>();

        public AuditActivityViewModel(
            IAppService appService,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            IEventAggregator eventAggregator,
            IAuditLogCache auditLogCache,
            IUserSettingsService userSettingsService,
            IMessageDialog messageDialog)
        {
            _appService = appService;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _eventAggregator = eventAggregator;
            _auditLogCache = auditLogCache;
            _userSettingsService = userSettingsService;
            _messageDialog = messageDialog;
            // There is one sync helper for the life of the view model. Each run gets its own
            // cancellation source in StartSync.
            _historySync = new AuditHistorySync(apiClient.AdminAuditRecords, auditLogCache);
            // This captures the dispatcher of the constructing thread. Every Dispatch call
            // marshals to it, so the view model must be built on the UI thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// How many rows stay on this computer. Checked, the download keeps going back as far as
        /// the server has history; unchecked, only the newest rows are kept.
        /// </summary>
        public bool KeepEverything
        {
            // The default when nothing is saved is Limit (see ReadCacheMode), so the box starts
            // unchecked.
            get { return _cacheMode == ChangeLogCacheMode.Everything; }
            set
            {
                var requested = value ? ChangeLogCacheMode.Everything : ChangeLogCacheMode.Recent;
                if (requested == _cacheMode)
                {
                    return;
                }

                // Only limiting is confirmed, because only limiting removes rows already saved.
                // Keeping everything applies at once.
                if (!value && !ConfirmLimitCache())
                {
                    // Bounce the checkbox back to where it was.
                    _dispatcher.BeginInvoke(
                        new Action(() => RaisePropertyChanged(nameof(KeepEverything))));
                    return;
                }

                _userSettingsService.SetChangeLogCacheMode(requested);
                _ = SwitchCacheModeAsync(requested);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            private set
            {
                if (!SetProperty(ref _isLoaded, value))
                {
                    return;
                }

                RaisePropertyChanged(nameof(ShowPlaceholder));
                RaisePropertyChanged(nameof(ShowGrid));
            }
        }

        public bool ShowPlaceholder
        {
            get { return !IsLoaded; }
        }

        public bool ShowGrid
        {
            get { return IsLoaded; }
        }

        public string Caption
        {
            get { return _caption; }
            private set { SetProperty(ref _caption, value); }
        }

        public bool HasMore
        {
            get { return _hasMore; }
            private set { SetProperty(ref _hasMore, value); }
        }

        /// <summary>
        /// The connection is still catching up and this page ran out before the limit. More rows
        /// may land a moment later, so the button holds until they do or the sync ends.
        /// </summary>
        public bool WaitingForSync
        {
            get { return _waitingForSync; }
            private set { SetProperty(ref _waitingForSync, value); }
        }

        /// <summary>
        /// There is an open object to scope by: a job with an ID, or a target that is not the
        /// job itself.
        /// </summary>
        public bool ScopeFilterAvailable
        {
            // With no target at all, the comparison with false fails, so a missing target counts
            // as not available.
            get { return !string.IsNullOrWhiteSpace(_appService.Job?.Id) || _target?.IsJobScoped == false; }
        }

        /// <summary>
        /// Limits the list to the open object and its children: every record for the job, or for
        /// an estimate, its rows, areas, and groups. Re-fetches, so the page it lands on looks
        /// like any other instead of splicing rows in.
        /// </summary>
        public bool FilterToOpenObject
        {
            get { return _filterToOpenObject; }
            set
            {
                if (!SetProperty(ref _filterToOpenObject, value))
                {
                    return;
                }

                ReapplyScope();
            }
        }

        public string CollectionFilter
        {
            get { return _collectionFilter; }
            set
            {
                if (!SetProperty(ref _collectionFilter, value))
                {
                    return;
                }

                // While ReapplyScope sets both filters, neither setter fills or clears the toggle.
                // ReapplyScope starts the single fill itself.
                if (_applyingScope)
                {
                    return;
                }

                // A filter typed by hand no longer matches the open object, so the scope toggle is
                // turned off without re-running the scope.
                ReleaseScopeToggle();
                BeginFill();
            }
        }

        public string EntityFilter
        {
            get { return _entityFilter; }
            set
            {
                if (!SetProperty(ref _entityFilter, value))
                {
                    return;
                }

                if (_applyingScope)
                {
                    return;
                }

                ReleaseScopeToggle();
                BeginFill();
            }
        }

        public DateTime? SinceDate
        {
            get { return _sinceDate; }
            set
            {
                // The time of day is dropped, so two picks on the same day count as one value and
                // start no second fill.
                var snapped = value?.Date;
                if (!SetProperty(ref _sinceDate, snapped))
                {
                    return;
                }

                BeginFill();
            }
        }

        /// <summary>
        /// The target only changes when an estimate or job finishes its first save and picks up
        /// a real job ID. Until then the latest page is an unscoped global feed.
        /// </summary>
        public void StartListening(ChangeLogTarget current)
        {
            // Repeated calls do nothing, so the events are never subscribed twice.
            if (_listening)
            {
                return;
            }

            _listening = true;
            _target = current;
            RaisePropertyChanged(nameof(ScopeFilterAvailable));
            _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>()
                .Subscribe(OnTargetChanged, ThreadOption.PublisherThread);
            _eventAggregator.GetEvent<JobOpenedEvent>()
                .Subscribe(OnJobOpened, ThreadOption.PublisherThread);
            _eventAggregator.GetEvent<Services.JobClosedEvent>()
                .Subscribe(OnJobScopeChanged, ThreadOption.PublisherThread);
            _eventAggregator.GetEvent<EditorSettingsUpdatedEvent>()
                .Subscribe(OnEditorSettingsUpdated, ThreadOption.PublisherThread);

            // The mode must be known before the first fill, because CachedPageIsPastTheWindow and
            // the caption read it.
            _cacheMode = ReadCacheMode();
            RaisePropertyChanged(nameof(KeepEverything));

            BeginFill();
            StartSync();
        }

        public void StopListening()
        {
            if (!_listening)
            {
                return;
            }

            _listening = false;
            // Moving the request counter on makes any page still in flight drop its result when it
            // returns.
            _requestId++;
            CancelSync();
            _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>()
                .Unsubscribe(OnTargetChanged);
            _eventAggregator.GetEvent<JobOpenedEvent>()
                .Unsubscribe(OnJobOpened);
            _eventAggregator.GetEvent<Services.JobClosedEvent>()
                .Unsubscribe(OnJobScopeChanged);
            _eventAggregator.GetEvent<EditorSettingsUpdatedEvent>()
                .Unsubscribe(OnEditorSettingsUpdated);
        }

        public DelegateCommand ReloadHistoryCommand
        {
            get
            {
                return _reloadHistoryCommand ??= new DelegateCommand(
                        ReloadHistory,
                        () => !IsBusy)
                    .ObservesProperty(() => IsBusy);
            }
        }

        public DelegateCommand LoadOlderCommand
        {
            get
            {
                return _loadOlderCommand ??= new DelegateCommand(
                        LoadOlder,
                        () => HasMore && !IsBusy && !WaitingForSync)
                    .ObservesProperty(() => HasMore)
                    .ObservesProperty(() => IsBusy)
                    .ObservesProperty(() => WaitingForSync);
            }
        }

        #region Paging

        private void BeginFill()
        {
            // Every new fill takes a fresh ID. Fills started earlier see the mismatch when they
            // resume and leave the grid alone.
            var requestId = ++_requestId;
            _ = FillAsync(requestId);
        }

        private async void ReloadHistory()
        {
            var datasetId = _appService.Dataset?.Id;
            if (string.IsNullOrWhiteSpace(datasetId))
            {
                return;
            }

            var requestId = ++_requestId;
            try
            {
                IsBusy = true;
                Caption = "Loading…";
                // The grid is cleared before anything is awaited, so the old rows never show
                // alongside the new download.
                Rows.Clear();
                HasMore = false;
                WaitingForSync = false;
                IsLoaded = false;

                // The running worker is awaited before the dataset is deleted, so it is not still
                // writing into the copy being dropped.
                await StopSyncAsync();
                // A newer fill, filter change or StopListening may have taken over during the
                // await. That request then owns the grid.
                if (requestId != _requestId)
                {
                    return;
                }

                // Drop the local copy and download everything up to the current head again. This
                // is the recovery path when the stored cursor no longer matches the server: a
                // normal sync stops early and reports the tail as caught up, which would keep the
                // old rows and hide anything written on another computer.
                await _auditLogCache.DeleteDatasetAsync(datasetId);
                if (requestId != _requestId)
                {
                    return;
                }

                // The setting may have changed on another computer since the tab opened, so the
                // mode is read again before the new download.
                _cacheMode = ReadCacheMode();
                StartSync();
                await FillAsync(requestId);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
            finally
            {
                // Only the request that is still current clears the busy flag. A stale one would
                // unlock the buttons under a newer load.
                if (requestId == _requestId)
                {
                    IsBusy = false;
                }
            }
        }

        private async void LoadOlder()
        {
            var requestId = ++_requestId;
            try
            {
                IsBusy = true;
                await LoadOlderPageAsync(requestId);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
            finally
            {
                if (requestId == _requestId)
                {
                    IsBusy = false;
                }
            }
        }

        private async Task FillAsync(int requestId)
        {
            try
            {
                IsBusy = true;
                HasMore = false;
                WaitingForSync = false;
                Caption = "Loading…";

                // Names are fetched again on every fill. If that fetch fails, the result is empty
                // and rows fall back to showing IDs.
                var names = await LoadCompanyUsersAsync();
                if (requestId != _requestId)
                {
                    return;
                }

                _names = names;

                // This check comes before any read, so a scope with nothing to filter by shows an
                // explicit message instead of the whole feed.
                if (OpenObjectHasNoHistory())
                {
                    ShowNoHistory();
                    return;
                }

                var datasetId = _appService.Dataset?.Id;
                if (string.IsNullOrWhiteSpace(datasetId))
                {
                    // Nothing to cache against until the dataset is saved. Show the server's copy.
                    await ShowUncachedPageAsync(requestId);
                    return;
                }

                await ShowFirstCachedPageAsync(requestId, datasetId);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
                // After a failure the caption is rebuilt from whatever rows remain, but only if
                // this request is still the current one.
                if (requestId == _requestId)
                {
                    UpdateCaption();
                }
            }
            finally
            {
                if (requestId == _requestId)
                {
                    IsBusy = false;
                }
            }
        }

        private async Task<IReadOnlyDictionary<string, string>> LoadCompanyUsersAsync()
        {
            var companyId = _appService.Dataset?.CompanyId;
            if (string.IsNullOrWhiteSpace(companyId))
            {
                return new Dictionary<string, string>();
            }

            try
            {
                var company = await _apiClient.Companies.GetCompanyAsync(companyId);
                return ChangeLogActorResolver.FromCompany(company);
            }
            catch (Exception ex)
            {
                // Names only. The list still shows the ID, so this is not worth blocking on.
                _errorLogger.Catch2(ex);
                return new Dictionary<string, string>();
            }
        }

        private async Task ShowFirstCachedPageAsync(int requestId, string datasetId)
        {
            var records = await _auditLogCache.PageAsync(
                datasetId,
                PAGE_SIZE,
                SinceUtc()?.Ticks,
                stopTicks: null,
                stopId: null,
                collection: BlankToNull(CollectionFilter),
                entityId: BlankToNull(EntityFilter));

            if (requestId != _requestId)
            {
                return;
            }

            // There are three conditions: nothing cached matches, a download is running, and the
            // newest rows are not in yet. Here an empty page means "not yet", not "none".
            // OnSyncProgress reads the page again when the head catches up.
            if (records.Count == 0 && _syncRunning && !_headCaughtUp)
            {
                // The first download page has not landed yet. Say that instead of claiming there
                // is nothing, and pick the rows up once the sync reports them.
                Rows.Clear();
                IsLoaded = false;
                WaitingForSync = true;
                Caption = "Loading…";
                return;
            }

            ReplaceRows(records);

            // Rows from this computer come first. The server is asked only for what follows the
            // last row shown.
            if (CachedPageIsPastTheWindow(records.Count))
            {
                await AppendServerPageAsync(requestId);
                return;
            }

            AfterPageRead(records.Count);
        }

        private async Task LoadOlderPageAsync(int requestId)
        {
            // With nothing shown there is no last row to page back from.
            if (Rows.Count == 0)
            {
                return;
            }

            var datasetId = _appService.Dataset?.Id;
            if (string.IsNullOrWhiteSpace(datasetId))
            {
                await AppendServerPageAsync(requestId);
                return;
            }

            // The last row's timestamp and ID form the cursor. The ID separates rows that share
            // the same tick, so none are repeated or skipped at a page boundary.
            var last = Rows[Rows.Count - 1];
            var records = await _auditLogCache.PageAsync(
                datasetId,
                PAGE_SIZE,
                SinceUtc()?.Ticks,
                stopTicks: last.TimestampUtc.Ticks,
                stopId: last.Id,
                collection: BlankToNull(CollectionFilter),
                entityId: BlankToNull(EntityFilter));

            if (requestId != _requestId)
            {
                return;
            }

            AppendRows(records);

            if (CachedPageIsPastTheWindow(records.Count))
            {
                await AppendServerPageAsync(requestId);
                return;
            }

            AfterPageRead(records.Count);
        }

        /// <summary>
        /// A short page is normally the end of the list. When the computer is set to keep only
        /// the newest rows, though, it can also mean "past the end of this computer's copy" while
        /// the server still has older rows. Since the download has stopped, nothing will fill the
        /// gap, so the rest is read from the server instead of saying there is no more history.
        /// </summary>
        private bool CachedPageIsPastTheWindow(int pageCount)
        {
            // Example: 37 rows come back, the download has ended, and the mode is Limit. The
            // server may hold older rows than the copy kept here, so the next page is read from
            // it. In All mode the same 37 rows mean the true end.
            return pageCount < PAGE_SIZE
                   && !_syncRunning
                   && _cacheMode == ChangeLogCacheMode.Recent;
        }

        private void AfterPageRead(int pageCount)
        {
            // The worked cases are these. 100 rows gives more available. 40 rows while syncing
            // holds the button and keeps HasMore on. 40 rows after the sync ends means the end of
            // the list.
            var isShortPage = pageCount < PAGE_SIZE;

            // The rows this computer has run out, but the download may still be behind. Hold the
            // button so the list lengthens when the missing rows land, instead of reporting the
            // end of history that the server knows is not true.
            WaitingForSync = isShortPage && _syncRunning;

            // While the download runs, more rows can still arrive, so the list is never reported
            // as finished.
            HasMore = !isShortPage || _syncRunning;
            UpdateCaption();
        }

        private async Task ShowUncachedPageAsync(int requestId)
        {
            var feed = await _apiClient.AdminAuditRecords.GetFeedAsync(
                take: PAGE_SIZE,
                beforeTimestamp: null,
                beforeId: null,
                since: SinceUtc(),
                until: null,
                collectionName: BlankToNull(CollectionFilter),
                entityId: BlankToNull(EntityFilter));

            if (requestId != _requestId)
            {
                return;
            }

            ReplaceRows(feed.Records);
            HasMore = feed.HasMore;
            UpdateCaption();
        }

        private async Task AppendServerPageAsync(int requestId)
        {
            // With an empty grid the server feed starts from the newest record, because both
            // cursor fields are null.
            var last = Rows.Count > 0 ? Rows[Rows.Count - 1] : null;
            var feed = await _apiClient.AdminAuditRecords.GetFeedAsync(
                take: PAGE_SIZE,
                beforeTimestamp: last?.TimestampUtc,
                beforeId: last?.Id,
                since: SinceUtc(),
                until: null,
                collectionName: BlankToNull(CollectionFilter),
                entityId: BlankToNull(EntityFilter));

            if (requestId != _requestId)
            {
                return;
            }

            AppendRows(feed.Records);
            // The server now supplies the rest, so nothing is left to wait for from the download.
            WaitingForSync = false;
            HasMore = feed.HasMore;
            UpdateCaption();
        }

        private void ReplaceRows(IReadOnlyList<AuditRecordListItem> records)
        {
            Rows.Clear();
            AppendRows(records);
        }

        private void AppendRows(IReadOnlyList<AuditRecordListItem> records)
        {
            // A null record list still marks the grid as loaded, so the placeholder goes away on
            // an empty answer.
            if (records != null)
            {
                foreach (var record in records)
                {
                    Rows.Add(new AuditActivityRow(record, _names));
                }
            }

            IsLoaded = true;
        }

        /// <summary>
        /// The scope toggle is on, but there is no job and the open object has no ID of its own,
        /// so there is nothing to filter to.
        /// </summary>
        private bool OpenObjectHasNoHistory()
        {
            // Example: the toggle is on, there is no job, and the target is an estimate with no ID
            // yet. Nothing can match, so the fill stops here.
            return FilterToOpenObject
                   && string.IsNullOrWhiteSpace(_appService.Job?.Id)
                   && _target?.IsJobScoped == false
                   && _target?.HasEntityId == false;
        }

        #endregion

        /// <summary>
        /// Asks before limiting the local copy to the most recent rows.
        /// </summary>
        private bool ConfirmLimitCache()
        {
            return _messageDialog.WarningPrompt(
                "Limit the local cache to the newest " + RECENT_ROW_LIMIT.ToString("N0") + " rows?\r\n\r\n"
                + "Older rows saved on this computer will be removed. They will still load from the server "
                + "as you scroll, just not as quickly. Turn this back on at any time to save them again.",
                "Limit local cache");
        }

        private ChangeLogCacheMode ReadCacheMode()
        {
            // A missing settings object or a missing value both mean Limit.
            return _userSettingsService.RoamingUserSettings?.EditorSettings?.ChangeLogCacheMode
                   ?? ChangeLogCacheMode.Recent;
        }

        private void OnEditorSettingsUpdated(RoamingUserSettings settings)
        {
            Dispatch(() =>
            {
                // Settings can arrive from another window. A mode equal to the current one is
                // ignored, so the download is not restarted.
                var requested = settings?.EditorSettings?.ChangeLogCacheMode ?? ChangeLogCacheMode.Recent;
                if (requested == _cacheMode)
                {
                    return;
                }

                _ = SwitchCacheModeAsync(requested);
            });
        }

        /// <summary>
        /// Applies the new mode: stops the running download, reloads the list and starts the
        /// download again under the new mode.
        /// </summary>
        private async Task SwitchCacheModeAsync(ChangeLogCacheMode mode)
        {
            try
            {
                // The mode is set before the download stops, so pages read in the meantime already
                // use the new mode.
                _cacheMode = mode;
                RaisePropertyChanged(nameof(KeepEverything));

                // The old worker must finish before the new one starts, so two workers never write
                // the same dataset.
                await StopSyncAsync();
                BeginFill();
                StartSync();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, false);
            }
        }

        #region Sync

        private void StartSync()
        {
            // Without a saved dataset there is nothing to store rows against. The tab then reads
            // the server directly.
            var datasetId = _appService.Dataset?.Id;
            if (string.IsNullOrWhiteSpace(datasetId))
            {
                return;
            }

            // Any earlier run is cancelled first, so at most one cancellation source is current.
            CancelSync();

            var cts = new CancellationTokenSource();
            _syncCts = cts;
            _syncRunning = true;
            _syncFailed = false;
            _headCaughtUp = false;
            _savedCount = 0;

            // A null limit means no cap: the download goes back as far as the server has history.
            var rowLimit = _cacheMode == ChangeLogCacheMode.Recent ? (int?)RECENT_ROW_LIMIT : null;
            _syncTask = RunSyncAsync(datasetId, rowLimit, cts);
        }

        private async Task StopSyncAsync()
        {
            // The task is captured before cancelling, so it can still be awaited after the source
            // is dropped.
            var running = _syncTask;
            CancelSync();

            if (running != null)
            {
                // Let the cancelled worker finish so the next reset starts clean.
                await running;
            }
        }

        private void CancelSync()
        {
            var cts = _syncCts;
            _syncCts = null;
            // The download counts as stopped right away. Paging decisions made before the worker
            // actually exits treat the copy on this computer as final.
            _syncRunning = false;

            if (cts == null)
            {
                return;
            }

            cts.Cancel();
            // The source was already detached from the field, so OnSyncFinished for this run sees
            // a different source and does not dispose it again.
            cts.Dispose();
        }

        private async Task RunSyncAsync(
            string datasetId,
            int? rowLimit,
            CancellationTokenSource cts)
        {
            var token = cts.Token;
            var progress = new RelayProgress(report => Dispatch(() =>
            {
                // Reports from a cancelled or replaced run are dropped, so they cannot move the
                // caption or trigger reads for the current run.
                if (cts == _syncCts)
                {
                    OnSyncProgress(report);
                }
            }));

            bool failed;
            try
            {
                // The download runs off the UI thread. Its progress comes back through Dispatch.
                await Task.Run(
                    () => _historySync.RunAsync(datasetId, rowLimit, progress, token),
                    token);
                failed = false;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, false);
                failed = true;
            }

            Dispatch(() =>
            {
                // A newer run has replaced this one, so its result is not applied.
                if (cts != _syncCts)
                {
                    return;
                }

                OnSyncFinished(failed);
            });
        }

        private void OnSyncProgress(AuditSyncProgress report)
        {
            // This is true only on the first report that reaches the head. Later reports do not
            // re-read the first page.
            var headJustCaught = report.HeadCaughtUp && !_headCaughtUp;
            _savedCount = report.SavedCount;
            _headCaughtUp = report.HeadCaughtUp;

            // The newest page was too short to show anything until the connection caught up.
            // Read it once the records are there, unless the view has already moved on.
            if (headJustCaught && Rows.Count <= PAGE_SIZE && !OpenObjectHasNoHistory())
            {
                _ = RefreshFirstPageAsync(_requestId);
                return;
            }

            if (WaitingForSync)
            {
                RetryShortPage();
                return;
            }

            UpdateCaption();
        }

        private void OnSyncFinished(bool failed)
        {
            _syncRunning = false;
            _syncFailed = failed;
            // This run is the current one, so its source is disposed here and the fields are
            // cleared for the next StartSync.
            _syncCts?.Dispose();
            _syncCts = null;
            _syncTask = null;

            // The download has no more to fetch. Stop holding the button and finish from what is
            // on this computer, rather than leaving it disabled behind an "Updating" caption.
            if (WaitingForSync)
            {
                RetryShortPage();
                return;
            }

            UpdateCaption();
        }

        /// <summary>
        /// The page being read ran past the end of what this computer had, and the connection is
        /// now caught up or has stopped. Read the rest from where the list ends: from the top if
        /// nothing was shown yet, or from the last row otherwise.
        /// </summary>
        private void RetryShortPage()
        {
            WaitingForSync = false;
            // The current request ID is reused, not incremented, so a newer fill still overrides
            // this retry.
            var requestId = _requestId;

            if (Rows.Count == 0)
            {
                _ = RefreshFirstPageAsync(requestId);
            }
            else
            {
                _ = RetryOlderPageAsync(requestId);
            }
        }

        private async Task RefreshFirstPageAsync(int requestId)
        {
            var datasetId = _appService.Dataset?.Id;
            if (string.IsNullOrWhiteSpace(datasetId))
            {
                return;
            }

            try
            {
                await ShowFirstCachedPageAsync(requestId, datasetId);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, false);
            }
        }

        private async Task RetryOlderPageAsync(int requestId)
        {
            try
            {
                await LoadOlderPageAsync(requestId);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, false);
            }
        }

        #endregion

        /// <summary>
        /// The Change Log follows its object: an estimate while "Changes to this Row / Changes
        /// to this Area" is on, otherwise the whole job. Opening a dialog does not resend the
        /// target, so the tab stays in step by listening for it.
        /// </summary>
        private void OnTargetChanged(ChangeLogTarget target)
        {
            Dispatch(() =>
            {
                _target = target;
                RaisePropertyChanged(nameof(ScopeFilterAvailable));

                // With the toggle off, the list does not depend on the target, so only the
                // availability flag is refreshed.
                if (!FilterToOpenObject)
                {
                    return;
                }

                if (!ScopeFilterAvailable)
                {
                    // Turning the toggle off through the property runs ReapplyScope, which clears
                    // both filters and fills once.
                    FilterToOpenObject = false;
                    return;
                }

                ReapplyScope();
            });
        }

        /// <summary>
        /// A new estimate has no job ID until its first save, and the Change Log is usually
        /// opened on it before that. Opening the job is what changes that, so the scoped list
        /// picks it up then instead of going on describing the default object.
        /// </summary>
        private void OnJobOpened(Job job)
        {
            OnJobScopeChanged();
        }

        private void OnJobScopeChanged()
        {
            Dispatch(() =>
            {
                RaisePropertyChanged(nameof(ScopeFilterAvailable));

                if (!FilterToOpenObject)
                {
                    return;
                }

                if (!ScopeFilterAvailable)
                {
                    FilterToOpenObject = false;
                    return;
                }

                ReapplyScope();
            });
        }

        /// <summary>
        /// Sets the two filter properties for the open object and starts one fill. With the
        /// scope toggle off, clears them instead.
        /// </summary>
        private void ReapplyScope()
        {
            // With the toggle off, the scope is null and both filters are cleared.
            var scope = _filterToOpenObject ? OpenScope() : null;

            // The flag is reset in finally, so a throwing setter cannot leave the filters ignoring
            // user input.
            _applyingScope = true;
            try
            {
                CollectionFilter = scope?.Collection;
                EntityFilter = scope?.EntityId;
            }
            finally
            {
                _applyingScope = false;
            }

            BeginFill();
        }

        /// <summary>
        /// The open object: every record for the current job, or the current target's own
        /// collection and ID. Null when there is no job and the target is missing or covers the
        /// whole job.
        /// </summary>
        private ScopeChoice OpenScope()
        {
            var jobId = _appService.Job?.Id;
            if (!string.IsNullOrWhiteSpace(jobId))
            {
                // An open job takes precedence over the target, so the scope covers every record
                // for the job.
                return new ScopeChoice("Jobs", jobId);
            }

            if (_target == null || _target.IsJobScoped)
            {
                return null;
            }

            // A target without an ID yields both filters null, and the list is not narrowed.
            // OpenObjectHasNoHistory stops that case before any read.
            return _target.HasEntityId
                ? new ScopeChoice(_target.CollectionName, _target.EntityId)
                : new ScopeChoice(null, null);
        }

        private void ReleaseScopeToggle()
        {
            if (!_filterToOpenObject)
            {
                return;
            }

            // The field is set directly, not through the property, so clearing the toggle does not
            // run ReapplyScope and wipe the filter just typed.
            _filterToOpenObject = false;
            RaisePropertyChanged(nameof(FilterToOpenObject));
        }

        private void ShowNoHistory()
        {
            Rows.Clear();
            HasMore = false;
            WaitingForSync = false;
            IsLoaded = true;
            Caption = "This object has no history yet.";
        }

        /// <summary>Runs on the UI thread so the observable collection stays safe to bind.</summary>
        private void Dispatch(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
                return;
            }

            // Off the UI thread the action is queued, not awaited. It runs after the caller has
            // returned.
            _dispatcher.InvokeAsync(action);
        }

        private void UpdateCaption()
        {
            var since = SinceUtc()?.ToLocalTime().ToString("d");
            var count = Rows.Count;
            // Examples: 250 rows with no date gives "250 shown.". No rows with a date gives "No
            // records since" and that date in the short local format.
            var base_ = since == null
                ? (count == 0 ? "No records." : $"{count:N0} shown.")
                : (count == 0 ? $"No records since {since}." : $"{count:N0} shown since {since}.");

            if (_syncFailed)
            {
                Caption = base_ + " History download failed. Reload history to try again.";
            }
            else if (_syncRunning && _cacheMode == ChangeLogCacheMode.Recent)
            {
                // Example: 1,200 rows saved so far in Limit mode gives "250 shown. Saving the
                // newest 2,000… 1,200 saved."
                Caption = $"{base_} Saving the newest {RECENT_ROW_LIMIT:N0}… {_savedCount:N0} saved.";
            }
            else if (_syncRunning)
            {
                Caption = $"{base_} Saving history… {_savedCount:N0} saved.";
            }
            else
            {
                // "More available" is added only when the grid has rows. An empty grid with
                // HasMore set still reads "No records."
                Caption = HasMore && count > 0 ? base_ + " More available." : base_;
            }
        }

        private DateTime? SinceUtc()
        {
            // The picked day is local midnight, converted to UTC for the queries. Example: a day
            // picked at UTC+2 starts at 22:00 UTC on the previous day.
            return SinceDate.HasValue
                ? DateTime.SpecifyKind(SinceDate.Value, DateTimeKind.Local).ToUniversalTime()
                : null;
        }

        private static string BlankToNull(string value)
        {
            // Blank filter text means no filter. Other text is trimmed, so stray spaces do not
            // change the match.
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        private sealed record ScopeChoice(string Collection, string EntityId);

        private sealed class RelayProgress : IProgress<AuditSyncProgress>
        {
            private readonly Action<AuditSyncProgress> _report;

            public RelayProgress(Action<AuditSyncProgress> report)
            {
                _report = report;
            }

            public void Report(AuditSyncProgress value)
            {
                _report(value);
            }
        }
    }
}
