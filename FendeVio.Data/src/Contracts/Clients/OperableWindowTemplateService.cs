/*
 * Lists, creates, updates and deletes OperableWindowTemplate records. Each overload with a token
 * makes one inherited helper call, and the one without passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class OperableWindowTemplateService : ApiServiceBase, IOperableWindowTemplateService
{
    public OperableWindowTemplateService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<OperableWindowTemplate>> GetAllByDatasetIdAsync() => GetAllByDatasetIdAsync(CancellationToken.None);
    /// <summary>
    /// The call sends no argument beyond the route and the token.
    /// </summary>
    public Task<List<OperableWindowTemplate>> GetAllByDatasetIdAsync(CancellationToken cancellationToken) => Get<List<OperableWindowTemplate>>("api/OperableWindowTemplate/GetAllByDatasetId", cancellationToken);
    public Task<OperableWindowTemplate> CreateAsync(OperableWindowTemplate wt) => CreateAsync(wt, CancellationToken.None);
    public Task<OperableWindowTemplate> CreateAsync(OperableWindowTemplate wt, CancellationToken cancellationToken) => Post<OperableWindowTemplate>("api/OperableWindowTemplate/Create", wt, cancellationToken);
    public Task UpdateAsync(OperableWindowTemplate wt) => UpdateAsync(wt, CancellationToken.None);
    /// <summary>
    /// Update returns no value, while Create returns the template from the response.
    /// </summary>
    public Task UpdateAsync(OperableWindowTemplate wt, CancellationToken cancellationToken) => Put("api/OperableWindowTemplate/Update", wt, cancellationToken);
    public Task DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    /// <summary>
    /// Sends a null body with the id as a pair.
    /// </summary>
    public Task DeleteAsync(string id, CancellationToken cancellationToken) => Delete("api/OperableWindowTemplate/Delete", null, cancellationToken, ("id", id));
}
