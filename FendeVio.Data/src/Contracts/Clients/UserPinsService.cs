/*
 * Typed client for the user pin routes under api/UserPins; each call hands a verb, route and named
 * parameters to the ApiServiceBase request helpers, which use the base URL and HttpClient given at
 * construction. Every operation comes as a pair of overloads, and the shorter one passes
 * CancellationToken.None, so those calls can't be cancelled.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class UserPinsService : ApiServiceBase, IUserPinsService
{
    public UserPinsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<UserPin> CreateAsync(UserPin userPin) => CreateAsync(userPin, CancellationToken.None);
    public Task<UserPin> CreateAsync(UserPin userPin, CancellationToken cancellationToken) => Post<UserPin>("api/UserPins/Create", userPin, cancellationToken);
    public Task<List<UserPin>> GetByCategoryAsync(GridCategory? gridCategory) => GetByCategoryAsync(gridCategory, CancellationToken.None);
    /// <summary>
    /// The optional category is passed to Get unchanged as the gridCategory pair, so a null
    /// category is forwarded too.
    /// </summary>
    public Task<List<UserPin>> GetByCategoryAsync(GridCategory? gridCategory, CancellationToken cancellationToken) => Get<List<UserPin>>("api/UserPins/GetByCategory", cancellationToken, ("gridCategory", gridCategory));
    public Task DeleteAsync(string pinId) => DeleteAsync(pinId, CancellationToken.None);
    /// <summary>
    /// Deletes send no body (null) and name the pin only through the pinId parameter;
    /// DeleteByObjectIdAsync below does the same with objectId.
    /// </summary>
    public Task DeleteAsync(string pinId, CancellationToken cancellationToken) => Delete("api/UserPins/Delete", null, cancellationToken, ("pinId", pinId));
    public Task DeleteByObjectIdAsync(string objectId) => DeleteByObjectIdAsync(objectId, CancellationToken.None);
    public Task DeleteByObjectIdAsync(string objectId, CancellationToken cancellationToken) => Delete("api/UserPins/DeleteByObjectId", null, cancellationToken, ("objectId", objectId));
    public Task<UserPin> GetByObjectIdAsync(string objectId) => GetByObjectIdAsync(objectId, CancellationToken.None);
    public Task<UserPin> GetByObjectIdAsync(string objectId, CancellationToken cancellationToken) => Get<UserPin>("api/UserPins/GetByObjectId", cancellationToken, ("objectId", objectId));
    public Task<List<UserPin>> GetByUserAsync() => GetByUserAsync(CancellationToken.None);
    public Task<List<UserPin>> GetByUserAsync(CancellationToken cancellationToken) => Get<List<UserPin>>("api/UserPins/GetByUser", cancellationToken);
}
