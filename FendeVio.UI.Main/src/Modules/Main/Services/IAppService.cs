using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Common;

namespace FendeVio.Modules.Main.Services;

public interface IAppService
{
    /// <summary>
    /// Setting Job starts an asynchronous rebuild chain; callers that need the cache filled must
    /// await WaitForJobAsync after setting it.
    /// </summary>
    Job Job { get; set; }

    /// <summary>
    /// Awaits the in-flight (or already settled) job-setter task chain — i.e. the
    /// OnJobNumberSet → OnJobNameSet → LoadJobAssemblyParts → SetJob rebuild path that
    /// kicks off asynchronously each time the Job setter runs. Return immediately when
    /// no chain is in flight. Faults on the chain are swallowed (the setter path
    /// already surfaces per-step errors); the call is purely "has the current job's
    /// cache fully materialized?".
    /// </summary>
    System.Threading.Tasks.Task WaitForJobAsync();

    /// <summary>
    /// Filled in by the chain started from the Job setter, so it is only complete once
    /// WaitForJobAsync has finished.
    /// </summary>
    JobDataCache JobDataCache { get; }

    ElevationWrapper ActiveElevation { get; }
    /// <summary>
    /// Pair changes of the active elevation's contents with NotifyActiveElevationContentChanged,
    /// because switching the wrapper is a different notification.
    /// </summary>
    void SetActiveElevation(ElevationWrapper wrapper);
    void NotifyActiveElevationContentChanged();

    ElevationMetadata CurrentElevationMetadata { get; }

    Task ProcessActiveElevation();
    Task ProcessElevation(Elevation elevation);
    /// <summary>
    /// startAtStage picks the processing stage to resume from; with beginAfterStartAtStage true,
    /// processing begins at the stage after it.
    /// </summary>
    Task ProcessElevations(int startAtStage = 0, bool beginAfterStartAtStage = false);
    Task ProcessElevations(IEnumerable<Elevation> elevations, int startAtStage = 0, bool beginAfterStartAtStage = false);
    Task ProcessElevations(IEnumerable<ElevationDataCache> elevations, int startAtStage = 0, bool beginAfterStartAtStage = false);

    /// <summary>
    /// Both connections are handed in from outside rather than created here, so this service does
    /// not own their life cycle.
    /// </summary>
    void InitApiConnection(IApiClient apiClient);
    void SetSignalRConnection(ISocketClientService socketClientService);

    Task SaveAndCloseJob();

    /// <summary>
    /// Drops unsaved edits; use SaveAndCloseJob when changes must be kept.
    /// </summary>
    void CloseJobWithoutSaving();

    string DatasetId { get; set; }
    string SessionId { get; }
    IReadOnlyList<string> Entitlements { get; set; }
    /// <summary>
    /// Checks a single name against Entitlements, so it can only see entitlements that have already
    /// been assigned.
    /// </summary>
    bool HasEntitlement(string entitlement);

    bool ReadyForShutdown { get; }
    bool IsClosingWithoutAsking { get; }

    /// <summary>
    /// Set when duplicate job parts or duplicate glass products were removed at job load,
    /// so the job still needs to be updated.
    /// </summary>
    bool JobNeedsUpdateAfterRemovingDuplicateParts { get; set; }
    /// <summary>
    /// Set at load when duplicate glass products were removed; it is the glass counterpart of the
    /// duplicate-parts flag above.
    /// </summary>
    bool JobNeedsUpdateAfterRemovingDuplicateGlassProduct { get; set; }

    TeamDataset Dataset { get; set; }

    /// <summary>
    /// Await this before shutting down; ReadyForShutdown reports when it has finished.
    /// </summary>
    Task GetReadyForShutdown();

    DateTime AppStartTime { get; }
}
