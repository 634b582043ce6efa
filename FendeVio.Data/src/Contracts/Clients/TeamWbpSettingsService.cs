/*
 * Reads and updates the team's WBP settings over HTTP through the ApiServiceBase Get and Put
 * helpers. Each call has an overload without a token that passes CancellationToken.None, and both
 * update calls return the settings the server sends back.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class TeamWbpSettingsService : ApiServiceBase, ITeamWbpSettingsService
{
    public TeamWbpSettingsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<TeamWbpSettings> GetAsync() => GetAsync(CancellationToken.None);
    public Task<TeamWbpSettings> GetAsync(CancellationToken cancellationToken) => Get<TeamWbpSettings>("api/TeamWbpSettings/Get", cancellationToken);
    public Task<TeamWbpSettings> UpdateAsync(TeamWbpSettings settings) => UpdateAsync(settings, CancellationToken.None);
    public Task<TeamWbpSettings> UpdateAsync(TeamWbpSettings settings, CancellationToken cancellationToken) => Put<TeamWbpSettings>("api/TeamWbpSettings/Update", settings, cancellationToken);
    /// <summary>
    /// Sends only the drawing configuration list, to its own endpoint, but the reply is still read
    /// as a whole TeamWbpSettings.
    /// </summary>
    public Task<TeamWbpSettings> UpdateDrawingConfigurationsAsync(List<RoamingDrawingSettings> configurations) => UpdateDrawingConfigurationsAsync(configurations, CancellationToken.None);
    public Task<TeamWbpSettings> UpdateDrawingConfigurationsAsync(List<RoamingDrawingSettings> configurations, CancellationToken cancellationToken) => Put<TeamWbpSettings>("api/TeamWbpSettings/UpdateDrawingConfigurations", configurations, cancellationToken);
}
