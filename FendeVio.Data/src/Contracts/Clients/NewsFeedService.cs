/*
 * Lists, creates, updates and deletes FeedPost items through the base class helpers, and only the
 * list call returns data. Each overload without a token passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class NewsFeedService : ApiServiceBase, INewsFeedService
{
    public NewsFeedService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<FeedPost>> GetAllAsync() => GetAllAsync(CancellationToken.None);
    public Task<List<FeedPost>> GetAllAsync(CancellationToken cancellationToken) => Get<List<FeedPost>>("api/NewsFeed/GetAll", cancellationToken);
    public Task CreateAsync(FeedPost _updateFeedMessage) => CreateAsync(_updateFeedMessage, CancellationToken.None);
    public Task CreateAsync(FeedPost _updateFeedMessage, CancellationToken cancellationToken) => Post("api/NewsFeed/Create", _updateFeedMessage, cancellationToken);
    public Task UpdateAsync(FeedPost _updateFeedMessage) => UpdateAsync(_updateFeedMessage, CancellationToken.None);
    public Task UpdateAsync(FeedPost _updateFeedMessage, CancellationToken cancellationToken) => Put("api/NewsFeed/Update", _updateFeedMessage, cancellationToken);
    public Task DeleteAsync(FeedPost fp) => DeleteAsync(fp, CancellationToken.None);
    /// <summary>
    /// Deletion sends the whole FeedPost as the body instead of an id pair, so the caller passes
    /// the post object itself rather than its id.
    /// </summary>
    public Task DeleteAsync(FeedPost fp, CancellationToken cancellationToken) => Delete("api/NewsFeed/Delete", fp, cancellationToken);
}
