/*
 * Holds the open job and the editor's active elevation, derives a per-job cache and the active
 * elevation's metadata from them, and runs the job processing pipeline over chosen or dirty
 * elevations. Setting Job removes duplicate parts and glass products, builds the cache and
 * releases anyone awaiting WaitForJobAsync. Setting ActiveElevation, which also arrives through
 * the active elevation changed event, looks its metadata up in that cache and publishes an event
 * when the metadata changes. Pipeline callbacks are republished as aggregator events, and failures
 * and alerts go through AppServiceErrorReporter, which also tags diagnostic scopes with the
 * current job and elevation. Closing a job requires InitApiConnection and SetSignalRConnection to
 * have been called first, and shutdown stops background services, saves and closes the job, then
 * closes the main window.
 */
using System.Windows;
using DryIoc;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Events;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.Jobs;
using FendeVio.UI.Common.Utils;

namespace FendeVio.Modules.Main.Services;

public class AppService : IAppService
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IJobProcessingPipeline _jobProcessingPipeline;
    private readonly IResolver _kernel;
    private readonly IErrorListService _errorListService;
    private readonly ILogger<AppService> _logger;
    private readonly IErrorContext _errorContext;
    private readonly AppServiceErrorReporter _errorReporter;

    public string SessionId { get; }

    /// <summary>
    /// Completed by the first non-null Job assignment and never reset, so after a job is closed
    /// WaitForJobAsync still returns an already completed task.
    /// </summary>
    readonly TaskCompletionSource<bool> _jobCompletionSource = new();
    private ElevationWrapper _activeElevation;
    private ElevationMetadata? _currentElevationMetadata;

    public AppService(IEventAggregator eventAggregator, IJobProcessingPipeline jobProcessingPipeline,
        IMessageDialog messageDialog, IResolver kernel, IErrorListService errorListService, ILogger<AppService> logger, IErrorContext errorContext)
    {
        _eventAggregator = eventAggregator;
        _jobProcessingPipeline = jobProcessingPipeline;
        _kernel = kernel;
        _errorListService = errorListService;
        _logger = logger;
        _errorContext = errorContext;
        // The reporter shares the same error context, so job and elevation scopes it sets appear
        // on errors reported anywhere through that context.
        _errorReporter = new AppServiceErrorReporter(errorListService, kernel, errorContext);

        // A new MongoDB ObjectId string is generated per AppService instance, so each construction
        // gets its own session id.
        SessionId = ObjectId.GenerateNewId().ToString();

        // The handler assigns through the ActiveElevation property, so elevation changes from the
        // UI also update the diagnostic scope and the current metadata.
        eventAggregator.GetEvent<FendeVio.Modules.Main.UI.Common.ActiveElevationChangedEvent>().Subscribe(ElevationActivatedHandler);
        AppStartTime = DateTime.Now;
    }

    #region Time Keeping Related stuff
    public DateTime AppStartTime { get; set; } 
    #endregion
    private void ElevationActivatedHandler(FendeVio.Modules.Main.UI.Common.ElevationWrapper elevation)
    {
        ActiveElevation = elevation;
        _logger.LogDebug("EventHandler(ActiveElevationChangedEvent) - AppService.ActiveElevation set to {Mark}", elevation?.Code ?? "null");
    }

    /// <summary>
    /// Called from the ActiveElevation setter and after metadata generation in the pipeline; it
    /// yields null when there is no elevation, no cache, or no cache entry for the elevation's Id.
    /// </summary>
    private void UpdateCurrentElevationMetadata()
    {
        // Select CurrentElevationMetadata from JobDataCache
        if (ActiveElevation == null || JobDataCache == null)
        {
            CurrentElevationMetadata = null;
        } else if (JobDataCache.Elevations.TryGetValue(ActiveElevation.Id, out var elevationCache))
        {
            CurrentElevationMetadata = elevationCache.Metadata;
        }
        else
        {
            CurrentElevationMetadata = null;
        }
    }

    public string DatasetId { get; set; }

    public bool ReadyForShutdown { get; private set; }
    /// <summary>
    /// True once GetReadyForShutdown has run its finally block, or while a forced shutdown is in
    /// progress.
    /// </summary>
    public bool IsClosingWithoutAsking => ReadyForShutdown || ForcedShutdown.IsInProgress;
    public bool JobNeedsUpdateAfterRemovingDuplicateParts { get; set; }
    public bool JobNeedsUpdateAfterRemovingDuplicateGlassProduct { get; set; }

    public TeamDataset Dataset { get; set; }

    private Job _job;

    public Job Job
    {
        get => _job;
        set
        {
            // Re-assigning the same job skips sanitizing, the cache rebuild and the completion
            // signal.
            if (_job == value)
                return;
            _job = value;
            _errorReporter.SetJobScope(_job);
            if (_job == null)
            {
                JobDataCache = null;
            }
            else
            {
                // Duplicates are removed before the JobDataCache is built, so the cache is created
                // from the cleaned lists.
                SanitizeDuplicateParts(_job);
                SanitizeDuplicateGlassProducts(_job);
                JobDataCache = new JobDataCache(_job);
                // TrySetResult ignores every call after the first, so later jobs do not fault the
                // completion source.
                _jobCompletionSource.TrySetResult(true);
            }
        }
    }

    private void SanitizeDuplicateGlassProducts(Job job)
    {
        HashSet<string> ids = new();
        // When an item is removed the later items shift left, so i is decremented to re-examine
        // the same index. Example with Ids A, B, A, C: at i = 2 the second A is removed, i drops
        // to 1, then the loop advances to 2 and reads C.
        for (int i = 0; i < job.GlassProducts.Count; i++)
        {
            var currentGlass = job.GlassProducts[i];
            if (ids.Contains(currentGlass.Id))
            {
                job.GlassProducts.Remove(currentGlass);
                i--;
                // This flag is only ever set to true here; nothing in this class clears it.
                JobNeedsUpdateAfterRemovingDuplicateGlassProduct = true;
            }
            else
                ids.Add(currentGlass.Id);
        }
    }

    /// <summary>
    /// Same in-place removal as for glass products, but keyed on PartNumber rather than Id.
    /// </summary>
    private void SanitizeDuplicateParts(Job job)
    {
        HashSet<string> ids = new();
        for (int i = 0; i < job.Parts.Count; i++)
        {
            var currentPart = job.Parts[i];
            if (ids.Contains(currentPart.PartNumber))
            {
                job.Parts.Remove(currentPart);
                i--;
                JobNeedsUpdateAfterRemovingDuplicateParts = true;
            }
            else
                ids.Add(currentPart.PartNumber);
        }
    }
    
    public FendeVio.Modules.Main.UI.Common.ElevationWrapper ActiveElevation
    {
        get => _activeElevation;
        set
        {
            // There is no equality check, so every assignment refreshes the scope and re-derives
            // the metadata; the metadata event still fires only if the result differs.
            _activeElevation = value;
            _errorReporter.SetElevationScope(_activeElevation);
            UpdateCurrentElevationMetadata();
        }
    }

    public ElevationMetadata? CurrentElevationMetadata
    {
        get => _currentElevationMetadata;
        private set
        {
            // Assigning the same metadata, including null over null, publishes nothing.
            if (_currentElevationMetadata != value)
            {
                _currentElevationMetadata = value;
                var args = new ActiveElevationMetadataChangedEventArgs(value);
                _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>().Publish(args);
            }
        }
    }

    public JobDataCache? JobDataCache { get; private set; }
    /// <summary>
    /// Static, so these window references are shared by every AppService instance.
    /// </summary>
    public static Window? HelpWindow { get; internal set; }
    public static Window? ChangeLogWindow { get; internal set; }

    public Task WaitForJobAsync()
    {
        return _jobCompletionSource.Task;
    }

    
    
    
    /// <summary>
    /// Throws synchronously when no elevation is active, before any pipeline work starts.
    /// </summary>
    public Task ProcessActiveElevation()
    {
        if (ActiveElevation == null)
            throw new InvalidOperationException(
                "Cannot call ProcessActiveElevation without an active elevation in the editor.");
        return ProcessElevations(new List<Elevation>() { ActiveElevation.Model }, 0, false);
    }

    public Task ProcessElevation(Elevation elevation)
    {
        return ProcessElevations(new List<Elevation>() { elevation }, 0, false);
    }

    /// <summary>
    /// GetDirtyElevations runs on the call, so with no job loaded this overload throws to the
    /// caller instead of going through the error reporter.
    /// </summary>
    public Task ProcessElevations(int startAtStage = 0, bool beginAfterStartAtStage = false)
    {
        return ProcessElevations(GetDirtyElevations(), startAtStage, beginAfterStartAtStage);
    }

    public Task ProcessElevations(IEnumerable<Elevation> elevationsToProcess,
        int startAtStage = 0,
        bool beginAfterStage = false)
    {
        // This check comes before the cache lookup, which needs JobDataCache to be non-null.
        if (Job == null || JobDataCache == null)
        {
            throw new InvalidOperationException("Job must be set first.");
        }
        // The lookup is lazy and only runs at the ToList inside the core overload, so an elevation
        // whose Id is not in the cache raises there and is reported, not thrown.
        var elevationCachesToProcess = GetElevationCaches(elevationsToProcess, JobDataCache.Elevations);
        return ProcessElevations(elevationCachesToProcess, startAtStage, beginAfterStage);
    }
    /// <summary>
    /// Exceptions, including the missing-job check, are caught and reported instead of propagating;
    /// the log line and pipeline result reporting run afterwards even when result is still null.
    /// </summary>
    public async Task ProcessElevations(IEnumerable<ElevationDataCache>? elevationCachesToProcess, int startAtStage = 0, bool beginAfterStage = false)
    {
        JobProcessingResult? result = null;
        try {
            if (Job == null || JobDataCache == null)
            {
                throw new InvalidOperationException("Job must be set first.");
            }
            // Local copies keep the callbacks and alert refresh bound to the job that was current
            // when processing began.
            var job = Job;
            var cache = JobDataCache;
            // A null argument falls back to every elevation whose model is marked dirty.
            elevationCachesToProcess ??= GetDirtyElevations();
            
            // ToList fixes the set of caches at request time, so later changes to the source
            // sequence do not affect this run.
            var request = new JobProcessingRequest(job, cache, elevationCachesToProcess.ToList())
            {
                StartAtStage = startAtStage,
                BeginAfterStage = beginAfterStage,
                OnMetadataGenerated = results =>
                {
                    // Metadata is refreshed before the event is published, so subscribers see
                    // CurrentElevationMetadata already updated.
                    UpdateCurrentElevationMetadata();
                    var args = new ElevationsMetadataGeneratedEventArgs(job, results);
                    _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Publish(args);
                },
                OnCutListsGenerated = caches =>
                {
                    PublishCutListsForFabrication(job, caches);
                },
                OnElevationGlassUpdated = (elevationId, shouldRedraw) =>
                {
                    this._eventAggregator.GetEvent<ElevationGlassUpdatedEvent>().Publish(new ElevationGlassUpdatedEventArgs(elevationId, shouldRedraw));
                },
                OnLaborSummariesUpdated = () =>
                {
                    this._eventAggregator.GetEvent<ElevationLaborSummariesUpdatedEvent>().Publish();
                }
            };
            result = await _jobProcessingPipeline.ProcessAsync(request);

            // A failure carried in the result is reported the same way as a thrown one, and job
            // alerts are refreshed only when the pipeline reports no exception.
            if (result.Exception != null)
            {
                _errorReporter.ReportException(result.Exception);  //consume exception, then return
            }
            else
            {
                _errorReporter.RefreshJobAlerts(job);
            }
        }
        catch (Exception ex)
        {
            _errorReporter.ReportException(ex);
        }
        
        try
        {
            _logger.LogInformation(
                "ProcessElevations completed: {ElevationCount} elevation(s), startAtStage={StartAtStage} | {StageReport}",
                result?.ElevationCount ?? 0,
                startAtStage,
                result?.StageReport ?? "");
        }
        catch
        {
            // Logging must never break pipeline flow.
        }
        // A null result passes three nulls, so nothing is reported; otherwise each per-elevation
        // failure is listed.
        _errorReporter.ReportPipelineResults(result?.MetadataResults, result?.PartListResults, result?.GlassCutsResults);
    }
    private IEnumerable<ElevationDataCache> GetDirtyElevations()
    {
        if (JobDataCache == null)
        {
            throw new InvalidOperationException("Job must be set first.");
        }
        // The filter is lazy; IsDirty is read when the sequence is enumerated, not when this
        // method returns.
        return JobDataCache.Elevations.Values.Where(e => e.Model.IsDirty);
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for an elevation with no cache entry once
    /// the sequence is enumerated.
    /// </summary>
    private IEnumerable<ElevationDataCache> GetElevationCaches(IEnumerable<Elevation> elevationsToProcess, IReadOnlyDictionary<string, ElevationDataCache> jobElevationCachesById)
    {
        var elevationCachesToProcess = elevationsToProcess
            .Select(e => jobElevationCachesById[e.Id]);
        return elevationCachesToProcess;
    }
    
    /// <summary>
    /// An elevation is published only when it has metadata, at least one generated cut-list item,
    /// and a framing system matching its FrameId that has engineering details.
    /// </summary>
    private void PublishCutListsForFabrication(Job job, IReadOnlyList<ElevationDataCache> elevationDataCaches)
    {
        foreach (var cache in elevationDataCaches)
        {
            if (cache.Metadata == null || cache.GeneratedCutListItems.Count == 0)
                continue;
            var fs = job.FramingSystems.FirstOrDefault(fs => fs.Id == cache.Model.FrameId);
            
            if (fs?.EngineeringDetails == null)
                continue;
            
            _eventAggregator.GetEvent<ElevationCutListsGeneratedEvent>().Publish(
                new ElevationCutListsGeneratedEventArgs(
                    cache.ElevationId,
                    fs.Id,
                    fs.EngineeringDetails,
                    cache.GeneratedCutListItems,
                    job.LengthAddForRakedCuts));
        }
    }

    #region Job and Cut List Server Access
    public void InitApiConnection(IApiClient apiClient)
    {
        // Only the first successful call sets the client; once set, later calls are ignored,
        // including calls passing null.
        if (_apiClient == null) _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
    }

    public void SetSignalRConnection(ISocketClientService socketClientService)
    {
        // Unlike the API client, the socket service is replaced on every call.
        this.socketClientService = socketClientService ?? throw new ArgumentNullException(nameof(socketClientService));
    }

    #pragma warning restore CS8618

    private IApiClient _apiClient;
    private ISocketClientService socketClientService;

    public async Task SaveAndCloseJob()
    {
        if (Job == null)
            return;
        if (_apiClient == null)
            throw new InvalidOperationException("Cannot call SaveAndCloseJob() before setting a valid ApiClient on the AppService");
        if (socketClientService == null)
            throw new InvalidOperationException("Cannot call SaveAndCloseJob() before setting a valid SocketClientService on the AppService");
        
        // The patch client is stopped only while it holds a server job.
        if (_apiClient.JobPatchClient.ServerJob != null)
            await _apiClient.JobPatchClient.Stop();

        if (Job != null)
            await socketClientService.UnlockJob(); //signalR disconnects as soon as job unlock responds, so we need to wait for confirmation of the unlock prior to attempting to close the local DB
        
        // Job is read again after the awaits, since it can change while the unlock is pending.
        if (Job == null)
            throw new Exception("Job was set to null while waiting for it to unlock.");

        _errorListService.ClearAllErrors();
        _eventAggregator.GetEvent<JobClosingEvent>().Publish();
        // Because the setter is bypassed, the reporter's job scope is not cleared and
        // ActiveElevation keeps its value here.
        _job = null; //do NOT set this via the associated property, since it will cause the property's setter subroutine to recreate the JobData
        JobDataCache = null;
        _eventAggregator.GetEvent<JobClosedEvent>().Publish();
    }
    
    /// <summary>
    /// Synchronous close that abandons pending patches instead of stopping them, and records the
    /// job as the last job before clearing it.
    /// </summary>
    public void CloseJobWithoutSaving()
    {
        if (Job == null)
            return;
        
        if (_apiClient == null)
            throw new InvalidOperationException("Cannot call CloseJobWithoutSaving() before setting a valid ApiClient on the AppService");
        if (socketClientService == null)
            throw new InvalidOperationException("Cannot call CloseJobWithoutSaving() before setting a valid SocketClientService on the AppService");

        _apiClient.JobPatchClient.StopAndAbandon();

        // Called without await, so the steps below run without waiting for the unlock response.
        socketClientService.UnlockJob();
        var w = _kernel.Resolve<ILocalUserSettingsService>();
        // Job.Id is saved before _job is cleared below, which would leave nothing to record.
        w.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, Job.Id);

        _errorListService.ClearAllErrors();
        _eventAggregator.GetEvent<JobClosingEvent>().Publish();
        // JobDeletedEvent is published only on this path, between closing and closed.
        _eventAggregator.GetEvent<JobDeletedEvent>().Publish();
        _job = null; //do NOT set this via the associated property, since it will cause the property's setter subroutine to recreate the JobData
        JobDataCache = null;
        // Going through the property clears the elevation scope and sets the current metadata to
        // null, publishing its change event.
        ActiveElevation = null;
        _eventAggregator.GetEvent<JobClosedEvent>().Publish();
    }
    #endregion
    public async Task GetReadyForShutdown()
    {
        try
        {
            try
            {
                // Each service is stopped in its own try, so a failure to resolve or stop one does
                // not prevent the others or the job close.
                var usageTracker = _kernel.Resolve<INavigationTelemetryTracker>();
                usageTracker.Stop();
                await usageTracker.FlushAsync();
            }
            catch
            {
            }

            try
            {
                var updateCheckService = _kernel.Resolve<IAppUpdateCheckService>();
                updateCheckService.Stop();
            }
            catch
            {
            }

            // With a job open and either connection unset, this throws; the finally still sets
            // ReadyForShutdown, but the exception propagates and the window close below is
            // skipped.
            await SaveAndCloseJob();
            if (socketClientService != null)
                await socketClientService.CleanUpConnection();
        }
        finally
        {
            // Set BEFORE InvokeAsync so the Closing handler always sees the flag
            // even if the UI dispatcher is human-paced (e.g., waiting on a modal dialog).
            ReadyForShutdown = true;
        }

        // The close is queued on the UI dispatcher and not awaited, so this method returns without
        // waiting for the window to close.
        Application.Current.Dispatcher.InvokeAsync(() => { Application.Current.MainWindow?.Close(); });
    }
    #region Cached Set as Constants as Properties in Interface IAppService
    /// <summary>
    /// Stage numbers increase with pipeline order and can be passed as startAtStage to the
    /// ProcessElevations overloads.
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

/// <summary>
/// Payload-free events: JobClosingEvent is published before the job reference is cleared and
/// JobClosedEvent after it and the cache are cleared.
/// </summary>
class JobClosedEvent : PubSubEvent { }
class JobClosingEvent : PubSubEvent { }

/// <summary>
/// Collects diagnostic scopes, exception logging and job error-list alerts for AppService,
/// resolving the error logger only when first needed.
/// </summary>
sealed class AppServiceErrorReporter
{
    private readonly IErrorListService _errorListService;
    private readonly IResolver _kernel;
    private readonly IErrorContext _errorContext;
    private IErrorLogger _errorLogger;
    /// <summary>
    /// Private object instances serve as scope keys, so this reporter can set or clear its own job
    /// and elevation scopes by identity.
    /// </summary>
    private readonly object _jobScopeKey = new();
    private readonly object _elevationScopeKey = new();

    public AppServiceErrorReporter(IErrorListService errorListService, IResolver kernel, IErrorContext errorContext)
    {
        _errorListService = errorListService;
        _kernel = kernel;
        _errorContext = errorContext;
    }

    public void SetJobScope(Job? job)
    {
        // Without an error context both scope methods do nothing.
        if (_errorContext == null)
            return;
        try
        {
            if (job == null)
            {
                _errorContext.ClearScope(_jobScopeKey);
                return;
            }

            // Null name or id values are stored as empty strings so the scope entries are never
            // null.
            _errorContext.SetScope(
                _jobScopeKey,
                "Job",
                new Dictionary<string, object?>
                {
                    ["Job.Name"] = job.Name ?? string.Empty,
                    ["Job.Id"] = job.Id ?? string.Empty
                });
        }
        catch
        {
            // Diagnostics must never disrupt app state transitions.
        }
    }

    public void SetElevationScope(ElevationWrapper? elevation)
    {
        if (_errorContext == null)
            return;
        try
        {
            if (elevation == null)
            {
                _errorContext.ClearScope(_elevationScopeKey);
                return;
            }

            _errorContext.SetScope(
                _elevationScopeKey,
                "Elevation",
                new Dictionary<string, object?>
                {
                    ["Elevation.Name"] = elevation.Name ?? string.Empty,
                    ["Elevation.Id"] = elevation.Id ?? string.Empty,
                    ["Elevation.NumberOfPanels"] = elevation.NumberOfPanels
                });
        }
        catch
        {
            // Diagnostics must never disrupt app state transitions.
        }
    }

    /// <summary>
    /// The logger is resolved from the container on first use rather than in the constructor.
    /// </summary>
    public void ReportException(Exception ex)
    {
        EnsureErrorLogger().Catch2(ex);
    }

    public void RefreshJobAlerts(Job job)
    {
        CheckAssemblyMembersForJobAlerts(job.FramingSystems);
        WarnIfFramingSystemDescriptionsNotUnique(job.FramingSystems, job.Elevations);
    }

    public void ReportPipelineResults(
        ElevationMetadataGenerationResult[]? metadataGenerationResults,
        PartListGenerationResult[]? partListGenerationResults,
        GlassCutsGenerationResult[]? glassCutsGenerationResults)
    {
        // Shared across all three arrays: every failed elevation gets an error-list entry, but
        // only the first exception found is logged. Example: two metadata failures and one
        // cut-list failure add three entries and log one exception.
        var loggedFirstException = false;
        if (metadataGenerationResults != null)
        {
            foreach (var result in metadataGenerationResults)
            {
                if (result.Exception == null) continue;
                _errorListService.AddElevationError(result.ElevationId, "DRAWING_GENERATION_FAILED");
                if (!loggedFirstException)
                {
                    EnsureErrorLogger().Catch2(result.Exception);
                    loggedFirstException = true;
                }
            }
        }

        if (partListGenerationResults != null)
        {
            foreach (var result in partListGenerationResults)
            {
                if (result.Exception == null) continue;
                _errorListService.AddElevationError(result.ElevationId, "CUT-LIST");
                if (!loggedFirstException)
                {
                    EnsureErrorLogger().Catch2(result.Exception);
                    loggedFirstException = true;
                }
            }
        }

        if (glassCutsGenerationResults != null)
        {
            foreach (var result in glassCutsGenerationResults)
            {
                if (result.Exception == null) continue;
                _errorListService.AddElevationError(result.ElevationId, "GLASS-CUTS");
                if (!loggedFirstException)
                {
                    EnsureErrorLogger().Catch2(result.Exception);
                    loggedFirstException = true;
                }
            }
        }
    }

    private void CheckAssemblyMembersForJobAlerts(List<FramingSystem> framingSystems)
    {
        // Both codes are cleared first, so after this pass they exist only if some current
        // assembly part still triggers them.
        _errorListService.ClearJobError("FRAME-09");
        _errorListService.ClearJobError("FRAME-10");
        foreach (var fs in framingSystems)
        {
            foreach (FramingSystemAssembly es in fs.Assemblies)
            {
                foreach (var part in es.AssemblyParts)
                {
                    // FRAME-09 flags a face cover part in a system without face covers; FRAME-10
                    // does the same for pressure plates.
                    if (!fs.HasFaceCovers && part.Member == MemberType.FaceCover)
                        _errorListService.EnsureJobError("FRAME-09", details: fs.Description);
                    if (!fs.HasPressurePlates && part.Member == MemberType.PressurePlate)
                        _errorListService.EnsureJobError("FRAME-10", details: fs.Description);
                }
            }
        }
    }

    private void WarnIfFramingSystemDescriptionsNotUnique(List<FramingSystem> framingSystems, List<Elevation> elevations)
    {
        // Only framing systems referenced by at least one elevation are compared; one used by
        // several elevations appears several times in the list, and the Id check keeps those
        // copies from counting as duplicates.
        _errorListService.ClearJobError("FRAME-11");
        var refFramingSystems = new List<FramingSystem>();
        foreach (var fs in framingSystems)
        {
            foreach (var e in elevations)
            {
                if (fs.Id == e.FrameId)
                    refFramingSystems.Add(fs);
            }
        }

        foreach (var fs in refFramingSystems)
        {
            // Example: systems A and B both described as Std, each used by an elevation, raise a
            // FRAME-11 warning with details Std.
            if (refFramingSystems.FindAll(_fs => _fs.Description == fs.Description && _fs.Id != fs.Id).Count() > 0)
                _errorListService.EnsureJobError("FRAME-11", ErrorSeverity.Warning, fs.Description);
        }
    }

    /// <summary>
    /// Resolved once and then reused for the lifetime of this reporter.
    /// </summary>
    private IErrorLogger EnsureErrorLogger()
    {
        _errorLogger ??= _kernel.Resolve<IErrorLogger>();
        return _errorLogger;
    }
}
