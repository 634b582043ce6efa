/*
 * Handles stored resources: download of a single file by key, batch thumbnail download and upload,
 * resource creation, lookup of part block assembly resources by part numbers, and deletion. Most
 * calls come in pairs where the overload without a token forwards CancellationToken.None. The last
 * three methods instead take an optional token that defaults. The two streaming batch calls return
 * an IAsyncEnumerable straight from PostForEach instead of a Task.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class StoredResourcesService : ApiServiceBase, IStoredResourcesService
{
    public StoredResourcesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<FileResponse> DownloadFileAsync(string key) => DownloadFileAsync(key, CancellationToken.None);
    public Task<FileResponse> DownloadFileAsync(string key, CancellationToken cancellationToken) => Get<FileResponse>("api/StoredResources/DownloadFile", cancellationToken, ("key", key));
    public Task DownloadThumbnailsBatchAsync(BatchThumbnailRequest request) => DownloadThumbnailsBatchAsync(request, CancellationToken.None);
    /// <summary>
    /// Returns no value, so the caller gets no per-item results from this call; the streaming
    /// variant below yields BatchThumbnailItemResult items.
    /// </summary>
    public Task DownloadThumbnailsBatchAsync(BatchThumbnailRequest request, CancellationToken cancellationToken) => Post("api/StoredResources/DownloadThumbnailsBatch", request, cancellationToken);
    public Task UploadThumbnailsBatchAsync(BatchThumbnailUploadRequest request) => UploadThumbnailsBatchAsync(request, CancellationToken.None);
    public Task UploadThumbnailsBatchAsync(BatchThumbnailUploadRequest request, CancellationToken cancellationToken) => Post("api/StoredResources/UploadThumbnailsBatch", request, cancellationToken);
    public Task<StoredResourceHeader> CreateAsync(UploadStoredResourceRequest req) => CreateAsync(req, CancellationToken.None);
    public Task<StoredResourceHeader> CreateAsync(UploadStoredResourceRequest req, CancellationToken cancellationToken) => Post<StoredResourceHeader>("api/StoredResources/Create", req, cancellationToken);
    public Task<List<PartBlockAssemblyResource>> GetByPartNumbersAsync(string vendorId, List<string> partNumber) => GetByPartNumbersAsync(vendorId, partNumber, CancellationToken.None);
    /// <summary>
    /// The part numbers go in the body, and the vendor id goes as a pair.
    /// </summary>
    public Task<List<PartBlockAssemblyResource>> GetByPartNumbersAsync(string vendorId, List<string> partNumber, CancellationToken cancellationToken) => Post<List<PartBlockAssemblyResource>>("api/StoredResources/GetByPartNumbers", partNumber, cancellationToken, ("vendorId", vendorId));
    public Task<FileResponse> DeleteAsync(string fendevioResourceName) => DeleteAsync(fendevioResourceName, CancellationToken.None);
    /// <summary>
    /// The pair is named fendevioResourceName, not id.
    /// </summary>
    public Task<FileResponse> DeleteAsync(string fendevioResourceName, CancellationToken cancellationToken) => Delete<FileResponse>("api/StoredResources/Delete", null, cancellationToken, ("fendevioResourceName", fendevioResourceName));
    /// <summary>
    /// Same route and arguments as the List&lt;string&gt; overloads above. A List&lt;string&gt;
    /// argument binds to those, since they match exactly, so this overload is chosen for arrays or
    /// other IReadOnlyList&lt;string&gt; values, such as new[] { "A", "B" }.
    /// </summary>
    public Task<List<PartBlockAssemblyResource>> GetByPartNumbersAsync(string vendorId, IReadOnlyList<string> partNumbers, CancellationToken cancellationToken = default) => Post<List<PartBlockAssemblyResource>>("api/StoredResources/GetByPartNumbers", partNumbers, cancellationToken, ("vendorId", vendorId));
    /// <summary>
    /// Returns the sequence from PostForEach directly, so callers consume it with await foreach;
    /// the list of keys is the body.
    /// </summary>
    public IAsyncEnumerable<BatchThumbnailItemResult> DownloadThumbnailsBatchStreamingAsync(IReadOnlyList<string> keys, CancellationToken cancellationToken = default) => PostForEach<BatchThumbnailItemResult>("api/StoredResources/DownloadThumbnailsBatchStreaming", keys, cancellationToken);
    /// <summary>
    /// Upload items use the same UploadStoredResourceRequest type as CreateAsync, sent together as
    /// a list in the body.
    /// </summary>
    public IAsyncEnumerable<BatchThumbnailUploadItemResult> UploadThumbnailsBatchStreamingAsync(IReadOnlyList<UploadStoredResourceRequest> items, CancellationToken cancellationToken = default) => PostForEach<BatchThumbnailUploadItemResult>("api/StoredResources/UploadThumbnailsBatchStreaming", items, cancellationToken);
}
