/*
 * Runs the processing stages of a job over its elevations and reports the results as they come.
 * JobProcessingPipeline runs, for one request, every stage whose number lies between the first and
 * last stage asked for; it records each elevation's metadata error separately and stops at the
 * first job-wide error. JobProcessingScheduler admits one request at a time through a semaphore.
 * It calls the pipeline once per elevation up to the glass stage, then once for the remaining
 * job-wide stages, and forwards results to the request's callbacks on its UI context. CancelAll
 * cancels every request holding the current token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FendeVio.Core;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Processing
{
    /// <summary>
    /// One processing run of a job: which elevations, from which stage (the AppService
    /// PIPELINE_STAGE_* numbers), and what to call as each result is ready.
    /// </summary>
    public class JobProcessingRequest
    {
        /// <summary>
        /// A null job, cache or elevation list throws at once; the stage settings and callbacks are
        /// set afterwards through init.
        /// </summary>
        public JobProcessingRequest(Job job, JobDataCache jobDataCache, IReadOnlyList<ElevationDataCache> elevations)
        {
            Job = job ?? throw new ArgumentNullException(nameof(job));
            JobDataCache = jobDataCache ?? throw new ArgumentNullException(nameof(jobDataCache));
            Elevations = elevations ?? throw new ArgumentNullException(nameof(elevations));
        }

        public Job Job { get; }
        public JobDataCache JobDataCache { get; }
        public IReadOnlyList<ElevationDataCache> Elevations { get; }
        /// <summary>
        /// Defaults to 0, below every stage, so a request that sets nothing runs all stages.
        /// </summary>
        public int StartAtStage { get; init; }
        /// <summary>When set, the run starts at the stage after <see cref="StartAtStage"/>.</summary>
        public bool BeginAfterStage { get; init; }
        /// <summary>The last stage to run; all stages by default.</summary>
        public int LastStage { get; init; } = int.MaxValue;
        /// <summary>
        /// Invoked on whatever thread runs ProcessAsync, right after the stage that produced the
        /// data.
        /// </summary>
        public Action<IEnumerable<ElevationMetadataGenerationResult>>? OnMetadataGenerated { get; init; }
        public Action<IReadOnlyList<ElevationDataCache>>? OnCutListsGenerated { get; init; }
        /// <summary>
        /// Receives the elevation id, and true when that elevation's glass cuts raised no
        /// exception.
        /// </summary>
        public Action<string, bool>? OnElevationGlassUpdated { get; init; }
        public Action? OnLaborSummariesUpdated { get; init; }
        public CancellationToken CancellationToken { get; init; }
    }

    public class JobProcessingResult
    {
        /// <summary>
        /// Counts elevations after duplicates were removed.
        /// </summary>
        public int ElevationCount { get; init; }
        public ElevationMetadataGenerationResult[] MetadataResults { get; init; } = Array.Empty<ElevationMetadataGenerationResult>();
        public PartListGenerationResult[] PartListResults { get; init; } = Array.Empty<PartListGenerationResult>();
        public GlassCutsGenerationResult[] GlassCutsResults { get; init; } = Array.Empty<GlassCutsGenerationResult>();
        public OperableWindowGenerationResult[] OperableWindowResults { get; init; } = Array.Empty<OperableWindowGenerationResult>();
        /// <summary>A run-level failure (a job-wide stage threw); per-elevation failures are in the results.</summary>
        public Exception? Exception { get; init; }
        /// <summary>Which stages ran and how long each took.</summary>
        public string StageReport { get; init; } = "";
    }

    public interface IJobProcessingPipeline
    {
        Task<JobProcessingResult> ProcessAsync(JobProcessingRequest request);
    }

    /// <summary>A scheduled run: the pipeline request plus per-elevation callbacks and a priority elevation.</summary>
    public class JobProcessingSchedulerRequest
    {
        public JobProcessingSchedulerRequest(Job job, JobDataCache jobDataCache, IReadOnlyList<ElevationDataCache> elevations)
        {
            Job = job ?? throw new ArgumentNullException(nameof(job));
            JobDataCache = jobDataCache ?? throw new ArgumentNullException(nameof(jobDataCache));
            Elevations = elevations ?? throw new ArgumentNullException(nameof(elevations));
        }

        public Job Job { get; }
        public JobDataCache JobDataCache { get; }
        public IReadOnlyList<ElevationDataCache> Elevations { get; }
        public int StartAtStage { get; init; }
        public bool BeginAfterStage { get; init; }
        /// <summary>Processed first when it is among <see cref="Elevations"/>.</summary>
        public string? PriorityElevationId { get; init; }
        /// <summary>Where the callbacks run; null runs them on the processing thread.</summary>
        public SynchronizationContext? UiContext { get; init; }
        /// <summary>
        /// Called once per elevation through UiContext, unlike the list-taking pipeline callbacks.
        /// </summary>
        public Action<ElevationMetadataGenerationResult>? OnMetadataGenerated { get; init; }
        public Action<ElevationDataCache>? OnCutListGenerated { get; init; }
        public Action<string, bool>? OnGlassUpdated { get; init; }
        public Action? OnLaborUpdated { get; init; }
        /// <summary>The job-wide stages (optimization, labor, markup) finished.</summary>
        public Action? OnJobPassCommitted { get; init; }
        /// <summary>
        /// Receives the exception of a failed job-wide pass; OnJobPassCommitted and OnLaborUpdated
        /// are then skipped.
        /// </summary>
        public Action<Exception>? OnJobPassFailed { get; init; }
        /// <summary>An elevation is done: its metadata, cut list and glass results (null where the stage did not run).</summary>
        public Action<ElevationMetadataGenerationResult?, PartListGenerationResult?, GlassCutsGenerationResult?>? OnElevationFinished { get; init; }
    }

    public interface IJobProcessingScheduler
    {
        /// <summary>Runs the request after the runs queued before it; completes when it has run or was cancelled.</summary>
        Task EnqueueAsync(JobProcessingSchedulerRequest request);
        /// <summary>Cancels the running and queued runs.</summary>
        void CancelAll();
    }

    /// <summary>
    /// Runs the stages of <see cref="IJobProcessingEngine"/> in order: metadata (10), cut lists (20),
    /// glass (25), operable windows (26), optimization (30), labor (40). Markup (50) has no engine
    /// work of its own: the totals are read from the caches the earlier stages filled.
    /// </summary>
    public class JobProcessingPipeline : IJobProcessingPipeline
    {
        /// <summary>
        /// Runs compares these numbers only by range, so the gaps leave room between stages.
        /// Example: StartAtStage 20 with BeginAfterStage gives first stage 21, which skips metadata
        /// and cut lists and starts at glass.
        /// </summary>
        public const int StageMetadata = 10;
        public const int StageCutList = 20;
        public const int StageGlassList = 25;
        public const int StageOperableWindowList = 26;
        public const int StageOptimization = 30;
        public const int StageLabor = 40;

        private readonly IJobProcessingEngine _engine;

        public JobProcessingPipeline(IJobProcessingEngine engine)
        {
            _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        }

        public async Task<JobProcessingResult> ProcessAsync(JobProcessingRequest request)
        {
            var firstStage = request.BeginAfterStage ? request.StartAtStage + 1 : request.StartAtStage;
            // A stage runs when firstStage <= stage <= LastStage; with LastStage 25, only
            // metadata, cut lists and glass can run.
            bool Runs(int stage) => stage >= firstStage && stage <= request.LastStage;
            var token = request.CancellationToken;
            var job = request.Job;
            var cache = request.JobDataCache;
            // Duplicate entries are dropped using ElevationDataCache equality, so no elevation is
            // processed twice.
            var elevations = request.Elevations.Distinct().ToList();
            var report = new StringBuilder();
            var watch = new Stopwatch();
            // Appends "name Nms" with a comma separator and restarts the watch, so each entry
            // times only its own stage, e.g. "metadata 12ms, glass 30ms" when cut lists were
            // skipped.
            void Stage(string name)
            {
                report.Append(report.Length == 0 ? "" : ", ").Append(name).Append(' ').Append(watch.ElapsedMilliseconds).Append("ms");
                watch.Restart();
            }

            var metadataResults = new List<ElevationMetadataGenerationResult>();
            var partResults = Array.Empty<PartListGenerationResult>();
            var glassResults = Array.Empty<GlassCutsGenerationResult>();
            var operableResults = Array.Empty<OperableWindowGenerationResult>();
            Exception? runException = null;
            watch.Start();
            try
            {
                if (Runs(StageMetadata))
                {
                    foreach (var elevationCache in elevations)
                    {
                        // Cancellation is checked before each elevation, so a cancel stops the
                        // loop between elevations.
                        token.ThrowIfCancellationRequested();
                        // When no framing system matches, framingSystem is null and is passed on
                        // to the engine unchanged.
                        var framingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevationCache.Model.FrameId);
                        Exception? error = null;
                        // One elevation's failure is kept in its result, so the remaining
                        // elevations still get their metadata.
                        try
                        {
                            await _engine.GenerateElevationMetadata(elevationCache, framingSystem, job);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        // The metadata is read from the cache after the call, even when the call
                        // threw.
                        metadataResults.Add(new ElevationMetadataGenerationResult(elevationCache.ElevationId, elevationCache.Metadata, error));
                    }
                    // Called once, after every elevation, with the whole list.
                    request.OnMetadataGenerated?.Invoke(metadataResults);
                    Stage("metadata");
                }

                if (Runs(StageCutList))
                {
                    token.ThrowIfCancellationRequested();
                    // Unlike metadata, this and the later stages handle all elevations in one
                    // engine call.
                    partResults = _engine.UpdateCutListsForMultipleElevations(elevations, cache);
                    request.OnCutListsGenerated?.Invoke(elevations);
                    Stage("cut lists");
                }

                if (Runs(StageGlassList))
                {
                    token.ThrowIfCancellationRequested();
                    glassResults = _engine.GenerateGlassCutsForElevations(elevations, cache);
                    foreach (var glass in glassResults)
                        request.OnElevationGlassUpdated?.Invoke(glass.ElevationId, glass.Exception == null);
                    Stage("glass");
                }

                if (Runs(StageOperableWindowList))
                {
                    token.ThrowIfCancellationRequested();
                    operableResults = _engine.GenerateOperableWindowsForElevations(elevations, cache);
                    Stage("operable windows");
                }

                if (Runs(StageOptimization))
                {
                    token.ThrowIfCancellationRequested();
                    // Optimization and labor work from the job cache, not from the request's
                    // elevation list.
                    _engine.OptimizeAll(cache);
                    Stage("optimization");
                }

                if (Runs(StageLabor))
                {
                    token.ThrowIfCancellationRequested();
                    // Labor covers every elevation in cache.Elevations, including ones outside
                    // this request.
                    _engine.UpdateElevationLaborSummaries(cache.Elevations.Values, job.LaborConfiguration, job.LaborRulesets);
                    request.OnLaborSummariesUpdated?.Invoke();
                    Stage("labor");
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to the caller. Any other exception becomes the run's
                // Exception: later stages are skipped and the results gathered so far are still
                // returned.
                throw;
            }
            catch (Exception ex)
            {
                runException = ex;
            }

            return new JobProcessingResult
            {
                ElevationCount = elevations.Count,
                MetadataResults = metadataResults.ToArray(),
                PartListResults = partResults,
                GlassCutsResults = glassResults,
                OperableWindowResults = operableResults,
                Exception = runException,
                StageReport = report.ToString(),
            };
        }
    }

    /// <summary>
    /// Runs scheduled requests one at a time through the pipeline. Each request's elevations are
    /// processed one by one (the priority elevation first) up to the glass stage, so each elevation is
    /// reported as it is done; the job-wide stages then run once for the request.
    /// </summary>
    public class JobProcessingScheduler : IJobProcessingScheduler
    {
        private readonly IJobProcessingPipeline _pipeline;
        /// <summary>
        /// Admits one run at a time; callers wait in EnqueueAsync until the previous run releases
        /// it.
        /// </summary>
        private readonly SemaphoreSlim _gate = new(1, 1);
        /// <summary>
        /// Replaced on each CancelAll; a request keeps the token that was current when it was
        /// enqueued.
        /// </summary>
        private CancellationTokenSource _cancellation = new();

        public JobProcessingScheduler(IJobProcessingPipeline pipeline)
        {
            _pipeline = pipeline ?? throw new ArgumentNullException(nameof(pipeline));
        }

        public void CancelAll()
        {
            // The swap comes before Cancel, so requests enqueued from now on get the new,
            // uncancelled token, while every waiting or running request holding the old one is
            // cancelled.
            var old = Interlocked.Exchange(ref _cancellation, new CancellationTokenSource());
            old.Cancel();
        }

        public async Task EnqueueAsync(JobProcessingSchedulerRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var token = _cancellation.Token;
            // A cancel during this wait ends it with OperationCanceledException, without taking
            // the gate.
            await _gate.WaitAsync(token);
            try
            {
                // Checked again after entry, for a cancel that came just as the gate was granted.
                token.ThrowIfCancellationRequested();
                await RunAsync(request, token);
            }
            finally
            {
                // Released in finally so a failed or cancelled run never blocks the queue.
                _gate.Release();
            }
        }

        private void Post(SynchronizationContext? context, Action action)
        {
            // Runs inline when there is no context or when already on it. Otherwise Send blocks
            // until the context has run the action, so the next elevation starts only after its
            // callbacks have finished.
            if (context == null || context == SynchronizationContext.Current)
                action();
            else
                context.Send(_ => action(), null);
        }

        private async Task RunAsync(JobProcessingSchedulerRequest request, CancellationToken token)
        {
            var ui = request.UiContext;
            var firstStage = request.BeginAfterStage ? request.StartAtStage + 1 : request.StartAtStage;
            // OrderBy is stable: the priority elevation moves first and the others keep their
            // order; with no match, the order is unchanged.
            var ordered = request.Elevations
                .OrderBy(e => e.ElevationId == request.PriorityElevationId ? 0 : 1)
                .ToList();

            // Per elevation: the stages up to the glass list.
            if (firstStage <= JobProcessingPipeline.StageGlassList)
            {
                // Skipped when the run starts after glass, e.g. StartAtStage 30. Otherwise each
                // elevation gets its own pipeline call capped at glass, so results are reported
                // per elevation.
                foreach (var elevation in ordered)
                {
                    token.ThrowIfCancellationRequested();
                    var result = await _pipeline.ProcessAsync(new JobProcessingRequest(request.Job, request.JobDataCache, new[] { elevation })
                    {
                        // StartAtStage and BeginAfterStage are forwarded so the pipeline computes
                        // the same first stage as here.
                        StartAtStage = request.StartAtStage,
                        BeginAfterStage = request.BeginAfterStage,
                        LastStage = JobProcessingPipeline.StageGlassList,
                        CancellationToken = token,
                    });

                    // FirstOrDefault gives null when the stage did not run, since the pipeline
                    // then returns an empty array.
                    var metadata = result.MetadataResults.FirstOrDefault();
                    var cuts = result.PartListResults.FirstOrDefault();
                    var glass = result.GlassCutsResults.FirstOrDefault();
                    Post(ui, () =>
                    {
                        if (metadata != null) request.OnMetadataGenerated?.Invoke(metadata);
                        if (cuts != null) request.OnCutListGenerated?.Invoke(elevation);
                        if (glass != null) request.OnGlassUpdated?.Invoke(glass.ElevationId, glass.Exception == null);
                        // A run-level error is folded into the metadata result so
                        // OnElevationFinished sees it; an elevation's own metadata error takes
                        // precedence. OnMetadataGenerated has already received the unmodified
                        // result.
                        if (result.Exception != null)
                            metadata = new ElevationMetadataGenerationResult(elevation.ElevationId, metadata?.Metadata, metadata?.Exception ?? result.Exception);
                        request.OnElevationFinished?.Invoke(metadata, cuts, glass);
                    });
                }
            }

            // Once for the request: operable windows, optimization, labor.
            token.ThrowIfCancellationRequested();
            // BeginAfterStage is not forwarded because firstStage already includes it. Example:
            // StartAtStage 10 gives jobStart 26; StartAtStage 40 with BeginAfterStage gives 41, so
            // no pipeline stage runs and only OnJobPassCommitted fires.
            var jobStart = Math.Max(firstStage, JobProcessingPipeline.StageOperableWindowList);
            // All elevations go in one call; a failure here is reported through OnJobPassFailed,
            // not per elevation.
            var jobResult = await _pipeline.ProcessAsync(new JobProcessingRequest(request.Job, request.JobDataCache, ordered)
            {
                StartAtStage = jobStart,
                CancellationToken = token,
            });
            Post(ui, () =>
            {
                if (jobResult.Exception != null)
                {
                    request.OnJobPassFailed?.Invoke(jobResult.Exception);
                    return;
                }
                // Labor is reported only when the labor stage was within range.
                if (jobStart <= JobProcessingPipeline.StageLabor) request.OnLaborUpdated?.Invoke();
                request.OnJobPassCommitted?.Invoke();
            });
        }
    }
}
