using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services;

public interface IJobOperationsService
{
    /// <summary>
    /// Changes go through the JobDataCache here, so the cache and the job stay in step.
    /// </summary>
    void AddNewElevation(JobDataCache jobDataCache, Elevation elevation);
    /// <summary>
    /// openingHeight defaults to 0 when the caller gives no opening height.
    /// </summary>
    void AddPunchedElevationWithEntrance(JobDataCache jobDataCache, Elevation elevation, Entrance entrance, double openingHeight = 0);
    void UpdateJobPart(JobDataCache jobDataCache, Part part);
    /// <summary>
    /// Adds any door-frame parts that are missing; parts already in the job should not be added
    /// again.
    /// </summary>
    Task EnsureDoorFramePartsAreInJob(JobDataCache jobCache, DoorFrame doorFrame);
    Task EnsureDoorLeafPartsAreInJob(JobDataCache jobCache, DoorLeaf doorLeaf);
    /// <summary>
    /// Async because the framing system's parts may need to be brought into the job first.
    /// </summary>
    Task ApplyFramingSystemToElevation(JobDataCache jobCache, Elevation elevation, FramingSystem framingSystem);
    Task AddFramingSystemAndParts(Job job, FramingSystem frame);

    /// <summary>
    /// Ensure the job (and the JobDataCache built from it) contains a JobAssemblySet that owns a deep copy
    /// of the given framing system's Assemblies. No-op when the framing system already resolves to a
    /// job-owned set. This is the "CopyAssemblyForJob" step of the master/job framing-system model — it keeps
    /// the job's parts-by-elevation valuations independent of subsequent master-catalog edits.
    /// </summary>
    Task EnsureJobOwnsAssemblySetAsync(Job job, FramingSystem framingSystem);

    /// <summary>
    /// Delete the CosmosDB documents for any JobAssemblySets that the caller has already detached from
    /// job.JobAssemblySets. Master framing systems (Job.Id == null) referenced by the input set are skipped
    /// — those are catalog assets and must never be removed by a job-editing flow.
    /// </summary>
    Task DeleteOwnedAssemblySetsAsync(Job job, IEnumerable<FramingSystem> removedFramingSystems);

    /// <summary>
    /// Returns the glass products that were added; availableGlassTypes is the set used to resolve
    /// each product's glass type.
    /// </summary>
    List<GlassProduct> AddGlassProducts(Job job, IEnumerable<GlassProduct> glassProducts, List<GlassType> availableGlassTypes);
    /// <summary>
    /// Returns whether any of the given ids were removed, so ids the job does not hold come back
    /// false.
    /// </summary>
    bool RemoveGlassProducts(Job job, IEnumerable<string> glassProductIds);
    void UpdateGlassProduct(Job job, GlassProduct glassProduct, List<GlassType> availableGlassTypes);
    List<GlassProduct> GetUnusedGlassProducts(Job job);
    void AddFramingSystems(Job job, IEnumerable<FramingSystem> framingSystems);
    /// <summary>
    /// The owned assembly sets of removed systems still have to be deleted with
    /// DeleteOwnedAssemblySetsAsync once they are detached.
    /// </summary>
    bool RemoveFramingSystems(Job job, IEnumerable<string> framingSystemIds);
    void UpdateFramingSystem(Job job, FramingSystem framingSystem);
    /// <summary>
    /// Lists only parts from the given systems that the job lacks, to be passed to AddParts next.
    /// </summary>
    Task<IEnumerable<Part>> GetSystemPartsThatAreNotInJob(Job job, IEnumerable<ISystemOfParts> systemsOfParts);
    void AddParts(Job job, IEnumerable<Part> parts);
    bool RemoveParts(Job job, IEnumerable<string> partIds);
    void UpdatePart(Job job, Part part);
    /// <summary>
    /// Candidates for RemoveParts: parts held by the job but not used by it.
    /// </summary>
    List<Part> GetUnusedParts(Job job);
}
