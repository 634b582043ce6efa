/*
 * Reads and saves RoamingUserSettings, either with no identifying argument or for a given user id.
 * Each does so through one inherited helper call, and each overload without a token passes
 * CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class RoamingUserSettingsService : ApiServiceBase, IRoamingUserSettingsService
{
    public RoamingUserSettingsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<RoamingUserSettings> GetAsync() => GetAsync(CancellationToken.None);
    /// <summary>
    /// No user value is passed here, unlike GetByUserIdAsync, which adds a userId pair.
    /// </summary>
    public Task<RoamingUserSettings> GetAsync(CancellationToken cancellationToken) => Get<RoamingUserSettings>("api/RoamingUserSettings/Get", cancellationToken);
    public Task SaveAsync(RoamingUserSettings settings) => SaveAsync(settings, CancellationToken.None);
    /// <summary>
    /// Saving uses Put with the settings as the body and returns no value.
    /// </summary>
    public Task SaveAsync(RoamingUserSettings settings, CancellationToken cancellationToken) => Put("api/RoamingUserSettings/Save", settings, cancellationToken);
    public Task<RoamingUserSettings> GetByUserIdAsync(string userId) => GetByUserIdAsync(userId, CancellationToken.None);
    public Task<RoamingUserSettings> GetByUserIdAsync(string userId, CancellationToken cancellationToken) => Get<RoamingUserSettings>("api/RoamingUserSettings/GetByUserId", cancellationToken, ("userId", userId));
}
