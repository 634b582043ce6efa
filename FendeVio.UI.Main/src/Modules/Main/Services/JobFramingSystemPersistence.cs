/*
 * Stores and looks up framing systems on the job currently held by the app service. Lookups match
 * by Id against the open job's FramingSystems, and return false or null when the id is blank or no
 * job is open. SaveAsync needs both an open job and loaded job data. It then makes sure the job
 * owns the assembly set, updates the system in the job, sends the cached job model to the API, and
 * reprocesses the elevations framed by that system.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.UI.Common;

namespace FendeVio.Modules.Main.Services;

public class JobFramingSystemPersistence : IJobFramingSystemPersistence
{
    private readonly IAppService _appService;
    private readonly IJobOperationsService _jobOperations;
    private readonly IApiClient _apiClient;

    public JobFramingSystemPersistence(
        IAppService appService,
        IJobOperationsService jobOperations,
        IApiClient apiClient)
    {
        _appService = appService;
        _jobOperations = jobOperations;
        _apiClient = apiClient;
    }

    public bool IsOnActiveJob(string framingSystemId)
    {
        if (string.IsNullOrWhiteSpace(framingSystemId)) return false;
        var job = _appService.Job;
        if (job is null) return false;
        return job.FramingSystems.Any(fs => fs.Id == framingSystemId);
    }

    public string? GetActiveJobId(string framingSystemId)
    {
        // Reusing IsOnActiveJob means a job id comes back only when that job holds the framing
        // system.
        if (!IsOnActiveJob(framingSystemId)) return null;
        return _appService.Job?.Id;
    }

    public FramingSystem? GetSaved(string framingSystemId)
    {
        if (string.IsNullOrWhiteSpace(framingSystemId)) return null;
        var job = _appService.Job;
        // If ids repeat, the first match wins.
        return job?.FramingSystems.FirstOrDefault(fs => fs.Id == framingSystemId);
    }

    public string? CatalogDatasetId => _appService.DatasetId;

    public async Task SaveAsync(FramingSystem framingSystem)
    {
        if (framingSystem is null) throw new ArgumentNullException(nameof(framingSystem));

        var job = _appService.Job ?? throw new InvalidOperationException("No job is open.");
        var jobCache = _appService.JobDataCache ?? throw new InvalidOperationException("Job data is not loaded.");

        // This is awaited before the framing system is written into the job.
        await _jobOperations.EnsureJobOwnsAssemblySetAsync(job, framingSystem);

        _jobOperations.UpdateFramingSystem(job, framingSystem);

        // Sends jobCache.Model, the cached job data, rather than the job object.
        await _apiClient.JobPatchClient.UpdateJob(jobCache.Model);

        // Only elevations whose FrameId equals the saved system's Id are reprocessed. The list is
        // built before the call.
        await _appService.ProcessElevations(
            job.Elevations.Where(e => e.FrameId == framingSystem.Id).ToList(), 0, false);
    }
}
