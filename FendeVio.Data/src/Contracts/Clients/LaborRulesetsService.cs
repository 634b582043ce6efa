/*
 * Calls the labor ruleset endpoints for publishing, listing, creating, updating and removing
 * rulesets through the base class helpers. In each pair, the overload with a token does the work
 * and the one without passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class LaborRulesetsService : ApiServiceBase, ILaborRulesetsService
{
    public LaborRulesetsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task PublishLaborRulesetsAsync() => PublishLaborRulesetsAsync(CancellationToken.None);
    /// <summary>
    /// Posts a null body with no pairs and returns no value, so success shows only as the task
    /// completing.
    /// </summary>
    public Task PublishLaborRulesetsAsync(CancellationToken cancellationToken) => Post("api/LaborRulesets/PublishLaborRulesets", null, cancellationToken);
    public Task<List<LaborRuleset>> GetAllAsync() => GetAllAsync(CancellationToken.None);
    public Task<List<LaborRuleset>> GetAllAsync(CancellationToken cancellationToken) => Get<List<LaborRuleset>>("api/LaborRulesets/GetAll", cancellationToken);
    public Task<LaborRuleset> CreateAsync(LaborRuleset config) => CreateAsync(config, CancellationToken.None);
    public Task<LaborRuleset> CreateAsync(LaborRuleset config, CancellationToken cancellationToken) => Post<LaborRuleset>("api/LaborRulesets/Create", config, cancellationToken);
    public Task<LaborRuleset> UpdateAsync(LaborRuleset config) => UpdateAsync(config, CancellationToken.None);
    /// <summary>
    /// Unlike several update calls in other services, this Put is typed and returns the
    /// LaborRuleset from the response.
    /// </summary>
    public Task<LaborRuleset> UpdateAsync(LaborRuleset config, CancellationToken cancellationToken) => Put<LaborRuleset>("api/LaborRulesets/Update", config, cancellationToken);
    public Task RemoveAsync(string id) => RemoveAsync(id, CancellationToken.None);
    /// <summary>
    /// Removal sends a null body with the id as a pair and yields no result.
    /// </summary>
    public Task RemoveAsync(string id, CancellationToken cancellationToken) => Delete("api/LaborRulesets/Remove", null, cancellationToken, ("id", id));
}
