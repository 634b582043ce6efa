/*
 * Declares the app-level service that holds the open Job, its JobDataCache, dataset and active
 * elevation, runs elevation processing, connects the API and socket clients, and saves, closes or
 * prepares the job and app for shutdown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// App-level orchestration service.
/// </summary>
public interface IAppService
{
    Job Job { get; set; }

    Task WaitForJobAsync();

    public JobDataCache JobDataCache { get; }

    ElevationWrapper ActiveElevation { get; set; }

    ElevationMetadata CurrentElevationMetadata { get; }

    Task ProcessActiveElevation();
    
    Task ProcessElevation(Elevation elevation);
    
    /// <summary>
    /// The three ProcessElevations overloads differ only in what selects the elevations: no list,
    /// Elevation models, or ElevationDataCache entries. All three default to startAtStage 0 and
    /// beginAfterStartAtStage false.
    /// </summary>
    Task ProcessElevations(int startAtStage = 0, bool beginAfterStartAtStage = false);
    Task ProcessElevations(IEnumerable<Elevation> elevations, int startAtStage = 0, bool beginAfterStartAtStage = false);
    Task ProcessElevations(IEnumerable<ElevationDataCache> elevations, int startAtStage = 0, bool beginAfterStartAtStage = false);

    void InitApiConnection(IApiClient apiClient);

    void SetSignalRConnection(ISocketClientService socketClientService);

    Task SaveAndCloseJob();

    void CloseJobWithoutSaving();

    string DatasetId { get; set; }

    string SessionId { get; }

    bool ReadyForShutdown { get; }

    bool IsClosingWithoutAsking { get; }

    bool JobNeedsUpdateAfterRemovingDuplicateParts { get; set; }

    bool JobNeedsUpdateAfterRemovingDuplicateGlassProduct { get; set; }

    TeamDataset Dataset {  get; set; }

    Task GetReadyForShutdown();

    DateTime AppStartTime { get; }
}
