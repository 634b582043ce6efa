/*
 * Declares job editing operations on elevations, framing systems, glass products and parts. They
 * add, remove and update these items, list the unused ones, and ensure that door parts, framing
 * system parts and assembly sets belong to the job. Some operations take a JobDataCache and others
 * take the Job itself.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services;

public interface IJobOperationsService
{
    // ── Elevation CRUD ────────────────────────────────────────────────────
    void AddNewElevation(JobDataCache jobDataCache, Elevation elevation);
    /// <summary>
    /// openingHeight defaults to 0 when the caller leaves it out.
    /// </summary>
    void AddPunchedElevationWithEntrance(JobDataCache jobDataCache, Elevation elevation, Entrance entrance, double openingHeight = 0);
    void UpdateJobPart(JobDataCache jobDataCache, Part part);
    Task EnsureDoorFramePartsAreInJob(JobDataCache jobCache, DoorFrame doorFrame);
    Task EnsureDoorLeafPartsAreInJob(JobDataCache jobCache, DoorLeaf doorLeaf);
    Task ApplyFramingSystemToElevation(JobDataCache jobCache, Elevation elevation, FramingSystem framingSystem);

    // ── Framing system CRUD ───────────────────────────────────────────────
    Task AddFramingSystemAndParts(Job job, FramingSystem frame);
    Task EnsureJobOwnsAssemblySetAsync(Job job, FramingSystem framingSystem);
    Task DeleteOwnedAssemblySetsAsync(Job job, IEnumerable<FramingSystem> removedFramingSystems);

    // ── Glass product CRUD ────────────────────────────────────────────────
    List<GlassProduct> AddGlassProducts(Job job, IEnumerable<GlassProduct> glassProducts, List<GlassType> availableGlassTypes);
    /// <summary>
    /// RemoveGlassProducts, RemoveFramingSystems and RemoveParts take ids rather than objects and
    /// return a bool.
    /// </summary>
    bool RemoveGlassProducts(Job job, IEnumerable<string> glassProductIds);
    void UpdateGlassProduct(Job job, GlassProduct glassProduct, List<GlassType> availableGlassTypes);
    /// <summary>
    /// GetUnusedGlassProducts and GetUnusedParts take only the job, with no cache argument.
    /// </summary>
    List<GlassProduct> GetUnusedGlassProducts(Job job);

    // ── Framing system CRUD ───────────────────────────────────────────────
    void AddFramingSystems(Job job, IEnumerable<FramingSystem> framingSystems);
    bool RemoveFramingSystems(Job job, IEnumerable<string> framingSystemIds);
    void UpdateFramingSystem(Job job, FramingSystem framingSystem);

    // ── Part CRUD ─────────────────────────────────────────────────────────
    Task<IEnumerable<Part>> GetSystemPartsThatAreNotInJob(Job job, IEnumerable<ISystemOfParts> systemsOfParts);
    void AddParts(Job job, IEnumerable<Part> parts);
    bool RemoveParts(Job job, IEnumerable<string> partIds);
    void UpdatePart(Job job, Part part);
    List<Part> GetUnusedParts(Job job);
}
