/*
 * Answers whether a framing system belongs to the currently open job, and saves edits to one. A
 * save updates the open job in memory, sends the cached job model through the patch client, then
 * reprocesses the elevations that use the system.
 */
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.UI.Common;

namespace FendeVio.Modules.Main.Services
{
    public class JobFramingSystemPersistence : IJobFramingSystemPersistence
    {
        private readonly IAppService _appService;
        private readonly IJobOperationsService _jobOperations;
        private readonly IApiClient _apiClient;

        public JobFramingSystemPersistence(IAppService appService, IJobOperationsService jobOperations, IApiClient apiClient)
        {
            _appService = appService;
            _jobOperations = jobOperations;
            _apiClient = apiClient;
        }

        public bool IsOnActiveJob(string framingSystemId)
        {
            // A null, empty or blank id counts as not on the job.
            if (string.IsNullOrWhiteSpace(framingSystemId)) return false;
            var job = _appService.Job;
            if (job == null) return false;
            return job.FramingSystems.Any(fs => fs.Id == framingSystemId);
        }

        public string GetActiveJobId(string framingSystemId)
        {
            // Returns null both when no job is open and when the system is not in the open job.
            if (!IsOnActiveJob(framingSystemId)) return null;
            return _appService.Job?.Id;
        }

        public async Task SaveAsync(FramingSystem framingSystem)
        {
            if (framingSystem == null) throw new System.ArgumentNullException(nameof(framingSystem));

            // Both checks throw before any write, so a missing job or cache leaves nothing
            // half-saved.
            var job = _appService.Job ?? throw new System.InvalidOperationException("No job is open.");
            var jobCache = _appService.JobDataCache ?? throw new System.InvalidOperationException("Job data is not loaded.");

            await _jobOperations.EnsureJobOwnsAssemblySetAsync(job, framingSystem);
            _jobOperations.UpdateFramingSystem(job, framingSystem);
            // Sends the whole cached model, so it runs after the in-memory update.
            await _apiClient.JobPatchClient.UpdateJob(jobCache.Model);

            // Reprocesses only elevations whose FrameId matches this system, after the job has
            // been sent.
            await _appService.ProcessElevations(job.Elevations.Where(e => e.FrameId == framingSystem.Id).ToList());
        }
    }
}
