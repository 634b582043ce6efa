/*
 * Client for team datasets: fetch one by id, list those for a team, and initialize one for a team.
 * Each is a single inherited Get or Post under api/Dataset.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class DatasetService : ApiServiceBase, IDatasetService
{
    public DatasetService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<TeamDataset> GetByIdAsync(string datasetId) => GetByIdAsync(datasetId, CancellationToken.None);
    public Task<TeamDataset> GetByIdAsync(string datasetId, CancellationToken cancellationToken) => Get<TeamDataset>("api/Dataset/GetById", cancellationToken, ("datasetId", datasetId));
    public Task<List<TeamDataset>> SearchAsync(string teamId) => SearchAsync(teamId, CancellationToken.None);
    /// <summary>
    /// Search is scoped only by the teamId query pair and yields a list.
    /// </summary>
    public Task<List<TeamDataset>> SearchAsync(string teamId, CancellationToken cancellationToken) => Get<List<TeamDataset>>("api/Dataset/Search", cancellationToken, ("teamId", teamId));
    public Task<TeamDataset> InitializeDatasetAsync(string teamId) => InitializeDatasetAsync(teamId, CancellationToken.None);
    /// <summary>
    /// Initialization posts a null body, so the team id query pair is the only input sent, and the
    /// created dataset is read back as the result.
    /// </summary>
    public Task<TeamDataset> InitializeDatasetAsync(string teamId, CancellationToken cancellationToken) => Post<TeamDataset>("api/Dataset/InitializeDataset", null, cancellationToken, ("teamId", teamId));
}
