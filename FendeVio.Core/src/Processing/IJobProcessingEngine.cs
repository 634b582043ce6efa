using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Core.Processing
{
    /// <summary>
    /// Turns a job's elevations into metadata, cut lists, glass cuts, operable windows, labor
    /// summaries and optimized stock.
    /// </summary>
    public interface IJobProcessingEngine
    {
        PartListGenerationResult[] UpdateCutListsForMultipleElevations(IList<ElevationDataCache> elevationDataCaches, JobDataCache jobCacheObject);
        Task GenerateElevationMetadata(ElevationDataCache elevationDataCache, FramingSystem framingSystem, Job job);
        void OptimizeAll(JobDataCache jobDataCache);
        void OptimizePart(string partNumber, JobDataCache jobDataCache);
        void UpdateElevationLaborSummaries(IEnumerable<ElevationDataCache> cachesToPopulate, LaborSettings jobLaborConfig, IEnumerable<LaborRuleset> jobRulesets);
        GlassCutsGenerationResult[] GenerateGlassCutsForElevations(List<ElevationDataCache> elevationCaches, JobDataCache jobDataCache);
        OperableWindowGenerationResult[] GenerateOperableWindowsForElevations(List<ElevationDataCache> elevationCaches, JobDataCache jobDataCache);
    }
}
