// Stand-in for the program's REST API: the processing of a saved job, for the processed-job route. It
// runs this tree's own engine (FendeVio.Core's JobProcessingEngine) as the program sets it up.
using FendeVio.Core;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Models.Json;
using Mindscape.Raygun4Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;

namespace ApiServer;

public static class Processing
{
    private static readonly JsonSerializer Serializer = JsonSerializer.Create(JsonSettings.CreateJsonSettings());

    /// <summary>
    /// The processed overlay of a job (the fields of the client's ProcessedJobApplyDto but its id
    /// and token): the job, and for each named elevation what the engine made of it, with its
    /// alerts. The engine is built as AppServices registers it and its stages run in the order of
    /// the program's JobProcessingPipeline. The stock list is left out (the client optimizes the
    /// whole job), and so is the elevation metadata, an object graph with no JSON form here (the
    /// client generates it).
    /// </summary>
    public static async Task<JObject> ProcessAsync(JObject stored, IReadOnlyCollection<string> elevationIds)
    {
        var job = stored.ToObject<Job>(Serializer)!;
        var cache = new JobDataCache(job);
        var events = new EventAggregator();
        var errors = new ErrorListService(events, null);
        var engine = new JobProcessingEngine(events, errors, new CutListGenerator(errors), new OptimizerService(errors, events), new ErrorLogger(null, new RaygunClient("")));
        var elevations = cache.Elevations.Values.Where(e => elevationIds.Contains(e.ElevationId)).ToList();

        foreach (var elevation in elevations)
        {
            try
            {
                await engine.GenerateElevationMetadata(elevation, job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.Model.FrameId), job);
            }
            catch (Exception)
            {
                // As in the pipeline: the elevation goes on without metadata.
            }
        }
        engine.UpdateCutListsForMultipleElevations(elevations, cache);
        engine.GenerateGlassCutsForElevations(elevations, cache);
        engine.GenerateOperableWindowsForElevations(elevations, cache);
        engine.UpdateElevationLaborSummaries(elevations, job.LaborConfiguration, job.LaborRulesets);

        var artifacts = elevations.Select(e => new JObject
        {
            ["elevationId"] = e.ElevationId,
            ["joints"] = e.Joints,
            ["cutList"] = JToken.FromObject(e.CutList, Serializer),
            ["generatedCutListItems"] = JToken.FromObject(e.GeneratedCutListItems, Serializer),
            ["generatedMiscPartListItems"] = JToken.FromObject(e.GeneratedMiscPartListItems, Serializer),
            ["glassCuts"] = JToken.FromObject(e.GlassCuts, Serializer),
            ["generatedGlassCuts"] = JToken.FromObject(e.GeneratedGlassCuts, Serializer),
            ["generatedOperableWindows"] = JToken.FromObject(e.GeneratedOperableWindows, Serializer),
            ["laborSummary"] = JToken.FromObject(e.LaborSummary, Serializer),
        });
        var alerts = errors.JobErrors.Where(a => a.ElevationId != null && elevationIds.Contains(a.ElevationId)).Select(a => new JObject
        {
            ["code"] = a.Code,
            ["message"] = a.Error,
            ["resolution"] = a.Resolution,
            ["severity"] = a.Severity.ToString(),
            ["elevationId"] = a.ElevationId,
            ["distinction"] = a.Distinction,
        });
        return new JObject { ["job"] = stored, ["elevationArtifacts"] = new JArray(artifacts), ["alerts"] = new JArray(alerts) };
    }
}
