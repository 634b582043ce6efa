/*
 * Manages sample jobs: listing all or by vendor parent id, reading and deleting by id, and
 * creating one from an existing job. Each overload with a token makes one inherited helper call;
 * the other forwards CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class SampleJobsService : ApiServiceBase, ISampleJobsService
{
    public SampleJobsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<SampleJobModel>> GetAllAsync() => GetAllAsync(CancellationToken.None);
    public Task<List<SampleJobModel>> GetAllAsync(CancellationToken cancellationToken) => Get<List<SampleJobModel>>("api/SampleJobs/GetAll", cancellationToken);
    public Task<SampleJobModel> GetAsync(string id) => GetAsync(id, CancellationToken.None);
    public Task<SampleJobModel> GetAsync(string id, CancellationToken cancellationToken) => Get<SampleJobModel>("api/SampleJobs/Get", cancellationToken, ("id", id));
    public Task<FileResponse> DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    /// <summary>
    /// Sends a null body and an id pair, and returns the FileResponse from the Delete helper.
    /// </summary>
    public Task<FileResponse> DeleteAsync(string id, CancellationToken cancellationToken) => Delete<FileResponse>("api/SampleJobs/Delete", null, cancellationToken, ("id", id));
    public Task<List<SampleJobModel>> GetByVendorParentIdAsync(string vendorParentId) => GetByVendorParentIdAsync(vendorParentId, CancellationToken.None);
    /// <summary>
    /// The pair is named vendorParentId, matching the parameter rather than "id".
    /// </summary>
    public Task<List<SampleJobModel>> GetByVendorParentIdAsync(string vendorParentId, CancellationToken cancellationToken) => Get<List<SampleJobModel>>("api/SampleJobs/GetByVendorParentId", cancellationToken, ("vendorParentId", vendorParentId));
    public Task<SampleJobModel> CopyFromJobAsync(CopyToSampleJobsRequest request) => CopyFromJobAsync(request, CancellationToken.None);
    /// <summary>
    /// The whole CopyToSampleJobsRequest is the body, and the SampleJobModel returned by the Post
    /// helper is handed back.
    /// </summary>
    public Task<SampleJobModel> CopyFromJobAsync(CopyToSampleJobsRequest request, CancellationToken cancellationToken) => Post<SampleJobModel>("api/SampleJobs/CopyFromJob", request, cancellationToken);
}
