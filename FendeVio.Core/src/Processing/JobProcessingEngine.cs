/*
 * Runs the per-elevation processing of a job: metadata generation on a worker task with a
 * one-minute limit, part lists merged with the user's cut-list changes, glass cuts with the user's
 * glass changes and product lookup, operable window lists, labor minutes, and stock optimization.
 * All steps read and write the shared ElevationDataCache and JobDataCache objects. Metadata
 * generation has to run first: the list-generating steps skip an elevation whose Metadata is null,
 * and labor then gives its line items zero minutes. Labor also reads the cut lists, joint count
 * and glass cuts that the other steps leave in each cache. Progress is announced through Prism
 * events, and per-elevation problems go to the error list service as codes. Metadata and
 * optimization failures are thrown as wrapped exceptions.
 */
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Commands;
using devDept.Eyeshot.Entities;
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using AssemblyType = FendeVio.Models.Assemblies.AssemblyType;
using Elevation = FendeVio.Models.Elevation;
using FramingSystem = FendeVio.Models.FramingSystem;
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using JobLaborConfiguration = FendeVio.Models.LaborSettings;
using LaborConfigurationLineItem = FendeVio.Models.LaborRuleModification; // Minutes is 0 where unset


namespace FendeVio.Core.Processing;

public partial class JobProcessingEngine : IJobProcessingEngine
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IErrorListService _errorListService;
    /// <summary>
    /// Builds part lists from metadata and merges them with the user's changes; only the cut list
    /// step calls it.
    /// </summary>
    private readonly ICutListGenerator _cutListGenerator;
    /// <summary>
    /// The optimizer takes SawBladeThickness as a settable property, so each optimize method sets
    /// it from the job before calling it.
    /// </summary>
    private readonly IOptimizerService _optimizerService;
    private readonly IErrorLogger _errorLogger;

    public const double Tolerance = 1e-05;

    /// <summary>
    /// Maps an elevation id to the cancellation source of its newest metadata run, so a later run
    /// for that elevation can cancel one still going. The entry is removed when its run finishes or
    /// times out, unless a newer run has taken the slot.
    /// </summary>
    private Dictionary<string, CancellationTokenSource> CurrentTasks { get; } = new();

    public JobProcessingEngine(IEventAggregator eventAggregator, IErrorListService errorListService, ICutListGenerator cutListGenerator, IOptimizerService optimizerService, IErrorLogger errorLogger)
    {
        _eventAggregator = eventAggregator;
        _errorListService = errorListService;
        _cutListGenerator = cutListGenerator;
        _optimizerService = optimizerService;
        _errorLogger = errorLogger;
    }

    /// <summary>
    /// Builds each given elevation's part lists from its metadata, merges the user's cut-list
    /// changes, and writes the generated, miscellaneous and merged lists into the job's elevation
    /// caches. The returned array is in input order. An elevation that throws gets a result
    /// carrying the exception and an E501 error, and one with null metadata gets three empty lists.
    /// </summary>
    public PartListGenerationResult[] UpdateCutListsForMultipleElevations(IList<ElevationDataCache> elevationDataCaches, JobDataCache jobCacheObject)
    {
        // This is a lazy query, so each consumer of the two events enumerates it again and reads
        // Model.Id from the caches at that time.
        var elevationIds = elevationDataCaches.Select(cache => cache.Model.Id);

        _eventAggregator.GetEvent<CutListUpdatingEvent>().Publish(new CutListUpdatingEventArgs(jobCacheObject, elevationIds, null));

        // The parts are keyed by part number for the generator. A repeated part number makes
        // ToDictionary throw after the updating event has gone out but before any elevation is
        // touched, so the updated event is then never published.
        var parts = jobCacheObject.Model.Parts.ToDictionary(p => p.PartNumber);
        // Results are filled by index so they stay aligned with elevationDataCaches.
        var generatedResults = new PartListGenerationResult[elevationDataCaches.Count];

        // Store modifications in dictionaries for easier access
        var modsByElevationId = jobCacheObject.Model.CutListModifications
            .GroupBy(cli => cli.ElevationId)
            .ToDictionary(g => g.Key, g => g.ToList());

        for (var i = 0; i < elevationDataCaches.Count; i++)
        {
            var dataCache = elevationDataCaches[i];
            // Without metadata there is nothing to list, but the empty lists still replace the
            // cache's old ones in the write-back loop below.
            if (dataCache.Metadata == null)
            {
                generatedResults[i] = new PartListGenerationResult(dataCache.Model.Id, new List<CutListItem>(), new List<MiscPartListItem>(), new List<CutListItem>());
                continue;
            }

            try
            {
                (var result, var miscResult) = _cutListGenerator.CreateElevationPartListsFromMetadata(jobCacheObject.Model, parts, dataCache.Metadata, dataCache.Model);

                // Apply modifications
                var cutListClone = result;
                // Only elevations with saved modifications are merged. Otherwise the merged list
                // is the very same list object as the generated one.
                if (modsByElevationId.TryGetValue(dataCache.ElevationId, out var mods))
                {
                    cutListClone = _cutListGenerator.MergeGeneratedCutsWithUserChangesSync(result, mods, dataCache.Model, jobCacheObject.Model);
                }

                // Both lists are kept: the raw generated items become GeneratedCutListItems and
                // the list with user changes becomes CutList.
                generatedResults[i] = new PartListGenerationResult(dataCache.Model.Id, result, miscResult, cutListClone);
            }
            catch (Exception ex)
            {
                // The exception is stored in the result instead of being thrown, so the remaining
                // elevations are still processed.
                generatedResults[i] = new PartListGenerationResult(dataCache.Model.Id, ex);
            }
        }

        foreach (var elevationResult in generatedResults)
        {
            var elevationId = elevationResult.ElevationId;
            // The cache is looked up from the job by the result's elevation id, so an id missing
            // from jobCacheObject.Elevations throws KeyNotFoundException here.
            var dataCache = jobCacheObject.Elevations[elevationId];

            // GeneratedCutListItems gets its own new list, while CutList takes the merged list
            // itself. Without modifications, that is the same list object as the result's
            // generated items.
            dataCache.GeneratedCutListItems = elevationResult.GeneratedCutListItems.ToList();
            dataCache.GeneratedMiscPartListItems = elevationResult.GeneratedMiscPartListItems.ToList();
            dataCache.CutList = elevationResult.MergedCutList;

            if (elevationResult.Exception != null)
            {
                // A failure is reported per elevation only as E501; the exception itself stays in
                // the returned result.
                _errorListService.AddElevationError(elevationId, "E501");
            }
        }

        // The event carries the CutList of the passed caches, the ids of every elevation
        // processed, and an empty list for the last argument.
        _eventAggregator.GetEvent<CutListUpdatedEvent>().Publish(new CutListUpdatedEventArgs(jobCacheObject, elevationDataCaches.SelectMany(c => c.CutList), elevationIds, new List<string>()));

        return generatedResults;
    }

    /// <summary>
    /// Fills the elevation's GlassCuts from its generated cuts, then applies that elevation's saved
    /// glass modifications. Added ones become new cuts and Excluded ones remove a matching cut. Any
    /// other state overwrites the matching cut's id and size and marks it Modified.
    /// </summary>
    private void ApplyGlassModificationsToElevationGlassCuts(ElevationDataCache elevationDataCache, JobDataCache jobCacheObject)
    {
        var elevationGlassCuts = elevationDataCache.GlassCuts;
        // This appends to the existing list; GenerateGlassCutsForElevations clears it first, so
        // repeated runs through that path do not stack copies.
        elevationGlassCuts.AddRange(elevationDataCache.GeneratedGlassCuts.Select(c => c.DeepCopy()));

        var elevationId = elevationDataCache.Model.Id;
        // A lazy filter, enumerated once by Any and again by the loop.
        var glassListModifications = jobCacheObject.Model.GlassListModifications
            .Where(cli => cli.ElevationId == elevationId);

        if (glassListModifications.Any())
        {
            // the list of glass cuts we're about to create might be a mix of generated glass cuts
            // and user-made glass cuts, the user-made cuts having to replace similar generated ones

            var generatedGlassCuts = elevationGlassCuts.ToDictionary(x => x.Key );
            var elevation = elevationDataCache.Model;

            // user-made glass cuts must replace generated ones
            foreach(var modification in glassListModifications)
            {
                if (modification.State == GlassCutState.Added)
                {
                    // A user-added cut has no lite behind it, so it takes the modification's id,
                    // product and size and has no position. Its quantity scales with the
                    // elevation: 2 pieces on an elevation of quantity 3 gives 6.
                    var glassCut = new GlassCut(modification.Id, elevation.Code, elevation.Id, "Not specified", modification.ProductId, new GlassCutDimension { Width = modification.Width, Height = modification.Height })
                    {
                        Quantity = modification.Quantity * elevation.Quantity,
                        State = GlassCutState.Added
                    };
                    elevationGlassCuts.Add(glassCut);
                }
                else
                {
                    // Non-added modifications match by Key, not Id, because generated cuts get a
                    // new id on every run. A modification whose key matches no cut finds nothing
                    // here and is skipped.
                    generatedGlassCuts.TryGetValue(modification.Key, out var generatedCut);

                    // An excluded cut leaves the elevation's glass; the glass table lists it from
                    // its modification.
                    if (generatedCut != null && modification.State == GlassCutState.Excluded)
                    {
                        elevationGlassCuts.Remove(generatedCut);
                    }
                    else if (generatedCut != null)
                    {
                        // The cut takes the modification's id and size, while its quantity and
                        // product stay as generated.
                        generatedCut.Id = modification.Id;
                        generatedCut.GlassCutDimension.Width = modification.Width;
                        generatedCut.GlassCutDimension.Height = modification.Height;
                        generatedCut.State = GlassCutState.Modified;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one glass cut per lite that has both a product and a region; lites lacking either are
    /// skipped, and null metadata adds nothing.
    /// </summary>
    private void GenerateGlassCuts(ElevationDataCache elevationCache, JobDataCache jobCacheObject)
    {
        var md = elevationCache.Metadata;
        if (md == null)
            return;

        foreach(var lite in md.Lites)
        {
            var elevation = elevationCache.Model;
            if (lite.ProductId == null)
                continue;

            // The lite points are read by index. Width is point 3's X minus point 0's X, and
            // height is point 1's Y minus point 0's Y. With points (10,5), (10,65), (40,65),
            // (40,5) the cut is 30 by 60. Fewer than four points throws, and the caller records
            // that for the elevation.
            var ptList = lite.LitePoints;
            double areaOrigin = 0;
            CompositeCurve liteOutline = null;

            if (lite.LiteRegion != null)
            {
                // The region's area and outline travel with the cut, so a non-rectangular lite
                // keeps its shape and area alongside the width and height taken from the points.
                areaOrigin = lite.LiteRegionArea;
                liteOutline = new CompositeCurve();
                liteOutline.CurveList.Add(new LinearPath(lite.LiteRegion.GetOutline()));

                // ObjectId.GenerateNewId gives a fresh id on each call, so generated cuts do not
                // keep their ids from one run to the next.
                var glassCut = new GlassCut(ObjectId.GenerateNewId().ToString(), elevation.Code, elevation.Id, lite.LocationLabel, lite.ProductId, new GlassCutDimension { Width = ptList[3].X - ptList[0].X, Height = ptList[1].Y - ptList[0].Y })
                {
                    // The position is point 0 and the quantity is the elevation's quantity.
                    // PanelIndex is the first panel number, or the default when the lite has none.
                    X = ptList[0].X,
                    Y = ptList[0].Y,
                    PanelNumbers = lite.PanelNumbers,
                    RowIndex = lite.RowIndex,
                    PanelIndex = lite.PanelNumbers.FirstOrDefault(),
                    DoorLeafLiteIndex = lite.DoorLeafLiteIndex,
                    Quantity = elevation.Quantity,
                    IsSpecialShape = lite.IsNonRectangular,
                    GlassShapeArea = areaOrigin,
                    Contour = liteOutline
                };

                elevationCache.GeneratedGlassCuts.Add(glassCut);
            }
        }
    }

    /// <summary>
    /// Builds an elevation's metadata on a worker task from DeepCopy results of the job and framing
    /// system, cancelling any earlier run for the same elevation. On success the cache gets the
    /// metadata, the joint count and the generator's errors. A fault or a one-minute timeout leaves
    /// them cleared and throws an exception with the elevation's settings and commands in Data. A
    /// cancelled run leaves them cleared without throwing.
    /// </summary>
    public async Task GenerateElevationMetadata(ElevationDataCache elevationDataCache, FramingSystem framingSystem, Job job)
    {
        if (elevationDataCache == null) throw new ArgumentNullException(nameof(elevationDataCache));
        if (job == null) throw new ArgumentNullException(nameof(job));

        var generator = new ElevationMetadataGenerator(_errorLogger);
        // This source cancels itself after 60 000 ms, the same span as the delay below, so a
        // timed-out run is also told to stop through its token.
        var cts = new CancellationTokenSource(60000 * 1);
        var jobCopy = job.DeepCopy();
        var fsCopy = framingSystem?.DeepCopy();
        var elevationId = elevationDataCache.ElevationId;

        // Only one run per elevation is tracked: the older one is dropped and cancelled first,
        // which also keeps the Add below from throwing on a duplicate key.
        CurrentTasks.TryGetValue(elevationId, out var existingCts);

        if (existingCts != null)
        {
            CurrentTasks.Remove(elevationId);
            existingCts.Cancel();
        }

        // Passing the token to Task.Run also keeps the work from starting at all if the token is
        // cancelled before it is scheduled.
        var processingTask = Task.Run(() => generator.GenerateMetadata(elevationId, fsCopy, jobCopy, cts.Token), cts.Token);  // Add the CancellationToken to Task.Run

        CurrentTasks.Add(elevationId, cts);

        var timeoutTask = Task.Delay(60000 * 1); // Wait for 1 minute

        // Whichever task finishes first decides the branch: the processing task means success,
        // fault or cancellation, and the delay means a timeout.
        var completedTask = await Task.WhenAny(processingTask, timeoutTask);

        // Task.WhenAny only returns a task that has finished, and the delay task never ends
        // cancelled, so in practice this run's entry is removed here. A newer call for the same
        // elevation may have replaced it by now; that newer entry is left for later calls to cancel.
        if (completedTask.IsCanceled == false && CurrentTasks.TryGetValue(elevationId, out var currentCts) && currentCts == cts)
        {
            CurrentTasks.Remove(elevationId);
        }

        // Stale metadata, joints and errors are cleared before the outcome is checked. On a fault,
        // a timeout or a cancellation the cache is left with null Metadata and zero Joints. The
        // other steps then treat the elevation as having no metadata.
        elevationDataCache.Metadata = null;
        elevationDataCache.Joints = 0;
        _errorListService.ClearErrorsForElevation(elevationId);

        if (completedTask == processingTask)
        {
            // Task completed within the timeout
            if (processingTask.IsFaulted)
            {
                // Handle exception or faulted task
                try
                {
                    // Awaiting the faulted task rethrows its first inner exception, so it can
                    // become the inner exception of the wrapper.
                    await processingTask;  // This will throw the exception
                }
                catch (Exception ex)
                {
                    // The Data entries come from the caller's job, not the copy the worker used.
                    var e = job.Elevations.Where(e => e.Id == elevationId).FirstOrDefault();

                    var newException = new Exception("Error generating metadata for an elevation.", ex);
                    newException.Data.Add("Number Of Panels", e.NumberOfPanels);
                    newException.Data.Add("Height", e.OriginalHeight);
                    newException.Data.Add("Width", e.OriginalWidth);

                    if (framingSystem != null)
                    {                        
                        var fsSerializedString = JsonConvert.SerializeObject(framingSystem);
                        newException.Data.Add("Framing System", fsSerializedString);
                    }
                    else
                    {
                        var poSerializedString = JsonConvert.SerializeObject(elevationDataCache.Metadata?.Entrances);
                        newException.Data.Add("PO", poSerializedString);
                    }

                    // Commands are keyed Command1, Command2 and so on, in the elevation's command
                    // order, each serialized in full to JSON.
                    var i = 0;

                    foreach (var command in e.Commands)
                    {
                        i++;
                        var commandSerializedString = JsonConvert.SerializeObject(command);
                        newException.Data.Add($"Command{i}", commandSerializedString);
                    }

                    newException.Data.Add("ElevationId", e.Id);

                    throw newException;
                }
            }

            // A run that ends cancelled on its token, such as one replaced by a newer call for
            // this elevation, stops here without an exception. It leaves Metadata null and the
            // errors cleared.
            if (!processingTask.IsCanceled)
            {
                // The task has already finished here, so reading Result does not block.
                var result = processingTask.Result;

                elevationDataCache.Metadata = result;
                elevationDataCache.Joints = result.JointCount;

                // Errors found during generation are re-added after the clear above, each with its
                // code, severity and data.
                foreach (var error in result.Errors)
                {
                    if (error.Distinction != null)
                    {
                        _errorListService.AddElevationErrorWithExtraDistinction(elevationId, error.Code, error.Severity, error.Distinction, error.Data);
                    }
                    else
                    {
                        _errorListService.AddElevationError(elevationId, error.Code, error.Severity, error.Data);
                    }
                }
            }
        }
        else
        {
            // Timeout occurred
            var elevation = elevationDataCache.Model;

            // The worker may still be running, and its token is set to cancel at the same minute
            // mark. Only command names go into Data here rather than their full JSON, and the
            // job's elevation record is not consulted.
            var newException = new Exception("Elevation metadata generation timed out");
            newException.Data.Add("Number Of Panels", elevation.NumberOfPanels);

            if (framingSystem != null)
            {
                var fsSerializedString = JsonConvert.SerializeObject(framingSystem);
                newException.Data.Add("Framing System", fsSerializedString);
            }

            var i = 0;

            foreach (var command in elevation.Commands)
            {
                i++;
                newException.Data.Add($"Command{i}", command.CommandName);
            }

            newException.Data.Add("ElevationId", elevationDataCache.Model.Id);

            throw newException;
        }
    }

    /// <summary>
    /// Optimizes every included cut of the job against its inventory in one pass and replaces the
    /// job's whole StockList with the result.
    /// </summary>
    public void OptimizeAll(JobDataCache jobDataCache)
    {
        _eventAggregator.GetEvent<OptimizingEvent>().Publish();

        try
        {
            var originalCuts = jobDataCache.Elevations.Values
            .SelectMany(e => e.CutList)
            .Where(c => c.IsExcluded == false) // Exclude the parts not to include in the optimization
            .ToList();

            // The thickness is set as a property on the optimizer service, so it holds the value
            // of whichever job was optimized last.
            _optimizerService.SawBladeThickness = jobDataCache.Model.SawBladeThickness;
            var parts = jobDataCache.Model.Parts.ToDictionary(p => p.PartNumber);
            var stock = StockListItem.FromInventory(jobDataCache.Model.Inventory);

            jobDataCache.StockList = _optimizerService.OptimizeAll(originalCuts, stock, parts, jobDataCache);
        }
        catch (Exception ex)
        {
            // Any failure is rethrown wrapped. OptimizingEvent has already gone out, but
            // OptimizedEvent is then not published.
            throw new Exception("Error while optimizing cuts for the job.", ex);
        }

        _eventAggregator.GetEvent<OptimizedEvent>().Publish();
    }

    /// <summary>
    /// Re-optimizes one part number only and swaps just that part's stock entries, leaving the
    /// other parts' stock as it was. StockList must already exist, as it does after OptimizeAll.
    /// </summary>
    public void OptimizePart(string partNumber, JobDataCache jobDataCache)
    {
        _eventAggregator.GetEvent<OptimizingEvent>().Publish();

        try
        {
            var originalCuts = jobDataCache.Elevations.Values
                .SelectMany(e => e.CutList)
                .Where(cli => cli.PartNumber == partNumber && cli.IsExcluded == false); // Exclude the parts not to include in the optimization

            _optimizerService.SawBladeThickness = jobDataCache.Model.SawBladeThickness;
            var parts = jobDataCache.Model.Parts.ToDictionary(p => p.PartNumber);
            var stock = StockListItem.FromInventory(jobDataCache.Model.Inventory);

            // Uses the same optimizer call as a full run, fed only this part's included cuts.
            var partStockList = _optimizerService.OptimizeAll(originalCuts, stock, parts, jobDataCache);

            // Remove existing stock items related to the given part number and add the new optimized stock items
            jobDataCache.StockList.RemoveAll(s => s.PartNumber == partNumber);
            // The part's new stock goes to the end of the list, after the other parts' entries,
            // rather than where the old entries were.
            jobDataCache.StockList.AddRange(partStockList);
        }
        catch (Exception ex)
        {
            throw new Exception("Error while optimizing cuts for the job.", ex);
        }

        _eventAggregator.GetEvent<OptimizedEvent>().Publish();
    }

    /// <summary>
    /// Recomputes each cache's labor summary and line items from the elevation's labor ruleset
    /// changes, its metadata counts and its glass cuts. Each rule's minutes are multiplied by a
    /// count or length from the metadata and added to the summary bucket for its category.
    /// Glazier-per-lite rules are then priced per glass cut by weight.
    /// </summary>
    public void UpdateElevationLaborSummaries(IEnumerable<ElevationDataCache> cachesToPopulate, JobLaborConfiguration jobLaborConfig, IEnumerable<LaborRuleset> jobRulesets)
    {
        foreach (var cache in cachesToPopulate)
        {
            // Both are replaced on every call, so an elevation with no labor configuration ends
            // with an empty summary and no line items.
            cache.LaborSummary = new ElevationLaborSummary();
            cache.LaborListItems = new List<LaborLineItemResult>();

            var laborConfig = cache.Model.Labor;
            if (laborConfig == null)
                continue;

            var metadata = cache.Metadata;
            // The elevation stores only its changes to its ruleset: its line items are the ruleset's
            // rules with those changes, less the ones the user excluded.
            var lineItems = MergeLaborConfigAndModifications(laborConfig, jobRulesets).Where(li => li.State != LaborLineItemState.Excluded).ToList();

            foreach (var item in lineItems)
            {
                // Zero-minute items are left out of the list entirely, which also keeps the
                // calculation text below from dividing by zero.
                if (item.Minutes == 0)
                    continue;

                // Minutes stay 0 when the metadata is null or the application has no case below,
                // such as PerGlazierPerLite, which is priced per lite further down. Such items are
                // still listed.
                double minutes = 0;

                if (metadata != null)
                {
                    switch (item.Application)
                    {
                        case LaborApplication.PerElevation:
                            minutes = item.Minutes;
                            break;

                        case LaborApplication.PerPanel:
                            // For example, 15 minutes on a four-panel elevation gives 60.
                            minutes = item.Minutes * metadata.Panels.Count;
                            break;

                        case LaborApplication.PerEntrance:
                            minutes = item.Minutes * metadata.Entrances.Count;
                            break;

                        case LaborApplication.PerDoorLeaf:
                            // An entrance whose frame hand is Pair counts double. All other
                            // entrances with a first leaf count once. Entrances without DoorLeaf1
                            // are not counted.
                            var doorLeaveSingle = metadata.Entrances.Count(d => d.DoorLeaf1 != null && d.DoorFrame.Hand == Hand.Pair);
                            var doorLeaveDouble = metadata.Entrances.Count(d => d.DoorLeaf1 != null && d.DoorFrame.Hand != Hand.Pair);
                            // One Pair entrance and two other entrances with a first leaf give 2 +
                            // 2 = 4 leaves, so a 10-minute item becomes 40 minutes.
                            minutes = item.Minutes * ((doorLeaveSingle * 2) + doorLeaveDouble);
                            break;

                        case LaborApplication.PerPerimeterUnitMeasure:
                            // The perimeters are in inches, so dividing by 12 gives lineal feet.
                            // The line-item minutes are therefore per foot. The same applies to
                            // the pressure plate and lite perimeter cases.
                            minutes = item.Minutes * metadata.ElevationMinusCaulkRegionPerimeter / 12;
                            break;

                        case LaborApplication.PerPressurePlateUnitMeasure:
                            var plateLinealMeasure = CalculateTotalPressurePlateLinealMeasure(metadata);
                            // A total plate length of 300 inches at 0.2 minutes per foot gives 0.2
                            // × 25 = 5 minutes.
                            minutes = item.Minutes * (plateLinealMeasure / 12);
                            break;

                        case LaborApplication.PerCut:
                            // This counts the cache's merged CutList, so it reflects the last
                            // cut-list update rather than anything in the metadata.
                            minutes = item.Minutes * cache.CutList.Count;
                            break;

                        case LaborApplication.PerJoint:
                            // Uses the joint count that metadata generation stored on the cache.
                            minutes = item.Minutes * cache.Joints;
                            break;

                        case LaborApplication.PerLitePerimeter:
                            var totalPerimeter = metadata.Lites.Sum(p => p.LiteRegionPerimeter);
                            minutes = item.Minutes * (totalPerimeter / 12);
                            break;

                        case LaborApplication.PerIntermediateVertical:
                            // Only verticals with at least one back member piece count, each once
                            // however many pieces it has.
                            minutes = item.Minutes * metadata.Verticals.Count(x => x.BackMemberFragments.Count > 0);
                            break;

                        case LaborApplication.VMemberFabbing:
                            // Counts the back member pieces of internal and offset internal
                            // verticals, so a vertical cut in three pieces adds three. Verticals
                            // without an assembly are skipped.
                            minutes = item.Minutes * metadata.Verticals.Where(x => x.Assembly != null && (x.Assembly.Type == AssemblyType.InternalVertical || x.Assembly.Type == AssemblyType.InternalVerticalOffset)).Sum(x => x.BackMemberFragments.Count);
                            break;

                        case LaborApplication.PerHorizontal:
                            // Horizontals repeat across the panels they span, so Distinct by group
                            // id counts each group once.
                            var hsi = metadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == AssemblyType.ExtentionMember).Distinct(new MetaHorizontalEqualityComparer());
                            minutes = item.Minutes * hsi.Sum(h => h.BackMemberFragments.Count);
                            break;

                        case LaborApplication.PerHead:
                            var hdri = metadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == AssemblyType.Head).Distinct(new MetaHorizontalEqualityComparer());
                            // Each head contributes whichever is larger: its back member pieces or
                            // its revealed pieces.
                            minutes = item.Minutes * hdri.Sum(h => Math.Max(h.BackMemberFragments.Count, h.BackMemberRevealedFragments.Count));
                            break;

                        case LaborApplication.PerSill:
                            var sill = metadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == AssemblyType.Sill).Distinct(new MetaHorizontalEqualityComparer());
                            minutes = item.Minutes * sill.Sum(h => Math.Max(h.BackMemberFragments.Count, h.BackMemberRevealedFragments.Count));
                            break;

                        // Wall jambs are the verticals of the framing system's jamb types; the
                        // other verticals, door jambs aside, are intermediate. A splice adds a
                        // piece to the member it cuts.
                        case LaborApplication.PerWallJamb:
                            // A vertical with no assembly is never counted as a wall jamb.
                            minutes = item.Minutes * WallJambs(metadata).Count();
                            break;

                        case LaborApplication.PerWallJambUnitMeasure:
                            minutes = item.Minutes * (WallJambs(metadata).Sum(v => VerticalLinealMeasure(v.BackMemberFragments)) / 12);
                            break;

                        case LaborApplication.PerJambSplice:
                            minutes = item.Minutes * WallJambs(metadata).Sum(v => v.BackMemberFragments.SpliceCount);
                            break;

                        case LaborApplication.PerIntermediateVerticalUnitMeasure:
                            // Charged per foot of intermediate vertical, measured on back member
                            // pieces. Verticals with no assembly count here unless they are door
                            // jambs.
                            minutes = item.Minutes * (IntermediateVerticals(metadata).Sum(v => VerticalLinealMeasure(v.BackMemberFragments)) / 12);
                            break;

                        case LaborApplication.PerVerticalSplice:
                            minutes = item.Minutes * IntermediateVerticals(metadata).Sum(v => v.BackMemberFragments.SpliceCount);
                            break;

                        case LaborApplication.PerHeadUnitMeasure:
                            minutes = item.Minutes * (HorizontalsOfType(metadata, AssemblyType.Head).Sum(h => HorizontalLinealMeasure(h.BackMemberFragments)) / 12);
                            break;

                        case LaborApplication.PerSillUnitMeasure:
                            minutes = item.Minutes * (HorizontalsOfType(metadata, AssemblyType.Sill).Sum(h => HorizontalLinealMeasure(h.BackMemberFragments)) / 12);
                            break;

                        case LaborApplication.PerIntermediateHorizontalUnitMeasure:
                            // Only rows flagged as intermediate non-door-head rows count, with
                            // each horizontal group counted once.
                            var intermediates = metadata.HorizontalRows.Where(r => r.IsIntermediateNonDoorHeadHorizontal).SelectMany(r => r.Horizontals).Distinct(new MetaHorizontalEqualityComparer());
                            minutes = item.Minutes * (intermediates.Sum(h => HorizontalLinealMeasure(h.BackMemberFragments)) / 12);
                            break;

                        case LaborApplication.PerHeadSplice:
                            // Splices are the extra head pieces plus the head receptor's splices,
                            // as SpliceCount adds them.
                            minutes = item.Minutes * SpliceCount(metadata, AssemblyType.Head, metadata.HeadReceptor);
                            break;

                        case LaborApplication.PerSillSplice:
                            minutes = item.Minutes * SpliceCount(metadata, AssemblyType.Sill, metadata.SillReceptor);
                            break;

                        case LaborApplication.PerHeadReceptor:
                            // A missing receptor counts as zero pieces.
                            minutes = item.Minutes * (metadata.HeadReceptor?.ReceptorRuns.Sum(r => r.ReceptorFragments.Count) ?? 0);
                            break;

                        case LaborApplication.PerSillReceptor:
                            minutes = item.Minutes * (metadata.SillReceptor?.ReceptorRuns.Sum(r => r.ReceptorFragments.Count) ?? 0);
                            break;

                        case LaborApplication.PerReceptorUnitMeasure:
                            // Head and sill receptor runs are measured together, and a missing
                            // receptor adds nothing.
                            var receptorRuns = new[] { metadata.HeadReceptor, metadata.SillReceptor }.Where(r => r != null).SelectMany(r => r.ReceptorRuns);
                            minutes = item.Minutes * (receptorRuns.Sum(r => HorizontalLinealMeasure(r.ReceptorFragments)) / 12);
                            break;

                        case LaborApplication.PerLite:
                            minutes = item.Minutes * metadata.Lites.Count;
                            break;

                        case LaborApplication.PerOperableWindow:
                            minutes = item.Minutes * metadata.OperableWindows.Count;
                            break;

                        case LaborApplication.PerOperableWindowPerimeterUnitMeasure:
                            // Each window's perimeter is 2 × (width + height), so a 36 by 48
                            // window gives 168 inches, or 14 feet.
                            minutes = item.Minutes * (metadata.OperableWindows.Sum(w => 2 * (w.Width + w.Height)) / 12);
                            break;

                        case LaborApplication.PerEdgeJoint:
                            minutes = item.Minutes * metadata.EdgeJointCount;
                            break;

                        case LaborApplication.PerReceptorJoint:
                            minutes = item.Minutes * metadata.ReceptorJointCount;
                            break;

                        case LaborApplication.PerBridge:
                            minutes = item.Minutes * metadata.BridgeCount;
                            break;
                    }
                }

                // Adds the minutes to the summary bucket chosen by category, so a zero from a
                // missing case changes no total.
                ApplyLaborMinutes(cache, item, minutes);
                // The text shows the multiplier recovered from the result: 60 minutes from a
                // 15-minute item reads "15 min x 4".
                cache.LaborListItems.Add(new LaborLineItemResult(item, minutes, $"{item.Minutes} min x {Math.Round(minutes / item.Minutes, 4)}"));
            }

            // Iterate through the glass cuts to calculate glazing minutes
            var glazingMinutes = 0.0;

            // This skips only the rest of this cache (its hourly rates and glazing). The remaining
            // caches still get their line items, and each finds the job error already reported.
            if (jobLaborConfig == null)
            {
                _errorListService.EnsureJobError("L001");
                continue;
            }

            // A positive weight limit is required because the per-lite glazier count divides the
            // lite weight by it.
            if (jobLaborConfig.WeightLimitPerLaborer <= 0)
            {
                _errorListService.EnsureJobError("L002");
                continue;
            }

            // The elevation's hourly rates: the job's rates for its frame category.
            if (metadata?.FramingSystem != null)
                cache.LaborSummary.ResolveHourlyRates(jobLaborConfig, LaborRateCategoryMapping.FromFrameCategory(metadata.FramingSystem.Category));

            // The filter is lazy and runs again for each glass cut. It yields the same item
            // objects that the LaborListItems rows were built from, which the lookup below matches
            // against.
            var glazingLineItems = lineItems.Where(li => li.Application == LaborApplication.PerGlazierPerLite && li.Minutes != 0);

            foreach (var lite in cache.GlassCuts)
            {
                // A cut whose product has zero thickness is flagged L003 for its elevation. A cut
                // with no product at all is not flagged here, and the next line prices it as zero
                // thickness.
                if (lite.Product?.TotalMaterialThickness == 0)
                {
                    if (_errorListService.JobErrors.FirstOrDefault(err => err.ElevationId == lite.ElevationId && err.Code == "L003") == null)
                    {
                        _errorListService.AddElevationError(lite.ElevationId, "L003");
                    }
                }

                var totalMaterialThickness = lite.Product?.TotalMaterialThickness ?? 0;

                // Weight per square foot scales from the 1/8-inch figure by thickness, so a
                // thickness of 0.25 gives 2 × 1.635 = 3.27.
                var poundsPerCubicFoot = totalMaterialThickness / 0.125 * POUNDS_PER_SQUARE_FOOT_OF_EIGTH_INCH_GLASS;
                // Width × height / 144 turns square inches into square feet, so a 48 by 72 lite
                // (24 square feet) at 3.27 weighs about 78.5 pounds.
                var poundsPerSquareFoot = lite.GlassCutDimension.Width * lite.GlassCutDimension.Height / 144 * poundsPerCubicFoot;

                foreach (var item in glazingLineItems)
                {
                    if (item.Minutes != 0)
                    {
                        // At or above the machinery weight the crew size is fixed. Below it, one
                        // glazier is needed per share of the weight limit, rounded up: 78.5 pounds
                        // with a 50-pound limit needs 2, so 20 minutes becomes 40. A zero-weight
                        // lite gives 0 minutes.
                        var liteMinutes = poundsPerSquareFoot >= jobLaborConfig.MachineryRequiredAtWeight
                            ? item.Minutes * jobLaborConfig.LaborersWhenUsingMachinery
                            : item.Minutes * Math.Ceiling(poundsPerSquareFoot / jobLaborConfig.WeightLimitPerLaborer);
                        glazingMinutes += liteMinutes;
                        // The line item's own share of the glazing minutes.
                        var line = cache.LaborListItems.FirstOrDefault(l => l.LineItem == item);
                        if (line != null)
                        {
                            line.Minutes += liteMinutes;
                            // The listed row was added earlier with 0 minutes. It accumulates each
                            // lite's minutes, and its text is rewritten after each lite.
                            line.Calculation = $"{item.Minutes} min x {Math.Round(line.Minutes / item.Minutes, 4)} glaziers over {cache.GlassCuts.Count} lites";
                        }
                    }
                }
            }

            // Per-lite glazing goes to GlazingMinutes whatever the line item's category, on top of
            // any Glazing-category minutes added above.
            cache.LaborSummary.GlazingMinutes += glazingMinutes;
        }
    }

    /// <summary>
    /// Sums pressure plate lengths in inches. A horizontal piece spans from its leftmost left point
    /// to its rightmost right point, and a vertical piece from its lowest bottom point to its
    /// highest top point. A piece missing either end's points is skipped, since Max and Min throw
    /// on empty lists.
    /// </summary>
    private static double CalculateTotalPressurePlateLinealMeasure(ElevationMetadata metadata)
    {
        if (metadata.FramingSystem == null || metadata.FramingSystem.HasPressurePlates == false)
            return 0;

        double totalLinealMeasure = 0;

        // Horizontal Pressure Plates
        foreach (var horizontalRow in metadata.HorizontalRows.SelectMany(r => r.PressurePlateRuns))
        {
            foreach(var frag in horizontalRow.Fragments)
            {
                if (frag.LeftPoints.Count == 0 || frag.RightPoints.Count == 0)
                    continue;

                // Left points at 0 and 0.5 with right points at 59.5 and 60 give 60 − 0 = 60.
                var rightMostPoint = frag.RightPoints.Max(p => p.X);
                var leftMostPoint = frag.LeftPoints.Min(p => p.X);
                var hLinealMeasure = rightMostPoint - leftMostPoint;
                totalLinealMeasure += hLinealMeasure;
            }
        }

        // Vertical Splines
        foreach (var variation in metadata.Verticals)
        {
            // Verticals whose assembly is a framing-system assembly marked IsSsg contribute no
            // plates. Any other assembly, or none, is measured.
            if (variation.Assembly is not FramingSystemComponent fsComponent || fsComponent.IsSsg == false)
            {
                foreach (var frag in variation.PressurePlateFragments)
                {
                    if (frag.TopPoints.Count == 0 || frag.BottomPoints.Count == 0)
                        continue;

                    var topMostPoint = frag.TopPoints.Max(p => p.Y);
                    var bottomMostPoint = frag.BottomPoints.Min(p => p.Y);

                    var vLinealMeasure = topMostPoint - bottomMostPoint;
                    totalLinealMeasure += vLinealMeasure;
                }
            }
        }

        return totalLinealMeasure;
    }

    /// <summary>
    /// Verticals whose assembly type is LeftJamb or RightJamb; a null assembly never matches.
    /// </summary>
    private static IEnumerable<MetaVertical> WallJambs(ElevationMetadata metadata) =>
        metadata.Verticals.Where(v => v.Assembly?.Type is AssemblyType.LeftJamb or AssemblyType.RightJamb);

    /// <summary>
    /// Every vertical that is neither a door jamb nor a wall jamb, including those with no
    /// assembly.
    /// </summary>
    private static IEnumerable<MetaVertical> IntermediateVerticals(ElevationMetadata metadata) =>
        metadata.Verticals.Where(v => !v.IsDoorJamb && v.Assembly?.Type is not (AssemblyType.LeftJamb or AssemblyType.RightJamb));

    /// <summary>Each horizontal group of the type once, as PerHead and PerSill count them.</summary>
    private static IEnumerable<MetaHorizontal> HorizontalsOfType(ElevationMetadata metadata, AssemblyType type) =>
        metadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == type).Distinct(new MetaHorizontalEqualityComparer());

    /// <summary>The pieces' lengths, measured as the pressure plates are above.</summary>
    private static double HorizontalLinealMeasure(IEnumerable<MetaHorizontalFragment> fragments) =>
        fragments.Where(f => f.LeftPoints.Count > 0 && f.RightPoints.Count > 0).Sum(f => f.RightPoints.Max(p => p.X) - f.LeftPoints.Min(p => p.X));

    /// <summary>
    /// Sums vertical piece lengths from the lowest bottom point to the highest top point. Pieces
    /// missing either end's points add nothing.
    /// </summary>
    private static double VerticalLinealMeasure(IEnumerable<MetaVerticalFragment> fragments) =>
        fragments.Where(f => f.TopPoints.Count > 0 && f.BottomPoints.Count > 0).Sum(f => f.TopPoints.Max(p => p.Y) - f.BottomPoints.Min(p => p.Y));

    /// <summary>
    /// The pieces splicing added to the heads (or sills), against their pieces before splicing,
    /// and the splices of the head (or sill) receptor.
    /// </summary>
    private static int SpliceCount(ElevationMetadata metadata, AssemblyType type, MetaReceptor receptor) =>
        HorizontalsOfType(metadata, type).Sum(h => h.BackMemberFragments.Count - h.BackMemberFragmentsUnspliced.Count)
        + (receptor?.ReceptorRuns.Sum(r => r.ReceptorFragments.SpliceCount) ?? 0);

    /// <summary>
    /// Treats horizontals of the same group as one, so Distinct keeps the first horizontal it meets
    /// for each group id.
    /// </summary>
    private class MetaHorizontalEqualityComparer : IEqualityComparer<MetaHorizontal>
    {
        public bool Equals(MetaHorizontal h1, MetaHorizontal h2)
        {
            return h1.HorizontalGroupId == h2.HorizontalGroupId;
        }

        public int GetHashCode(MetaHorizontal obj)
        {
            return obj.HorizontalGroupId.GetHashCode();
        }
    }

    /// <summary>
    /// Entrance and door leaf items are kept apart from general fabrication and installation time. Any
    /// category not listed here goes to MiscMinutes.
    /// </summary>
    private static void ApplyLaborMinutes(ElevationDataCache cache, LaborConfigurationLineItem item, double minutes)
    {
        // A Fabrication item applied PerDoorLeaf adds to EntranceFabMinutes, while the same item
        // applied PerPanel adds to FabMinutes.
        if (item.Category == LaborCategory.Fabrication)
        {
            if (item.Application == LaborApplication.PerEntrance || item.Application == LaborApplication.PerDoorLeaf)
                cache.LaborSummary.EntranceFabMinutes += minutes;
            else
                cache.LaborSummary.FabMinutes += minutes;
        }
        else if (item.Category == LaborCategory.Installation)
        {
            if (item.Application == LaborApplication.PerEntrance || item.Application == LaborApplication.PerDoorLeaf)
                cache.LaborSummary.EntranceInstallMinutes += minutes;
            else
                cache.LaborSummary.InstallMinutes += minutes;
        }
        else if (item.Category == LaborCategory.Glazing)
        {
            // Glazing-category items land in the same GlazingMinutes total that the per-lite
            // glazing step adds to later.
            cache.LaborSummary.GlazingMinutes += minutes;
        }
        else
        {
            cache.LaborSummary.MiscMinutes += minutes;
        }
    }

    private const int MINUTES_TO_GLAZE_ONE_LITE = 20;
    private const int MAX_LB_PER_GLAZIER = 50;
    /// <summary>
    /// The weight per square foot of 1/8-inch glass, which the lite weight calculation scales by
    /// thickness.
    /// </summary>
    private const double POUNDS_PER_SQUARE_FOOT_OF_EIGTH_INCH_GLASS = 1.635;

    /// <summary>
    /// Rebuilds glass cuts for the given elevations. Each is cleared, generated from its lites and
    /// adjusted by its saved modifications, and a failure is kept in that elevation's result.
    /// Products are then looked up for the glass of every elevation in the job, not only the ones
    /// passed, and one glass-updated event is published.
    /// </summary>
    public GlassCutsGenerationResult[] GenerateGlassCutsForElevations(List<ElevationDataCache> elevationCaches, JobDataCache jobDataCache)
    {
        var generatedResults = new GlassCutsGenerationResult[elevationCaches.Count];

        for (var i = 0; i < elevationCaches.Count; i++)
        {
            var elevationCache = elevationCaches[i];
            try
            {
                // A reprocess starts the elevation's glass over, so its earlier cuts are not kept.
                elevationCache.ClearGlassCuts();
                // Generation must come before the modifications, which fill GlassCuts from the
                // generated cuts and edit them.
                GenerateGlassCuts(elevationCache, jobDataCache);
                ApplyGlassModificationsToElevationGlassCuts(elevationCache, jobDataCache);
                generatedResults[i] = new GlassCutsGenerationResult(elevationCache.ElevationId, null); // No exception
            }
            catch (Exception ex)
            {
                generatedResults[i] = new GlassCutsGenerationResult(elevationCache.ElevationId, ex);
            }
        }

        // Runs even when some elevations failed, so the cuts that were produced still get their
        // products.
        ApplyGlassProductsToAssignedGlass(jobDataCache);
        _eventAggregator.GetEvent<ElevationGlassUpdatedEvent>().Publish(new ElevationGlassUpdatedEventArgs(null, false));
        return generatedResults;
    }

    /// <summary>
    /// Assigns each glass cut its product by id from the job's glass products. An unmatched id
    /// leaves Product null and adds a G001 job error carrying that id.
    /// </summary>
    private void ApplyGlassProductsToAssignedGlass(JobDataCache jobDataCache)
    {
        if (jobDataCache == null)
            throw new InvalidOperationException("Job must be set first.");

        var glassCuts = jobDataCache.Elevations.Values.SelectMany(g => g.GlassCuts).ToList();

        foreach (var cut in glassCuts)
        {
            cut.Product = jobDataCache.Model.GlassProducts.FirstOrDefault(g => g.Id == cut.ProductId);

            if (cut.Product == null)
            {
                _errorListService.AddJobError("G001", ErrorSeverity.Error, cut.ProductId);
            }
        }
    }

    /// <summary>
    /// Rebuilds each given elevation's operable window list from its metadata and keeps a failure
    /// in that elevation's result. It then publishes the same glass-updated event as the glass
    /// step.
    /// </summary>
    public OperableWindowGenerationResult[] GenerateOperableWindowsForElevations(List<ElevationDataCache> elevationCaches, JobDataCache jobDataCache)
    {
        var generatedResults = new OperableWindowGenerationResult[elevationCaches.Count];

        for (var i = 0; i < elevationCaches.Count; i++)
        {
            var elevationCache = elevationCaches[i];
            try
            {
                elevationCache.ClearOperableWindows();
                GenerateOperableWindows(elevationCache, jobDataCache);
                generatedResults[i] = new OperableWindowGenerationResult(elevationCache.ElevationId, null); // No exception
            }
            catch (Exception ex)
            {
                generatedResults[i] = new OperableWindowGenerationResult(elevationCache.ElevationId, ex);
            }
        }

        _eventAggregator.GetEvent<ElevationGlassUpdatedEvent>().Publish(new ElevationGlassUpdatedEventArgs(null, false));
        return generatedResults;
    }

    /// <summary>
    /// Collapses the metadata's operable windows into one item per width, height and template
    /// description, with the group's size as quantity. Grouping uses the exact sizes, so widths of
    /// 36.01 and 36.02 stay separate items even when both round down to the same value.
    /// </summary>
    private void GenerateOperableWindows(ElevationDataCache elevationCache, JobDataCache jobDataCache)
    {
        var md = elevationCache.Metadata;
        if (md == null)
            return;

        var processed = md.OperableWindows
            .GroupBy(w => new
            {
                w.Width,
                w.Height,
                w.WindowTemplate.Description
            }
            );

        foreach (var wi in processed)
        {
            var elevation = elevationCache.Model;

            // Windows whose template has no description are left out of the list.
            if (wi.Key.Description == null)
                continue;

            // Sizes are rounded down to the elevation's precision setting. Three 36 by 48 windows
            // with one template give one item of quantity 3.
            var opWindow = new OperableWindowItem()
            {
                Description = wi.Key.Description,
                Width = MathEx.RoundDownToPrecision(wi.Key.Width, elevationCache.Model.Settings.Precision),
                Height = MathEx.RoundDownToPrecision(wi.Key.Height, elevationCache.Model.Settings.Precision),
                Quantity = wi.Count(),
                ElevationId = elevation.Id,
                ElevationName = elevation.Name
            };

            elevationCache.GeneratedOperableWindows.Add(opWindow);
        }
    }
}
