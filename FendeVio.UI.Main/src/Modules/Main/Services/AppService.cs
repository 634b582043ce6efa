/*
 * Holds the app's open job, its calculated cache, the active elevation and the session state, and
 * drives elevation processing and job shutdown. Assigning Job removes duplicate parts and glass
 * products, builds a JobDataCache and completes WaitForJobAsync. ProcessElevations hands a request
 * to the job processing scheduler, and its callbacks republish results as Prism events, but only
 * while the same job is still open. Active-elevation changes run one at a time on the UI thread
 * through a queue. The API client and socket service must be supplied through InitApiConnection
 * and SetSignalRConnection before either close method can run.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using DryIoc;
using Prism.Events;
using CalvaVex.MVVM.Dialogs;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using Telerik.Windows.Controls.GridView;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Processing;
using FendeVio.Models;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.UI.Common.Utils;
using GlassProduct = FendeVio.Models.GlassProduct;
using Part = FendeVio.Models.Part;
using Process = System.Diagnostics.Process;
using FendeVio.Modules.Main.UI.Jobs;

namespace FendeVio.Modules.Main.Services
{
    public class AppService : IAppService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IJobProcessingScheduler _jobProcessingScheduler;
        private readonly IResolver _kernel;
        private readonly IErrorListService _errorListService;
        private readonly ILogger<AppService> _logger;
        private readonly IErrorContext _errorContext;
        /// <summary>
        /// Built in the constructor from the same error list, resolver and error context. It is
        /// kept informed of the current job and elevation scope, so reported errors are attributed
        /// to them.
        /// </summary>
        private readonly AppServiceErrorReporter _errorReporter;
        /// <summary>
        /// Stays null until InitApiConnection runs; job report sends in processing callbacks are
        /// skipped until then.
        /// </summary>
        private IApiClient? _apiClient;
        private ISocketClientService? socketClientService;
        /// <summary>
        /// Pending active-elevation changes. A change made while another is running is queued here
        /// and run after it, rather than nested inside it.
        /// </summary>
        private readonly Queue<Action> _activeElevationChanges = new();
        /// <summary>
        /// True while RunActiveElevationChange is draining the queue; this is what makes re-entrant
        /// calls enqueue instead of executing.
        /// </summary>
        private bool _isDispatchingActiveElevationChange;


        public string SessionId { get; }

        public AppService(IEventAggregator eventAggregator,
            IJobProcessingScheduler jobProcessingScheduler,
            IMessageDialog messageDialog,
            IResolver kernel,
            IErrorListService errorListService,
            ILogger<AppService> logger,
            IErrorContext errorContext)
        {

            _eventAggregator = eventAggregator;
            _jobProcessingScheduler = jobProcessingScheduler;
            _kernel = kernel;
            _errorListService = errorListService;
            _logger = logger;
            _errorContext = errorContext;
            _errorReporter = new AppServiceErrorReporter(errorListService, kernel, errorContext);
            // A fresh ObjectId string per AppService instance, so each run of the app gets its own
            // session id.
            SessionId = ObjectId.GenerateNewId().ToString();

            AppStartTime = DateTime.Now;
        }

        public DateTime AppStartTime { get; set; }

        /// <summary>
        /// Runs through the change queue, so the field update, metadata refresh and event
        /// publishing all finish before any change requested by an event handler begins.
        /// </summary>
        public void SetActiveElevation(ElevationWrapper? wrapper)
        {
            RunActiveElevationChange(() =>
            {
                var oldElevation = _activeElevation;

                // The same wrapper instance is a no-op. A different instance with the same Id
                // still passes, and the branch below publishes a content change for it.
                if (ReferenceEquals(oldElevation, wrapper))
                    return;

                _activeElevation = wrapper;
                _errorReporter.SetElevationScope(_activeElevation);
                // Runs before any event is published, so handlers of the events below already see
                // metadata matching the new elevation, or null when it is cleared.
                UpdateCurrentElevationMetadata();

                if (wrapper == null)
                {
                    _eventAggregator.GetEvent<ElevationDeactivatedEvent>().Publish();
                }
                else
                {
                    // Re-entrant editor notifications can make the screen think it is still
                    // showing the old elevation. Do not resubscribe the editor to its own
                    // already-active wrapper as if it had just changed.
                    if (oldElevation?.Id == wrapper.Id)
                        _eventAggregator.GetEvent<ElevationContentChangedEvent>().Publish(wrapper.Id);
                    else
                        _eventAggregator.GetEvent<ElevationActivatedEvent>().Publish(wrapper.Id);
                }
            });
        }

        /// <summary>
        /// Does nothing when no elevation is active. Otherwise it re-announces the active
        /// elevation's Id as content-changed without swapping the wrapper.
        /// </summary>
        public void NotifyActiveElevationContentChanged()
        {
            RunActiveElevationChange(() =>
            {
                if (_activeElevation == null)
                    return;

                _eventAggregator.GetEvent<ElevationContentChangedEvent>().Publish(_activeElevation.Id);
            });
        }

        /// <summary>
        /// Marshals to the WPF dispatcher thread when called from elsewhere, using a synchronous
        /// Invoke. With no Application, for example outside a running app, the change runs on the
        /// caller's thread. Example: SetActiveElevation(A) publishes ElevationActivatedEvent and a
        /// handler calls NotifyActiveElevationContentChanged. That second change is only enqueued,
        /// and the while loop runs it after A's change returns.
        /// </summary>
        private void RunActiveElevationChange(Action change)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => RunActiveElevationChange(change));
                return;
            }

            _activeElevationChanges.Enqueue(change);
            if (_isDispatchingActiveElevationChange)
                return;

            _isDispatchingActiveElevationChange = true;
            try
            {
                while (_activeElevationChanges.Count > 0)
                    _activeElevationChanges.Dequeue()();
            }
            finally
            {
                // If a queued change throws, the finally clears what is left in the queue, so
                // those later changes never run, and it resets the flag so the next call
                // dispatches normally.
                _activeElevationChanges.Clear();
                _isDispatchingActiveElevationChange = false;
            }
        }

        /// <summary>
        /// Looks up the active elevation's cached metadata by Id. It yields null when there is no
        /// job cache, no active elevation, or no cache entry for that Id. The property setter
        /// publishes only when the reference actually changes.
        /// </summary>
        private void UpdateCurrentElevationMetadata()
        {
            if (ActiveElevation == null || JobDataCache == null)
            {
                CurrentElevationMetadata = null;
                return;
            }

            if (JobDataCache.Elevations.TryGetValue(ActiveElevation.Id, out var cache))
                CurrentElevationMetadata = cache.Metadata;
            else
                CurrentElevationMetadata = null;
        }

        public string? DatasetId { get; set; }

        public IReadOnlyList<string> Entitlements { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Compares case-insensitively against the whole list. With the default empty list, every
        /// check returns false.
        /// </summary>
        public bool HasEntitlement(string entitlement)
        {
            return Entitlements.Contains(entitlement, StringComparer.OrdinalIgnoreCase);
        }


        public bool ReadyForShutdown { get; private set; }

        /// <summary>
        /// True once shutdown preparation has finished, or while a forced shutdown is in progress.
        /// </summary>
        public bool IsClosingWithoutAsking => ReadyForShutdown || FendeVio.UI.Common.Utils.ForcedShutdown.IsInProgress;

        /// <summary>
        /// These two flags are only ever set to true here, by the sanitizers, when a loaded job had
        /// repeats removed.
        /// </summary>
        public bool JobNeedsUpdateAfterRemovingDuplicateParts { get; set; }
        public bool JobNeedsUpdateAfterRemovingDuplicateGlassProduct { get; set; }

        public TeamDataset Dataset { get; set; } = null!;

        private Job? _job;
        /// <summary>
        /// Reassigning the same instance is ignored. Assigning null drops the cache. A new job is
        /// de-duplicated before its JobDataCache is built, so the cache is built only from the
        /// de-duplicated lists.
        /// </summary>
        public Job? Job
        {
            get => _job;
            set
            {
                if (ReferenceEquals(_job, value)) return;

                _job = value;
                _errorReporter.SetJobScope(_job);

                if (_job == null)
                {
                    JobDataCache = null;
                }
                else
                {
                    SanitizeDuplicateParts(_job);
                    SanitizeDuplicateGlassProducts(_job);

                    JobDataCache = new JobDataCache(_job);

                    // TrySetResult succeeds only the first time. Later jobs leave the task as it
                    // is, so WaitForJobAsync stays completed after the first job ever loaded, even
                    // once that job is closed.
                    _jobCompletionSource.TrySetResult(true);
                }

            }
        }

        /// <summary>
        /// Same pattern as SanitizeDuplicateParts, keyed on the glass product Id instead of a part
        /// number.
        /// </summary>
        private void SanitizeDuplicateGlassProducts(Job job)
        {
            var seenPartNumbers = new HashSet<string>();

            for (int i = 0; i < job.GlassProducts.Count; i++)
            {
                var glassProduct = job.GlassProducts[i];
                if (seenPartNumbers.Contains(glassProduct.Id))
                {
                    // The job we're loading has duplicate glass products.
                    // In this case, we need to resave the job after it's loaded.

                    job.GlassProducts.Remove(glassProduct);
                    // Stepping i back makes the loop revisit the slot the removal shifted into.
                    // Example: Ids [A, B, A, C]. At i = 2 the second A is removed, i becomes 1,
                    // and the increment brings the loop back to 2, which now holds C.
                    i--;
                    JobNeedsUpdateAfterRemovingDuplicateGlassProduct = true;
                }
                else
                {
                    seenPartNumbers.Add(glassProduct.Id);
                }
            }
        }
        /// <summary>
        /// Keeps the first part seen for each PartNumber and removes later repeats in place,
        /// recording that the job needs to be saved again.
        /// </summary>
        private void SanitizeDuplicateParts(Job job)
        {
            var seenPartNumbers = new HashSet<string>();

            for (int i = 0; i < job.Parts.Count; i++)
            {
                var part = job.Parts[i];
                if (seenPartNumbers.Contains(part.PartNumber))
                {
                    // The job we're loading has duplicate parts in the parts list.
                    // This is possible due to race conditions in the part list editor.
                    // In this case, we need to resave the job after it's loaded.

                    job.Parts.Remove(part);
                    // Compensates for the removal shifting later parts down one index, so the part
                    // now at i is not skipped.
                    i--;
                    JobNeedsUpdateAfterRemovingDuplicateParts = true;
                }
                else
                {
                    seenPartNumbers.Add(part.PartNumber);
                }
            }
        }

        private ElevationWrapper? _activeElevation;
        public ElevationWrapper? ActiveElevation => _activeElevation;
        private ElevationMetadata? _currentElevationMetadata;

        public ElevationMetadata? CurrentElevationMetadata
        {
            get => _currentElevationMetadata;
            // Publishes ActiveElevationMetadataChangedEvent only when the reference differs.
            // Setting the same object again, or null twice, publishes nothing.
            private set
            {
                if (!ReferenceEquals(_currentElevationMetadata, value))
                {
                    _currentElevationMetadata = value;

                    var args = new ActiveElevationMetadataChangedEventArgs(value);
                    _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>().Publish(args);

                }
            }
        }

        /// <summary>
        /// Changes whenever the job opened in the app is changed.
        /// This contains all calculated information about the job and its elevations.
        /// </summary>
        public JobDataCache? JobDataCache { get; private set; }

        /// <summary>
        /// Static, so one help window and one change log window are shared by every AppService
        /// instance.
        /// </summary>
        public static Window? HelpWindow { get; internal set; }
        public static Window? ChangeLogWindow { get; internal set; }

        private readonly TaskCompletionSource<bool> _jobCompletionSource = new();
        /// <summary>
        /// Completes when the first non-null Job is assigned. Callers awaiting it after that resume
        /// immediately.
        /// </summary>
        public Task WaitForJobAsync()
        {
            return _jobCompletionSource.Task;
        }

        public Task ProcessActiveElevation()
        {
            if (ActiveElevation == null)
            {
                throw new InvalidOperationException("Cannot call ProcessActiveElevation without an active elevation in the editor.");
            }
            // Throws when nothing is active. Otherwise it processes just the active wrapper's
            // model elevation.
            return ProcessElevations(new List<Elevation> { ActiveElevation.Model });
        }

        public Task ProcessElevation(Elevation elevation)
        {
            return ProcessElevations(new List<Elevation> { elevation });
        }

        /// <summary>
        /// Processes dirty elevations in the queue.
        /// </summary>
        public Task ProcessElevations(int startAtStage = 0, bool beginAfterStartAtStage = false)
        {
            // GetDirtyElevations throws when no job cache is set. Otherwise it returns a lazy
            // filter over elevations whose model IsDirty, evaluated when the overload below calls
            // ToList.
            return ProcessElevations(GetDirtyElevations(), startAtStage, beginAfterStartAtStage);
        }

        public Task ProcessElevations(IEnumerable<Elevation> elevationsToProcess, int startAtStage = 0, bool beginAfterStage = false)
        {
            if (Job == null || JobDataCache == null)
                throw new InvalidOperationException("Job must be set first.");

            // The lookup is lazy. An elevation missing from the cache raises KeyNotFoundException
            // only when it is enumerated inside the async overload's try block, so it is reported
            // through the error reporter instead of escaping here.
            var elevationCachesToProcess = GetElevationCaches(elevationsToProcess, JobDataCache.Elevations);
            return ProcessElevations(elevationCachesToProcess, startAtStage, beginAfterStage);
        }

        /// <summary>
        /// Marks each requested elevation Loading, sends one request to the scheduler and awaits
        /// it. Every elevation marked Loading is guaranteed a final Complete or Error state: either
        /// from a callback during the run or from the finally block. Callbacks capture the job
        /// local and ignore results once Job refers to a different job or has been closed.
        /// </summary>
        public async Task ProcessElevations(
            IEnumerable<ElevationDataCache>? elevationCachesToProcess,
            int startAtStage = 0,
            bool beginAfterStage = false)
        {

            Job? job = null;
            List<string>? startedElevationIds = null;
            Exception? runException = null;
            var failures = new ConcurrentDictionary<string, Exception>();
            var loadingElevations = new ConcurrentDictionary<string, byte>();

            try
            {
                // Checked again here because this overload can be called directly with a null
                // list. A throw here leaves startedElevationIds null, so the finally publishes no
                // states.
                if (Job == null || JobDataCache == null)
                    throw new InvalidOperationException("Job must be set first.");
                job = Job;
                var jobDataCache = JobDataCache;

                // A null argument means the dirty elevations.
                elevationCachesToProcess ??= GetDirtyElevations();

                var elevationsTokens = elevationCachesToProcess.ToList();
                // Per-elevation Loading states are published only when the run reaches the glass
                // list stage or earlier. Example: startAtStage 25 with beginAfterStage false gives
                // 25 <= 25, so states are published. With beginAfterStage true it gives 26, so
                // none are.
                bool publishPerElevationLoadingState = IncludesPerElevationWork(startAtStage, beginAfterStage);
                startedElevationIds = elevationsTokens.Select(c => c.ElevationId).Distinct().ToList();
                if (publishPerElevationLoadingState)
                {
                    foreach (var elevationId in startedElevationIds)
                    {
                        loadingElevations.TryAdd(elevationId, 0);
                        PublishElevationProcessingState(
                            elevationId,
                            ElevationProcessingState.Loading);
                    }
                }

                // Asks the scheduler to favour the elevation shown in the editor, but only if it
                // is part of this run.
                string? priorityElevationId = ActiveElevation != null && startedElevationIds.Contains(ActiveElevation.Id)
                    ? ActiveElevation.Id
                    : null;

                var request = new JobProcessingSchedulerRequest(job, jobDataCache, elevationsTokens)
                {
                    StartAtStage = startAtStage,
                    BeginAfterStage = beginAfterStage,
                    PriorityElevationId = priorityElevationId,
                    UiContext = SynchronizationContext.Current,
                    OnMetadataGenerated = (result) =>
                    {
                        if (!ReferenceEquals(Job, job)) return;

                        UpdateCurrentElevationMetadata();
                        var metadataArgs = new ElevationsMetadataGeneratedEventArgs(job, new[] { result });
                        _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Publish(metadataArgs);
                    },
                    OnCutListGenerated = (cache) =>
                    {
                        if (!ReferenceEquals(Job, job)) return;
                        PublishCutListsForFabrication(job, new[] { cache });
                    },

                    OnGlassUpdated = (elevationId, shouldRedraw) =>
                    {
                        if (!ReferenceEquals(Job, job)) return;
                        _eventAggregator.GetEvent<ElevationGlassUpdatedEvent>()
                            .Publish(new ElevationGlassUpdatedEventArgs(elevationId, shouldRedraw));
                        FinishElevationLoading(
                            loadingElevations,
                            elevationId,
                            null);
                    },
                    OnLaborUpdated = () =>
                    {
                        if (!ReferenceEquals(Job, job)) return;
                        _eventAggregator.GetEvent<ElevationLaborSummariesUpdatedEvent>().Publish();
                    },
                    OnJobPassCommitted = () =>
                    {
                        if (!ReferenceEquals(Job, job)) return;
                        _errorReporter.RefreshJobAlerts(job);
                        _apiClient?.JobPatchClient.SendJobReportAsync();
                    },
                    OnJobPassFailed = (Exception ex) =>
                    {
                        if (!ReferenceEquals(Job, job)) return;
                        _errorReporter.ReportException(ex);
                    },

                    OnElevationFinished =
                        (metadata, cuts, glass) =>
                        {
                            if (!ReferenceEquals(Job, job)) return;

                            // Only the first exception per elevation is stored. TryAdd ignores
                            // later ones, and these are what the finally block uses for elevations
                            // still loading.
                            RememberFailure(failures, metadata?.ElevationId, metadata?.Exception);
                            RememberFailure(failures, cuts?.ElevationId, cuts?.Exception);
                            RememberFailure(failures, glass?.ElevationId, glass?.Exception);

                            _errorReporter.ReportPipelineResults(
                                metadata == null ? null : new[] { metadata },
                                cuts == null ? null : new[] { cuts },
                                glass == null ? null : new[] { glass });

                            var elevationId = metadata?.ElevationId ?? cuts?.ElevationId ?? glass?.ElevationId;
                            if (elevationId == null)
                                return;

                            var error = metadata?.Exception ?? cuts?.Exception ?? glass?.Exception;
                            // FinishElevationLoading returns false when the elevation was already
                            // finished by the glass callback, or when no per-elevation Loading
                            // state was published. In either case a late error still turns its
                            // state to Error, while a success publishes nothing more.
                            if (!FinishElevationLoading(
                                    loadingElevations,
                                    elevationId,
                                    error) && error != null)
                            {
                                PublishElevationProcessingState(
                                    elevationId,
                                    ElevationProcessingState.Error,
                                    DescribeProcessingError(error));
                            }
                        }
                };

                await _jobProcessingScheduler.EnqueueAsync(request);

            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                runException = ex;
                _errorReporter.ReportException(ex);
            }
            finally
            {
                // Only elevations still in loadingElevations get a state here. Ones already
                // finished by a callback are not republished. When the whole run threw, every
                // remaining elevation gets that run exception as its Error.
                if (startedElevationIds != null)
                    PublishElevationProcessingFinished(loadingElevations.Keys.ToArray(), failures, runException);
            }

            // Logging failures are swallowed, so the completion log can never make the processing
            // task fault.
            try
            {
                _logger.LogInformation(
                    "ProcessElevations completed: {ElevationCount} elevation(s), startAtStage={StartAtStage}",
                    startedElevationIds?.Count ?? 0, startAtStage);
            }
            catch
            {
            }
        }

        private static void RememberFailure(
            ConcurrentDictionary<string, Exception> failures,
            string? elevationId,
            Exception? exception)
        {
            if (elevationId != null && exception != null)
                failures.TryAdd(elevationId, exception);
        }

        /// <summary>
        /// Works out the first stage that will actually run. Example: startAtStage 20 with
        /// beginAfterStage true gives 21, which is still at or before
        /// PIPELINE_STAGE_GLASSLIST_GENERATION.
        /// </summary>
        private static bool IncludesPerElevationWork(int startAtStage, bool beginAfterStage)
        {
            var perElevationWorkStage = beginAfterStage ? startAtStage + 1 : startAtStage;
            return perElevationWorkStage <= PIPELINE_STAGE_GLASSLIST_GENERATION;
        }

        /// <summary>
        /// Atomic removal means only one caller can publish a final state for an elevation, even
        /// when callbacks race from different threads.
        /// </summary>
        private bool FinishElevationLoading(
            ConcurrentDictionary<string, byte> loadingElevations,
            string elevationId,
            Exception? error)
        {
            if (!loadingElevations.TryRemove(elevationId, out _))
                return false;

            PublishElevationProcessingState(
                elevationId,
                error == null
                    ? ElevationProcessingState.Complete
                    : ElevationProcessingState.Error,
                error == null ? null : DescribeProcessingError(error));
            return true;
        }

        /// <summary>
        /// Exceptions from event handlers are logged rather than thrown, because this runs inside
        /// ProcessElevations' finally block.
        /// </summary>
        private void PublishElevationProcessingFinished(
            IEnumerable<string> elevationIds,
            ConcurrentDictionary<string, Exception> failures,
            Exception? runException)
        {
            try
            {
                foreach (var elevationId in elevationIds)
                {
                    var error = runException ??
                        (failures.TryGetValue(elevationId, out var processingError)
                            ? processingError
                            : null);
                    PublishElevationProcessingState(
                        elevationId,
                        error == null
                            ? ElevationProcessingState.Complete
                            : ElevationProcessingState.Error,
                        error == null ? null : DescribeProcessingError(error));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to publish elevation processing completion.");
            }
        }

        /// <summary>
        /// For an AggregateException it flattens nested aggregates and uses the first inner
        /// message, falling back to the outer message when there are no inner exceptions.
        /// </summary>
        private static string DescribeProcessingError(Exception ex)
        {
            if (ex is AggregateException aggregateException)
                return aggregateException.Flatten().InnerExceptions.FirstOrDefault()?.Message ?? ex.Message;
            return ex.Message;
        }

        /// <summary>
        /// Every state published by this class is tagged as the FirstPass kind.
        /// </summary>
        private void PublishElevationProcessingState(
            string elevationId,
            ElevationProcessingState state,
            string? errorMessage = null)
        {
            _eventAggregator.GetEvent<ElevationProcessingStateChangedEvent>().Publish(
                new ElevationProcessingStateChangedEventArgs(
                    elevationId,
                    ElevationProcessingKind.FirstPass,
                    state,
                    errorMessage));
        }

        private IEnumerable<ElevationDataCache> GetDirtyElevations()
        {
            if (JobDataCache == null)
                throw new InvalidOperationException("Job must be set first.");

            // Lazy: IsDirty is read when the sequence is enumerated, not when this method returns.
            return JobDataCache.Elevations.Values.Where(e => e.Model.IsDirty);
        }

        private IEnumerable<ElevationDataCache> GetElevationCaches(
            IEnumerable<Elevation> elevationsToProcess,
            IReadOnlyDictionary<string, ElevationDataCache> jobElevationCachesById)
        {
            return elevationsToProcess.Select(e => jobElevationCachesById[e.Id]);
        }

        /// <summary>
        /// Skips elevations without metadata, with an empty cut list, or whose frame has no
        /// matching framing system with engineering details. Only the remaining elevations get an
        /// ElevationCutListsGeneratedEvent.
        /// </summary>
        private void PublishCutListsForFabrication(Job job, IReadOnlyList<ElevationDataCache> elevationDataCaches)
        {
            foreach (var cache in elevationDataCaches)
            {
                if (cache.Metadata == null)
                    continue;
                if (cache.GeneratedCutListItems.Count == 0)
                    continue;

                var fs = job.FramingSystems.FirstOrDefault(fs => fs.Id == cache.Model.FrameId);
                if (fs?.EngineeringDetails == null)
                    continue;

                var args = new ElevationCutListsGeneratedEventArgs(
                    cache.ElevationId,
                    fs.Id,
                    fs.EngineeringDetails,
                    cache.GeneratedCutListItems,
                    job.LengthAddForRakedCuts);
                _eventAggregator.GetEvent<ElevationCutListsGeneratedEvent>().Publish(args);
            }
        }

        /// <summary>
        /// The first client wins. Any later call returns early, even one passing null, so the null
        /// check applies only to the first call.
        /// </summary>
        public void InitApiConnection(IApiClient apiClient)
        {
            if (_apiClient != null) return;

            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _apiClient.JobPatchClient.CaptureJobReport = job =>
                JobDataCache?.CompletedJobReportFor(job.Id);
            _apiClient.JobPatchClient.JobReportFailed += (_, e) =>
            {
                // The authoritative job save already succeeded. A telemetry report
                // failure must not undo that or leave the app looking stuck.
                _logger.LogWarning(e.OriginalException,
                    "Failed to send the job report. The job itself was saved.");
            };
        }

        public void SetSignalRConnection(ISocketClientService socketClientService)
        {
            this.socketClientService = socketClientService ?? throw new ArgumentNullException(nameof(socketClientService));
        }



        /// <summary>
        /// Does nothing when no job is open. Order matters: the patch client is stopped first (only
        /// when a server job exists), then the job is unlocked, then errors and scheduled
        /// processing are cleared, and only then is the job closed.
        /// </summary>
        public async Task SaveAndCloseJob()
        {
            if (Job == null) return;

            if (_apiClient == null)
                throw new InvalidOperationException("Cannot call SaveAndCloseJob() before setting a valid ApiClient on the AppService");

            if (socketClientService == null)
                throw new InvalidOperationException("Cannot call SaveAndCloseJob() before setting a valid SocketClientService on the AppService");

            if (_apiClient.JobPatchClient.ServerJob != null)
            {
                await _apiClient.JobPatchClient.Stop();
            }

            if (Job != null)
                await socketClientService.UnlockJob();

            // Unlocking awaits, so Job is re-checked because another caller may have closed it in
            // the meantime.
            if (Job == null)
                throw new Exception("Job was set to null while waiting for it to unlock.");

            _errorListService.ClearAllErrors();
            _jobProcessingScheduler.CancelAll();


            DeactivateElevationThenCloseJob();
        }

        /// <summary>
        /// Abandons the patch client instead of stopping it, and records this job's Id as the last
        /// job setting before the job is cleared.
        /// </summary>
        public void CloseJobWithoutSaving()
        {
            if (Job == null) return;

            if (_apiClient == null)
                throw new InvalidOperationException("Cannot call CloseJobWithoutSaving() before setting a valid ApiClient on the AppService");

            if (socketClientService == null)
                throw new InvalidOperationException("Cannot call CloseJobWithoutSaving() before setting a valid SocketClientService on the AppService");

            _apiClient.JobPatchClient.StopAndAbandon();
            socketClientService.UnlockJob();

            _kernel.Resolve<ILocalUserSettingsService>()
                .SaveLocalSetting(LocalSettingConstants.LastJobSettingName,
                    Job.Id);
            _errorListService.ClearAllErrors();
            _jobProcessingScheduler.CancelAll();


            // JobDeletedEvent is published between JobClosingEvent and the job being cleared, so
            // its handlers can still read Job.
            DeactivateElevationThenCloseJob(() => _eventAggregator.GetEvent<JobDeletedEvent>().Publish());
        }

        /// <summary>
        /// Marshals to the UI thread. Clearing the active elevation first publishes
        /// ElevationDeactivatedEvent and nulls the current metadata before JobClosingEvent.
        /// </summary>
        private void DeactivateElevationThenCloseJob(Action? whileJobStillOpen = null)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => DeactivateElevationThenCloseJob(whileJobStillOpen));
                return;
            }

            SetActiveElevation(null);
            _eventAggregator.GetEvent<JobClosingEvent>().Publish();
            whileJobStillOpen?.Invoke();

            // The backing field is cleared directly, bypassing the Job setter, so the error
            // reporter's job scope is not reset here and WaitForJobAsync stays completed.
            _job = null;
            JobDataCache = null;

            _eventAggregator.GetEvent<JobClosedEvent>().Publish();
        }


        /// <summary>
        /// This should only be called from the main window close event.
        /// </summary>
        public async Task GetReadyForShutdown()
        {
            try
            {
                // Telemetry flush and stopping the update check are each guarded separately, so a
                // failure in either still lets the job be saved.
                try
                {
                    var tracker = _kernel.Resolve<INavigationTelemetryTracker>();
                    tracker.Stop();
                    await tracker.FlushAsync();
                }
                catch { /* best-effort */ }

                try { _kernel.Resolve<IAppUpdateCheckService>().Stop(); } catch { /* best-effort */ }

                // Exceptions from saving or cleaning up the connection propagate to the caller.
                // The finally still marks the app ready, but the main window is not closed on that
                // path.
                await SaveAndCloseJob();

                if (socketClientService != null)
                    await socketClientService.CleanUpConnection();
            }
            finally
            {
                ReadyForShutdown = true;
            }


            // Queued rather than awaited, so the main window closes after the current dispatcher
            // work, by which time IsClosingWithoutAsking is already true.
            Application.Current.Dispatcher.InvokeAsync(() => { Application.Current.MainWindow?.Close(); });
        }


        #region Pipeline Stage Constants

        /// <summary>
        /// Stage numbers in pipeline order. IncludesPerElevationWork treats every stage up to
        /// PIPELINE_STAGE_GLASSLIST_GENERATION as per-elevation work.
        /// </summary>
        public const int PIPELINE_STAGE_METADATA = 10;
        public const int PIPELINE_STAGE_CUTLIST_GENERATION = 20;
        public const int PIPELINE_STAGE_GLASSLIST_GENERATION = 25;
        public const int PIPELINE_STAGE_OPERABLEWINDOWLIST_GENERATION = 26;
        public const int PIPELINE_STAGE_OPTIMIZATION = 30;
        public const int PIPELINE_STAGE_LABOR = 40;
        public const int PIPELINE_STAGE_MARKUP = 50;

        #endregion
    }
    // Moved from AppService.2.cs (the older copy, out of the build): the newer code publishes them too.
    class JobClosedEvent : PubSubEvent { }
    /// <summary>
    /// Published by DeactivateElevationThenCloseJob before the job is cleared. JobClosedEvent
    /// follows once Job and JobDataCache are null.
    /// </summary>
    class JobClosingEvent : PubSubEvent { }

}
