/*
 * Edits a job model in memory. It adds, updates and removes parts, framing systems, glass products
 * and labor rulesets, and it adds elevations and remaps elevation commands when an elevation
 * switches framing systems. AddParts and AddFramingSystems validate every input before changing
 * the job. The add and update methods then publish a Prism change event. Part, framing-system and
 * glass removals first scan the job for references and return false without changing anything if
 * one is found. Framing systems depend on parts, so AddFramingSystemAndParts fetches missing parts
 * from the API and adds them before the system. Assembly-set files are copied or deleted through
 * the API's stored-resource endpoints so that a job can own its own copy.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Prism.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Processing;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Reports.Data;

namespace FendeVio.Modules.Main.Services
{
    public class JobOperationsService : IJobOperationsService
    {
        /// <summary>
        /// Order value treated as a system's primary framing-member assembly. Horizontal commands
        /// on that assembly, or on one not found in the old system, are moved to the new system's
        /// lowest-ordered framing member instead of being matched by name or profile.
        /// </summary>
        const int DEFAULT_ASSEMBLY_ORDER = 0;
        /// <summary>
        /// Publishes the change events that follow each successful mutation, plus
        /// JobFramingSystemChangedEvent when the active elevation changes system.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Supplies the active elevation. It decides whether a framing-system switch is broadcast
        /// and whose in-memory FramingSystem reference is refreshed on update.
        /// </summary>
        private readonly IAppService _appService;
        /// <summary>
        /// Reaches the parts catalog and the stored-resource endpoints, which are used to fetch
        /// missing parts and to copy or delete assembly-set files.
        /// </summary>
        private readonly FendeVio.Data.Services.IApiClient _apiClient;
        private readonly FendeVio.Data.Services.IDataCacheClient _partsDataCache;

        public JobOperationsService(
            IEventAggregator eventAggregator,
            IAppService appService,
            FendeVio.Data.Services.IApiClient apiClient,
            FendeVio.Data.Services.IDataCacheClient partsDataCache)
        {
            _eventAggregator = eventAggregator;
            _appService = appService;
            _apiClient = apiClient;
            _partsDataCache = partsDataCache;
        }

        /// <summary>
        /// The order of steps matters. Parts go first because AddFramingSystems throws when a
        /// referenced part number is not in the job. EnsureJobOwnsAssemblySetAsync then rewrites
        /// the passed system's EngineeringDetails before AddFramingSystems deep-copies it, so the
        /// copy stored in the job points at the job-scoped set. If the catalog lacks a referenced
        /// part, AddFramingSystems throws after the found parts were added and the set was copied.
        /// </summary>
        public async Task AddFramingSystemAndParts(Job job, FramingSystem framingSystem)
        {
            // Wraps the single system in a one-element collection so it can pass through the
            // collection-based helpers.
            IEnumerable<FramingSystem> framingSystems = [framingSystem];
            var partsToAdd = await GetSystemPartsThatAreNotInJob(job, framingSystems);
            AddParts(job, partsToAdd);
            await EnsureJobOwnsAssemblySetAsync(job, framingSystem);
            AddFramingSystems(job, framingSystems);
        }

        /// <summary>
        /// Ensure a job's framing system points at a job-SCOPED assembly set
        /// (job-{jobId}-fs-{frameId}) rather than a shared one, by copying the shared
        /// set's content to the job-scoped name. No-op when the system has no set,
        /// the IDs are missing, or the set is already job-scoped.
        /// </summary>
        public async Task EnsureJobOwnsAssemblySetAsync(Job job, FramingSystem framingSystem)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (framingSystem == null) throw new ArgumentNullException(nameof(framingSystem));

            // Its ToString() value is passed as the resource name for both download and delete.
            var source = framingSystem.EngineeringDetails;
            if (source == null || string.IsNullOrWhiteSpace(job.Id) || string.IsNullOrWhiteSpace(framingSystem.Id))
                return; // nothing to copy

            // A set already owned by this job and system is left alone, so calling this again
            // after the first copy makes no API calls.
            if (FramingSystemAssemblySet.BelongsTo(source, job.Id, framingSystem.Id))
                return; // already our own copy

            // Download the shared set and store its content under the job-scoped name.
            byte[] fileBytes;
            string contentType;
            // Only a 404 is absorbed. Any other ApiException or stream error from the download
            // propagates, with the framing system unchanged.
            try
            {
                // The whole file is buffered in memory because the upload request takes a byte
                // array. The using declarations dispose the response and the buffer when the try
                // block ends.
                using var file = await _apiClient.StoredResources.DownloadFileAsync(source.ToString());
                // A response without a stream ends the method with EngineeringDetails unchanged,
                // so the system keeps pointing at the shared set.
                if (file?.Stream == null) return;
                using var buffer = new System.IO.MemoryStream();
                await file.Stream.CopyToAsync(buffer);
                fileBytes = buffer.ToArray();
                contentType = ReadContentType(file);
            }
            catch (FendeVio.Data.Contracts.ApiException ex) when (ex.StatusCode == 404)
            {
                return; // source already gone
            }
            // An empty file is not copied, and the system stays on the shared set.
            if (fileBytes.Length == 0) return;

            // The target name is built from the same two IDs that BelongsTo is given here and in
            // DeleteOwnedAssemblySetsAsync.
            var target = FramingSystemAssemblySet.For(job.Id, framingSystem.Id);
            // Upload failures propagate. EngineeringDetails is only reassigned in the next step,
            // so a failed upload leaves the system on the shared set.
            await _apiClient.StoredResources.CreateAsync(new UploadStoredResourceRequest
            {
                FendeVioResourceName = target.ToString(),
                FileBytes = fileBytes,
                ContentType = contentType,
            });
            // This mutates the caller's object. When called from AddFramingSystemAndParts, that
            // happens before the system is deep-copied into the job.
            framingSystem.EngineeringDetails = target;
        }

        /// <summary>
        /// Best-effort cleanup: remove the job-SCOPED assembly sets
        /// (job-{jobId}-fs-{frameId}) belonging to the given framing systems. Shared,
        /// job-agnostic sets are never touched. A 404 is success.
        /// </summary>
        public async Task DeleteOwnedAssemblySetsAsync(Job job, IEnumerable<FramingSystem> removedFramingSystems)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (removedFramingSystems == null) throw new ArgumentNullException(nameof(removedFramingSystems));
            // Without a job ID no set can be job-scoped, so nothing is deleted.
            if (string.IsNullOrWhiteSpace(job.Id)) return;

            foreach (var framingSystem in removedFramingSystems)
            {
                var source = framingSystem.EngineeringDetails;
                // Sets that are missing, shared, or owned by another job or system fail these
                // checks and are skipped.
                if (source == null || string.IsNullOrWhiteSpace(framingSystem.Id)
                    || !FramingSystemAssemblySet.BelongsTo(source, job.Id, framingSystem.Id))
                    continue;

                try
                {
                    // Each deletion is awaited in turn, and a failure on one system does not stop
                    // the loop. EngineeringDetails is not cleared afterwards and still holds the
                    // deleted name.
                    await _apiClient.StoredResources.DeleteAsync(source.ToString());
                }
                catch (FendeVio.Data.Contracts.ApiException ex) when (ex.StatusCode == 404)
                {
                    // Already gone.
                }
                catch (Exception)
                {
                    // Best-effort: cleanup failures are ignored.
                }
            }
        }

        /// <summary>
        /// Returns the media type from the response's Content-Type header, without its parameters:
        /// "text/xml; charset=utf-8" becomes "text/xml". Header names compare case-insensitively,
        /// and only the first value is read. A blank first value stops the search. A missing or
        /// empty result yields "application/octet-stream", so the upload always gets some content
        /// type.
        /// </summary>
        private static string ReadContentType(FendeVio.Data.Contracts.FileResponse file)
        {
            foreach (var header in file.Headers)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    var raw = header.Value?.FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(raw)) break;
                    var mime = raw.Split(';')[0].Trim();
                    if (mime.Length > 0) return mime;
                }
            }
            return "application/octet-stream";
        }

        /// <summary>
        /// Replaces the job part that has the same PartNumber with the given instance, keeping its
        /// list position. An unknown PartNumber replaces nothing. Every elevation is marked dirty
        /// either way, and no change event is published, unlike UpdatePart.
        /// </summary>
        [Obsolete]
        public void UpdateJobPart(JobDataCache jobCache, Part part)
        {
            if (jobCache == null) throw new ArgumentNullException(nameof(jobCache));
            if (part == null) throw new ArgumentNullException(nameof(part));

            Job job = jobCache.Model;

            // Find the part in the job
            var existingPart = job.Parts.FirstOrDefault(p => p.PartNumber == part.PartNumber);
            if (existingPart != null)
            {
                // Update the part if it exists
                int index = job.Parts.IndexOf(existingPart);
                if (index != -1)
                {
                    job.Parts[index] = part; // Replace the existing part with the updated part
                }
            }

            job.Elevations.ForEach(e => e.IsDirty = true);
        }

        /// <summary>
        /// Checks six assembly types and adds the GeneratorHelpers default for each type that has
        /// no assembly yet. It mutates the passed system, so when it runs before
        /// AddFramingSystemAndParts the defaults end up in the job's deep copy.
        /// </summary>
        private void AddDefaultAssembliesIfMissing(FramingSystem framingSystem)
        {
            var helper = new GeneratorHelpers();

            if (framingSystem.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.Mullion) == null)
            {
                framingSystem.Assemblies.Add(helper.GetDefaultAssemblyByType(framingSystem, AssemblyType.Mullion));
            }
            if (framingSystem.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.IntermediateHorizontalMeeting) == null)
            {
                framingSystem.Assemblies.Add(helper.GetDefaultAssemblyByType(framingSystem, AssemblyType.IntermediateHorizontalMeeting));
            }
            if (framingSystem.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.FramingMember) == null)
            {
                framingSystem.Assemblies.Add(helper.GetDefaultAssemblyByType(framingSystem, AssemblyType.FramingMember));
            }
            if (framingSystem.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.Retainer) == null)
            {
                framingSystem.Assemblies.Add(helper.GetDefaultAssemblyByType(framingSystem, AssemblyType.Retainer));
            }
            if (framingSystem.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.GlassStop) == null)
            {
                framingSystem.Assemblies.Add(helper.GetDefaultAssemblyByType(framingSystem, AssemblyType.GlassStop));
            }
            if (framingSystem.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.FrameWallAttachment) == null)
            {
                framingSystem.Assemblies.Add(helper.GetDefaultAssemblyByType(framingSystem, AssemblyType.FrameWallAttachment));
            }
        }

        /// <summary>
        /// Collects every part number the given systems reference that the job lacks, removes
        /// repeats, and fetches them in one catalog call scoped to the job's vendor. Example: the
        /// job has A and the systems reference A, B, B, C, so B and C are requested. Part numbers
        /// the catalog does not return are simply absent, so the result can be shorter than the
        /// request. The job itself is not modified.
        /// </summary>
        public async Task<IEnumerable<Part>> GetSystemPartsThatAreNotInJob(Job job, IEnumerable<ISystemOfParts> systemsOfParts)
        {
            // ToDictionary throws if two job parts share a PartNumber. The dictionary is used only
            // for key lookups.
            var existingParts = job.Parts.ToDictionary(p => p.PartNumber);
            var missingPartNumbers = new List<string>();

            foreach (var systemOfParts in systemsOfParts)
            {
                var referencedPartNumbers = systemOfParts.GetReferencedPartNumbers();
                foreach (var partNumber in referencedPartNumbers)
                {
                    if (!existingParts.ContainsKey(partNumber))
                    {
                        missingPartNumbers.Add(partNumber);
                    }
                }
            }

            // When nothing is missing, no API call is made and an empty list is returned.
            if (missingPartNumbers.Count > 0)
            {
                missingPartNumbers = missingPartNumbers.Distinct().ToList();
                var partsFound = new List<Part>();
                partsFound.AddRange(await _apiClient.Parts.GetAllPartNumbersAsync(job.VendorId, missingPartNumbers));
                return partsFound;
            }

            return new List<Part>();
        }

        /// <summary>
        /// Moves an elevation onto a framing system. If the system's ID is new to the job, it is
        /// first given default assemblies and added along with its missing parts. Commands are
        /// remapped against the old system before FrameId changes, because the old system is found
        /// through FrameId.
        /// </summary>
        public async Task ApplyFramingSystemToElevation(JobDataCache jobCache, Elevation elevation, FramingSystem framingSystem)
        {
            // Always load the model from the cache at execution time
            var job = jobCache.Model;

            // For a system ID already in the job, the job's stored copy is not replaced. The
            // passed instance is only used for remapping and the event.
            if (!job.FramingSystems.Any(fs => fs.Id == framingSystem.Id))
            {
                AddDefaultAssembliesIfMissing(framingSystem);
                await AddFramingSystemAndParts(job, framingSystem);
            }

            // Looked up before FrameId is overwritten. It is null when the elevation has no frame
            // yet or its frame is not in the job; then commands keep their assembly IDs.
            var oldSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId);

            if (oldSystem != null)
            {
                UpdateHorizontalCommandsForNewSystem(
                    elevation,
                    framingSystem,
                    oldSystem);
                UpdateAlternateAssemblies(elevation, framingSystem, oldSystem);
            }

            elevation.FrameId = framingSystem.Id;

            // The event fires only for the active elevation and carries the passed instance, not
            // the job's deep copy.
            if (elevation.Id == _appService.ActiveElevation?.Id)
            {
                _eventAggregator.GetEvent<JobFramingSystemChangedEvent>().Publish(framingSystem);
            }
        }

        /// <summary>
        /// For each UpdateAssemblyCommand, finds the assembly it pointed at in the old system and
        /// picks a matching alternate in the new one. Commands left without a match are removed
        /// from the elevation. This includes a command whose assembly ID is not in the old system
        /// at all, since it ends with a null ID.
        /// </summary>
        private void UpdateAlternateAssemblies(Elevation elevation, FramingSystem framingSystem, FramingSystem oldSystem)
        {
            var oldAssemblies = oldSystem.Assemblies;

            // Only alternates (Order > 0) are eligible, so a command is never mapped to the new
            // system's Order 0 assembly. The query is lazy and re-evaluated for each command.
            var newAlternateAssemblies = framingSystem.Assemblies.Where(x => x.Order > 0);

            // The ToList snapshot lets commands be removed from elevation.Commands inside the
            // loop.
            foreach (var command in elevation.Commands.OfType<UpdateAssemblyCommand>().ToList())
            {
                var oldAssembly = oldAssemblies.FirstOrDefault(x => x.Id == command.AssemblyId);
                TryApplyingMatchingAlternateAssemblyToCommand(command, oldAssembly, newAlternateAssemblies);

                if (command.AssemblyId is null)
                {
                    elevation.Commands.Remove(command);
                }
            }
        }

        /// <summary>
        /// Clears the ID first, then tries three matches in falling strictness, each requiring the
        /// same Type: same Name; else same Profile and IsSsg; else same Order. Example: the old
        /// Mullion "Heavy" has Order 2, and the new system has no "Heavy" mullion but has one with
        /// the same profile and SSG flag, so that one is chosen. If nothing matches, or the old
        /// assembly is null, the ID stays null and the caller removes the command.
        /// </summary>
        private static void TryApplyingMatchingAlternateAssemblyToCommand(UpdateAssemblyCommand command, FramingSystemAssembly oldAssembly, IEnumerable<FramingSystemAssembly> newAlternateAssemblies)
        {
            command.AssemblyId = null;

            if (oldAssembly != null)
            {
                command.AssemblyId = newAlternateAssemblies.FirstOrDefault(x => x.Type == oldAssembly.Type && x.Name == oldAssembly.Name)?.Id;

                if (command.AssemblyId is null)
                {
                    command.AssemblyId = newAlternateAssemblies.FirstOrDefault(x => x.Type == oldAssembly.Type && x.Profile == oldAssembly.Profile && x.IsSsg == oldAssembly.IsSsg)?.Id;
                }

                if (command.AssemblyId is null)
                {
                    command.AssemblyId = newAlternateAssemblies.FirstOrDefault(x => x.Type == oldAssembly.Type && x.Order == oldAssembly.Order)?.Id;
                }
            }
        }

        /// <summary>
        /// Retargets every horizontal command to one of the new system's FramingMember assemblies.
        /// Both lists are sorted by Order, so First means the lowest Order. Commands are only
        /// retargeted here, never removed.
        /// </summary>
        private static void UpdateHorizontalCommandsForNewSystem(Elevation elevation, FramingSystem framingSystem, FramingSystem oldSystem)
        {
            var oldHorizonals = oldSystem.Assemblies
                .Where(a => a.Type == AssemblyType.FramingMember)
                .OrderBy(a => a.Order)
                .ToList();
            var newHorizonals = framingSystem.Assemblies
                .Where(a => a.Type == AssemblyType.FramingMember)
                .OrderBy(a => a.Order)
                .ToList();

            foreach (var command in elevation.Commands.OfType<HorizontalCommandBase>())
            {
                var oldAssembly = oldHorizonals.FirstOrDefault(x => x.Id == command.AssemblyId);

                // A command on the Order 0 member, or on an ID that is not a framing member of the
                // old system, goes to the new system's lowest-ordered framing member. First throws
                // InvalidOperationException if the new system has no FramingMember assembly.
                if (oldAssembly == null || oldAssembly.Order == DEFAULT_ASSEMBLY_ORDER)
                {
                    command.AssemblyId = newHorizonals.First().Id;
                    continue;
                }

                // Otherwise the command is matched by Name, then by Profile plus IsSsg, then by
                // Order, and finally falls back to the lowest-ordered member. Type needs no check
                // because both lists hold only framing members. Example: an old Order 1 member
                // with no name or profile match in the new system goes to the new member with
                // Order 1.
                command.AssemblyId = newHorizonals.FirstOrDefault(x => x.Name == oldAssembly.Name)?.Id;

                if (command.AssemblyId is null)
                {
                    command.AssemblyId = newHorizonals.FirstOrDefault(x => x.Profile == oldAssembly.Profile && x.IsSsg == oldAssembly.IsSsg)?.Id;
                }

                if (command.AssemblyId is null)
                {
                    command.AssemblyId = newHorizonals.FirstOrDefault(x => x.Order == oldAssembly.Order)?.Id;
                }

                if (command.AssemblyId is null)
                {
                    command.AssemblyId = newHorizonals.FirstOrDefault().Id;
                }
            }
        }

        /// <summary>
        /// Builds a one-panel elevation framing a single entrance. The elevation must still lack an
        /// Id, and the entrance must already be in the cache; otherwise it throws before anything
        /// changes.
        /// </summary>
        public void AddPunchedElevationWithEntrance(JobDataCache jobCache, Elevation elevation, Entrance entrance, double openingHeight)
        {
            if (elevation.Id != null)
            {
                throw new InvalidOperationException("The elevation being added as a punched opening must not have an ID already assigned.");
            }

            if (jobCache.Entrances.All(e => e.Id != entrance.Id))
            {
                throw new InvalidOperationException("Cannot add punched opening to the job before adding the referenced entrance to the job");
            }

            elevation.NumberOfPanels = 1;
            // The width always comes from the door frame.
            elevation.OriginalWidth = entrance.DoorFrame.Width;

            // A nonzero openingHeight applies only to Customization elevations; other types, or a
            // zero height, take the door frame height. Example: 96 on a Customization elevation
            // gives OriginalHeight 96, while the same call on another type uses DoorFrame.Height.
            if (openingHeight != 0 && elevation.ElevationType == ElevationTypesEnum.Customization) {
                elevation.OriginalHeight = openingHeight;
            } else {
				elevation.OriginalHeight = entrance.DoorFrame.Height;
			}

            // The ID is assigned before AddElevation, so the elevation is added with its ID
            // already set.
            elevation.Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString();
            jobCache.AddElevation(elevation);

            // The command goes onto the same elevation object after it was added. StartPanel 1
            // places the entrance in the only panel.
            var command = new EntranceCommand();
            command.EntranceId = entrance.Id;
            command.StartPanel = 1;
            elevation.Commands.Add(command);
        }

        public void AddNewElevation(JobDataCache jobDataCache, Elevation elevation)
        {
            jobDataCache.AddElevation(elevation);
        }

        /// <summary>
        /// Makes sure every part number on the door frame is in the job, fetching missing ones from
        /// the catalog. It throws if any stay missing.
        /// </summary>
        public async Task EnsureDoorFramePartsAreInJob(JobDataCache jobCache, DoorFrame doorFrame)
        {
            Job job = jobCache.Model;

            var referencedPartNumbers = doorFrame.GetReferencedPartNumbers();
            // The HashSet drops repeated part numbers, so each is checked and requested once.
            await AddPartsToJob(jobCache, job.Parts.ToDictionary(p => p.PartNumber), new HashSet<string>(referencedPartNumbers));
        }

        /// <summary>
        /// Shared by the door-frame and door-leaf paths. A part number counts as present when the
        /// job has it or an Added cut-list modification names it. The rest are fetched in one call
        /// for the job's vendor and added through the cache. Found parts stay in the job even when
        /// the method then throws for the rest. Example: it needs P1, P2, P3, the job has P1, and
        /// the catalog returns only P2; P2 is added and the exception names P3.
        /// </summary>
        private async Task AddPartsToJob(JobDataCache jobCache, IReadOnlyDictionary<string, Part> partsReferencedByJob, HashSet<string> partNumbersReferencedInSystem)
        {
            Job job = jobCache.Model;

            List<string> thePartNumbersMissingFromJob = new List<string>();
            foreach (var partNumberReferencedInSystem in partNumbersReferencedInSystem)
            {
                if (!partsReferencedByJob.ContainsKey(partNumberReferencedInSystem)
                    && !job.CutListModifications.Any(cli => cli.PartNumber == partNumberReferencedInSystem && cli.State == CutListItemState.Added)
                    )
                {
                    thePartNumbersMissingFromJob.Add(partNumberReferencedInSystem);
                }
            }

            // Returns early so no API call is made when every part number is already present.
            if (thePartNumbersMissingFromJob.Count == 0)
            {
                return;
            }

            var partNumbersStillMissing = new HashSet<string>(thePartNumbersMissingFromJob);

            var missingParts = await _apiClient.Parts.GetAllPartNumbersAsync(job.VendorId, thePartNumbersMissingFromJob);
            foreach (var missingPart in missingParts)
            {
                jobCache.EnsurePartIsInJob(missingPart);
                partNumbersStillMissing.Remove(missingPart.PartNumber);
            }

            if (partNumbersStillMissing.Count > 0)
            {
                // The leftover part numbers are listed sorted, so the message is stable across
                // runs.
                throw new InvalidOperationException($"The following part numbers could not be found in the job catalog or the CALVOBEX catalog, so the entrance cannot be added to the job: {string.Join(", ", partNumbersStillMissing.OrderBy(p => p))}.");
            }
        }

        /// <summary>
        /// Same as the door-frame path, but the job's part map comes from
        /// GetPartsByPartNumberSnapshot and the leaf's referenced part numbers are passed straight
        /// through.
        /// </summary>
        public async Task EnsureDoorLeafPartsAreInJob(JobDataCache jobCache, DoorLeaf doorLeaf)
        {
            await AddPartsToJob(jobCache, jobCache.Model.GetPartsByPartNumberSnapshot(), doorLeaf.GetReferencedPartNumbers());
        }


        /// <summary>
        /// Adds glass products to a job. Job model must be provided by the caller.
        /// </summary>
        public List<GlassProduct> AddGlassProducts(Job job, IEnumerable<GlassProduct> glassProducts, List<GlassType> availableGlassTypes)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (glassProducts == null) throw new ArgumentNullException(nameof(glassProducts));
            if (availableGlassTypes == null) throw new ArgumentNullException(nameof(availableGlassTypes));
            // Every product ID is checked before any is added, so a blank ID leaves the job
            // untouched.
            if (glassProducts.Any(gp => string.IsNullOrEmpty(gp.Id))) throw new ArgumentException("One or more glass products to add does not have a valid ID");

            var addedProducts = new List<GlassProduct>();
            foreach (var glassProduct in glassProducts)
            {
                if (glassProduct == null) continue;
                // A product whose ID is already in the job is skipped. Each added copy goes into
                // job.GlassProducts, so a repeat of the same ID later in the input is skipped too,
                // and only the first is added.
                if (!job.GlassProducts.Any(p => p.Id == glassProduct.Id))
                {
                    // Add glass type if needed
                    if (!job.GetGlassTypes().Any(gt => gt.Id == glassProduct.GlassTypeId))
                    {
                        if (job.CustomGlassTypes == null)
                            job.CustomGlassTypes = new List<GlassType>();

                        var standardType = availableGlassTypes.FirstOrDefault(gt => gt.Id == glassProduct.GlassTypeId);
                        if (standardType != null)
                        {
                            job.CustomGlassTypes.Add(new GlassType(standardType.GlassTypeName) { Id = standardType.Id, DatasetId = job.DatasetId });
                        }
                        else
                        {
                            throw new ArgumentException("Glass type not found in the available glass types passed to the function nor the job. It must be provided in the availableGlassTypes parameter.");
                        }
                    }

                    // The job stores a deep copy, and that copy, not the caller's object, is
                    // returned and published.
                    var productCopy = glassProduct.DeepCopy();
                    job.GlassProducts.Add(productCopy);
                    addedProducts.Add(productCopy);
                }
            }

            // No event is published when nothing was added, for example when every product was
            // already in the job.
            if (addedProducts.Any())
            {
                _eventAggregator.GetEvent<JobGlassProductsChangedEvent>().Publish(new JobGlassProductsChangedEventArgs(addedProducts, null, null));
            }

            return addedProducts;
        }

        public bool RemoveGlassProducts(Job job, IEnumerable<string> glassProductIds)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (glassProductIds == null) throw new ArgumentNullException(nameof(glassProductIds));

            // All-or-nothing. Any requested ID named by a glass command in any elevation, or by
            // any glass list modification whatever its State, blocks the whole removal, and false
            // is returned with the job unchanged. Unlike GetUnusedGlassProducts, modifications
            // that are not Added count here.
            var productIdsToRemove = glassProductIds.ToHashSet();

            // Check for references in commands and glass list modifications
            foreach (var elevation in job.Elevations)
            {
                foreach (var command in elevation.Commands.OfType<GlassCommand>())
                {
                    if (productIdsToRemove.Contains(command.GlassId))
                    {
                        return false; // Cannot remove, in use
                    }
                }
            }
            foreach (var mod in job.GlassListModifications)
            {
                if (productIdsToRemove.Contains(mod.ProductId))
                {
                    return false; // Cannot remove, in use
                }
            }

            // IDs not in the job are ignored. The method still returns true, with no event when
            // nothing matched.
            var removedProducts = new List<GlassProduct>();
            foreach (var glassProduct in job.GlassProducts.Where(gp => productIdsToRemove.Contains(gp.Id)).ToList())
            {
                job.GlassProducts.Remove(glassProduct);
                removedProducts.Add(glassProduct);
            }

            if (removedProducts.Any())
            {
                _eventAggregator.GetEvent<JobGlassProductsChangedEvent>().Publish(new JobGlassProductsChangedEventArgs(null, removedProducts, null));
            }

            return true;
        }

        /// <summary>
        /// Replaces the job's glass product that has the same ID with a deep copy of the given one,
        /// keeping its list position. Only elevations with a glass command on it are marked dirty.
        /// </summary>
        public void UpdateGlassProduct(Job job, GlassProduct glassProduct, List<GlassType> availableGlassTypes)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (glassProduct == null) throw new ArgumentNullException(nameof(glassProduct));
            if (availableGlassTypes == null) throw new ArgumentNullException(nameof(availableGlassTypes));

            // Copying first means the job never stores the caller's instance, and the published
            // event carries the stored copy.
            glassProduct = glassProduct.DeepCopy();

            // Add glass type if needed
            if (!job.GetGlassTypes().Any(gt => gt.Id == glassProduct.GlassTypeId))
            {
                if (job.CustomGlassTypes == null)
                    job.CustomGlassTypes = new List<GlassType>();

                var standardType = availableGlassTypes.FirstOrDefault(gt => gt.Id == glassProduct.GlassTypeId);
                if (standardType != null)
                {
                    job.CustomGlassTypes.Add(new GlassType(standardType.GlassTypeName) { Id = standardType.Id, DatasetId = job.DatasetId });
                }
                else
                {
                    throw new ArgumentException("Glass type not found in the available glass types passed to the function nor the job. It must be provided in the availableGlassTypes parameter.");
                }
            }

            var existingProduct = job.GlassProducts.FirstOrDefault(gp => gp.Id == glassProduct.Id);
            if (existingProduct == null)
                throw new InvalidOperationException($"Cannot update glass product with ID '{glassProduct.Id}' because it does not exist in the job.");

            int index = job.GlassProducts.IndexOf(existingProduct);
            job.GlassProducts[index] = glassProduct;

            // Mark only affected elevations dirty (those referencing this GlassProduct)
            foreach (var elevation in job.Elevations.Where(e =>
                e.Commands.OfType<GlassCommand>().Any(gc => gc.GlassId == glassProduct.Id)))
            {
                elevation.IsDirty = true;
            }

            _eventAggregator.GetEvent<JobGlassProductsChangedEvent>().Publish(new JobGlassProductsChangedEventArgs(null, null, new List<GlassProduct> { glassProduct }));
        }

        /// <summary>
        /// A product counts as used when an elevation's glass command names it or an Added glass
        /// list modification does; blank IDs are ignored. The unused products are returned as a new
        /// list in job order.
        /// </summary>
        public List<GlassProduct> GetUnusedGlassProducts(Job job)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));

            var usedGlassProductIds = new HashSet<string>();

            // From elevation commands
            foreach (var elevation in job.Elevations)
            {
                foreach (var command in elevation.Commands.OfType<GlassCommand>())
                {
                    if (!string.IsNullOrEmpty(command.GlassId))
                    {
                        usedGlassProductIds.Add(command.GlassId);
                    }
                }
            }

            // From active glass list modifications
            foreach (var mod in job.GlassListModifications)
            {
                if (!string.IsNullOrEmpty(mod.ProductId) && mod.State == GlassCutState.Added)
                {
                    usedGlassProductIds.Add(mod.ProductId);
                }
            }

            return job.GlassProducts
                .Where(gp => !usedGlassProductIds.Contains(gp.Id))
                .ToList();
        }

        /// <summary>
        /// Validation runs in full before any change. Referenced part numbers must all be in the
        /// job, and IDs must be non-null, unique within the input and not already in the job. Only
        /// then are deep copies appended and one event published with them. Example: adding systems
        /// that reference P1 and P2 when the job has only P1 throws naming P2, and the job is
        /// unchanged.
        /// </summary>
        public void AddFramingSystems(Job job, IEnumerable<FramingSystem> framingSystems)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (framingSystems == null) throw new ArgumentNullException(nameof(framingSystems));

            var addedSystems = new List<FramingSystem>();

            var systemPartNumbers = new List<string>();
            foreach (var framingSystem in framingSystems)
            {
                systemPartNumbers.AddRange(framingSystem.GetReferencedPartNumbers());
            }
            // Distinct keeps the error message free of repeats when several systems share a
            // missing part number.
            systemPartNumbers = systemPartNumbers.Distinct().ToList();

            // Validate that all part numbers exist in job
            var jobPartNumbers = job.Parts.Select(p => p.PartNumber).ToHashSet();
            var missingPartNumbers = systemPartNumbers.Where(pn => !jobPartNumbers.Contains(pn)).ToList();
            if (missingPartNumbers.Any())
            {
                throw new InvalidOperationException(
                    $"Cannot add framing systems because the following part numbers are not in the job: {string.Join(", ", missingPartNumbers)}. Did you forget to add the parts first?");
            }

            if (framingSystems.Any(fs => fs.Id == null))
            {
                throw new InvalidOperationException("Cannot add framing systems with an empty ID");
            }

            if (framingSystems.GroupBy(fs => fs.Id).Any(g => g.Count() > 1))
            {
                throw new InvalidOperationException("Cannot add framing systems with the same ID");
            }

            if (framingSystems.Any(fs => job.FramingSystems.Any(jfs => jfs.Id == fs.Id)))
            {
                throw new InvalidOperationException("Cannot add framing systems with the same ID as an existing framing system");
            }

            foreach (var framingSystem in framingSystems)
            {
                var systemCopy = framingSystem.DeepCopy();
                job.FramingSystems.Add(systemCopy);
                addedSystems.Add(systemCopy);
            }

            if (addedSystems.Any())
            {
                _eventAggregator.GetEvent<JobFramingSystemsChangedEvent>().Publish(new JobFramingSystemsChangedEventArgs(addedSystems, null, null));
            }
        }


        /// <summary>
        /// Returns false with nothing removed if any elevation's FrameId is among the IDs. Returns
        /// true even when no ID matched. Stored assembly sets are not touched here;
        /// DeleteOwnedAssemblySetsAsync is the method that removes job-scoped ones.
        /// </summary>
        public bool RemoveFramingSystems(Job job, IEnumerable<string> framingSystemIds)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (framingSystemIds == null) throw new ArgumentNullException(nameof(framingSystemIds));

            var systemIdsToRemove = framingSystemIds.ToHashSet();

            // Check if any elevations use these systems
            foreach (var elevation in job.Elevations)
            {
                if (elevation.FrameId != null && systemIdsToRemove.Contains(elevation.FrameId))
                {
                    return false; // Can't remove, in use
                }
            }

            var removedSystems = new List<FramingSystem>();
            // The ToList snapshot lets job.FramingSystems be modified inside the loop.
            foreach (var framingSystem in job.FramingSystems.Where(fs => systemIdsToRemove.Contains(fs.Id)).ToList())
            {
                job.FramingSystems.Remove(framingSystem);
                removedSystems.Add(framingSystem);
            }

            if (removedSystems.Any())
            {
                _eventAggregator.GetEvent<JobFramingSystemsChangedEvent>().Publish(new JobFramingSystemsChangedEventArgs(null, removedSystems, null));
            }

            return true;
        }

        /// <summary>
        /// Unlike AddFramingSystems, this stores the given instance itself rather than a copy, at
        /// the position of the system with the same ID. Part numbers are checked before the ID, so
        /// a null-ID system with missing parts reports the parts.
        /// </summary>
        public void UpdateFramingSystem(Job job, FramingSystem framingSystem)
        {
            if (job == null)
                throw new ArgumentNullException(nameof(job));
            if (framingSystem == null)
                throw new ArgumentNullException(nameof(framingSystem));

            // Validate that all part numbers in the updated framing system exist in the job
            var partNumbersInSystem = framingSystem.GetReferencedPartNumbers();
            var jobPartNumbers = job.Parts.Select(p => p.PartNumber).ToHashSet();
            var missingPartNumbers = partNumbersInSystem.Where(pn => !jobPartNumbers.Contains(pn)).ToList();

            if (missingPartNumbers.Any())
            {
                throw new InvalidOperationException(
                    $"Cannot update framing system '{framingSystem.Description}' because the following part numbers are not in the job: {string.Join(", ", missingPartNumbers)}");
            }

            if (framingSystem.Id == null)
                throw new InvalidOperationException("Cannot update framing system with an empty ID");

            var existingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == framingSystem.Id);
            if (existingSystem == null)
                throw new InvalidOperationException($"Cannot update framing system with ID '{framingSystem.Id}' because it does not exist in the job.");

            int index = job.FramingSystems.IndexOf(existingSystem);
            job.FramingSystems[index] = framingSystem;

            // Mark only affected elevations dirty, and update in-memory FramingSystem reference
            foreach (var elevation in job.Elevations.Where(e => e.FrameId == framingSystem.Id))
            {
                elevation.IsDirty = true;

                // Update the in-memory framing system reference if this is the active elevation
                if (elevation.Id == _appService.ActiveElevation?.Id)
                {
                    // The active elevation's FramingSystem is swapped to the new instance, so it
                    // stops referring to the replaced one.
                    _appService.ActiveElevation.FramingSystem = framingSystem;
                }
            }

            _eventAggregator.GetEvent<JobFramingSystemsChangedEvent>().Publish(new JobFramingSystemsChangedEventArgs(null, null, new List<FramingSystem> { framingSystem }));
        }

        /// <summary>
        /// Adds the part instance itself, not a copy, when no job part has its PartNumber, and
        /// returns whether it did. No event is published and no other checks run.
        /// </summary>
        public bool EnsurePartIsInJob(Job job, Part part)
        {
            if (!job.Parts.Any(x => x.PartNumber == part.PartNumber))
            {
                job.Parts.Add(part);
                return true;
            }
            return false;
        }

        /// <summary>
        /// All checks run before anything is added, so one bad part leaves the job unchanged. Id
        /// and PartNumber must be non-null, unique within the input and absent from the job, and
        /// VendorId must equal the job's. An empty sequence adds nothing and publishes nothing.
        /// </summary>
        public void AddParts(Job job, IEnumerable<Part> parts)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (parts == null) throw new ArgumentNullException(nameof(parts));

            var addedParts = new List<Part>();
            if (parts.Any(p => p.Id == null))
            {
                throw new InvalidOperationException("Cannot add parts with an empty ID");
            }

            if (parts.Any(p => p.PartNumber == null))
            {
                throw new InvalidOperationException("Cannot add parts with a null PartNumber");
            }

            if (parts.GroupBy(p => p.Id).Any(g => g.Count() > 1))
            {
                throw new InvalidOperationException("Cannot add parts with the same ID");
            }

            if (parts.GroupBy(p => p.PartNumber).Any(g => g.Count() > 1))
            {
                throw new InvalidOperationException("Cannot add parts with the same PartNumber");
            }

            if (parts.Any(p => job.Parts.Any(jp => jp.Id == p.Id)))
            {
                throw new InvalidOperationException("Cannot add parts with the same ID as an existing part");
            }

            if (parts.Any(p => job.Parts.Any(jp => jp.PartNumber == p.PartNumber)))
            {
                throw new InvalidOperationException("Cannot add parts with the same PartNumber as an existing part");
            }

            if (parts.Any(p => p.VendorId != job.VendorId))
            {
                throw new InvalidOperationException("Cannot add parts with a different vendor ID than the job");
            }

            foreach (var part in parts)
            {
                var partCopy = part.DeepCopy();
                job.Parts.Add(partCopy);
                addedParts.Add(partCopy);
            }

            if (addedParts.Any())
            {
                _eventAggregator.GetEvent<JobPartsChangedEvent>().Publish(new JobPartsChangedEventArgs(addedParts, null, null));
            }
        }

        public bool RemoveParts(Job job, IEnumerable<string> partIds)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (partIds == null) throw new ArgumentNullException(nameof(partIds));

            // Removal is refused, returning false with no change, if any part to remove is
            // referenced by a framing system, an entrance's door frame, or either door leaf. IDs
            // not in the job map to no part numbers, so they never block.
            var partIdsToRemove = partIds.ToHashSet();

            // Check if any framing systems use these parts
            foreach (var framingSystem in job.FramingSystems)
            {
                var referencedPartNumbers = framingSystem.GetReferencedPartNumbers();
                // IDs are turned into part numbers because systems and entrances refer to parts by
                // PartNumber.
                var partNumbersToRemove = job.Parts.Where(p => partIdsToRemove.Contains(p.Id)).Select(p => p.PartNumber).ToHashSet();
                if (referencedPartNumbers.Any(pn => partNumbersToRemove.Contains(pn)))
                {
                    return false; // Can't remove, framing system uses these parts
                }
            }

            // Check if any entrances use these parts
            foreach (var entrance in job.Entrances)
            {
                var doorFrameParts = entrance.DoorFrame.GetReferencedPartNumbers();
                var partNumbersToRemove = job.Parts.Where(p => partIdsToRemove.Contains(p.Id)).Select(p => p.PartNumber).ToHashSet();
                if (doorFrameParts.Any(pn => partNumbersToRemove.Contains(pn)))
                {
                    return false; // Can't remove, entrance uses these parts
                }
                if (entrance.DoorLeaf1 != null)
                {
                    var doorLeaf1Parts = entrance.DoorLeaf1.GetReferencedPartNumbers();
                    if (doorLeaf1Parts.Any(pn => partNumbersToRemove.Contains(pn)))
                    {
                        return false;
                    }
                }
                if (entrance.DoorLeaf2 != null)
                {
                    var doorLeaf2Parts = entrance.DoorLeaf2.GetReferencedPartNumbers();
                    if (doorLeaf2Parts.Any(pn => partNumbersToRemove.Contains(pn)))
                    {
                        return false;
                    }
                }
            }

            var removedParts = new List<Part>();
            // The ToList snapshot lets job.Parts be modified inside the loop.
            foreach (var part in job.Parts.Where(p => partIdsToRemove.Contains(p.Id)).ToList())
            {
                job.Parts.Remove(part);
                removedParts.Add(part);
            }

            if (removedParts.Any())
            {
                _eventAggregator.GetEvent<JobPartsChangedEvent>().Publish(new JobPartsChangedEventArgs(null, removedParts, null));
            }

            return true;
        }

        /// <summary>
        /// A part is used when a framing system, an entrance's frame or leaf, an Added cut-list
        /// modification, or any final part adjustment names its PartNumber. All other parts are
        /// returned.
        /// </summary>
        public List<Part> GetUnusedParts(Job job)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));

            var usedPartNumbers = new HashSet<string>();

            // From framing systems
            foreach (var framingSystem in job.FramingSystems)
            {
                usedPartNumbers.UnionWith(framingSystem.GetReferencedPartNumbers());
            }

            // From entrances
            foreach (var entrance in job.Entrances)
            {
                usedPartNumbers.UnionWith(entrance.DoorFrame.GetReferencedPartNumbers());
                if (entrance.DoorLeaf1 != null)
                    usedPartNumbers.UnionWith(entrance.DoorLeaf1.GetReferencedPartNumbers());
                if (entrance.DoorLeaf2 != null)
                    usedPartNumbers.UnionWith(entrance.DoorLeaf2.GetReferencedPartNumbers());
            }

            // From added individual cut list items
            foreach (var mod in job.CutListModifications.Where(cm => cm.State == CutListItemState.Added))
            {
                usedPartNumbers.Add(mod.PartNumber);
            }

            // From misc items
            foreach (var mod in job.FinalPartAdjustments)
            {
                usedPartNumbers.Add(mod.PartNumber);
            }

            return job.Parts.Where(p => !usedPartNumbers.Contains(p.PartNumber)).ToList();
        }

        /// <summary>
        /// Marks an elevation dirty when its framing system references the part number, or when the
        /// door frame or first door leaf of an entrance named by one of its EntranceCommands does.
        /// </summary>
        private void MarkElevationsDirtyIfReferencingPart(Job job, string partNumber)
        {
            foreach (var elevation in job.Elevations)
            {
                if (!string.IsNullOrEmpty(elevation.FrameId))
                {
                    var frame = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId);
                    if (frame != null && frame.GetReferencedPartNumbers().Contains(partNumber))
                    {
                        elevation.IsDirty = true;
                        // continue skips the entrance scan once the elevation is already dirty.
                        continue;
                    }
                }

                foreach (var command in elevation.Commands.OfType<EntranceCommand>())
                {
                    var entrance = job.Entrances.FirstOrDefault(e => e.Id == command.EntranceId);
                    if (entrance != null)
                    {
                        if (entrance.DoorFrame.GetReferencedPartNumbers().Contains(partNumber))
                        {
                            elevation.IsDirty = true;
                            // Stops at the first entrance that matches.
                            break;
                        }
                        if (entrance.DoorLeaf1 != null &&
                            entrance.DoorLeaf1.GetReferencedPartNumbers().Contains(partNumber))
                        {
                            elevation.IsDirty = true;
                            break;
                        }
                    }
                }
            }
        }

        public void UpdatePart(Job job, Part part)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (part == null) throw new ArgumentNullException(nameof(part));
            if (part.Id == null) throw new InvalidOperationException("Cannot update part with an empty ID");
            if (part.PartNumber == null) throw new InvalidOperationException("Cannot update part with a null PartNumber");
            if (part.VendorId != job.VendorId) throw new InvalidOperationException("Cannot update part with a different vendor ID than the job");

            var existingPart = job.Parts.FirstOrDefault(p => p.Id == part.Id);
            if (existingPart == null) throw new InvalidOperationException($"Cannot update part with ID '{part.Id}' because it does not exist in the job.");

            // Check for conflicting PartNumber on a different part
            var conflictingPart = job.Parts.FirstOrDefault(p => p.PartNumber == part.PartNumber && p.Id != part.Id);
            if (conflictingPart != null) throw new InvalidOperationException($"Cannot update part with PartNumber '{part.PartNumber}' because it conflicts with another part (ID: {conflictingPart.Id}).");

            int index = job.Parts.IndexOf(existingPart);
            // The given instance is stored as is, at the old part's position.
            job.Parts[index] = part;

            // Elevations are found by the updated PartNumber.
            MarkElevationsDirtyIfReferencingPart(job, part.PartNumber);

            _eventAggregator.GetEvent<JobPartsChangedEvent>().Publish(new JobPartsChangedEventArgs(null, null, new List<Part> { part }));
        }

        /// <summary>
        /// Attempts to add a copy of a labor ruleset to the job. If a ruleset with the same name already exists, it will either
        /// replace that existing ruleset (when "force" is true), or not add the new ruleset and return false.
        /// </summary>
        /// <returns>True if the ruleset was successfully added, false if it was not.</returns>
        public static bool TryAddOrReplaceLaborRuleset(Job job, LaborRuleset ruleset, bool force = false)
        {
            // Rulesets are identified by Name here, so a blank name is rejected before anything
            // else. The job always receives a deep copy.
            if (string.IsNullOrWhiteSpace(ruleset.Name))
            {
                throw new ArgumentException("Ruleset Name property cannot be empty");
            }

            var rulesetCopy = ruleset.DeepCopy();

            // Names compare exactly and case-sensitively.
            var existingRuleset = job.LaborRulesets.FirstOrDefault(rs => (rs.Name == ruleset.Name));
            if (existingRuleset != null)
            {
                if (force)
                {
                    // This query is deferred and runs after the removal below. It still finds the
                    // elevations because TryRemoveLaborRuleset strips line items but leaves each
                    // elevation's RulesetId.
                    var elevationsWithinRulesetScope = job.Elevations.Where(e => e.Labor?.RulesetId == existingRuleset.Id);
                    // With force, the line items not added by the user are stripped from those
                    // elevations before the old ruleset is dropped.
                    TryRemoveLaborRuleset(job, existingRuleset.Id, force: true);
                    // The replacement keeps the incoming ruleset's Id, and the affected elevations
                    // are re-pointed to it.
                    job.LaborRulesets.Add(rulesetCopy);
                    foreach (var elevation in elevationsWithinRulesetScope)
                    {
                        elevation.Labor.RulesetId = rulesetCopy.Id;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // A new ObjectId is used only when no name matched, giving the copy its own ID
                // rather than the source's.
                rulesetCopy.Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString();
                job.LaborRulesets.Add(rulesetCopy);
            }

            return true;
        }

        /// <summary>
        /// Attempts to remove a labor ruleset from the job. If there are elevations using the ruleset with line items, it will not remove the ruleset unless the "force" parameter is true, in which case it will remove
        /// the elevations' line items that were not added by the user. If the ruleset is not found, it will return false.
        /// </summary>
        /// <returns>True if the ruleset was successfully removed, false if it was not.</returns>
        public static bool TryRemoveLaborRuleset(Job job, string id, bool force = false)
        {
            // elevation can technically have a ruleset that is not in the job.. so this is purposely not inside the remove below
            foreach (var elevation in job.Elevations)
            {
                // An elevation whose LineItems list is non-null blocks a non-forced removal even
                // when the list is empty. That return happens before anything is changed.
                if (elevation.Labor != null && elevation.Labor.RulesetId == id)
                {
                    if (elevation.Labor.LineItems != null)
                    {
                        if (force)
                        {
                            var lineItems = elevation.Labor.LineItems;
                            // Only line items in Added state survive a forced removal.
                            foreach (var rule in lineItems.Where(r => r.State != LaborLineItemState.Added).ToList()) // avoid removing while iterating
                            {
                                lineItems.Remove(rule);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            // With force, line items are stripped even when no ruleset has this ID, and false is
            // returned in that case.
            return job.LaborRulesets.RemoveAll(rs => rs.Id == id) > 0;
        }
    }
}
