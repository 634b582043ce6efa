/*
 * Reads update posts as paged summaries, the latest post, a single post or its media files, and
 * submits poll votes. Each overload with a token makes one inherited Get or Post call, and the
 * other passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class UpdatePostsService : ApiServiceBase, IUpdatePostsService
{
    public UpdatePostsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<UpdatePostSummary>> GetSummariesAsync(int? skip, int? take) => GetSummariesAsync(skip, take, CancellationToken.None);
    /// <summary>
    /// skip and take are nullable and passed unchanged. For example, skip 20 with take 10 sends
    /// exactly those two numbers, and either one may be null.
    /// </summary>
    public Task<List<UpdatePostSummary>> GetSummariesAsync(int? skip, int? take, CancellationToken cancellationToken) => Get<List<UpdatePostSummary>>("api/UpdatePosts/GetSummaries", cancellationToken, ("skip", skip), ("take", take));
    public Task<UpdatePostView> GetLatestAsync() => GetLatestAsync(CancellationToken.None);
    public Task<UpdatePostView> GetLatestAsync(CancellationToken cancellationToken) => Get<UpdatePostView>("api/UpdatePosts/GetLatest", cancellationToken);
    public Task<UpdatePostView> GetAsync(string id) => GetAsync(id, CancellationToken.None);
    public Task<UpdatePostView> GetAsync(string id, CancellationToken cancellationToken) => Get<UpdatePostView>("api/UpdatePosts/Get", cancellationToken, ("id", id));
    public Task<FileResponse> GetMediaAsync(string id, string fileName) => GetMediaAsync(id, fileName, CancellationToken.None);
    /// <summary>
    /// The post id and the file name go as two pairs; the file comes back as a FileResponse.
    /// </summary>
    public Task<FileResponse> GetMediaAsync(string id, string fileName, CancellationToken cancellationToken) => Get<FileResponse>("api/UpdatePosts/GetMedia", cancellationToken, ("id", id), ("fileName", fileName));
    public Task<PollResults> VoteAsync(string id, PollVoteRequest request) => VoteAsync(id, request, CancellationToken.None);
    /// <summary>
    /// The vote is the body and the post id is a pair; the call returns PollResults.
    /// </summary>
    public Task<PollResults> VoteAsync(string id, PollVoteRequest request, CancellationToken cancellationToken) => Post<PollResults>("api/UpdatePosts/Vote", request, cancellationToken, ("id", id));
}
