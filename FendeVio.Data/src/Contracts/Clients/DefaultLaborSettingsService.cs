/*
 * Client for default labor settings: list, create, update, remove by id, and look up one entry by
 * currency and measurement system. Each call is one inherited verb helper under
 * api/DefaultLaborSettings. Tokenless overloads pass CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class DefaultLaborSettingsService : ApiServiceBase, IDefaultLaborSettingsService
{
    public DefaultLaborSettingsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<LaborSettings>> GetAllAsync() => GetAllAsync(CancellationToken.None);
    public Task<List<LaborSettings>> GetAllAsync(CancellationToken cancellationToken) => Get<List<LaborSettings>>("api/DefaultLaborSettings/GetAll", cancellationToken);
    public Task<LaborSettings> CreateAsync(LaborSettings config) => CreateAsync(config, CancellationToken.None);
    /// <summary>
    /// Create posts the settings object itself as the body and reads back the created settings.
    /// </summary>
    public Task<LaborSettings> CreateAsync(LaborSettings config, CancellationToken cancellationToken) => Post<LaborSettings>("api/DefaultLaborSettings/Create", config, cancellationToken);
    public Task<LaborSettings> UpdateAsync(LaborSettings config) => UpdateAsync(config, CancellationToken.None);
    /// <summary>
    /// The whole settings object goes as the PUT body with no separate id pair.
    /// </summary>
    public Task<LaborSettings> UpdateAsync(LaborSettings config, CancellationToken cancellationToken) => Put<LaborSettings>("api/DefaultLaborSettings/Update", config, cancellationToken);
    public Task RemoveAsync(string id) => RemoveAsync(id, CancellationToken.None);
    /// <summary>
    /// Remove sends a null body and identifies the entry only by the id query pair.
    /// </summary>
    public Task RemoveAsync(string id, CancellationToken cancellationToken) => Delete("api/DefaultLaborSettings/Remove", null, cancellationToken, ("id", id));
    public Task<LaborSettings> GetByLocaleAsync(string currency, bool? isMetric) => GetByLocaleAsync(currency, isMetric, CancellationToken.None);
    /// <summary>
    /// isMetric is a nullable bool, so a null value is handed to the helper as is, alongside the
    /// currency pair; the base helper decides how that pair appears in the query.
    /// </summary>
    public Task<LaborSettings> GetByLocaleAsync(string currency, bool? isMetric, CancellationToken cancellationToken) => Get<LaborSettings>("api/DefaultLaborSettings/GetByLocale", cancellationToken, ("currency", currency), ("isMetric", isMetric));
}
