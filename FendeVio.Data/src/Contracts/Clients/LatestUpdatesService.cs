/*
 * Reads and writes Update records keyed by a collection name and a vendor id, with separate routes
 * for regular and predefined updates. Each overload with a token makes one base helper call; the
 * other passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class LatestUpdatesService : ApiServiceBase, ILatestUpdatesService
{
    public LatestUpdatesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    /// <summary>
    /// The parameter order here is vendorId then collection, the reverse of the Get methods below.
    /// Both are strings, so swapped arguments compile without error.
    /// </summary>
    public Task<Update> CreateAsync(string vendorId, string collection) => CreateAsync(vendorId, collection, CancellationToken.None);
    /// <summary>
    /// The record is created from the two pairs alone; the body is null.
    /// </summary>
    public Task<Update> CreateAsync(string vendorId, string collection, CancellationToken cancellationToken) => Post<Update>("api/LatestUpdates/Create", null, cancellationToken, ("vendorId", vendorId), ("collection", collection));
    public Task<Update> GetLatestUpdateAsync(string collection, string vendorId) => GetLatestUpdateAsync(collection, vendorId, CancellationToken.None);
    public Task<Update> GetLatestUpdateAsync(string collection, string vendorId, CancellationToken cancellationToken) => Get<Update>("api/LatestUpdates/GetLatestUpdate", cancellationToken, ("collection", collection), ("vendorId", vendorId));
    public Task<Update> UpdateLatestUpdateAsync(Update update) => UpdateLatestUpdateAsync(update, CancellationToken.None);
    public Task<Update> UpdateLatestUpdateAsync(Update update, CancellationToken cancellationToken) => Put<Update>("api/LatestUpdates/UpdateLatestUpdate", update, cancellationToken);
    public Task<Update> GetLatestPredefinedUpdateAsync(string collection, string vendorId) => GetLatestPredefinedUpdateAsync(collection, vendorId, CancellationToken.None);
    /// <summary>
    /// Same shape as GetLatestUpdateAsync but a different route. Its result is written back through
    /// UpdateLatestPredefinedUpdateAsync, not UpdateLatestUpdateAsync.
    /// </summary>
    public Task<Update> GetLatestPredefinedUpdateAsync(string collection, string vendorId, CancellationToken cancellationToken) => Get<Update>("api/LatestUpdates/GetLatestPredefinedUpdate", cancellationToken, ("collection", collection), ("vendorId", vendorId));
    public Task<Update> UpdateLatestPredefinedUpdateAsync(Update update) => UpdateLatestPredefinedUpdateAsync(update, CancellationToken.None);
    public Task<Update> UpdateLatestPredefinedUpdateAsync(Update update, CancellationToken cancellationToken) => Put<Update>("api/LatestUpdates/UpdateLatestPredefinedUpdate", update, cancellationToken);
}
