/*
 * Wraps the job endpoints for listing, creating, deleting, archive and read-only flags, partial
 * updates, reports, processed overlays and copying to a vendor. Each overload without a token
 * forwards CancellationToken.None, and the overload with a token makes one inherited helper call
 * with a fixed route plus name/value pairs. Reads name the pair "jobId" while writes and deletes
 * name it "id", so a new method must use the name its route expects.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class JobsService : ApiServiceBase, IJobsService
{
    public JobsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<Job>> GetByDatasetIdAsync() => GetByDatasetIdAsync(CancellationToken.None);
    /// <summary>
    /// No dataset value is passed; the call carries only the route and the token.
    /// </summary>
    public Task<List<Job>> GetByDatasetIdAsync(CancellationToken cancellationToken) => Get<List<Job>>("api/Jobs/GetByDatasetId", cancellationToken);
    public Task<Job> CreateAsync(Job job) => CreateAsync(job, CancellationToken.None);
    public Task<Job> CreateAsync(Job job, CancellationToken cancellationToken) => Post<Job>("api/Jobs/Create", job, cancellationToken);
    public Task<FileResponse> DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    public Task<FileResponse> DeleteAsync(string id, CancellationToken cancellationToken) => Delete<FileResponse>("api/Jobs/Delete", null, cancellationToken, ("id", id));
    public Task<List<JobMetadata>> GetByDatasetIdJobMetadataAsync(bool? includeArchived) => GetByDatasetIdJobMetadataAsync(includeArchived, CancellationToken.None);
    /// <summary>
    /// includeArchived is nullable and forwarded unchanged, so a null reaches the helper as the
    /// value of the pair.
    /// </summary>
    public Task<List<JobMetadata>> GetByDatasetIdJobMetadataAsync(bool? includeArchived, CancellationToken cancellationToken) => Get<List<JobMetadata>>("api/Jobs/GetByDatasetIdJobMetadata", cancellationToken, ("includeArchived", includeArchived));
    public Task<JobModel> GetByJobIdAsync(string jobId) => GetByJobIdAsync(jobId, CancellationToken.None);
    public Task<JobModel> GetByJobIdAsync(string jobId, CancellationToken cancellationToken) => Get<JobModel>("api/Jobs/GetByJobId", cancellationToken, ("jobId", jobId));
    public Task<FileResponse> GetProcessedOverlayAsync(string jobId, int token) => GetProcessedOverlayAsync(jobId, token, CancellationToken.None);
    /// <summary>
    /// This is the only route built by interpolation. The job id goes through Segment and the
    /// integer token becomes the last path part, so jobId "a1" with token 3 gives
    /// api/Jobs/{Segment("a1")}/processed/3. The int token has nothing to do with cancellation.
    /// </summary>
    public Task<FileResponse> GetProcessedOverlayAsync(string jobId, int token, CancellationToken cancellationToken) => Get<FileResponse>($"api/Jobs/{Segment(jobId)}/processed/{token}", cancellationToken);
    public Task<bool> UpdateIsArchivedAsync(string id, bool? isArchived) => UpdateIsArchivedAsync(id, isArchived, CancellationToken.None);
    /// <summary>
    /// The body is null; both the id and the nullable flag travel as pairs, and the bool comes from
    /// the Put helper.
    /// </summary>
    public Task<bool> UpdateIsArchivedAsync(string id, bool? isArchived, CancellationToken cancellationToken) => Put<bool>("api/Jobs/UpdateIsArchived", null, cancellationToken, ("id", id), ("isArchived", isArchived));
    public Task<bool> UpdateIsReadOnlyAsync(string id, bool? isReadOnly) => UpdateIsReadOnlyAsync(id, isReadOnly, CancellationToken.None);
    public Task<bool> UpdateIsReadOnlyAsync(string id, bool? isReadOnly, CancellationToken cancellationToken) => Put<bool>("api/Jobs/UpdateIsReadOnly", null, cancellationToken, ("id", id), ("isReadOnly", isReadOnly));
    public Task<int> PatchAsync(string id, JobUpdateRequest patchRequest) => PatchAsync(id, patchRequest, CancellationToken.None);
    /// <summary>
    /// The id is a pair while the partial changes form the body; the result is an int.
    /// </summary>
    public Task<int> PatchAsync(string id, JobUpdateRequest patchRequest, CancellationToken cancellationToken) => Patch<int>("api/Jobs/Patch", patchRequest, cancellationToken, ("id", id));
    public Task<JobReportPatchResponse> PatchReportAsync(string id, JobReportPatchRequest reportRequest) => PatchReportAsync(id, reportRequest, CancellationToken.None);
    public Task<JobReportPatchResponse> PatchReportAsync(string id, JobReportPatchRequest reportRequest, CancellationToken cancellationToken) => Patch<JobReportPatchResponse>("api/Jobs/PatchReport", reportRequest, cancellationToken, ("id", id));
    public Task<JobReportRead> GetReportAsync(string jobId) => GetReportAsync(jobId, CancellationToken.None);
    public Task<JobReportRead> GetReportAsync(string jobId, CancellationToken cancellationToken) => Get<JobReportRead>("api/Jobs/GetReport", cancellationToken, ("jobId", jobId));
    public Task<Job> CopyToVendorAsync(CopyToVendorRequest request) => CopyToVendorAsync(request, CancellationToken.None);
    /// <summary>
    /// Everything is taken from the request body, and the Job returned by the Post helper is handed
    /// back.
    /// </summary>
    public Task<Job> CopyToVendorAsync(CopyToVendorRequest request, CancellationToken cancellationToken) => Post<Job>("api/Jobs/CopyToVendor", request, cancellationToken);
}
