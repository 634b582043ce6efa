/*
 * Fetches and updates the team settings through the API client, keeping a deep copy of the last
 * non-null result returned by an update. When that cache exists, reads return a fresh deep copy of
 * it, so callers can edit what they get without changing the cached object. Until an update has
 * returned a result, each read goes to the API and its result is not cached. The overloads taking
 * a CancellationToken do not use the token and forward to the ones without it.
 */
using System.Threading;
using System.Threading.Tasks;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services
{
    public class TeamWbpSettingsService : ITeamWbpSettingsService
    {
        private readonly IApiClient _apiClient;
        private TeamWbpSettings _cache;

        public TeamWbpSettingsService(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public async Task<TeamWbpSettings> GetAsync()
        {
            // Copying on the way out as well as on the way in means no caller ever holds a
            // reference to the cached object.
            if (_cache != null) return _cache.DeepCopy();
            return await _apiClient.TeamWbpSettings.GetAsync();
        }

        public Task<TeamWbpSettings> GetAsync(CancellationToken cancellationToken) { return GetAsync(); }

        public async Task<TeamWbpSettings> UpdateAsync(TeamWbpSettings settings)
        {
            var result = await _apiClient.TeamWbpSettings.UpdateAsync(settings);
            // A null result leaves the previous cache in place.
            if (result != null) _cache = result.DeepCopy();
            return result;
        }

        public Task<TeamWbpSettings> UpdateAsync(TeamWbpSettings settings, CancellationToken cancellationToken) { return UpdateAsync(settings); }

        public async Task<TeamWbpSettings> UpdateDrawingConfigurationsAsync(System.Collections.Generic.List<RoamingDrawingSettings> configurations)
        {
            // As UpdateAsync: the cache follows a non-null result.
            var result = await _apiClient.TeamWbpSettings.UpdateDrawingConfigurationsAsync(configurations);
            if (result != null) _cache = result.DeepCopy();
            return result;
        }

        public Task<TeamWbpSettings> UpdateDrawingConfigurationsAsync(System.Collections.Generic.List<RoamingDrawingSettings> configurations, CancellationToken cancellationToken) { return UpdateDrawingConfigurationsAsync(configurations); }
    }
}
